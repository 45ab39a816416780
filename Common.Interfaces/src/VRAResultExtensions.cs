using Common.Interfaces.Enums;

/// <summary>
/// Helpers that map VRA responses to and from AudStatus and decide which responses score or
/// overwrite earlier ones.
/// </summary>
public static class VRAResultExtensions
{
    /// <summary>
    /// Checks if the given VRAResult is a valid response VRAResult.
    /// </summary>
    /// <param name="vraResult">VRAResult to check</param>
    /// <returns>True if the given VRAResult is a valid response VRAResult</returns>
    public static bool CanScore(this VRAResult vraResult)
    {
        // Only Response and NoResponse count toward a score; Conditioning, Uncertain and Undefined
        // never do.
        return vraResult == VRAResult.Response || vraResult == VRAResult.NoResponse;
    }

    /// <summary>
    /// Checks if the given vravresult replaces the last vraresult.
    /// </summary>
    /// <param name="vraResult">VRAResult to check</param>
    /// <param name="lastVraResult">Last VRAResult</param>
    /// <returns>True if the given VRAResult replaces the last vravresult</returns>
    public static bool CanReplace(this VRAResult vraResult, VRAResult lastVraResult)
    {
        // Conditioning may overwrite an earlier Conditioning or Response, and Uncertain may
        // overwrite a Response or NoResponse; every other pair keeps the last result.
        return (vraResult == VRAResult.Conditioning && (lastVraResult == VRAResult.Conditioning || lastVraResult == VRAResult.Response))
            || (vraResult == VRAResult.Uncertain && (lastVraResult == VRAResult.Response || lastVraResult == VRAResult.NoResponse));
    }

    /// <summary>
    /// Converts a VRAResult to the corresponding AudStatus.
    /// </summary>
    /// <param name="vraResult">VRAResult to convert</param>
    /// <returns>AudStatus that corresponds to the give VRAResult</returns>
    public static AudStatus ToAudStatus(this VRAResult vraResult)
    {
        // Every status other than Response or NoResponse becomes Undefined, so a Conditioning or
        // Uncertain result is lost here.
        switch (vraResult)
        {
            case VRAResult.Response:
                return AudStatus.Heard;
            case VRAResult.NoResponse:
                return AudStatus.NoResponse;
            default:
                return AudStatus.Undefined;
        }
    }

    /// <summary>
    /// Converts the AudStatus to a VRAResult
    /// </summary>
    /// <param name="audStatus">AudStatus to convert</param>
    /// <returns>VRAResult that corresponds to the given AudStatus</returns>
    public static VRAResult ToVRAResult(this AudStatus audStatus)
    {
        switch (audStatus)
        {
            case AudStatus.Undefined:
                return VRAResult.Undefined;
            case AudStatus.Heard:
                return VRAResult.Response;
            case AudStatus.NoResponse:
                return VRAResult.NoResponse;
            // NotHeard and NoResponse both become NoResponse, so converting back from VRAResult
            // cannot recover NotHeard.
            case AudStatus.NotHeard:
                return VRAResult.NoResponse;
            // CouldNotTest and any unlisted status fall through to Uncertain, not Undefined.
            case AudStatus.CouldNotTest:
            default:
                return VRAResult.Uncertain;
        }
    }

}
