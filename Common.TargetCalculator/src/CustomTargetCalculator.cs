/*
 * Hands every target for eight curve types to a caller-supplied Calculate delegate and returns
 * null for other types or when no delegate is set. It declares its own settable Name, which hides
 * the base localized Name, and replaces Settings and UpdateHearingAidSetting so that no settings
 * events are subscribed.
 */
using System.Collections.Generic;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;

namespace Common.TargetCalculator
{
	public class CustomTargetCalculator : BaseTargetCalculator, ICustomTargetCalculator
	{

		public CustomTargetCalculator(IList<FittingCurveType> supportedCurveTypes) :base(supportedCurveTypes)
		{
		}

		public override Interfaces.Enums.FittingPrescriptionType FittingType => Interfaces.Enums.FittingPrescriptionType.Custom;

		public string Name { get; set; }
		
		public ICustomTargetCalculator.CalculateDelegate Calculate { get; set; }

		public override IList<FittingPoint> CalculateTarget(FittingCurveType fittingCurveType, int inputLevel = 0)
		{
			switch (fittingCurveType)
			{
				case FittingCurveType.REIG:
				case FittingCurveType.CouplerOSPL90:
				case FittingCurveType.APD60:
				case FittingCurveType.PredictedRecd:
				case FittingCurveType.Conversational:
				case FittingCurveType.FullOn:
				case FittingCurveType.Loud:
				case FittingCurveType.VeryLoud:
					// The delegate receives this calculator, the curve type and the input level.
					return Calculate?.Invoke(this, fittingCurveType, inputLevel);

				default:
					return null;
			}
		}

		public override ISettings Settings { get; set; }


		protected override AudiometryCurveData CommonAudiogram { get; }

        protected override void UpdateHearingAidSetting()
        {
            
        }
	}
}
