/*
 * Groups AudStatus values. IsValid accepts Heard and BetterThan, and IsLikeValid also accepts
 * Undefined. IsTested excludes only DidNotTest and CouldNotTest, so NoResponse and NotHeard are
 * invalid yet tested and usable for fitting.
 */
namespace Common.Interfaces.Enums
{
  public static class StatusExtensions
  {
    public static bool IsValid(this AudStatus status)
    {
      return status == AudStatus.Heard || status == AudStatus.BetterThan;
    }

    public static bool IsLikeValid(this AudStatus status)
    {
      return status == AudStatus.Heard || status == AudStatus.Undefined || status == AudStatus.BetterThan;
    }

    /// <summary>
    /// Undefined is neither valid nor invalid, but it counts as like-valid and as tested.
    /// </summary>
    public static bool IsInvalid(this AudStatus status)
    {
      return status == AudStatus.NoResponse || status == AudStatus.DidNotTest || status == AudStatus.CouldNotTest || status == AudStatus.NotHeard;
    }

    public static bool NoResponse(this AudStatus status)
    {
      return status == AudStatus.NoResponse || status == AudStatus.NotHeard;
    }

    public static bool IsTested(this AudStatus status)
    {
      return status != AudStatus.DidNotTest && status != AudStatus.CouldNotTest;
    }

    /// <summary>
    /// Returns the same result as IsTested.
    /// </summary>
    public static bool CanUseForFitting(this AudStatus status)
    {
      return IsTested(status);
    }
  }

}
