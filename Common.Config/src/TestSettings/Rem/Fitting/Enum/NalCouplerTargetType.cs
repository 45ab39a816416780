/*
 * Coupler target kinds; Undefined is zero, Invalid is minus one.
 */
namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
  public enum NalCouplerTargetType
  {
    Undefined,
    REIR,
    REAR,
    Adult,
    Invalid = -1,
  }
}
