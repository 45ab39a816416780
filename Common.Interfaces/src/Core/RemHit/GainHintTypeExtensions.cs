using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.RemHit
{
  public static class GainHintTypeExtensions
  {
    /// <summary>
    /// Speech in noise (QuickSin) uses normal gain; all other tests use low gain.
    /// </summary>
    public static GainHintType ToGainHint(this TestId testId)
    {
      switch (testId)
      {
        case TestId.QuickSin:
          return GainHintType.Normal;
        default:
          return GainHintType.Low;
      }
    }
  }
}
