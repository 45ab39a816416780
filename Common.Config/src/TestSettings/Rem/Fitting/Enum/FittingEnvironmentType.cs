/*
 * Fitting environment kinds; Unknown and Noisy alias existing values.
 */
namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
  public enum FittingEnvironmentType
  {
    Undefined,
    Quiet,
    Noise,
    Unknown = Undefined,
    Noisy = Noise,
  }
}
