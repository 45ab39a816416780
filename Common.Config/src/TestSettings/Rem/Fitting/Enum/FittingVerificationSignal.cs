/*
 * Verification signal kinds, numbered from zero in declaration order, Undefined first.
 */
namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
  public enum FittingVerificationSignal
  {
    Undefined,
    Speech,
    Puretone,
    SpeechNoise,
    Tone,
    Warble,
    Patient,
    MaleSpeech,
    SpeechTheeCorrection,
  }
}
