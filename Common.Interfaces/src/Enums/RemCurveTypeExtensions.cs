using System;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Extension methods for RemCurveType enum
    /// </summary>
    public static class RemCurveTypeExtensions
    {
        /// <summary>
        /// Converts RemCurveType value to FittingCurveType value, based on RemCurveType and TestId
        /// </summary>
        /// <param name="remCurveType">Output, spl, equal spl, gain, etc.</param>
        /// <param name="testId">Test id</param>
        /// <returns>Output, REAR Spl, REAR EqSpl, REAR G, REIG (according to TestId), etc.</returns>
        public static FittingCurveType ToFittingCurveType(this RemCurveType remCurveType, TestId testId)
        {
            // Output and Spl map to the same REAR curve; every combination not listed, including
            // any test other than REAR or REIG, gives Undefined.
            switch (remCurveType)
            {
                case RemCurveType.Output:
                case RemCurveType.Spl:
                    if (testId == TestId.REAR)
                        return FittingCurveType.REARSpl;
                    break;
                case RemCurveType.Gain:
                    if (testId == TestId.REAR)
                        return FittingCurveType.REAG;
                    break;
                case RemCurveType.EqSpl:
                    if (testId == TestId.REAR)
                        return FittingCurveType.REAREqSpl;
                    break;
                // GainDiff maps only under REIG, and the other curve types map only under REAR.
                case RemCurveType.GainDiff:
                    if (testId == TestId.REIG)
                        return FittingCurveType.REIG;
                    break;
            }

            return FittingCurveType.Undefined;
        }

        /// <summary>
        /// Converts LsmCurveType value to FittingCurveType value
        /// </summary>
        /// <param name="lsmCurveType">Curve type</param>
        /// <returns>FittingCurveType regarding to the given LsmCurveType</returns>
        public static FittingCurveType ToFittingCurveType(this LsmCurveType lsmCurveType)
        {
            switch (lsmCurveType)
            {
                // Falling peaks are plotted on the same peak SPL curve as ordinary peaks.
                case LsmCurveType.Peaks:
                case LsmCurveType.FallingPeaks:
                    return FittingCurveType.PeakSpl;
                case LsmCurveType.Ltas:
                    return FittingCurveType.LtasSpl;
            }

            return FittingCurveType.Undefined;
        }

        /// <summary>
        /// Determines, whether a curve is a gain curve, an equal spl or a gain difference.
        /// </summary>
        /// <param name="type">Type of the curve</param>
        public static bool IsLikeGain(this RemCurveType type) => type == RemCurveType.Gain ||
                                                                 type == RemCurveType.EqSpl ||
                                                                 type == RemCurveType.GainDiff;

        /// <summary>
        /// Determines, whether a curve is a gain curve or a gain difference.
        /// </summary>
        /// <param name="type">Type of the curve</param>
        public static bool IsGain(this RemCurveType type) => type == RemCurveType.Gain || type == RemCurveType.GainDiff;

        /// <summary>
        /// Determines, whether a curve is an output curve, a spl curve or an equal spl.
        /// </summary>
        /// <param name="type">Type of the curve</param>
        public static bool IsLikeSpl(this RemCurveType type) => type == RemCurveType.Output ||
                                                                type == RemCurveType.Spl ||
                                                                type == RemCurveType.EqSpl;

        /// <summary>
        /// Determines, whether a curve is an output curve or a spl curve.
        /// </summary>
        /// <param name="type">Type of the curve</param>
        public static bool IsSpl(this RemCurveType type) => type == RemCurveType.Output || type == RemCurveType.Spl;

        /// <summary>
        /// Converts a curve type to a spl, an equal spl or a gain curve type.
        /// For directional behavior set.
        /// </summary>
        /// <param name="type">Type of the curve</param>
        public static RemCurveType ToREUG(this RemCurveType type)
        {
            // Input folds into Spl, and every type not listed, including GainDiff and Undefined,
            // falls back to Gain.
            switch (type)
            {
                case RemCurveType.Output:
                case RemCurveType.Input:
                case RemCurveType.Spl:
                    return RemCurveType.Spl;
                case RemCurveType.EqSpl:
                    return RemCurveType.EqSpl;
            }

            return RemCurveType.Gain;
        }

        /// <summary>
        /// The curve type the REM curve processor draws a test curve type as: responses (the
        /// SPL-o-gram) as the probe SPL, gains (the flat output) as the probe gain, and insertion
        /// gain as the aided gain less the unaided gain (the REUR given as base).
        /// </summary>
        public static RemCurveType ToDrawnCurveType(this RemCurveType curveType)
        {
            switch (curveType)
            {
                case RemCurveType.ReIg:
                case RemCurveType.GainDiff:
                    return RemCurveType.BaseRemtarget;
                case RemCurveType.GainFittingTarget:
                case RemCurveType.FlatOutput:
                case RemCurveType.Gain:
                    return RemCurveType.Gain;
                case RemCurveType.SplFittingTarget:
                case RemCurveType.Ogram:
                case RemCurveType.ReUr:
                case RemCurveType.ReAr:
                case RemCurveType.SplCanal:
                case RemCurveType.Spl:
                    return RemCurveType.Output;
                default:
                    return curveType;
            }
        }

        /// <summary>Converts the current type to text by localization.</summary>
        public static string ToText(this RemCurveType type)
        {
            // Output and Spl share the short "Spl" text; gain types give an empty string, not
            // null.
            if (type.IsSpl())
                return EnumLocalizationConverter.Convert(RemCurveType.Spl, "short");
            if (type == RemCurveType.EqSpl)
                return EnumLocalizationConverter.Convert(RemCurveType.EqSpl, "short");
            return string.Empty;
        }
    }
}
