/*
 * Signal choice for channels; Unknown has the same value as Undefined, so the two compare equal,
 * and core signals with no table entry convert to it.
 */
namespace StudioAudiometerApi
{
    public enum SignalType
    {
        Undefined = 0,
        Tone = 1,
        Warble = 2,
        NarrowBand = 3,
        NarrowBandMasking = 4,
        PedN = 5,
        WhiteNoise = 6,
        PinkNoise = 7,
        SpeechNoise = 8,
        Microphone = 9,
        MediaFile = 10,
        Custom1 = 11,
        Custom2 = 12,
        Unknown = Undefined
    }
}
