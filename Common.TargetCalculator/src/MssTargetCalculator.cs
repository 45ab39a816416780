using System.Collections.Generic;
using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.TargetCalculator
{
    /// <summary>
    /// MSS, the default REAR and LSM prescription: it prescribes no gain; the aided speech is judged
    /// against the ear's audible range, so it gives the thresholds and the UCL (measured, else
    /// predicted from the thresholds) in SPL.
    /// </summary>
    internal class MssTargetCalculator : BaseTargetCalculator
    {
        public MssTargetCalculator() : base(new List<FittingCurveType> { FittingCurveType.AcInSpl, FittingCurveType.UclInSpl })
        {
            FittingType = FittingPrescriptionType.MSS;
        }

        public override IList<FittingPoint> CalculateTarget(FittingCurveType fittingCurveType, int inputLevel = 0)
        {
            var thresholds = CommonAudiogram;
            switch (fittingCurveType)
            {
                case FittingCurveType.AcInSpl:
                    return InSpl(thresholds);
                case FittingCurveType.UclInSpl:
                    return InSpl(m_dataSet?.FirstOrDefault(n => n.Earside == Earside && n.ThresholdType == ThresholdType.UCL) ?? PredictedUCL.CalcPredictedUCL(thresholds));
                default:
                    return null;
            }
        }

        private static IList<FittingPoint> InSpl(AudiometryCurveData curve)
        {
            return HL2SPLCalculator.HL2SPL(curve)?.Where(p => p.Status.CanUseForFitting()).Select(p => new FittingPoint(p.Frequency, p.Level)).ToList();
        }
    }
}
