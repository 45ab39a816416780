/*
 * Computes a third-gain REIG target: each usable audiogram point up to 8000 Hz gets a third of its
 * hearing level, minus a fixed correction at the lowest and highest frequencies, floored at 0.
 */
using System.Collections.Generic;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.TargetCalculator
{
    internal class ThirdGainTargetCalculator : BaseReigTargetCalculator
    {
        public override FittingPrescriptionType FittingType => FittingPrescriptionType.ThirdGain;

        protected override IList<FittingPoint> CalculateTargetREIG(Earside earside)
        {
            var audio = GetCommonAudiogram(earside);
            if (audio == null)
                return null;

            var fittingPoints = new List<FittingPoint>();
            foreach (var point in audio)
            {
                // Points above 8000 Hz and points whose status rules them out for fitting are left
                // out entirely, not set to 0.
                if (!point.Status.CanUseForFitting() || point.Frequency > 8000)
                    continue;

                // For example, 39 dB at 250 Hz gives 39/3 = 13, minus 5 = 8.
                var value = point.Level / 3;
                // Both ends of the range are cut by 5 and 500 Hz by 3; middle frequencies such as
                // 1000 Hz keep the plain third.
                switch (point.Frequency)
                {
                    case 125:
                    case 250:
                        value -= 5;
                        break;
                    case 500:
                        value -= 3;
                        break;
                    case 6000:
                    case 8000:
                        value -= 5;
                        break;
                }

                // High-frequency cuts can also go negative; for example, 12 dB at 8000 Hz gives 4
                // - 5 = -1, which is stored as 0.
                if (value < 0)
                    value = 0;
                fittingPoints.Add(new FittingPoint(point.Frequency, value));
            }

            return fittingPoints;
        }
    }
}
