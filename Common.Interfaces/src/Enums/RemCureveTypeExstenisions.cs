/*
 * Maps REM and LSM curve types onto fitting curve types and classifies or normalizes REM curve
 * types; every method is a pure switch over enum values, with no shared state.
 */
using Common.Interfaces.Targets;

namespace Common.Interfaces.Enums
{
    public static class RemCureveTypeExstenisions
    {
        /// <summary>
        /// The test id gates each mapping: Output, Spl, Gain and EqSpl map only under REAR,
        /// GainDiff only under REIG; any other pair, e.g. Gain with REIG, yields Undefined.
        /// </summary>
        public static FittingCurveType ToFittingCurveType(this RemCurveType remCurveType, TestId testId) {

            switch (remCurveType) {
            // Output falls through to the Spl case and so shares its REAR check and its REARSpl
            // result.
            case RemCurveType.Output:
            case RemCurveType.Spl:
                if (testId == TestId.REAR ) {
                    return FittingCurveType.REARSpl;
                }
                break;
            case RemCurveType.Gain:
                if (testId == TestId.REAR) {
                    return FittingCurveType.REAG;
                }
                break;
            case RemCurveType.EqSpl:
                if (testId == TestId.REAR) {
                    return FittingCurveType.REAREqSpl;
                }
                break;
            case RemCurveType.GainDiff:
                if (testId == TestId.REIG) {
                    return FittingCurveType.REIG;
                }
                break;
            }

            return FittingCurveType.Undefined;
        }

        /// <summary>
        /// Peaks and FallingPeaks both map to PeakSpl; every type besides those and Ltas gives
        /// Undefined.
        /// </summary>
        public static FittingCurveType ToFittingCurveType(this LsmCurveType lsmCurveType) {
            switch (lsmCurveType) {
            case LsmCurveType.Peaks:
            case LsmCurveType.FallingPeaks:
                return FittingCurveType.PeakSpl;
            case LsmCurveType.Ltas:
                return FittingCurveType.LtasSpl;
            default:
                return FittingCurveType.Undefined;

            }
        }

        /// <summary>
        /// Broader than IsGain: EqSpl also counts as gain-like here.
        /// </summary>
        public static bool IsLikeGain(this RemCurveType type) {
            switch (type) {
            case RemCurveType.Gain:
            case RemCurveType.GainDiff:
            case RemCurveType.EqSpl:
                return true;
            }

            return false;
        }

        public static bool IsGain(this RemCurveType type) {
            switch (type) {
            case RemCurveType.Gain:
            case RemCurveType.GainDiff:
                return true;
            }

            return false;
        }

        /// <summary>
        /// Collapses Output, Input and Spl to Spl and keeps EqSpl; every other value, Gain and
        /// GainDiff included, becomes Gain.
        /// </summary>
        public static RemCurveType ToREUG(this RemCurveType type) {
            switch (type) {
            case RemCurveType.Output:
            case RemCurveType.Input:
            case RemCurveType.Spl:
                return RemCurveType.Spl;
            case RemCurveType.EqSpl:
                return RemCurveType.EqSpl;
            default:
                return RemCurveType.Gain;
            }
        }
    }
}
