// Declaration-only stand-in for native C++ types of the device layer, not rebuilt: the decompiled
// C++/CLI parts point at these types; they carry the names, nested types and members the managed code
// uses, and no behaviour.

// The media file reader of the audio engine, as the players of ToolsClrPlayers drive it.
public unsafe partial struct CPixMediaFileProducer
{
    public static CPixMediaFileProducer* Create(char* fileName, int fileType, bool loop, System.IntPtr positionCallback, System.IntPtr isPlayingCallback) => throw new System.NotSupportedException();
    public static void Delete(CPixMediaFileProducer* producer) => throw new System.NotSupportedException();
    public static double GetLength(CPixMediaFileProducer* producer) => throw new System.NotSupportedException();
    public static void Seek(CPixMediaFileProducer* producer, double position) => throw new System.NotSupportedException();
    public static void Start(CPixMediaFileProducer* producer) => throw new System.NotSupportedException();
    public static void Stop(CPixMediaFileProducer* producer) => throw new System.NotSupportedException();
}
