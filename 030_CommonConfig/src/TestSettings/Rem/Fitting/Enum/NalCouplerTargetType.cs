namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
  /// <summary>
  /// Undefined leads as the default zero value.
  /// </summary>
  public enum NalCouplerTargetType
  {
    Undefined,
    REIR,
    REAR,
    Adult,
    HighPlusFat,
    Real_Ear_target,
    Invalid = -1,
  }
}
