/*
 * Computes REIG targets for the NalRp prescription in the NalR pattern, with two additions driven
 * by the 2000 threshold and the three-frequency mean: a larger sum term for heavier losses, and a
 * per-frequency correction read from m_corrections in the row chosen from the 2000 threshold.
 * Frequencies other than the listed ones, such as 2500 or 5000, are dropped, and results are
 * floored at zero.
 */
using Common.Interfaces.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Math;

namespace Common.TargetCalculator
{
    internal class NalRpTargetCalculator : BaseReigTargetCalculator
    {
        public override FittingPrescriptionType FittingType => FittingPrescriptionType.NalRp;

        /// <summary>
        /// Seven rows, picked by GetNalRpTableIndex, and nine columns, one per frequency group from
        /// up to 250 through 6000 and above, in the order the switch below uses them.
        /// </summary>
        private static readonly int[,] m_corrections =
        {
            {0, 0, 0, 0, 0, 0 ,0 ,0, 0},
            {4, 3, 1, 0, -1, -2, -2, -2, -2},
            {6, 4, 2, 0, -2, -3, -3, -3, -3},
            {8, 5, 2, 0, -3, -5, -5, -5, -5},
            {11, 7, 3, 0, -3, -6, -6, -6, -6},
            {13, 8, 4, 0, -4, -8, -8, -8, -8},
            {15, 9, 4, 0, -5, -9, -9, -9, -9}
        };

        protected override IList<FittingPoint> CalculateTargetREIG(Earside earside)
		{
			var curveData = GetCommonAudiogram(earside);

			if (curveData == null)
				return null;

			double dSum = 0;
			double d2000 = 0;
			var requiredFreqs = new[] { 500, 1000, 2000 };
			curveData = EnsureRequiredThresholds(curveData, requiredFreqs);
			
			if (curveData == null)
				return null;

			foreach (var freq in requiredFreqs)
			{
				var curveDataPoint = curveData.FirstOrDefault(n => n.Frequency == freq);

				if (curveDataPoint == null)
					return null;

				dSum += curveDataPoint.Level;

				if (freq == 2000)
				{
					d2000 = curveDataPoint.Level;
					// Applied once, when the loop reaches 2000 and dSum holds all three
					// thresholds. Example: 60, 70 and 80 give a mean of 70, so dSum becomes 10.5 +
					// 0.2 * 30 / 3 = 12.5; otherwise it is just 0.05 times the sum.
					if (d2000 > 95 || (dSum / 3) > 60)
					{
						dSum = dSum = 0.05 * dSum + 0.2 * Math.Max(0, dSum - 180) / 3;
					}
					else
					{
						dSum = 0.05 * dSum;
					}
				}
			}

			var result = new List<FittingPoint>();

			foreach (var dataPoint in curveData)
			{
				if (!dataPoint.Status.CanUseForFitting())
					continue;

				if (dataPoint.Frequency > 8000)
					continue;
				
				var level = dSum + 0.31 * dataPoint.Level;
				var ind = GetNalRpTableIndex(d2000);

				switch (dataPoint.Frequency)
				{
					case 500:
						level += -8 + m_corrections[ind, 1];
						break;

					case 750:
						level += -3 + m_corrections[ind, 2];
						break;

					case 1000:
						level += 1 + m_corrections[ind, 3];
						break;

					case 1500:
						level += 1 + m_corrections[ind, 4];
						break;

					case 2000:
						level += -1 + m_corrections[ind, 5];
						break;

					case 3000:
						level += -2 + m_corrections[ind, 6];
						break;

					case 4000:
						level += -2 + m_corrections[ind, 7];
						break;

                    default:
						if (dataPoint.Frequency <= 250)
							level += -17 + m_corrections[ind, 0];
						else if (dataPoint.Frequency >= 6000)
							level += -2 + m_corrections[ind, 8];
						else
							continue;
						break;
				}

				if (level < 0)
					level = 0;

				result.Add(new FittingPoint(dataPoint.Frequency, level));
			}

			return result;
		}
		
		/// <summary>
		/// Rounds half away from zero, then maps the level to a row: below 95 gives 0, 96 to 100
		/// gives 1, and so on in steps of five up to 6 above 120; exactly 95 matches no branch and
		/// keeps 0.
		/// </summary>
		private int GetNalRpTableIndex(double dLevel)
		{
			int ind = 0;
			var nLevel  = (int)Math.Round(dLevel, MidpointRounding.AwayFromZero);
                                                                
			if (nLevel < 95)
			{
				ind = 0;
			}
			else if (nLevel > 95 && nLevel <= 100)
			{
				ind = 1;
			}
			else if (nLevel > 100 && nLevel <= 105)
			{
				ind = 2;
			}
			else if (nLevel > 105 && nLevel <= 110)
			{
				ind = 3;
			}
			else if (nLevel > 110 && nLevel <= 115)
			{
				ind = 4;
			}
			else if (nLevel > 115 && nLevel <= 120)
			{
				ind = 5;
			}
			else if (nLevel > 120)
			{
				ind = 6;
			}

			return ind;
		}
    }
}
