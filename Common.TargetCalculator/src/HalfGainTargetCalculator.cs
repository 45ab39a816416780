/*
 * Computes a half-gain REIG target: each usable audiogram point at or below 8000 Hz becomes a
 * fitting point at half its hearing level, with no frequency corrections and no floor.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.TargetCalculator
{
    internal class HalfGainTargetCalculator : BaseReigTargetCalculator
    {
        public override FittingPrescriptionType FittingType => FittingPrescriptionType.HalfGain;

        protected override IList<FittingPoint> CalculateTargetREIG(Earside earside)
        {
            // Having no data set or no audiogram for the ear gives null rather than an empty list.
            if (m_dataSet == null) return null;

            var audio = GetCommonAudiogram(earside);
            if (audio == null)
                return null;

            var audioPoints = audio.Where(point => point.Status.CanUseForFitting() && point.Frequency <= 8000);
            if (audioPoints == null)
                return null;

            // Levels are doubles, so nothing is truncated. For example, 45 dB gives 22.5.
            var points = audioPoints.Select(point => new FittingPoint(point.Frequency, point.Level / 2));
            if (points == null)
                return null;

            // The query is lazy, so ToList is where the filter and the halving actually run, once.
            return points.ToList();
        }
    }
}
