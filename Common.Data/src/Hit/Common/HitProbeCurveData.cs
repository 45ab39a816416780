using System;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Common.Data.Hit.Common
{
    /// <summary>
    /// Data for probe curves.
    /// </summary>
    public class HitProbeCurveData : BaseHitCurveData
    {
        #region Constructor

        /// <summary>
        /// Empty
        /// </summary>
        public HitProbeCurveData()
        {
        }

        /// <summary>
        /// Use to construct curve.
        /// </summary>
        /// <param name="points"></param>
        public HitProbeCurveData(ProbePoint[] points)
        {
            // The array is held without copying, so the caller and this curve share the points.
            m_points = points;
        }

        #endregion

        #region Fields

        /// <summary> Points of the curve </summary>
        protected ProbePoint[] m_points;

        #endregion

        #region Properties

        /// <summary>
        /// Point values in the curves.
        /// </summary>
        public ProbePoint[] Points
        {
            get => m_points;
            set
            {
                // A change is raised on every set, even when the same array is assigned again, so
                // views refresh after points are edited in place.
                m_points = value;
                OnPropertyChanged(nameof(Points));
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Calculates HFA-SPL with provided frequency and probe type.
        /// </summary>
        /// <param name="hfaFrequencies">The frequencies to be used.</param>
        /// <param name="pointType"></param>
        /// <returns></returns>
        public double? CalculateHfa(IEnumerable<int> hfaFrequencies, ProbePoint.Type pointType)
        {
            // A null input yields null rather than throwing.
            if (hfaFrequencies == null || this.Points == null)
            {
                return null;
            }
            return Calc.CalculateHfa(hfaFrequencies, this.Points, pointType);
        }

        /// <inheritdoc />
        public override object Clone()
        {
            var res = (HitProbeCurveData)base.Clone();
            if (this.m_points != null)
            {
                // Array.Clone is shallow, so the clone's points are a new array holding copies of
                // the ProbePoint values.
                res.Points = (ProbePoint[])this.m_points.Clone();
            }
            return res;
        }

        #endregion
    }
}
