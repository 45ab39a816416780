/*
 * A VNG curve tied to a target held as TargetData, which is given directly, wrapped from an
 * EyePoint angle, or left null by the parameterless constructor; the setter goes through
 * SetProperty.
 */
using System.Runtime.CompilerServices;
using Common.Interfaces;

namespace Common.Data.Vng.Saccade
{
    public class SaccadeCurveData : VngCurveData
    {
        private TargetData m_targetData;
        public TargetData TargetData
        {
            get { return m_targetData; }
            set { SetProperty( value, ref m_targetData, "TargetData" ); }
        }

        public SaccadeCurveData( TargetData targetData )
        {
            m_targetData = targetData;
        }

        public SaccadeCurveData( EyePoint targetAngle )
        {
            m_targetData = new TargetData( targetAngle );
        }
        
        public SaccadeCurveData()
        {

        }
    }
}
