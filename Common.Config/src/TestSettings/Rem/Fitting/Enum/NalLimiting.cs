/*
 * Limiting modes; Undefined is zero, None is one, Invalid minus one.
 */
namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
  public enum NalLimiting
  {
    Undefined,
    None,
    WideBand,
    MultiChannel,
    SSPL90,
    Invalid = -1,
  }
}
