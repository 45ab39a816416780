/*
 * Adapts an array of percentile data points to the curve calculation in RemCurveProcessor. X
 * values are the point frequencies, and Y values are either the input or the output LTAS, chosen
 * by the percentile curve type. Replacing the points or changing the type calls CalculateY so the
 * curve is rebuilt from the new source.
 */
using Common.Data.Rem.Percentile;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Rem;
using System;
using System.Collections.Generic;

namespace Common.ElvaNia.Module.ViewModels.Percentile
{
    internal class PercentileCurveProcessor : RemCurveProcessor
    {
        private PercentileCurveType m_pctCurveType;
        private PercentileDataPoint[] m_points;

        public PercentileCurveProcessor(InterpolationMethod interpolate = InterpolationMethod.Cubic, int smoothIndex = 0)
            : base(interpolate, smoothIndex) {}

        public PercentileCurveType PctCurveType
        {
            get => m_pctCurveType;
            set
            {
                // Only an actual change of type recalculates; assigning the same type again does
                // nothing.
                if (SetProperty(value, ref m_pctCurveType, nameof(PctCurveType)))
                {
                    CalculateY();
                }
            }
        }

        public PercentileDataPoint[] Points
        {
            get => m_points;
            set
            {
                // Unlike PctCurveType, every assignment recalculates, including null, which makes
                // GetLength report zero.
                m_points    = value;
                CalculateY();
            }
        }

        protected override int GetLength()
        {
            return Points != null ? Points.Length : 0;
        }

        protected override double GetX(int index)
        {
            return Points[index].Frequency;
        }

        protected override double GetY(int index)
        {
            switch (m_pctCurveType)
            {
                case    PercentileCurveType.Input:
                case    PercentileCurveType.InputMax:
                    // The Max variants read the same LTAS as their plain variants, and a missing
                    // value counts as 0.
                    return Points[index].InputLtas.GetValueOrDefault();
                case    PercentileCurveType.Output:
                case    PercentileCurveType.OutputMax:
                    return Points[index].OutputLtas.GetValueOrDefault();
                default:
                    // Any other curve type has no Y source and fails here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override void Dispose()
        {
            // Drops the point reference before the base cleanup, so GetLength reports zero
            // afterwards.
            m_points    = null;
            base.Dispose();
        }
    }
}
