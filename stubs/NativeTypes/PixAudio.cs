// Declaration-only stand-in for native C++ types of the device layer, not rebuilt: the decompiled
// C++/CLI parts point at these types; they carry the names, nested types and members the managed code
// uses, and no behaviour.

// Audio engine (CPix*) and its filters

public unsafe partial struct CPixAudio
{
    public enum CPixAudioAPI { kAudioAPI_WinMM = 1, kAudioAPI_WinMMExclusive = 2, kAudioAPI_CPixAudioOnly = 0x100 }
    public unsafe struct __CPixDeviceData { }
}
public unsafe struct CPixAudioAPI { }
public unsafe partial struct CPixAudioDevice { }
public unsafe partial struct CPixAudioDevices { }
public unsafe struct CPixAudioFilter { }
public unsafe struct CPixAudioFormat { }
public unsafe struct CPixAudioMixer { }
public unsafe struct CPixAudioMux { }
public unsafe partial struct CPixAudioProducer { }
public unsafe struct CPixAudioReader { }
public unsafe struct CPixCompressorFilter { }
public unsafe struct CPixConvertProducer { }
public unsafe struct CPixEqualizer
{
    public unsafe struct CEqPoint { }
    public unsafe struct CEqData { }
}
public unsafe struct CPixFFTFilter
{
    public enum TFillEmptyBins { LeaveEmpty, FillEmpty }
}
public unsafe struct CPixFFTProducer { }
public unsafe partial struct CPixFilteredProducer { }
public unsafe partial struct CPixGainFilter { }
public unsafe struct CPixInputProducer { }
public unsafe partial struct CPixMediaFileProducer { }
public unsafe struct CPixMixerLine { }
public unsafe struct CPixMultiFilter { }
public unsafe struct CPixProducerProxy { }
public unsafe partial struct CPixPulseFilter { }
public unsafe struct CPixSampleFilter { }
public unsafe partial struct CPixSoundProducer { }
public unsafe struct CRMSStreamFilter
{
    public unsafe struct CStreamData { }
}
public unsafe struct CIIRFilter { }
public unsafe struct CGainControlFilter { }
