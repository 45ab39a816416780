// Declaration-only stand-in for native C++ types of the device layer, not rebuilt: the decompiled
// C++/CLI parts point at these types; they carry the names, nested types and members the managed code
// uses, and no behaviour.

// The audio engine as AudCore (the audiometer) drives it, beside the types of PixAudio.cs.

public unsafe partial struct CPixAudio
{
    public static void SetFormat(CPixAudio* audio, CPixAudioFormat* format) => throw new System.NotSupportedException();
}

public unsafe partial struct CPixAudioDevice
{
    // The device's driver id and hardware id strings and its class GUID, as the record holds them.
    public ATL.ac cDID;
    public ATL.ac cHID;
    public _GUID Quid;
}

public unsafe partial struct CPixAudioDevices
{
    public static bool AreOutputLinesCapable(CPixAudioDevice* device) => throw new System.NotSupportedException();
}

public unsafe partial struct CPixAudioProducer
{
    public enum AudioType { Undefined, Sound }
    public static AudioType GetAudioType(CPixAudioProducer* producer) => throw new System.NotSupportedException();
}

public unsafe partial struct CPixFilteredProducer
{
    public static void SetInputProducer(CPixFilteredProducer* producer, CPixAudioProducer* source, int channel) => throw new System.NotSupportedException();
    public static void SetFilterEnabled(CPixFilteredProducer* producer, CPixAudioFilter* filter, bool _enable) => throw new System.NotSupportedException();
    public void SetSource(CPixAudioProducer* source) => throw new System.NotSupportedException();
    public void Buffer() => throw new System.NotSupportedException();
    public void SetFilter(CPixAudioFilter* filter, bool owner) => throw new System.NotSupportedException();
}

public unsafe partial struct CPixGainFilter
{
    public static bool IsEnabled(CPixGainFilter* filter) => throw new System.NotSupportedException();
}

public unsafe partial struct CPixPulseFilter
{
    public static void LoadParameters(CPixPulseFilter* filter, int onTime, int offTime) => throw new System.NotSupportedException();
    public static int GetChannels(CPixPulseFilter* filter) => throw new System.NotSupportedException();
    public static void* GetPulseEvent(CPixPulseFilter* filter) => throw new System.NotSupportedException();
}

public unsafe partial struct CPixSoundProducer
{
    // The engine's sound types; their values are those of the suite's SignalType.
    public enum CSoundType { }
    public static void SetWarble(CPixSoundProducer* producer, int frequency, int deviationPercent) => throw new System.NotSupportedException();
}

public unsafe struct CPixEvent
{
    public static int ResetEvent(void* handle) => throw new System.NotSupportedException();
    public static uint WaitForSingleObject(void* handle, uint milliseconds) => throw new System.NotSupportedException();
}

public unsafe partial struct _GUID
{
    public uint Data1;
    public ushort Data2;
    public ushort Data3;
    public fixed byte Data4[8];
}

public unsafe struct CBiQuadIIR { }
public unsafe struct CPixNullProducer { }
public unsafe struct CTinnitusMux { }
public unsafe struct CPixRMSFilter { }
public unsafe struct CPixLoopbackProducerWASAPI { }
public unsafe struct CLevelPoint { }
public unsafe struct tWAVEFORMATEX { }
public unsafe struct CAudioException
{
    public unsafe struct CErrorEvent { }
}

namespace std
{
    // vector<> and other template instances under the decompiler's short names; a vector is three
    // pointers (first, last, end of storage).
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 12)]
    public unsafe struct aj { }
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 12)]
    public unsafe struct ak { }
    public unsafe struct al { }
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 12)]
    public unsafe struct bf { }
    public unsafe struct bg { }
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 12)]
    public unsafe struct bh { }
    public unsafe struct bk { }
}

namespace ATL
{
    // CString instances under the decompiler's short names
    public unsafe struct ab { }
    public unsafe struct ac { }
}
