using System;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.TargetCalculator
{
    /// <summary>
    /// Output targets of the hearing aid simulator taken straight from the audiogram: each ear's own
    /// hearing levels (Audiogram), one ear's levels for both ears (LeftRight, RightLeft), or both
    /// ears joined per frequency (BinauralMean, BinauralWorst, BinauralBetter).
    /// </summary>
    internal class AudiogramTargetCalculator : BaseTargetCalculator
    {
        public AudiogramTargetCalculator(FittingPrescriptionType fittingType) : base(new List<FittingCurveType> { FittingCurveType.Output })
        {
            FittingType = fittingType;
        }

        /// <summary>
        /// The targets follow the audiogram alone, so a new data set updates them.
        /// </summary>
        public override IDataSet DataSet
        {
            get => base.DataSet;
            set
            {
                base.DataSet = value;
                InvokeTargetsUpdated(Earside, SupportedCurveTypes);
            }
        }

        public override IList<FittingPoint> CalculateTarget(FittingCurveType fittingCurveType, int inputLevel = 0)
        {
            if (fittingCurveType != FittingCurveType.Output)
                return null;

            switch (FittingType)
            {
                case FittingPrescriptionType.Audiogram:
                    return Levels(Earside)?.Select(p => new FittingPoint(p.Key, p.Value)).ToList();
                case FittingPrescriptionType.LeftRight:
                    return Levels(Earside.Left)?.Select(p => new FittingPoint(p.Key, p.Value)).ToList();
                case FittingPrescriptionType.RightLeft:
                    return Levels(Earside.Right)?.Select(p => new FittingPoint(p.Key, p.Value)).ToList();
                case FittingPrescriptionType.BinauralMean:
                    return Binaural((l, r) => (l + r) / 2);
                case FittingPrescriptionType.BinauralWorst:
                    return Binaural(Math.Max);
                case FittingPrescriptionType.BinauralBetter:
                    return Binaural(Math.Min);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Both ears at the frequencies they share; null when an ear has no audiogram.
        /// </summary>
        private IList<FittingPoint> Binaural(Func<double, double, double> join)
        {
            var left = Levels(Earside.Left);
            var right = Levels(Earside.Right);
            if (left == null || right == null)
                return null;

            return left.Where(p => right.ContainsKey(p.Key)).Select(p => new FittingPoint(p.Key, join(p.Value, right[p.Key]))).ToList();
        }

        /// <summary>
        /// The usable hearing levels up to 8000 Hz by frequency, in frequency order.
        /// </summary>
        private SortedDictionary<int, double> Levels(Earside earside)
        {
            AudiometryCurveData audiogram = GetCommonAudiogram(earside);
            if (audiogram == null)
                return null;

            var levels = new SortedDictionary<int, double>();
            foreach (var point in audiogram.Where(p => p.Status.CanUseForFitting() && p.Frequency <= 8000))
                levels[point.Frequency] = point.Level;
            return levels;
        }
    }
}
