/*
 * Computes a REIG target like the half-level rule with low-frequency cuts, but adds half of any
 * hearing level above 65 dB, so the target rises faster for severe losses; results are floored at
 * 0.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.TargetCalculator
{
    internal class Pogo2TargetCalculator : BaseReigTargetCalculator
    {
        public override FittingPrescriptionType FittingType => FittingPrescriptionType.Pogo2;

        protected override IList<FittingPoint> CalculateTargetREIG(Earside earside)
        {
            var audio = GetCommonAudiogram(earside);
            if (audio == null)
                return null;

            var fittingPoints = new List<FittingPoint>();
            foreach (var point in audio)
            {
                // Unusable points and frequencies above 8000 Hz are skipped, so a null audiogram
                // returns null while an audiogram with no usable points returns an empty list.
                if (!point.Status.CanUseForFitting() || point.Frequency > 8000)
                    continue;

                // For example, 85 dB gives 42.5 + 10 = 52.5; at 250 Hz that becomes 42.5.
                var value = point.Level / 2 + Math.Max(0, point.Level - 65) / 2;
                // Only 250 Hz and 500 Hz are cut and every other frequency keeps the full value;
                // for example, 60 dB at 1000 Hz gives 30 + 0 = 30.
                switch (point.Frequency)
                {
                    case 250:
                        value -= 10;
                        break;
                    case 500:
                        value -= 5;
                        break;
                }

                // A result below 0 is floored at 0, for example 15 dB at 250 Hz: 7.5 - 10 = -2.5
                // becomes 0.
                if (value < 0)
                    value = 0;
                fittingPoints.Add(new FittingPoint(point.Frequency, value));
            }

            return fittingPoints;
        }
    }
}
