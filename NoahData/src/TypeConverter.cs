/*
 * Converts between the application's enums and transducer objects and the string codes stored in
 * measurement XML, in both directions. The writers (ToXml, ToXmlHit, ToXmlRem, ToMeasurementId and
 * the like) map each value to a fixed code, and several values often share one code, so a write
 * followed by a read can lose detail. Most readers are extension methods on XElement that treat a
 * null element as missing and fall back to an Undefined or None member. Transducer reading takes
 * the transducer name and the signal-output element, then resolves them through the transducer
 * manager fetched from the service provider. The only shared state is a set of read-only lookup
 * tables, and numbers are formatted with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Common.Data.Tinnitus;
using Common.Interfaces.Core;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Services;
using NoahData.XSD.Tinnitus;
using RemOutputType = Common.Interfaces.Enums.RemOutputType;
using SignalType = Common.Interfaces.Enums.SignalType;

namespace NoahData
{
  public static class TypeConverter
  {
    /// <summary>
    /// Any member other than the three handled ones, such as an undefined value, yields null rather
    /// than throwing.
    /// </summary>
    public static TinnitusMatchSucess_Type? ToTinnitusMatchSuccess(this TinnitusMatchingSuccess value)
    {
      switch (value)
      {
        case TinnitusMatchingSuccess.Complete: return TinnitusMatchSucess_Type.Complete;
        case TinnitusMatchingSuccess.Partial: return TinnitusMatchSucess_Type.Partial;
        case TinnitusMatchingSuccess.NoResponse: return TinnitusMatchSucess_Type.NoResponse;
      }
      return null;
    }

    /// <summary>
    /// Transducer names that are valid in every format. When an Id matches one case-insensitively,
    /// the name is written with this table's spelling.
    /// </summary>
    private static readonly string[] NoahTransducers500 = new[] {
      "TDH39",
      "HDA200",
      "EARTONE3A",
      "DT48",
      "TDH49",
      "B71",
      "B72",
      "Beoton",
      "Holmberg"
    };

    /// <summary>
    /// Transducer names that are written as themselves only when the format is 502. In other
    /// formats these Ids fall through to the switch in ToXml(ITransducer, int?).
    /// </summary>
    private static readonly string[] NoahTransducers502 = new[] {
      "EARTONE5A",
      "Eartone3A-ABR",
      "TDH50",
      "IP30",
      "DD45",
      "B81",
      "DD65",
      "HDA280",
      "Holmco_PD81",
      "Holmco_PD95"
    };

    /// <summary>
    /// Two different fallback words are in use, and each converter picks one of them. Readers
    /// compare against the same constant their writer emits, so swapping the two breaks round
    /// trips.
    /// </summary>
    private const string s_Undefined = "Undefined";
    private const string s_Unknown = "Unknown";

    /// <summary>
    /// NotMeasurable and NoResponse both become "NoResponse". ToStatusAud therefore reads a saved
    /// NotMeasurable back as NoResponse.
    /// </summary>
    public static string ToXml(this AudStatus status)
    {
      switch (status)
      {
        case AudStatus.Undefined: return s_Unknown;
        case AudStatus.Normal: return "Normal";
        case AudStatus.NotMeasurable: return "NoResponse";
        case AudStatus.NoResponse: return "NoResponse";
        case AudStatus.DidNotTest: return "DidNotTest";
        case AudStatus.CouldNotTest: return "CouldNotTest";
        case AudStatus.AlwaysResponse: return "AlwaysResponse";
        default: throw new ArgumentOutOfRangeException(nameof(status), status, null);
      }
    }

    /// <summary>
    /// The result joins the transducer family with the ear. For example, AC with Inserts on the
    /// right ear gives "InsertPhoneRight", while the same transducer with ignoreSubType gives
    /// "AirConductorRight". A null transducer, or an ear outside Left/Right/Both, falls through to
    /// "Unknown". An unhandled Type throws.
    /// </summary>
    public static string ToXml(this ITransducer transducer, Earside earside, bool ignoreSubType = false)
    {
      if (transducer == null)
        return s_Unknown;

      switch (transducer.Type)
      {
        case TransducerType.Undefined: return s_Unknown;

        case TransducerType.AC:
          if (!ignoreSubType && transducer.SubType == TransducerSubType.Inserts)
          {
            switch (earside)
            {
              case Earside.Left: return "InsertPhoneLeft";
              case Earside.Right: return "InsertPhoneRight";
              case Earside.Both: return "InsertPhoneBinaural";
            }
          }
          else
          {
            switch (earside)
            {
              case Earside.Left: return "AirConductorLeft";
              case Earside.Right: return "AirConductorRight";
              case Earside.Both: return "AirConductorBinaural";
            }
          }
          // Reached only when earside is none of Left, Right or Both.
          break;

        case TransducerType.BC:
          switch (earside)
          {
            case Earside.Left: return "BoneConductorLeft";
            case Earside.Right: return "BoneConductorRight";
            case Earside.Both: return "BoneConductorBinaural";
          }
          break;

        case TransducerType.FF:
          switch (earside)
          {
            case Earside.Left: return "FreeFieldLeft";
            case Earside.Right: return "FreeFieldRight";
            case Earside.Both: return "FreeFieldBinaural";
          }
          break;

        default: throw new ArgumentOutOfRangeException(nameof(transducer), transducer, null);
      }
      return s_Unknown;
    }

    /// <summary>
    /// Every hidden variant shares the code of its visible counterpart, so ToSignalHit cannot tell
    /// them apart. ICRA and ILTASS both become "SpeechNoise".
    /// </summary>
    public static string ToXmlHit(this HitSignalType signal)
    {
      switch (signal)
      {
        case HitSignalType.Undefined: return s_Undefined;
        case HitSignalType.Tone: return "Tone";
        case HitSignalType.WhiteNoise: return "WhiteNoise";
        case HitSignalType.PinkNoise: return "PinkNoise";
        case HitSignalType.SpeechILTASS: return "SpeechNoise";
        case HitSignalType.Icra: return "SpeechNoise";

        case HitSignalType.HiddenWhiteNoise: return "WhiteNoise";
        case HitSignalType.HiddenPinkNoise: return "PinkNoise";
        case HitSignalType.HiddenSpeechILTASS: return "SpeechNoise";
        case HitSignalType.HiddenSpeechICRA: return "SpeechNoise";
        case HitSignalType.HiddenTone: return "Tone";
        // Both wave files share "User2". ToSignalHit reads that code back as WaveFile1 only.
        case HitSignalType.WaveFile1: 
        case HitSignalType.WaveFile2: return "User2";
      }
      // Any numeric value of 32 or more that no case names is written as "User3". Unnamed values
      // below 32 throw.
      if ((int)signal >= 32)
        return "User3";
      throw new ArgumentOutOfRangeException(nameof(signal), signal, null);
    }

    /// <summary>
    /// Unlike ToXmlHit, this never throws: unlisted values give "Unknown". Narrowband and
    /// NarrowbandMasking share one code, and ToSignalAud splits them again by its isMasking
    /// argument.
    /// </summary>
    public static string ToXml(this SignalType signal)
    {
      switch (signal)
      {
        case SignalType.Undefined: return s_Unknown;
        case SignalType.NoSignalApplied: return "NoSignalApplied";
        case SignalType.Tone: return "PureTone";
        case SignalType.Warble: return "Warble";
        case SignalType.Narrowband:
        case SignalType.NarrowbandMasking: return "NarrowBandNoise";
        case SignalType.Microphone: return "Microphone";

        case SignalType.AuxiliarySignalLevelMatch:
        case SignalType.AuxiliarySignalTinnitusMatching:
        case SignalType.Aux: return "AuxiliarySignal";

        case SignalType.WhiteNoise: return "WhiteNoise";
        case SignalType.PinkNoise: return "PinkNoise";
        case SignalType.SpeechNoise: return "SpeechNoise";
        case SignalType.SpeechILTASS: return "SpeechNoise";
        case SignalType.HiddenWhiteNoise: return "WhiteNoise";
        case SignalType.HiddenPinkNoise: return "PinkNoise";
        case SignalType.HiddenSpeechNoise: return "SpeechNoise";
        case SignalType.HiddenSpeechILTASS: return "SpeechNoise";
        case SignalType.ToneSweep: return "User1";
        case SignalType.Ists: return "User2";
        case SignalType.Icra: return "User2";
        case SignalType.SSpeech: return "PureTone";
        case SignalType.MidnoiseQs: return "PureTone";
      }
      // The two ranges together cover 32 to 51. Any other unnamed value reaches the "Unknown"
      // return.
      if ((int)signal >= 32 && (int)signal <= 41)
        return "User3";
      if ((int)signal >= 42 && (int)signal <= 51)
        return "User3";
      return s_Unknown;
    }

    /// <summary>
    /// Apart from None, the enum member's own name is written. ToWordListType parses that same name
    /// back.
    /// </summary>
    public static string ToXml(this WordListType value)
    {
      if (value == WordListType.None)
        return s_Unknown;

      return value.ToString();
    }

    /// <summary>
    /// Enum.TryParse here is case-sensitive and also accepts numeric text. For example, "3" parses
    /// even when no member has that value.
    /// </summary>
    public static WordListType ToWordListType(this XElement element)
    {
      if (element == null)
        return WordListType.None;

      if (element.Value == s_Unknown || element.Value == "NoAuxiliaryParameter")
        return WordListType.None;

      if (Enum.TryParse(element.Value, out WordListType type))
        return type;

      return WordListType.None;
    }

    /// <summary>
    /// Lookup order: the all-format table first, then the 502 table when format is 502, then the
    /// case-sensitive switch. For example, Id "HDA280" gives "HDA280" under 502 and "User2"
    /// otherwise. Id "DD65v2A" gives "DD65" under 502 and "User1" otherwise. A null Id matches
    /// neither table and falls to the default "User1".
    /// </summary>
    public static string ToXml(this ITransducer transducer, int? format)
    {
      var result = NoahTransducers500.FirstOrDefault(s => s.Equals(transducer.Id, StringComparison.InvariantCultureIgnoreCase));
      if (!string.IsNullOrEmpty(result))
        return result;

      if (format == 502)
      {
        result = NoahTransducers502.FirstOrDefault(s => s.Equals(transducer.Id, StringComparison.InvariantCultureIgnoreCase));
        if (!string.IsNullOrEmpty(result))
          return result;
      }

      switch (transducer.Id)
      {
        case s_Unknown:
        case "": return s_Unknown;
        // BC71 has no entry in either table, so it is renamed to the matching XML name.
        // FindTransducerByNoahId maps "B71" back to "BC71".
        case "BC71": return "B71";
        case "BC81":
          {
            if (format != 502)
              return "B71";
            return "B81";
          }
        case "DD65v2A":
          {
            if (format != 502)
              return "User1";
            return "DD65";
          }
        case "HDA280":
        case "HDA300":
          return "User2";

        default:
          return "User1";
      }
    }


    /// <summary>
    /// Unlisted tests, for example InputOutput, give "Undefined" instead of throwing. ToElmentName
    /// behaves differently.
    /// </summary>
    public static string ToMeasurementId(this TestId testId)
    {
      switch (testId)
      {
        case TestId.Undefined: return s_Undefined;
        case TestId.ToneAudiometry: return "Audiometry";
        case TestId.REUR: return "UnaidedResponse";

        case TestId.REOR: return "OccludedResponse";
        case TestId.InsertedResponseCompensated: return "InsertionResponseCompensated";
        case TestId.REAR: return "AidedResponse";
        case TestId.REOE: return "OcclusionEffect";
        case TestId.RECD: return "RealEarToCouplerDifference";

        // User1 keeps its own measurement id, yet ToElmentName gives it the same element name as
        // REAR.
        case TestId.User1: return "User1";

        case TestId.Ospl90: return "XSPL90";
        case TestId.FullOnGain: return "FullOnGain"; 
        case TestId.FrequencyResponse: return "FrequencyResponse";
        case TestId.BatteryCurrent: return "BatteryCurrent";
        case TestId.HarmonicDistortion: return "IntermodulationDistortion";
        case TestId.EquivalentInputNoise: return "EquivalentInputNoise";
        case TestId.AttackRelease: return "AttackRecovery";
        case TestId.InductionCoil: return "InductionCoil";
        default: return s_Undefined;

      }
    }

    /// <summary>
    /// Gives the XML element name for a test. Undefined, ToneAudiometry and any other unlisted test
    /// throw ArgumentOutOfRangeException, so callers must pass only the listed tests.
    /// </summary>
    public static string ToElmentName(this TestId testId)
    {
      switch (testId)
      {
        case TestId.REUR: return "RealEarUnaidedResponse";
        case TestId.REOR: return "RealEarOccludedResponse";
        case TestId.REAR:
        case TestId.User1: return "RealEarAidedResponse";
        case TestId.InsertedResponseCompensated: return "RealEarInsertionResponse";
        case TestId.REOE: return "OcclusionMeasurement";
        case TestId.RECD: return "RealEarCoupler";

        case TestId.Ospl90: return "SaturationResponse";
        case TestId.FullOnGain: return "FullOnGain";
        case TestId.FrequencyResponse: return "FrequencyResponse";
        case TestId.BatteryCurrent: return "BatteryMeasurement";
        case TestId.HarmonicDistortion: return "SecondThirdHarmonicDistortion";
        case TestId.EquivalentInputNoise: return "EquivalentInputNoiseMeasurement";
        case TestId.AttackRelease: return "AttackRecoverCurve";
        case TestId.InputOutput: return "InputOutput";
        case TestId.InductionCoil: return "InductionCoil";
        default: throw new ArgumentOutOfRangeException(nameof(testId), testId, null);
      }
    }

    /// <summary>
    /// This is the real-ear variant of signal writing, with its own code set ("Tone" rather than
    /// "PureTone"). Warble and ToneSweep are written as "Tone", and ToSignalRem reads "Tone" back
    /// as plain Tone only.
    /// </summary>
    public static string ToXmlRem(this SignalType signal)
    {
      switch (signal)
      {
        case SignalType.Undefined: return s_Undefined;
        case SignalType.Tone:
        case SignalType.Warble:
        case SignalType.ToneSweep: return "Tone";
        case SignalType.WhiteNoise: 
        case SignalType.HiddenWhiteNoise: return "WhiteNoise";
        case SignalType.PinkNoise:
        case SignalType.HiddenPinkNoise: return "PinkNoise";
        case SignalType.SpeechNoise:
        case SignalType.HiddenSpeechNoise: return "SpeechNoise";
        case SignalType.SpeechILTASS:
        case SignalType.HiddenSpeechILTASS: return "SpeechNoise";


        case SignalType.Ists: return "User1";
        case SignalType.IstsMpo: return "User1";

        case SignalType.Icra: return "User2";

        // ToSignalRem reads "Undefined" back as Microphone. A missing signal element, by contrast,
        // reads as Undefined.
        case SignalType.NoSignalApplied:
        case SignalType.Microphone: return s_Undefined;

        case SignalType.AuxiliarySignalLevelMatch:
        case SignalType.Aux: return "User3";

      }
      // This covers 32 to 51 as one span. Any other value not listed has no Noah name and is
      // written as undefined, as the microphone is.
      if ((int)signal >= 32 && (int)signal <= 41 || (int)signal >= 42 && (int)signal <= 51)
        return "User3";

      return s_Undefined;
    }

    /// <summary>
    /// Each named output round-trips through ToOutputRem. For example, Speakers is written as
    /// "FreeField", and "FreeField" is read back as Speakers.
    /// </summary>
    public static string ToXml(this RemOutputType output)
    {
      switch (output)
      {
        case RemOutputType.Speakers: return "FreeField";

        case RemOutputType.Box: return "InternalBox";

        case RemOutputType.InternalBoxCoil: return "InternalBoxCoil";

        case RemOutputType.AirConduction: return "AirConduction";

        default: return s_Undefined;
      }
    }

    /// <summary>
    /// HIT output codes reuse the box names. ToOutputHit maps "InternalBox" back to FF and
    /// "InternalBoxCoil" back to SpeechMap.
    /// </summary>
    public static string ToXml(this HitOutputType output)
    {
      switch (output)
      {
        case HitOutputType.FF: return "InternalBox";

        case HitOutputType.SpeechMap: return "InternalBoxCoil";

        default: return s_Undefined;
      }
    }

    /// <summary>
    /// A value equal to -32767 becomes null and any other value is passed through. The double and
    /// decimal overloads compare against the same number.
    /// </summary>
    public static int? CheckDefault(this int value) => value != -32767 ? value : (int?)null;
    public static double? CheckDefault(this double value) => value != -32767d ? value : (double?)null;
    public static decimal? CheckDefault(this decimal value) => value != -32767m ? value : (decimal?)null;

    public static T Convert<T>(this XElement element, T defaultValue = default)
    {
      try
      {
        // A missing element or empty text returns defaultValue without any parsing.
        if (string.IsNullOrEmpty(element?.Value))
          return defaultValue;

        var type = typeof(T);
        if (type == typeof(int))
          return (T)(object)(int)XmlConvert.ToDouble(element.Value);

        if (type == typeof(int?))
          return (T)(object)XmlConvert.ToInt32(element.Value);

        if (type == typeof(double) || type == typeof(double?))
          return (T)(object)XmlConvert.ToDouble(element.Value);
      }
      catch (Exception e)
      {
        ErrorLogger.LogWithTime("Error", e.ToString());
        SuiteProps.ErrorMessageBox(e.Message + "\n" + element.Value);
      }


      return default;
    }

    /// <summary>
    /// Only narrow-band noise depends on isMasking: masking or stimulus. The other noise codes give
    /// the same signal either way. All three User codes collapse to User1.
    /// </summary>
    public static SignalType ToSignalAud(this XElement element, bool isMasking = false)
    {
      if (element == null)
        return SignalType.Undefined;

      switch (element.Value)
      {
        case "PureTone": return SignalType.Tone;
        case "Warble": return SignalType.Warble;
        // The reverse of ToXml(SignalType), which writes both narrow-band members as
        // "NarrowBandNoise".
        case "NarrowBandNoise": return isMasking ? SignalType.NarrowbandMasking : SignalType.Narrowband;
        case "SpeechNoise": return SignalType.SpeechNoise;
        case "WhiteNoise": return SignalType.WhiteNoise;

        case "Microphone": return SignalType.Microphone;
        // Every auxiliary signal variant is written as "AuxiliarySignal", so reading it back
        // always gives plain Aux.
        case "AuxiliarySignal": return SignalType.Aux;

        case "PinkNoise": return SignalType.PinkNoise;

        case "User1":
        case "User2":
        case "User3":
          return SignalType.User1;
      }

      return SignalType.Undefined;
    }

    /// <summary>
    /// True only for the exact text "PulsedPresentation". A missing element counts as not pulsed.
    /// </summary>
    public static bool ToIsPulsed(this XElement element) => element != null && element.Value == "PulsedPresentation";

    /// <summary>
    /// Matching is case-sensitive. Text such as "hl" or "dB" yields Undefined, and so does a
    /// missing element.
    /// </summary>
    public static AudioMode ToAudioMode(this XElement element)
    {
      if (element == null)
        return AudioMode.Undefined;

      switch (element.Value)
      {
        case "HL": return AudioMode.HL;
        case "SPL": return AudioMode.SPL;
      }
      return AudioMode.Undefined;
    }

    /// <summary>
    /// Several microphone-like codes collapse to Microphone, and every listed ICRA variant
    /// collapses to Icra. The specific ICRA name is not kept.
    /// </summary>
    public static SignalType ToSignalRem(this XElement element)
    {
      if (element == null)
        return SignalType.Undefined;

      switch (element.Value)
      {
        // The literal text "Undefined" is the code ToXmlRem writes for Microphone and
        // NoSignalApplied. A null element, handled above, stays Undefined.
        case s_Undefined: return SignalType.Microphone;
        case "Tone": return SignalType.Tone;
        case "Warble": return SignalType.Warble;
        case "NarrNoise": return SignalType.Narrowband;
        case "WhiteNoise": return SignalType.WhiteNoise;
        case "PinkNoise": return SignalType.PinkNoise;
        case "SpeechNoise": return SignalType.SpeechNoise;
        case "SpeechNoiseILTASS": return SignalType.SpeechILTASS;
        case "ISTS": return SignalType.Ists;
        case "ISTS-MPO": return SignalType.IstsMpo;
        case "OwnVoice": return SignalType.Microphone;
        case "Patient": return SignalType.Microphone;

        case "IcraUrgnmn":
        case "IcraUrgnml":
        case "IcraUrgnmr":
        case "Icra3bsmnfn":
        case "Icra3bsmnmn":
        case "Icra6pbl":
        case "Icra6pbn":
        case "Icra6pbr":
        case "Icra2pb1f1mn":
          return SignalType.Icra;
      }
      return SignalType.Undefined;
    }

    /// <summary>
    /// Warble, narrow-band noise and two-tone all read back as Tone, so those distinctions are lost
    /// for HIT data.
    /// </summary>
    public static HitSignalType ToSignalHit(this XElement element)
    {
      if (element == null)
        return HitSignalType.Undefined;

      switch (element.Value)
      {
        case s_Undefined: return HitSignalType.Undefined;

        case "Tone": return HitSignalType.Tone;
        case "Warble": return HitSignalType.Tone;
        case "WhiteNoise": return HitSignalType.WhiteNoise;
        case "PinkNoise": return HitSignalType.PinkNoise;
        case "SpeechNoise": return HitSignalType.SpeechILTASS;
        // ToXmlHit writes both WaveFile1 and WaveFile2 as "User2", and this reads back the first.
        case "User2": return HitSignalType.WaveFile1;

        case "NarrNoise":
        case "TwoTone":
          return HitSignalType.Tone;
      }
      return HitSignalType.Undefined;
    }

    /// <summary>
    /// Accepts short, external and internal spellings of each output. For example, "ExternalBox"
    /// and "InternalBox" both become Box.
    /// </summary>
    public static RemOutputType ToOutputRem(this XElement element)
    {
      if (element == null)
        return RemOutputType.Undefined;

      switch (element.Value)
      {
        case "ExternalBox":
        case "InternalBox":
          return RemOutputType.Box;

        case "Speaker":
        case "FF":
        case "FreeField":
          return RemOutputType.Speakers;

        case "ExternalBoxCoil":
        case "InductionCoil":
        case "InternalBoxCoil":
        case "FreeFieldInductionCoil":
          return RemOutputType.InternalBoxCoil;

        case "AC":
        case "AirConduction":
          return RemOutputType.AirConduction;
      }
      return RemOutputType.Undefined;
    }

    /// <summary>
    /// Only internal-box and coil codes are recognised. "FreeField" and "Speaker" give Undefined
    /// here, unlike in ToOutputRem.
    /// </summary>
    public static HitOutputType ToOutputHit(this XElement element)
    {
      if (element == null)
        return HitOutputType.Undefined;

      switch (element.Value)
      {
        case "InternalBox":
          return HitOutputType.FF;

        case "ExternalBoxCoil":
        case "InductionCoil":
        case "InternalBoxCoil":
        case "FreeFieldInductionCoil":
          return HitOutputType.SpeechMap;
      }
      return HitOutputType.Undefined;
    }

    /// <summary>
    /// Only the family is kept; the ear is read separately by ToEarside. Insert phones map to the
    /// same AC1 output as headphones, while ToTransducerSubType keeps that difference.
    /// </summary>
    public static OutputType ToOutputAud(this XElement element)
    {
      if (element == null)
        return OutputType.Undefined;

      switch (element.Value)
      {
        case "AirConductorLeft":
        case "AirConductorRight":
        case "AirConductorBinaural":
        case "ACLeft":
        case "ACRight":
        case "ACBinaural":
          return OutputType.AC1;

        case "BoneConductorLeft":
        case "BCLeft":
        case "BCRight":
        case "BCBinaural":
        case "BoneConductorRight":
        case "BoneConductorBinaural":
          return OutputType.BC;

        case "FreeFieldBinaural":
        case "FFLeft":
        case "FFRight":
        case "FFBinaural":
        case "FreeFieldLeft":
        case "FreeFieldRight":
          return OutputType.FF;

        case "InsertPhoneRight":
        case "InsertPhoneLeft":
        case "InsertPhoneBinaural":
          return OutputType.AC1;
      }
      return OutputType.Undefined;
    }

    /// <summary>
    /// Only the long names are recognised. Short forms such as "ACLeft", which ToOutputAud accepts,
    /// give Undefined here.
    /// </summary>
    public static Earside ToEarside(this XElement element)
    {
      if (element == null)
        return Earside.Undefined;

      switch (element.Value)
      {
        case "AirConductorLeft":
        case "BoneConductorLeft":
        case "InsertPhoneLeft":
        case "FreeFieldLeft":
          return Earside.Left;

        case "FreeFieldRight":
        case "BoneConductorRight":
        case "AirConductorRight":
        case "InsertPhoneRight":
          return Earside.Right;

        case "AirConductorBinaural":
        case "BoneConductorBinaural":
        case "FreeFieldBinaural":
        case "InsertPhoneBinaural":
          return Earside.Both;
      }
      return Earside.Undefined;
    }

    /// <summary>
    /// The element's own name is used here, not its text. Tone and speech variants map to the same
    /// threshold kind.
    /// </summary>
    public static ThresholdType ToThresholdType(this XElement element)
    {
      if (element == null)
        return ThresholdType.Undefined;

      switch (element.Name.LocalName)
      {
        case "ToneThresholdAudiogram":
        case "SpeechDiscriminationAudiogram":
          return ThresholdType.Threshold;

        case "UncomfortableLevel":
        case "SpeechUncomfortableLevel":
          return ThresholdType.UCL;

        case "MostComfortableLevel":
        case "SpeechMostComfortableLevel":
          return ThresholdType.MCL;
      }
      return ThresholdType.Undefined;
    }

    /// <summary>
    /// The reverse of ToXml(AudStatus), except that "NotMeasurable" is read as CouldNotTest. The
    /// writer never emits that code.
    /// </summary>
    public static AudStatus ToStatusAud(this XElement element)
    {
      if (element == null)
        return AudStatus.Undefined;

      switch (element.Value)
      {
        case s_Unknown: return AudStatus.Undefined;
        case "Normal": return AudStatus.Normal;
        case "AlwaysResponse": return AudStatus.AlwaysResponse;
        case "NoResponse": return AudStatus.NoResponse;
        case "NotMeasurable": return AudStatus.CouldNotTest;
        case "DidNotTest": return AudStatus.DidNotTest;
        case "CouldNotTest": return AudStatus.CouldNotTest;
      }
      return AudStatus.Undefined;
    }

    /// <summary>
    /// Resolves a transducer from the manager in stages. An empty name returns the first transducer
    /// with matching type and subtype, which may be null because nothing is created on that path.
    /// Otherwise the search is by name, then by the alias fallbacks, and only then is a new
    /// transducer created.
    /// </summary>
    private static ITransducer FindTransducerByNoahId(string noahName, TransducerType type, TransducerSubType subType)
    {
      ITransducerManager manager = SeldavexServiceProvider.Resolve<IAudCore>().TransducerManager;

      if (string.IsNullOrEmpty(noahName))
      {
        return manager.Transducers.FirstOrDefault(n => n.Type == type && n.SubType == subType);
      }

      var result = manager.FindTransducer(noahName);
      if (result == null)
      {
        switch (noahName)
        {
          // Reverses the renaming in ToXml(ITransducer, int?). B71 and B72 both resolve to the
          // BC71 entry when no transducer carries the XML name itself.
          case "B71":
          case "B72":
            result = manager.FindTransducer("BC71");
            break;
          case "B81":
            result = manager.FindTransducer("BC81");
            break;
        }
      }

      if (result != null)
        return result;

      // The new transducer is named after its subtype for inserts and after its type otherwise. An
      // Undefined type is created as AC, so the result always has a concrete family.
      var shortName = SuiteProps.ResourceEnumString(subType == TransducerSubType.Inserts ? (object)subType : type, true);
      return manager.CreateTransducer(shortName, type == TransducerType.Undefined ? TransducerType.AC : type, subType, TransducerFlags.None);
    }

    /// <summary>
    /// isMasking switches both child lookups to the masking elements. For example, a
    /// StimulusSignalOutput of "InsertPhoneLeft" gives AC with Inserts, and a
    /// StimulusTransducerType of "B72" is then resolved through the BC71 fallback.
    /// </summary>
    public static ITransducer ToTransducer(this XElement element, bool isMasking = false)
    {
      var transducerType = element.NoahAudElement(isMasking ? "MaskingTransducerType" : "StimulusTransducerType");
      var signalOutput = element.NoahAudElement(isMasking ? "MaskingSignalOutput" : "StimulusSignalOutput");
      var type = signalOutput.ToTransducerType();
      var subType = signalOutput.ToTransducerSubType();

      return FindTransducerByNoahId(transducerType?.Value, type, subType);
    }

    /// <summary>
    /// Null-safe through the conditional access: a null element yields Undefined.
    /// </summary>
    public static TransducerType ToTransducerType(this XElement element)
    {
      switch (element?.Value)
      {
        case "AirConductorBinaural":
        case "InsertPhoneRight":
        case "AirConductorRight":
        case "AirConductorLeft":
        case "InsertPhoneLeft":
        case "InsertPhoneBinaural":
          return TransducerType.AC;

        case "BoneConductorLeft":
        case "BoneConductorRight":
        case "BoneConductorBinaural":
          return TransducerType.BC;

        case "FreeFieldLeft":
        case "FreeFieldRight":
        case "FreeFieldBinaural":
          return TransducerType.FF;
      }
      return TransducerType.Undefined;
    }

    /// <summary>
    /// Only air conduction carries a subtype. Bone and free-field outputs give Undefined, which
    /// FindTransducerByNoahId then uses as the subtype to match.
    /// </summary>
    public static TransducerSubType ToTransducerSubType(this XElement element)
    {
      switch (element?.Value)
      {
        case "AirConductorLeft":
        case "AirConductorRight":
        case "AirConductorBinaural":
          return TransducerSubType.Earphone;

        case "InsertPhoneLeft":
        case "InsertPhoneRight":
        case "InsertPhoneBinaural":
          return TransducerSubType.Inserts;
      }
      return TransducerSubType.Undefined;
    }

    /// <summary>
    /// A missing element means unaided. Any text other than "UnAided" or "Unknown" counts as aided,
    /// including empty text.
    /// </summary>
    public static bool ToAided(this XElement element) => element != null && element.Value != "UnAided" && element.Value != s_Unknown;

    /// <summary>
    /// Only 3, 6, 12 and 24 bands per octave have names. Any other count, for example 1, gives
    /// "Undefined".
    /// </summary>
    public static string ToNoahBandPerOctave(this int bandsPerOctave)
    {
      switch (bandsPerOctave)
      {
        default: return s_Undefined;
        case 3: return "OneThirdOctave";
        case 6: return "OneSixthOctave";
        case 12: return "OneTwelfthOctave";
        case 24: return "OneTwentyFourthOctave";
      }
    }

    /// <summary>
    /// None and any unlisted value are written as "PureTone". The other outputs equal the enum
    /// member names, which is what lets ToImpSignalType parse them back.
    /// </summary>
    public static string ToXml(this ImpSignalType type)
    {
      switch (type)
      {
        case ImpSignalType.None:
        case ImpSignalType.PureTone: return "PureTone";
        case ImpSignalType.MultiTone: return "MultiTone";
        case ImpSignalType.NarrowBandNoise: return "NarrowBandNoise";
        case ImpSignalType.LowPassNoise: return "LowPassNoise";
        case ImpSignalType.HighPassNoise: return "HighPassNoise";
        default: return "PureTone";
      }
    }

    /// <summary>
    /// None and any unlisted value are written as "Ipsilateral", so they read back as Ipsi.
    /// </summary>
    public static string ToXml(this ImpOutputType type)
    {
      switch (type)
      {
        case ImpOutputType.Ipsi: return "Ipsilateral";
        case ImpOutputType.Contra: return "Contralateral";
        default: return "Ipsilateral";
      }
    }

      /// <summary>
      /// All three B variants collapse to "B" and read back as plain B. Unlisted values return null
      /// rather than a fallback code.
      /// </summary>
      public static string ToXml(this TympResultType type)
    {
      switch (type)
      {
        case TympResultType.A: return "A";
        case TympResultType.Ad: return "AD";
        case TympResultType.As: return "AS";
        case TympResultType.B:
        case TympResultType.Bd:
        case TympResultType.Bs:
          return "B";
        case TympResultType.C: return "C";
        case TympResultType.D: return "D";
        case TympResultType.E: return "E";
        default: return null;
      }
    }

    /// <summary>
    /// Enum.TryParse here is case-sensitive, and unparsable text gives None. A missing element also
    /// gives None, although the writer never emits a code for None.
    /// </summary>
    public static ImpSignalType ToImpSignalType(this XElement value)
    {
      if (value == null)
        return ImpSignalType.None;

      if (Enum.TryParse(value.Value, out ImpSignalType type))
        return type;

      return ImpSignalType.None;
    }

    /// <summary>
    /// Only the two full words are recognised; anything else, including a missing element, gives
    /// None.
    /// </summary>
    public static ImpOutputType ToImpOutputType(this XElement value)
    {
      if (value == null)
        return ImpOutputType.None;

      switch (value.Value)
      {
        case "Ipsilateral": return ImpOutputType.Ipsi;
        case "Contralateral": return ImpOutputType.Contra;
        default: return ImpOutputType.None;
      }
    }

    public static TympResultType ToImpTympResultType(this XElement value)
    {
      if (value == null)
        return TympResultType.Undefined;

      switch (value.Value)
      {
        case "A": return TympResultType.A;
        case "AD": return TympResultType.Ad;
        case "AS": return TympResultType.As;
        case "B": return TympResultType.B;
        case "C": return TympResultType.C;
        case "D": return TympResultType.D;
        case "E": return TympResultType.E;
        default: return TympResultType.Undefined;
      }
    }

    /// <summary>
    /// fractionDigits must lie between 0 and 15. A negative value throws in the string constructor,
    /// and Math.Round rejects values above 15. Midpoints round away from zero: 2.5 with 0 digits
    /// gives "3", and -1.25 with 1 digit gives "-1.3". The invariant culture always gives a dot
    /// separator.
    /// </summary>
    public static string DoubleToString(this double v, int fractionDigits = 1)
    {
      var format = fractionDigits != 0 ? "0." + new string('0', fractionDigits) : "0";
      v = Math.Round(v, fractionDigits, MidpointRounding.AwayFromZero);
      return v.ToString(format, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Prescription rules with a fixed XML code. This table drives both
    /// ToXml(FittingPrescriptionType) and ToFittingPrescriptionType.
    /// </summary>
    private static readonly Dictionary<FittingPrescriptionType, string> FittingRules = new Dictionary<FittingPrescriptionType, string>
    {
      {FittingPrescriptionType.Pogo1, "POGO"},
      {FittingPrescriptionType.Pogo2, "POGOII"},
      {FittingPrescriptionType.NalNl1, "NAL"},
      {FittingPrescriptionType.NALProf, "NALProf"},
      {FittingPrescriptionType.Dsl, "DSL"},
      {FittingPrescriptionType.Berger, "Berger"},
      {FittingPrescriptionType.HalfGain, "HalfGain"},
      {FittingPrescriptionType.ThirdGain, "ThirdGain"},
    };

    /// <summary>
    /// Rules not in the table are written as "User1". Their real identity can come back only
    /// through the ruleName argument of ToFittingPrescriptionType.
    /// </summary>
    public static string ToXml(this FittingPrescriptionType rule)
    {
      if (FittingRules.TryGetValue(rule, out var result))
        return result;

      return "User1";
    }


    /// <summary>
    /// First matches rule case-insensitively against the table codes. With no match, FirstOrDefault
    /// returns a default pair whose Value is null, which the next check detects. Then ruleName is
    /// parsed as an enum name, ignoring case. For example, ("nal", null) gives NalNl1, and
    /// ("User1", "dsl") gives Dsl.
    /// </summary>
    public static FittingPrescriptionType ToFittingPrescriptionType(this string rule, string ruleName)
    {
      var first = FittingRules.FirstOrDefault(p => p.Value.Equals(rule, StringComparison.InvariantCultureIgnoreCase));
      if (first.Value != null)
        return first.Key;

      if (!string.IsNullOrEmpty(ruleName) && Enum.TryParse(ruleName, true, out FittingPrescriptionType result))
        return result;

      return FittingPrescriptionType.Undefined;
    }

    public static string ToFractionString(this double v, int fractionDigits = 1) => DoubleToString(v, fractionDigits);
    /// <summary>
    /// A null input is formatted as zero, so with the default single digit it gives "0.0".
    /// </summary>
    public static string ToFractionString(this double? v, int fractionDigits = 1) => DoubleToString(v ?? 0L, fractionDigits);
    public static string ToFractionString(this int v, int fractionDigits = 1) => DoubleToString(v, fractionDigits);
    public static string ToFractionString(this int? v, int fractionDigits = 1) => DoubleToString(v ?? 0L, fractionDigits);

    

  }
}
