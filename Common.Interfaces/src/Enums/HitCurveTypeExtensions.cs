using Common.Interfaces.Core.Common;
using Common.Interfaces.Targets;

namespace Common.Interfaces.Enums
{

    /// <summary>
    /// Extension methods for the <seealso cref="HitCurveType"/> enums
    /// </summary>
    public static class HitCurveTypeExtensions
    {
        /// <summary>
        /// Checks if the type is a gain mode
        /// </summary>
        /// <param name="type">The type to check</param>
        /// <returns>True if it's a gain mode, otherwise false</returns>
        public static bool IsGain(this HitCurveType type)
        {
            // EqSpl counts as gain here and maps to gain in both conversions below.
            return type == HitCurveType.Gain || type == HitCurveType.EqSpl;
        }

        /// <summary>
        /// Convert to probe point type
        /// </summary>
        /// <param name="type">The type to convert</param>
        /// <returns>The probe point type corresponding for the given output type</returns>
        public static ProbePoint.Type ProbePointType(this HitCurveType type)
        {
            // Io and Current map to Output like Spl and Output; any other value falls back to
            // Input.
            switch (type)
            {
                case HitCurveType.Spl:
                case HitCurveType.Output:
                    return ProbePoint.Type.Output;
                case HitCurveType.Gain:
                case HitCurveType.EqSpl:
                    return ProbePoint.Type.Gain;
                case HitCurveType.Io:
                case HitCurveType.Current:
                    return ProbePoint.Type.Output;
                default:
                    return ProbePoint.Type.Input;
            }
        }

        /// <summary>
        /// Convert to fitting curve type
        /// </summary>
        /// <param name="type">The type to convert</param>
        /// <returns>The fitting curve type corresponding for the given output type</returns>
        public static FittingCurveType FittingCurveType(this HitCurveType type)
        {
            // Only Spl, Gain and EqSpl have coupler curves; everything else gives Undefined.
            switch (type)
            {
                case HitCurveType.Spl:
                    return Targets.FittingCurveType.CouplerSpl;
                case HitCurveType.Gain:
                case HitCurveType.EqSpl:
                    return Targets.FittingCurveType.CouplerGain;
                default:
                    return Targets.FittingCurveType.Undefined;
            }
        }
    }
}
