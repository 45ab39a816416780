/*
 * Sorts REM test ids into a G group and an R group, and maps a G test to its R counterpart. Each
 * method is a plain switch or comparison on the enum and keeps no state.
 */
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Rem
{
  public static class RemTestIdExstensions
  {
    /// <summary>
    /// REIG, REOG and every other id come back unchanged.
    /// </summary>
    public static TestId BaseRemTestId(this TestId testId)
    {
      switch (testId)
      {
        case TestId.REUG:
          return TestId.REUR;
        case TestId.REAG:
          return TestId.REAR;
        default:
          return testId;
      }
    }

    public static bool IsRExG(this TestId testId)
    {
      return testId.IsIn(TestId.REUG, TestId.REIG, TestId.REAG, TestId.REOG);
    }

    public static bool IsRExR(this TestId testId)
    {
      return testId.IsIn(TestId.REUR, TestId.REAR, TestId.REOR);
    }

    public static bool RequireReur(this TestId testId)
    {
      return testId == TestId.REIG;
    }
  }
}
