using Common.Data.Hit.Common;
using Common.Interfaces.Core.Common;

namespace Common.Data.Hit.EquivInputNoise
{
    /// <summary>
    /// Data for Equivalent Input Noise.
    /// </summary>
    /// <remarks>
    ///     <para>Three results are show on Gui:</para>
    ///     <list type="bullet">
    ///         <item>Frequency response.</item>
    ///         <item>Equivalent Input Noise.</item>
    ///         <item>HFA-50.</item>
    ///     </list>
    /// </remarks>
    public class EquivInputNoiseCurveData : HitProbeCurveData
    {
        #region Fields
        /// <summary>
        /// Both values are single results shown beside the frequency response held in the base
        /// points.
        /// </summary>
        private double m_equivNoise;
        private double m_hfa50;
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor.
        /// </summary>
        public EquivInputNoiseCurveData()
        { }

        /// <summary>
        /// New instance.
        /// </summary>
        public EquivInputNoiseCurveData(
            ProbePoint[] points,
            double ein,
            double hfa50)
            : base(points)
        {
            // These go through the property setters, unlike the fields used by the other curve
            // constructors, so change notifications fire during construction.
            EquivNoise = ein;
            Hfa50 = hfa50;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Equivalent Input Noise.
        /// </summary>
        public double EquivNoise
        {
            get => this.m_equivNoise;
            set => SetProperty(value, ref this.m_equivNoise);
        }

        /// <summary>
        /// HFA-50.
        /// </summary>
        public double Hfa50
        {
            get => m_hfa50;
            set => SetProperty(value, ref m_hfa50);
        }
        #endregion
    }
}
