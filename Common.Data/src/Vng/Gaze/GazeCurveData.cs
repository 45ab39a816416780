/*
 * A VNG curve tied to a target held as TargetData; the EyePoint constructor wraps the angle in a
 * new TargetData. CalculateDiff turns the base class's eye samples into positions relative to that
 * target.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Common.Interfaces;

namespace Common.Data.Vng.Gaze
{
    public class GazeCurveData : VngCurveData
    {
        private TargetData m_targetData;

        public GazeCurveData()
        {
        }

        public GazeCurveData( TargetData targetData ) 
        {
            m_targetData = targetData;
        }
        
        public GazeCurveData( EyePoint targetAngle )
        {
            m_targetData = new TargetData( targetAngle );
        }

        public TargetData TargetData
        {
            get { return m_targetData; }
            set { SetProperty( value, ref m_targetData, "TargetData" ); }
        }
        
        /// <summary>
        /// Returns eye positions relative to the target, or null when there are no samples. Each
        /// sample yields one entry with both eyes offset.
        /// </summary>
        private IList<EyesData> CalculateDiff( )
        {
            if (m_eyesList == null) 
                return null;

            int count = m_eyesList.Count;
            if (count == 0) 
                return null;

            var eyesList = new List<EyesData>(count);

            foreach( EyesData sample in m_eyesList )
            {
                // Each sample is copied, then every slot among 0 and 1 that holds data is replaced
                // by a shifted value: an eye at (5, 2) with the target at (3, -1) becomes (2, 3).
                // TargetData must be set whenever any slot holds data.
                var offsetSample = new EyesData( sample );
                for (int i = 0; i < 2; i++) 
                {
                    if ( sample[i] != null )
                        offsetSample[i] = new EyeData( sample[i].X - TargetData.X, sample[i].Y - TargetData.Y, sample[i].IsBlinking, sample[i].EyeState );
                }
                eyesList.Add( offsetSample );
            }
            return eyesList;
        }
    }
}
