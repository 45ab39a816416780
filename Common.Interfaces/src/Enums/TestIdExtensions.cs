/*
 * Classifies test ids by the module that ToModuleId reports for them. It also maps the G-type REM
 * tests to the data set of their R counterpart.
 */
using Seldavex.MvvmTools.Converters;
using System.Linq;

namespace Common.Interfaces.Enums
{
  public static class TestIdExtensions
  {
    public static bool IsAud(this TestId testId)
    {
      return testId.ToModuleId() == ModuleId.Aud;
    }

    public static bool IsRem(this TestId testId)
    {
      return testId.ToModuleId() == ModuleId.Rem;
    }

    public static bool IsLsm(this TestId testId)
    {
      return testId.ToModuleId() == ModuleId.Lsm;
    }

    public static bool IsRemLsm(this TestId testId)
    {
      var module = testId.ToModuleId();
      return module == ModuleId.Rem || module == ModuleId.Lsm;
    }

    public static bool IsHit(this TestId testId)
    {
      return testId.ToModuleId() == ModuleId.Hit;
    }

    /// <summary>
    /// Unlike BaseRemTestId, this also maps REOG to REOR. REIG and all other ids return unchanged.
    /// </summary>
    public static TestId ToDataSetId(this TestId testId)
    {
      switch (testId)
      {
        case TestId.REUG: return TestId.REUR;
        case TestId.REAG: return TestId.REAR;
        case TestId.REOG: return TestId.REOR;
        default: return testId;
      }
    }
  }
}
