/*
 * Computes REIG targets for the NalR prescription: after it makes sure there are usable thresholds
 * at 500, 1000 and 2000, it adds 0.05 times their sum to 0.31 times each threshold, applies a
 * frequency offset and floors the result at zero.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Math;

namespace Common.TargetCalculator
{
    internal class NalRTargetCalculator : BaseReigTargetCalculator
    {
        public override FittingPrescriptionType FittingType => FittingPrescriptionType.NalR;

        protected override IList<FittingPoint> CalculateTargetREIG(Earside earside)
        {
            var curveData = GetCommonAudiogram(earside);

            if (curveData == null)
                return null;

            double dSum = 0;
            var requiredFreqs = new[] {500, 1000, 2000};
			curveData = EnsureRequiredThresholds(curveData, requiredFreqs);
			
			if (curveData == null)
				return null;

			foreach (var freq in requiredFreqs)
            {
                var curveDataPoint = curveData.FirstOrDefault(n => n.Frequency == freq);

                if (curveDataPoint == null)
                    return null;

                dSum += curveDataPoint.Level;
            }

            // Example: thresholds of 40, 50 and 60 give 150 * 0.05 = 7.5, and a threshold of 50 at
            // 1000 then yields 15.5 + 7.5 + 1 = 24.
            dSum = dSum * 0.05;

			var result = new List<FittingPoint>();

			foreach (var dataPoint in curveData)
			{
				if (!dataPoint.Status.CanUseForFitting())
					continue;

				if (dataPoint.Frequency > 8000)
					continue;
				
				var level = (dataPoint.Level * 0.31) + dSum;

				switch (dataPoint.Frequency)
				{
					case 500:
						level += -8;
						break;

					case 750:
						level += -3;
						break;

					default:
						// Points up to 250 get -17, 1000 to 1600 get +1 and 2000 to 2500 get -1;
						// other points below 2500, such as 600 or 1800, are dropped, and points
						// above 2500 get -2.
						if (dataPoint.Frequency <= 250)
							level += -17;
						else if (dataPoint.Frequency >= 1000 && dataPoint.Frequency <= 1600)
							level += 1;
						else if (dataPoint.Frequency >= 2000 && dataPoint.Frequency <= 2500)
							level += -1;
						else if (dataPoint.Frequency < 2500)
							continue;
						else
							level += -2;
						break;
				}

				if (level < 0)
					level = 0;

				result.Add(new FittingPoint(dataPoint.Frequency, level));
			}

			return result;
		}
    }
}
