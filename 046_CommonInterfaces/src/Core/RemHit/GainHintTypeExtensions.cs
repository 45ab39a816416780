using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.RemHit
{
  public static class GainHintTypeExtensions
  {
    /// <summary>
    /// Rem extended tests, speech in noise and TFT use normal gain; all other tests use low gain.
    /// </summary>
    public static GainHintType ToGainHint(this TestId testId)
    {
      switch (testId)
      {
        case TestId.RemExG:
        case TestId.RemExR:
        case TestId.AudSpeechInNoise:
        case TestId.AudTft:
          return GainHintType.Normal;
        default:
          return GainHintType.Low;
      }
    }
  }
}
