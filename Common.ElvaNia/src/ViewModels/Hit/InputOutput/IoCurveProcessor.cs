/*
 * Produces X and Y arrays for an MP-type probe curve with smoothing disabled and interpolation
 * either cubic or linear. CalculateY first has CalculateX rebuild X when interpolation is on and X
 * has the wrong length, then runs the base calculation.
 */
using System;

using Common.Data.Hit.Common;
using Common.Interfaces.Enums;

namespace Common.ElvaNia.Module.ViewModels.Hit.InputOutput
{
    internal class IoCurveProcessor : HitCurveProcessor
    {
        #region Constructors/Destructors
        public IoCurveProcessor(HitProbeCurveData hitCurveData, bool interpolate) : 
            base(hitCurveData, HitCurveType.MP, interpolate ? InterpolationMethod.Cubic : InterpolationMethod.Linear) { }
        #endregion


        protected override void CalculateX()
        {
            if (GetLength() == 0)
            {
                X = null;
                return;
            }

            if (CanInterpolate)
            {
                // Adjust size of X values to 5x initial #
                int ipSize = IpSize;
                if (m_x?.Length != ipSize)
                {
                    m_x = new double[ipSize];
                    // Interpolated X runs in unit steps from the first X rounded away from zero,
                    // e.g. a first X of 2.5 gives 3, 4, 5 and so on.
                    double xPos = Math.Round(GetX(0), MidpointRounding.AwayFromZero);
                    for (int i = 0; i < X.Length; i++) { m_x[i] = i + xPos; }
                }
                OnPropertyChanged(nameof(X));
                return;

            }
            // Raw X is copied, and the change announced, only when the point count changes.
            if (m_x?.Length != GetLength())
            {
                m_x = new double[GetLength()];
                for (int i = 0; i < X.Length; i++) { m_x[i] = GetX(i); }
                OnPropertyChanged(nameof(X));
            }
        }

        /// <summary>
        /// Five slots per gap between original points plus one for the last point: 4 points give
        /// 3*5+1 = 16.
        /// </summary>
        private int IpSize => (GetLength() - 1) * 5 + 1;

        protected override void CalculateY()
        {
            if (CanInterpolate && m_x.Length != IpSize) { CalculateX(); }
            base.CalculateY();
        }


        #region Properties
        public override InterpolationMethod Interpolation { set => base.Interpolation = value.CanInterpolate() ? 
            InterpolationMethod.Cubic : InterpolationMethod.Linear; }

        protected override bool CanSmooth => false;

        /// <summary>
        /// Needs at least three points and a first X gap above 3, e.g. X values 0, 4, 8 qualify.
        /// </summary>
        protected override bool CanInterpolate => m_interpolation.CanInterpolate() && 
            GetLength() >= 3 && GetX(1) - GetX(0) > 3;

        #endregion
    }
}
