/*
 * Gives REIG-only prescriptions a shared base: the constructor declares REIG as the single
 * supported curve, and CalculateTarget passes the calculator's current Earside to the subclass
 * formula, returning null for any other curve type.
 */
using System.Collections.Generic;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Math;

namespace Common.TargetCalculator
{
    internal abstract class BaseReigTargetCalculator : BaseTargetCalculator
    {
        protected abstract IList<FittingPoint> CalculateTargetREIG(Earside earside);

		public BaseReigTargetCalculator() : base(new List<FittingCurveType> {FittingCurveType.REIG})
		{
		}

		public override IList<FittingPoint> CalculateTarget(FittingCurveType fittingCurveType, int inputLevel = 0)
		{
			switch (fittingCurveType)
			{
				case FittingCurveType.REIG:
					return CalculateTargetREIG(Earside);

				default:
					return null;
			}
		}
	}
}
