using Common.Interfaces.Enums;

namespace Common.Interfaces.Targets
{
    /// <summary>
    /// Extension methods for the <seealso cref="FittingCurveType"/> enums
    /// </summary>
    public static class FittingCurveTypeExtensions
    {
        /// <summary>
        /// Checks if the fitting curve types represents a spl curve ie IsSpl is true
        /// </summary>
        /// <param name="type">The curve type to check</param>
        /// <returns>True if the fitting curve type represents a spl curve, otherwise false.</returns>
        public static bool IsSpl(this FittingCurveType type)
        {
            // PeakSpl and LtasSpl are both SPL and speech curves, so callers that test IsSpl first
            // will also catch speech curves.
            return type == FittingCurveType.REARSpl || type == FittingCurveType.PeakSpl || type == FittingCurveType.LtasSpl;
        }

        /// <summary>
        /// Checks if gain fitting curve
        /// </summary>
        /// <param name="type">Is the type a gain fitting curve</param>
        /// <returns></returns>
        public static bool IsGain(this FittingCurveType type)
        {
            // REAREqSpl is not counted here even though TestId.REAG produces it.
            return type == FittingCurveType.REAG;
        }

        /// <summary>
        /// Checks if the fitting curve type represents measured real ear insertion gain (REIG) curve.
        /// </summary>
        /// <param name="type">The curve type to check</param>
        /// <returns>A boolean.  True if <paramref name="type"/> represents the measured REIG curve.  False otherwise</returns>
        public static bool IsREIG(this FittingCurveType type)
        {
            return type == FittingCurveType.REIG;
        }

        /// <summary>
        /// Checks if the fitting curve type represents a coupler curve.
        /// </summary>
        /// <param name="type">The curve type to check</param>
        /// <returns>A boolean.  True if <paramref name="type"/> represents a coupler curve.  False otherwise</returns>
        public static bool IsCoupler(this FittingCurveType type)
        {
            return type == FittingCurveType.CouplerGain || type == FittingCurveType.CouplerSpl;
        }

        /// <summary>
        /// Checks if the fitting curve types represents a speech curve.
        /// </summary>
        /// <param name="type">The curve type to check</param>
        /// <returns>True if the fitting curve type represents a speech map curve, otherwise false.</returns>
        public static bool IsSpeech(this FittingCurveType type)
        {
            // Same set as IsSpeechOGram; changing one without the other makes them disagree.
            return (type == FittingCurveType.PeakSpl || type == FittingCurveType.LtasSpl);
        }

        /// <summary>
        /// Gets if the curve is an auditory curve i.e. a yellow curve on the screen
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsAud(this FittingCurveType type)
        {
            return type == FittingCurveType.AcInSpl || type == FittingCurveType.UclInSpl;
        }

        /// <summary>
        /// Checks if the fitting curve types represents a predicted curve.
        /// </summary>
        /// <param name="type">The curve type to check</param>
        /// <returns>True if the fitting curve type represents a predicted curve, otherwise false.</returns>
        public static bool IsPredicted(this FittingCurveType type)
        {
            return type == FittingCurveType.PredictedRecd || type == FittingCurveType.PredictedReug;
        }

        /// <summary>
        /// Retrieves the fitting curve type that are created when the testid has been completed.
        /// </summary>
        /// <param name="testId">Test ID</param>
        /// <returns>List of associated fitting curve types.</returns>
        public static System.Collections.Generic.IList<FittingCurveType> ToFittingCurveTypes(this TestId testId)
        {
            // Returns a new list on each call, so callers may change it. Any other test id gives
            // null, not an empty list, so callers must check.
            switch (testId)
            {
                case TestId.REIG:
                    return new System.Collections.Generic.List<FittingCurveType> { FittingCurveType.REIG };
                case TestId.REAR:
                case TestId.LiveSpeechMap:
                    // REAR and live speech map produce the same three curves.
                    return new System.Collections.Generic.List<FittingCurveType> { FittingCurveType.PeakSpl, FittingCurveType.LtasSpl, FittingCurveType.REARSpl };
                case TestId.REAG:
                    return new System.Collections.Generic.List<FittingCurveType> { FittingCurveType.REAG, FittingCurveType.REAREqSpl };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Check if the TestId is fitting REIG
        /// </summary>
        /// <param name="testId">Test ID</param>
        public static bool IsFittingREIG(this TestId testId)
        {
            return testId == TestId.REIG;
        }

        /// <summary>
        /// Check if the TestId is fitting REAR
        /// </summary>
        /// <param name="testId">Test ID</param>
        public static bool IsFittingREAR(this TestId testId)
        {
            // REAG counts as a REAR fitting, so REAG tests pass both this check and any
            // REAG-specific one.
            return testId == TestId.REAR || testId == TestId.REAG;
        }

        /// <summary>
        /// Check if the TestId is fitting LSM
        /// </summary>
        /// <param name="testId">Test ID</param>
        public static bool IsFittingLSM(this TestId testId)
        {
            return testId == TestId.LiveSpeechMap;
        }

        /// <summary>
        /// Check if the TestId is fitting Coupler
        /// </summary>
        /// <param name="testId">Test ID</param>
        public static bool IsFittingCoupler(this TestId testId)
        {
            // Only the two HIT coupler tests count as coupler fittings.
            return testId == TestId.HitFitting || testId == TestId.HitMPO;
        }

        /// <summary>
        /// Checks if the fitting curve types represents a SPeech-OGram.
        /// </summary>
        /// <param name="type">The curve type to check</param>
        /// <returns>True if the fitting curve type represents a SPeech-OGram, otherwise false.</returns>
        public static bool IsSpeechOGram(this FittingCurveType type)
        {
            // Same set as IsSpeech.
            return type == FittingCurveType.PeakSpl || type == FittingCurveType.LtasSpl;
        }
    }
}
