/*
 * Experience levels; Undefined is zero and Invalid is minus one.
 */
namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
  public enum HearingAidExperience
  {
    Undefined,
    Experienced,
    NewUser,
    Invalid = -1,
  }
}
