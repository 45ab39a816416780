/*
 * Sorts signal types into overlapping families: tone, noise, broadband, speech-like, generated,
 * file, media, external and custom. It also maps a signal to an input channel and to the signal
 * whose calibration it uses. Most tests go through IsIn, a linear search of a params array, and
 * many build on others; IsBroadband, for example, combines IsNoise, IsSpeechlike and the two
 * custom ranges. The sets overlap: Chirp is noise, Bbn and generated, and Microphone is
 * speech-like, silent and mono all at once.
 */
using System.Linq;

namespace Common.Interfaces.Enums
{
  public static class SignalTypeExtensions
  {
    /// <summary>
    /// With no values listed, this returns false.
    /// </summary>
    public static bool IsIn(this SignalType signal, params SignalType[] signals)
    {
      return signals.Contains(signal);
    }

    public static bool CanPlay(this SignalType signal)
    {
      return !IsIn(signal, SignalType.Microphone, SignalType.Undefined);
    }

    /// <summary>
    /// Microphone and Undefined are silent and not playable. Silent itself is silent but still
    /// passes CanPlay.
    /// </summary>
    public static bool IsSilent(this SignalType signal)
    {
      return IsIn(signal, SignalType.Silent, SignalType.Microphone, SignalType.Undefined);
    }

    /// <summary>
    /// Only the microphone is mono, so every other signal, Undefined included, counts as stereo.
    /// </summary>
    public static bool IsMono(this SignalType signal)
    {
      return signal.IsMicrophone();
    }

    public static bool IsStereo(this SignalType signal)
    {
      return !signal.IsMono();
    }

    public static bool IsTone(this SignalType signal)
    {
      return IsIn(signal, SignalType.Tone, SignalType.Warble, SignalType.PedN);
    }

    /// <summary>
    /// This is the IsTone set plus the two narrowband signals.
    /// </summary>
    public static bool IsFrequencyDependent(this SignalType signal)
    {
      return signal == SignalType.Tone || signal == SignalType.Warble || signal == SignalType.PedN || signal == SignalType.Narrowband || signal == SignalType.NarrowbandMasking;
    }

    public static bool IsMultiTone(this SignalType signal)
    {
      return signal == SignalType.Tinnitus;
    }

    public static bool HighTransients(this SignalType type)
    {
      return type.IsFrequencyDependent() || type.IsMultiTone();
    }

    public static bool IsNarrowband(this SignalType signal)
    {
      return signal == SignalType.Narrowband || signal == SignalType.NarrowbandMasking;
    }

    public static bool IsNoise(this SignalType signal)
    {
      return IsIn(signal, SignalType.WhiteNoise, SignalType.SpeechNoise, SignalType.PinkNoise,
                                       SignalType.BbnWhite, SignalType.BbnPink, SignalType.BbnAnsi, SignalType.BbnByrne,
                                       SignalType.PrnWhite, SignalType.PrnPink, SignalType.PrnAnsi, SignalType.PrnByrne,
                                       SignalType.Chirp);
    }

    /// <summary>
    /// BbnByrne is listed under IsPrn, not here. Chirp and the three plain noises do count as Bbn.
    /// </summary>
    public static bool IsBbn(this SignalType signal)
    {
      return IsIn(signal, SignalType.WhiteNoise, SignalType.SpeechNoise, SignalType.PinkNoise,SignalType.BbnWhite, SignalType.BbnPink, SignalType.BbnAnsi,SignalType.Chirp);
    }

    public static bool IsPrn(this SignalType signal)
    {
      return IsIn(signal, SignalType.BbnByrne, SignalType.PrnWhite, SignalType.PrnPink, SignalType.PrnAnsi, SignalType.PrnByrne);
    }

    public static bool IsBroadband(this SignalType signal)
    {
      return signal.IsNoise() || signal.IsSpeechlike()  || signal.IsCustomNoise()  || signal.IsCustomSpeech() ;
    }
    public static bool IsSpeechlike(this SignalType signal)
    {
      return IsIn(signal, SignalType.Speech, SignalType.Microphone, SignalType.Wave, SignalType.Cd, SignalType.Ists, SignalType.Icra)  || IsCustomSpeech(signal);
    }

    public static bool IsSpeech(this SignalType signal)
    {
      return signal == SignalType.Speech;
    }

    public static bool IsMicrophone(this SignalType signal)
    {
      return signal == SignalType.Microphone;
    }

    public static bool IsMic(this SignalType signal)
    {
      return IsMicrophone(signal);
    }

    public static bool IsAux(this SignalType signal)
    {
      return signal == SignalType.Aux;
    }

    /// <summary>
    /// Everything except the microphone counts as coming from the PC, including Aux, Cd and
    /// External.
    /// </summary>
    public static bool ComesFromPc(this SignalType signal)
    {
      return !IsMicrophone(signal);
    }

    /// <summary>
    /// Covers the noises, tones and narrowband signals. Speech, the file signals and the microphone
    /// are not included.
    /// </summary>
    public static bool IsGenerated(this SignalType signal)
    {
      return IsNoise(signal)
          || IsTone(signal)
          || IsIn(signal, SignalType.Narrowband, SignalType.NarrowbandMasking, SignalType.Chirp);
    }

    public static bool IsPlayerFile(this SignalType signal)
    {
      return IsIn(signal, SignalType.Wave);
    }

    /// <summary>
    /// Wave is the only file type that IsPlayerFile also accepts. IstsMpo is a file here but is not
    /// speech-like.
    /// </summary>
    public static bool IsFile(this SignalType signal)
    {
      return IsIn(signal, SignalType.Icra, SignalType.Ists, SignalType.IstsMpo,SignalType.Wave);
    }

    public static bool IsCd(this SignalType signal)
    {
      return signal == SignalType.Cd;
    }

    /// <summary>
    /// Cd counts as media but not as a file.
    /// </summary>
    public static bool IsMedia(this SignalType signal)
    {
      return IsFile(signal) || IsCd(signal);
    }

    /// <summary>
    /// This is the media signals plus Aux and the plain External value.
    /// </summary>
    public static bool IsExternal(this SignalType signal)
    {
      return IsFile(signal) || IsCd(signal) || IsAux(signal)
          || IsIn(signal, SignalType.External);
    }

    /// <summary>
    /// Depends on CustomNoise1 through CustomNoiseLast being contiguous in the enum; a value placed
    /// inside that range would count too.
    /// </summary>
    public static bool IsCustomNoise(this SignalType signal)
    {
      return signal >= SignalType.CustomNoise1 && signal <= SignalType.CustomNoiseLast;
    }

    /// <summary>
    /// Depends on CustomSpeech1 through CustomSpeechLast being contiguous in the enum.
    /// </summary>
    public static bool IsCustomSpeech(this SignalType signal)
    {
      return signal >= SignalType.CustomSpeech1 && signal <= SignalType.CustomSpeechLast;
    }

    public static bool IsCustom(this SignalType signal)
    {
      return signal.IsCustomNoise() || signal.IsCustomSpeech();
    }

    /// <summary>
    /// channelIndex 0 selects the first input and any other index selects the second; for example,
    /// Microphone with index 1 gives Mic2. Every signal not named here, including Silent and the
    /// tones, goes to Usb1 or Usb2.
    /// </summary>
    public static InputType ToInputType(this SignalType signal, int channelIndex = 0)
    {
      switch (signal)
      {
        case SignalType.Undefined: return InputType.Undefined;
        case SignalType.Microphone: return channelIndex == 0 ? InputType.Mic1 : InputType.Mic2;
        case SignalType.ToneGenerator1: return InputType.ToneGenerator1;
        case SignalType.ToneGenerator2: return InputType.ToneGenerator2;
        default: return channelIndex == 0 ? InputType.Usb1 : InputType.Usb2;
      }
    }

    /// <summary>
    /// Maps a signal to the signal whose calibration it shares. Custom noise uses speech noise,
    /// custom speech uses Tone, and the microphone uses Speech.
    /// </summary>
    public static SignalType ToCalibrationSignal(this SignalType signal)
    {
      switch (signal)
      {
        case SignalType.Microphone: return SignalType.Speech;
        case SignalType.SpeechNoise:
        case SignalType.CustomNoise1:
        case SignalType.CustomNoise2:
        case SignalType.CustomNoise3:
        case SignalType.CustomNoise4:
        case SignalType.CustomNoise5:
        case SignalType.CustomNoise6:
        case SignalType.CustomNoise7:
        case SignalType.CustomNoise8:
        case SignalType.CustomNoise9:
        case SignalType.CustomNoise10: return SignalType.SpeechNoise;
        // Warble and PedN also share the Tone calibration.
        case SignalType.Warble:
        case SignalType.PedN:
        case SignalType.CustomSpeech1:
        case SignalType.CustomSpeech:
        case SignalType.CustomSpeech3:
        case SignalType.CustomSpeech4:
        case SignalType.CustomSpeech5:
        case SignalType.CustomSpeech6:
        case SignalType.CustomSpeech7:
        case SignalType.CustomSpeech8:
        case SignalType.CustomSpeech9:
        case SignalType.CustomSpeech10: return SignalType.Tone;
        // The masking variant shares Narrowband's calibration, and every unlisted signal
        // calibrates as itself.
        case SignalType.Narrowband:
        case SignalType.NarrowbandMasking: return SignalType.Narrowband;
        default: return signal;
      }
    }
  }
}
