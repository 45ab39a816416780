/*
 * SpontaneousResultGainPoint keeps both gain lists by reference as passed, with Direction starting
 * at 1 and Speed at 0. SpontaneousCurveData ties a VNG curve to a target, stored as TargetData or
 * built from an EyePoint angle and left null by the parameterless constructor, with its setter
 * going through SetProperty.
 */
using System.Collections.Generic;

namespace Common.Data.Vng.Spontaneous
{
    public class SpontaneousResultGainPoint
    {
        public int Direction { get; set; }
        public int Speed { get; set; }
        public IList<double> LeftEyeGains { get; set; }
        public IList<double> RightEyeGains { get; set; }

        public SpontaneousResultGainPoint(List<double> leftGains, List<double> rightGains ) 
        {
            Direction = 1;
            LeftEyeGains = leftGains;
            RightEyeGains = rightGains;
        }
    }
    public class SpontaneousCurveData : VngCurveData
    {
        private TargetData m_targetData;
        
        public SpontaneousCurveData()
        {
        }
        public SpontaneousCurveData(TargetData targetData)
        {
            m_targetData = targetData;
        }

        public SpontaneousCurveData(EyePoint targetAngle)
        {
            m_targetData = new TargetData( targetAngle );
        }

        public TargetData TargetData
        {
            get { return m_targetData; }
            set { SetProperty( value, ref m_targetData, "TargetData" ); }
        }
    }
}
