/*
 * HIT signal types, most of which take SignalType's numbers so that a cast to or from SignalType
 * keeps the same signal.
 */
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Core.Hit
{
    [ParentEnum(typeof(SignalType))]
    public enum HitSignalType
    {
        Undefined = 0,
        Tone = SignalType.Tone,
        BbnWhite = SignalType.BbnWhite,
        BbnPink = SignalType.BbnPink,
        BbnAnsi = SignalType.BbnAnsi,
        BbnByrne = SignalType.BbnByrne,

        PrnWhite = SignalType.PrnWhite,
        PrnPink = SignalType.PrnPink,
        PrnAnsi = SignalType.PrnAnsi,
        PrnByrne = SignalType.PrnByrne,

        Chirp = SignalType.Chirp,
        Ists = SignalType.Ists,
        Icra = SignalType.Icra,
        /// <summary>
        /// MscTone, WaveFile1, WaveFile2, PulsedPinkNoise, HiddenSpeechICRA and HiddenTone use
        /// numbers of their own, 163 to 168, rather than SignalType members.
        /// </summary>
        MscTone = 163,
        WhiteNoise = SignalType.WhiteNoise,
        PinkNoise = SignalType.PinkNoise,
        SpeechILTASS = SignalType.SpeechILTASS,
        WaveFile1 = 164,
        WaveFile2 = 165,
        RefMic = SignalType.RefMic,
        StationaryNoise = SignalType.StationaryNoise,
        PulsedPinkNoise = 166,
        HiddenWhiteNoise = SignalType.HiddenWhiteNoise,
        HiddenPinkNoise = SignalType.HiddenPinkNoise,
        HiddenSpeechILTASS = SignalType.HiddenSpeechILTASS,
        HiddenSpeechICRA = 167,
        HiddenTone = 168,
        ToneSweep = SignalType.ToneSweep
    }
}
