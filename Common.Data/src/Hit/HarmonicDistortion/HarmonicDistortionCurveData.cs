using Common.Data.Hit.Common;
using Common.Interfaces.Core.Common;

namespace Common.Data.Hit.HarmonicDistortion
{
    /// <summary>
    /// (Harmonic distortion) HD data.
    /// </summary>
    public class HarmonicDistortionCurveData : HitProbeCurveData
    {
        #region Fields

        /// <summary>
        /// Frequency, level and THD describe one distortion measurement and sit beside the probe
        /// points kept by the base class.
        /// </summary>
        private int m_frequency;
        private double m_level;
        private double m_thd;

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor required by deserialization.
        /// </summary>
        public HarmonicDistortionCurveData()
        {
        }

        /// <summary>
        /// Use constructor to create CurveData.
        /// </summary>
        /// <param name="frequency"></param>
        /// <param name="level"></param>
        /// <param name="points"></param>
        /// <param name="thd"></param>
        public HarmonicDistortionCurveData(
            int frequency,
            double level,
            ProbePoint[] points,
            double thd)
            : base(points)
        {
            // The constructor writes the fields directly, so no change notifications are raised
            // while the object is being built.
            m_frequency = frequency;
            m_level = level;
            m_thd = thd;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Frequency of the curve.
        /// </summary>
        public int Frequency
        {
            get => m_frequency;
            set => SetProperty(value, ref m_frequency);
        }

        /// <summary>
        /// Level of the curve.
        /// </summary>
        public double Level
        {
            get => m_level;
            set => SetProperty(value, ref m_level);
        }

        /// <summary>
        /// THD of the curve.
        /// </summary>
        public double Thd
        {
            get => m_thd;
            set => SetProperty(value, ref m_thd);
        }

        #endregion
    }
}
