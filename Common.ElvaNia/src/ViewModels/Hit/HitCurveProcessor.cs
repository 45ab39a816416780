using System.ComponentModel;
using Common.Data.Hit.Common;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.ElvaNia.Module.ViewModels.Hit
{
    /// <summary>
    /// Curve of hearing-instrument probe points. Y is the probe value the curve type reads (output,
    /// input or gain); the input-output kind (MP) plots output over input level. Follows the data
    /// when its points are replaced.
    /// </summary>
    public class HitCurveProcessor : CurveProcessor
    {
        private HitProbeCurveData m_hitCurveData;
        private HitCurveType m_curveType;

        public HitCurveProcessor(HitProbeCurveData hitCurveData, HitCurveType curveType,
            InterpolationMethod interpolate = InterpolationMethod.Linear, int smoothIndex = 0)
            : base(interpolate, smoothIndex)
        {
            m_hitCurveData = hitCurveData;
            m_curveType = curveType;
            if (m_hitCurveData != null)
                m_hitCurveData.PropertyChanged += OnHitCurveDataPropertyChanged;
        }

        public HitProbeCurveData HitCurveData => m_hitCurveData;

        public HitCurveType CurveType
        {
            get => m_curveType;
            set
            {
                if (SetProperty(value, ref m_curveType))
                    Recalculate();
            }
        }

        protected override ProbePoint[] DataPoints
        {
            get => m_hitCurveData?.Points;
            set
            {
                if (m_hitCurveData != null)
                    m_hitCurveData.Points = value;
            }
        }

        protected override double GetX(int index) =>
            m_curveType == HitCurveType.MP ? DataPoints[index].Input : DataPoints[index].Frequency;

        protected override double GetY(int index) =>
            m_curveType == HitCurveType.MP ? DataPoints[index].Output : DataPoints[index].GetValue(m_curveType.ProbePointType());

        private void OnHitCurveDataPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(HitProbeCurveData.Points))
                Recalculate();
        }

        /// <summary>
        /// New points may stand at other frequencies, so X is built afresh, not only Y.
        /// </summary>
        private void Recalculate()
        {
            X = null;
            Y = null;
            Clear();
            Calculate();
        }

        public override void Dispose()
        {
            if (m_hitCurveData != null)
            {
                m_hitCurveData.PropertyChanged -= OnHitCurveDataPropertyChanged;
                m_hitCurveData = null;
            }
            base.Dispose();
        }
    }
}
