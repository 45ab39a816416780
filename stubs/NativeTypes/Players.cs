// Stand-in for the audio engine's media file reader (native CPixMediaFileProducer), as the players of
// ToolsClrPlayers drive it. The engine is a renderer and is not rebuilt: this producer plays nothing.
// It is made for the file it is given and reports that file's length in milliseconds (read from a WAV
// file's header; other kinds of file report 0). Started, it runs on a thread of its own as the engine
// does: it reports playing, moves its position through the file in real time up to the end (from the
// start again while it loops) and reports that it has stopped, through the callbacks it was made with.

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

public unsafe partial struct CPixMediaFileProducer
{
    private const int StepMs = 20;

    private delegate void PositionCallback(double position);
    private delegate void IsPlayingCallback([MarshalAs(UnmanagedType.U1)] bool isPlaying);

    private sealed class State
    {
        public double Length;
        public double Position;
        public bool Loop;
        public int Run;
        public int LastStart;
        // The players' own delegates where the runtime gives them back for their pointers.
        public Delegate OnPosition;
        public Delegate OnIsPlaying;
    }

    private static readonly Dictionary<IntPtr, State> s_producers = new Dictionary<IntPtr, State>();

    public static CPixMediaFileProducer* Create(char* fileName, int fileType, bool loop, IntPtr positionCallback, IntPtr isPlayingCallback)
    {
        var state = new State
        {
            Length = ReadWaveLength(new string(fileName)),
            Loop = loop,
            OnPosition = positionCallback == IntPtr.Zero ? null : Marshal.GetDelegateForFunctionPointer(positionCallback, typeof(PositionCallback)),
            OnIsPlaying = isPlayingCallback == IntPtr.Zero ? null : Marshal.GetDelegateForFunctionPointer(isPlayingCallback, typeof(IsPlayingCallback)),
        };
        var producer = Marshal.AllocHGlobal(1);
        lock (s_producers)
            s_producers[producer] = state;
        return (CPixMediaFileProducer*)producer;
    }

    public static void Delete(CPixMediaFileProducer* producer)
    {
        lock (s_producers)
        {
            if (!s_producers.TryGetValue((IntPtr)producer, out var state))
                return;
            state.Run++;
            s_producers.Remove((IntPtr)producer);
        }
        Marshal.FreeHGlobal((IntPtr)producer);
    }

    public static double GetLength(CPixMediaFileProducer* producer) => Find(producer)?.Length ?? 0;

    public static void Seek(CPixMediaFileProducer* producer, double position)
    {
        var state = Find(producer);
        if (state != null)
            state.Position = Math.Max(0, Math.Min(state.Length, position));
    }

    public static void Start(CPixMediaFileProducer* producer)
    {
        var state = Find(producer);
        if (state == null)
            return;
        int run;
        lock (s_producers)
            run = state.LastStart = ++state.Run;
        new Thread(() => Play(state, run)) { IsBackground = true, Name = "Media file producer" }.Start();
    }

    public static void Stop(CPixMediaFileProducer* producer)
    {
        var state = Find(producer);
        if (state != null)
            lock (s_producers)
                state.Run++;
    }

    private static State Find(CPixMediaFileProducer* producer)
    {
        lock (s_producers)
            return s_producers.TryGetValue((IntPtr)producer, out var state) ? state : null;
    }

    private static bool IsRunning(State state, int run)
    {
        lock (s_producers)
            return state.Run == run;
    }

    private static void Play(State state, int run)
    {
        state.OnIsPlaying?.DynamicInvoke(true);
        while (IsRunning(state, run))
        {
            if (state.Position >= state.Length)
            {
                if (!state.Loop || state.Length <= 0)
                    break;
                state.Position = 0;
            }
            Thread.Sleep(StepMs);
            state.Position = Math.Min(state.Length, state.Position + StepMs);
            if (IsRunning(state, run))
                state.OnPosition?.DynamicInvoke(state.Position);
        }
        // A deleted or started again producer leaves the report to its newer run.
        lock (s_producers)
            if (!s_producers.ContainsValue(state) || state.LastStart != run)
                return;
        state.OnIsPlaying?.DynamicInvoke(false);
    }

    // The length of a WAV file: its data chunk's size over the byte rate of its format chunk.
    private static double ReadWaveLength(string file)
    {
        try
        {
            using var reader = new BinaryReader(File.OpenRead(file));
            if (new string(reader.ReadChars(4)) != "RIFF")
                return 0;
            reader.ReadInt32();
            if (new string(reader.ReadChars(4)) != "WAVE")
                return 0;
            int byteRate = 0;
            while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
            {
                var id = new string(reader.ReadChars(4));
                var size = reader.ReadInt32();
                if (id == "fmt ")
                {
                    // Format and channels, sample rate, then the byte rate.
                    reader.ReadInt32();
                    reader.ReadInt32();
                    byteRate = reader.ReadInt32();
                    reader.BaseStream.Seek(size - 12 + (size & 1), SeekOrigin.Current);
                }
                else if (id == "data")
                    return byteRate > 0 ? size * 1000.0 / byteRate : 0;
                else
                    reader.BaseStream.Seek(size + (size & 1), SeekOrigin.Current);
            }
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
        return 0;
    }
}
