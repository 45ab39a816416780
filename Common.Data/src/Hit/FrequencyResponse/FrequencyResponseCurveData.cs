using Common.Data.Hit.Common;
using Common.Interfaces.Core.Common;
using System;

namespace Common.Data.Hit.FrequencyResponse
{
    /// <summary>
    /// Data for Frequency Response curve
    /// </summary>
    public class FrequencyResponseCurveData : HitProbeCurveData
    {
        #region Fields
        /// <summary>
        /// Null means the limit is not set; the range counts as 0 unless both limits are present.
        /// </summary>
        private int? m_minFrequency;
        private int? m_maxFrequency;
        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor for sake of deserialization.
        /// </summary>
        public FrequencyResponseCurveData()
        { }

        /// <summary>
        /// Use this constructor to create new curve data.
        /// </summary>
        /// <param name="points"></param>
        /// <param name="max"></param>
        /// <param name="min"></param>
        public FrequencyResponseCurveData(ProbePoint[] points, int? min, int? max)
            :base(points)
        {
            m_minFrequency = min;
            m_maxFrequency = max;
        }

        #endregion

        /// <summary>
        /// Range of measurement
        /// </summary>
        public int? MinFrequency
        {
            get => m_minFrequency;
            set => SetProperty(value, ref m_minFrequency);
        }

        /// <summary>
        /// Range of measurement
        /// </summary>
        public int? MaxFrequency
        {
            get => m_maxFrequency;
            set => SetProperty(value, ref m_maxFrequency);
        }

        /// <summary>
        /// Range of measurement
        /// </summary>
        public int? Range => (m_maxFrequency != null && m_minFrequency != null) ? m_maxFrequency.Value - m_minFrequency.Value + 1 : 0;
    }
}
