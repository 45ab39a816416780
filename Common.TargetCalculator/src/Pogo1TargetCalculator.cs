/*
 * Computes a REIG target from each usable audiogram point at or below 8000 Hz: half the hearing
 * level, reduced at 250 Hz and 500 Hz, then floored at 0.
 */
using System.Collections.Generic;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.TargetCalculator
{
    internal class Pogo1TargetCalculator : BaseReigTargetCalculator
    {
        public override FittingPrescriptionType FittingType => FittingPrescriptionType.Pogo1;

        protected override IList<FittingPoint> CalculateTargetREIG(Earside earside)
        {
            var audio = GetCommonAudiogram(earside);
            if (audio == null)
                return null;

            var fittingPoints = new List<FittingPoint>();
            foreach (var point in audio)
            {
                // Points whose status rules them out and points above 8000 Hz are dropped, so the
                // list can be shorter than the audiogram or even empty.
                if (!point.Status.CanUseForFitting() || point.Frequency > 8000)
                    continue;

                // For example, 30 dB at 500 Hz gives 15 - 5 = 10.
                var value = point.Level / 2;
                switch (point.Frequency)
                {
                    case 250:
                        value -= 10;
                        break;
                    case 500:
                        value -= 5;
                        break;
                }

                // Low levels can go negative after the reduction; for example, 16 dB at 250 Hz
                // gives 8 - 10 = -2, which is stored as 0.
                if (value < 0)
                    value = 0;
                fittingPoints.Add(new FittingPoint(point.Frequency, value));
            }

            return fittingPoints;
        }
    }
}
