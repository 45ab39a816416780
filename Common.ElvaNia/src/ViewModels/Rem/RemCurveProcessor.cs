// ReSharper disable once RedundantUsingDirective
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Common;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    /// <summary>
    /// Supplies the base curve processor with per-point Y values, picking a ProbePoint field by
    /// curve type, and reruns CalculateY whenever data, base gain, curve type or target level
    /// changes through a setter.
    /// </summary>
    public class RemCurveProcessor : CurveProcessor
    {
       private RemCurveType m_curveType;
       private double m_targetLevel;

        private ProbePoint[] m_points;

        private ProbePoint[] m_baseGainPoints;
       

        /// <summary>
        /// Fields are assigned directly instead of through the setters, so this constructor itself
        /// makes no CalculateY or CalculateBaseGain call; either array may be null.
        /// </summary>
        public RemCurveProcessor(InterpolationMethod interpolate = InterpolationMethod.Spline,
            int smoothIndex = 0, RemCurveType curveType = RemCurveType.Eq, ProbePoint[] dataPoints = null,
            ProbePoint[] baseGainPoints = null)
            : base(interpolate, smoothIndex)
        {
            m_curveType = curveType;
            m_points = dataPoints;
            m_baseGainPoints = baseGainPoints;
        }


        /// <summary>
        /// Write-only public entry that goes through the DataPoints setter, so each assignment also
        /// recomputes Y.
        /// </summary>
        public ProbePoint[] RemDataPoints
        {
            set { DataPoints = value; }
        }


        protected override ProbePoint[] DataPoints
        {
            get { return m_points; }
            set
            {
                m_points = value;
                CalculateY();
            }
        }

        protected override ProbePoint[] BasePoints
        {
            get
            {
                // Base points are exposed only in BaseRemtarget mode; for any other curve type
                // this returns null even when base gain points are stored.
                if (m_curveType != RemCurveType.BaseRemtarget)
                    return null;

                return m_baseGainPoints;
            }
            set
            {
                m_baseGainPoints = value;
                CalculateBaseGain();
                CalculateY();

            }
        }

        protected override double GetBaseY(int index)
        {
            // Relies on BasePoints being non-null, which holds only when the curve type is
            // BaseRemtarget and base gain points were supplied.
            return BasePoints[index].RGain;
        }

       
        public RemCurveType CurveType
        {
            get { return m_curveType; }
            set
            {
                // Y is recomputed only when SetProperty returns true for the new value.
                if (SetProperty(value, ref m_curveType))
                    CalculateY();
            }
        }

        public double TargetLevel
        {
            get { return m_targetLevel; }
            set
            {
                if (SetProperty(value, ref m_targetLevel))
                    CalculateY();
            }
        }

        protected override double GetY(int index)
        {
            // Eq and RailedAid read Input, Output and EbGain read Output, and Gain and
            // BaseRemtarget read Gain. Target offsets Gain by the target level, so level 60 with
            // Gain 15 gives 75. Any other type yields 0.
            switch (m_curveType)
            {
                case RemCurveType.Eq:
                case RemCurveType.RailedAid:
                    return DataPoints[index].Input;
                case RemCurveType.Output:
                case RemCurveType.EbGain:
                    return DataPoints[index].Output;
                case RemCurveType.Gain:
                    return DataPoints[index].Gain;
                case RemCurveType.Target:
                    return m_targetLevel + DataPoints[index].Gain;
                case RemCurveType.BaseRemtarget:
                    return DataPoints[index].Gain;
                default:
                    return 0;
            }


        }


        public override void Dispose()
        {
            m_points = null;
            m_baseGainPoints = null;
            base.Dispose();
        }
    }
}
