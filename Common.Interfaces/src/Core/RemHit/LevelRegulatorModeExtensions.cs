/*
 * Sorts level regulator modes into active and passive groups. IsActive excludes only Undefined and
 * Inactive, so the passive modes also count as active.
 */
namespace Common.Interfaces.Core.RemHit
{
  public static class LevelRegulatorModeExtensions
  {
    public static bool IsActive (this LevelRegulatorMode mode)
    {
      return mode != LevelRegulatorMode.Undefined && mode != LevelRegulatorMode.Inactive;
    }

    public static bool IsPassive(this LevelRegulatorMode mode)
    {
      return mode == LevelRegulatorMode.Passive || mode == LevelRegulatorMode.Idle || mode == LevelRegulatorMode.Measure;
    }
  }
}
