/*
 * Maps a hit curve type onto a probe point type and a fitting curve type, and tells whether the
 * curve holds gain values.
 */
using Common.Interfaces.Core.Common;
using Common.Interfaces.Targets;
using Common.ElvaNia.Module.HitHelpers;

namespace Common.ElvaNia.Module.ViewModels.Hit
{
    public static class HitCurveTypeExtensions
    {
        public static bool IsGain(this HitCurveType type)
        {
            // Measured gain and the EqSpl curve count as gain; every other type returns false.
            return type == HitCurveType.Gain || type == HitCurveType.EqSpl;
        }

        public static ProbePoint.Type ProbePointType(this HitCurveType type)
        {
            switch (type)
            {
                case HitCurveType.Output:
                case HitCurveType.Spl:
                case HitCurveType.Io:
                case HitCurveType.Current:
                    // Output, Spl, Io and Current are all probed at the output.
                    return Interfaces.Core.Common.ProbePoint.Type.Output;

                case HitCurveType.Gain:
                case HitCurveType.EqSpl:
                    return Interfaces.Core.Common.ProbePoint.Type.InGain;

                default:
                    // Only Undefined and Input reach this branch.
                    return Interfaces.Core.Common.ProbePoint.Type.Input;              
            }  
        }

        public static FittingCurveType FittingCurveType(this HitCurveType type)
        {
            switch (type)
            {
                case HitCurveType.Spl:
                    return Interfaces.Targets.FittingCurveType.Output;

                case HitCurveType.Gain:
                case HitCurveType.EqSpl:
                    return Interfaces.Targets.FittingCurveType.Gain;

                default:
                    // Output, Io, Current, Input and Undefined all map to Input here. Only Spl
                    // maps to the Output fitting curve, unlike ProbePointType, which sends Output,
                    // Io and Current to the output as well.
                    return Interfaces.Targets.FittingCurveType.Input;
            }   
        }
    }
}
