/*
 * Computes Berger REIG targets for one ear: each usable threshold at a listed frequency is divided
 * by a per-frequency factor, raised by a correction from the receiver threshold curve when that
 * correction exceeds 3, and floored at zero.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.TargetCalculator
{
	internal class BergerTargetCalculator : BaseReigTargetCalculator
	{
		public override FittingPrescriptionType FittingType => FittingPrescriptionType.Berger;

		protected override IList<FittingPoint> CalculateTargetREIG(Earside earside)
		{
			if (m_dataSet == null)
				return null;

			// The first data set curve for this ear measured with a receiver transducer as a plain
			// threshold; it may be null, which skips the corrections.
			var receiverPresets = m_dataSet.FirstOrDefault(n =>
			{
				return n.TransducerData?.Transducer?.Type == TransducerType.Receiver
					&& n.Earside == earside
					&& n.ThresholdType == ThresholdType.Threshold;
			});

			var commonAudiogram = GetCommonAudiogram(earside);

			if (commonAudiogram == null)
				return null;

			var result = new List<FittingPoint>();
			
			foreach (var dataPoint in commonAudiogram)
			{
				if (!dataPoint.Status.CanUseForFitting())
					continue;

				var level = dataPoint.Level;

				// Frequencies not listed are skipped. Example: a level of 60 at 1000 gives 60 /
				// 1.6 = 37.5.
				switch (dataPoint.Frequency)
				{
					case 125:
					case 250:
					case 500:
						level /= 2;
						break;

					case 750:
						level /= 1.8;
						break;

					case 1000:
					case 1500:
						level /= 1.6;
						break;

					case 2000:
						level /= 1.5;
						break;

					case 2500:
						level /= 1.6;
						break;

					case 3000:
						level /= 1.7;
						break;

					case 4000:
					case 5000:
						level /= 1.9;
						break;

					case 6000:
					case 8000:
						level /= 2;
						break;

					default:
						continue;
				}

				var presetPoint = receiverPresets?.FirstOrDefault(n => n.Frequency == dataPoint.Frequency);

				if (presetPoint != null && presetPoint.Status.CanUseForFitting())
				{
					// One fifth of the gap between threshold and receiver threshold. Example:
					// (50 - 40) / 5 = 2.
					var correction = (dataPoint.Level - presetPoint.Level) / 5;

					// Corrections of 3 or less, negative ones included, are dropped; a gap of 20
					// gives 4, which is added.
					if (correction > 3)
					{
						level += correction;
					}
				}

				if (level < 0)
					level = 0;

				result.Add(new FittingPoint(dataPoint.Frequency, level));
			}

			return result;
		}
	}
}
