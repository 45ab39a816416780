using System;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Cores.AudCore;

/// <summary>
/// The playback control the devices hand out as IPlaybackControl: the audiometer in playback mode,
/// channel 0 playing to the left side of the chosen output and channel 1 to the right. Playback
/// starts and stops by IsPlaying; while stopped every signal reaches the outputs muted.
/// </summary>
public class AudPlaybackControl : BaseAudPlaybackControl, IPlaybackControl {
    bool m_playing;

    public AudPlaybackControl(IHardware hardware, IntPtr hwnd) : this(hardware, hwnd, false) {
    }

    /// <summary>
    /// The exclusive flag chooses between the exclusive and shared WinMM API, as the REM output
    /// control does; the engine is built with it on activation.
    /// </summary>
    public AudPlaybackControl(IHardware hardware, IntPtr hwnd, bool exclusive) : base(hardware, hwnd) {
        m_audioApi = (exclusive ? CPixAudio.CPixAudioAPI.kAudioAPI_WinMMExclusive : CPixAudio.CPixAudioAPI.kAudioAPI_WinMM) |
                     CPixAudio.CPixAudioAPI.kAudioAPI_CPixAudioOnly;
        IsSignalSuspended = true;
    }

    protected override void SetOutputType(OutputType outputType) {
        OutputType output = outputType.Output();
        for(int i = 0; i < 2; i++) {
            Channels[i].OutputChannel = output == OutputType.Undefined ? null : new PlaybackOutput(output, i.ToEarside());
        }
    }

    public override bool IsPlaying => m_playing;

    bool IPlaybackControl.IsPlaying {
        get => m_playing;
        set {
            if(m_playing == value) {
                return;
            }

            m_playing = value;
            SuspendUpdate();
            // Suspending the signal clears what the channels present; starting again presents
            // the enabled sides.
            IsSignalSuspended = !value;
            if(value) {
                for(int i = 0; i < 2; i++) {
                    Channels[i].IsSignalPresented = EnableOutput.Includes(i);
                }
            }

            ResumeUpdate(true);
        }
    }

    /// <summary>
    /// One side of the playback output. Playback levels are device levels, so no transducer
    /// correction applies.
    /// </summary>
    sealed class PlaybackOutput : IOutputChannel {
        public PlaybackOutput(OutputType outputType, Earside earside) {
            OutputType = outputType;
            Earside = earside;
        }

        public Earside Earside { get; }

        public OutputType OutputType { get; }

        public ITransducer Transducer => null;

        public object Clone() => new PlaybackOutput(OutputType, Earside);

        public bool Equals(IOutputChannel other) => other != null && other.OutputType == OutputType && other.Earside == Earside && other.Transducer == null;

        public override bool Equals(object obj) => Equals(obj as IOutputChannel);

        public override int GetHashCode() => (int)OutputType ^ (int)Earside;
    }
}
