using Seldavex.MvvmTools.Converters;
using System.Linq;

namespace Common.Interfaces.Enums
{
  public static class TestIdExtensions
  {
    public static bool IsIn(this TestId testId, params TestId[] testIds)
    {
      return testIds.Contains(testId);
    }

    public static string ToLocalString(this TestId testId, string adaptation = null)
    {
      return EnumLocalizationConverter.Convert(testId, adaptation);
    }

    public static string ToShortString(this TestId testId)
    {
      return testId.ToLocalString("short");
    }

    /// <summary>
    /// Unlisted tests whose name starts with "Vng" map to VNG by a case-sensitive ordinal prefix
    /// check; anything else is Undefined.
    /// </summary>
    public static ModuleId ToModuleId(this TestId testId)
    {
      switch (testId)
      {
        case TestId.AudAcoustic:
        case TestId.AudThreshold:
        case TestId.AudMcl:
        case TestId.AudUcl:
        case TestId.AudThresholdSatr:
        case TestId.AudThresholdSinTest:
        case TestId.AudSpeech:
        case TestId.AudSpeechInNoise:
        case TestId.AudCrp:
        case TestId.AudTft:
        case TestId.AudMaskingLevel: return ModuleId.Aud;
        case TestId.RemG:
        case TestId.RemR: 
        case TestId.RemExG:
        case TestId.RemExR:
        case TestId.RemPtrG:
        case TestId.RemPtrR: return ModuleId.Rem;
        case TestId.REUG:
        case TestId.REIG:
        case TestId.REAG:
        case TestId.REOG:
        case TestId.REUR:
        case TestId.REAR:
        case TestId.REOR: return ModuleId.Lsm;
        case TestId.Hit: return ModuleId.Hit;
        case TestId.Ida:
        case TestId.Imp1:
        case TestId.Imp2mm_G:
        case TestId.Imp2mm_R:
        case TestId.Imp50daPa_G:
        case TestId.Imp50daPa_R:
        case TestId.Imp200daPa_G:
        case TestId.Imp200daPa_R:
        case TestId.ImpMiddleEarManometry_G:
        case TestId.ImpMiddleEarManometry_R:
        case TestId.ImpPhase1Ear_G:
        case TestId.ImpPhase1Ear_R:
        case TestId.ImpPhase2Ear_G:
        case TestId.ImpPhase2Ear_R: return ModuleId.Imp;
        case TestId.Tinnitus: return ModuleId.Tinnitus;
        case TestId.Vroa: return ModuleId.VROA;
        case TestId.VideoOtoscopy: return ModuleId.Vo;
        case TestId.Hls: return ModuleId.HlsMha;
      }

      // Renaming a VNG TestId member away from the "Vng" prefix would silently move it to
      // Undefined.
      if (testId.ToString().IndexOf("Vng", 0) == 0) return ModuleId.VNG;

      return ModuleId.Undefined;
    }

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

    /// <summary>
    /// True for both Rem and Lsm tests, since Lsm runs on the Rem hardware.
    /// </summary>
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
    /// Gain tests REUG, REAG and REOG share the data set of their response test. REIG has no
    /// response twin and keeps its own.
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
