/*
 * OptokineticResultCurveData keeps lists of gain points and asymmetry points. Its Clear empties
 * the base data and then clears those lists in place, skipping any that are null, so the list
 * objects stay assigned. OptokineticResultGainPoint guarantees non-null gain lists after
 * construction, and OptokineticCurveData adds a Speed set through SetProperty.
 */
using System.Collections.Generic;

namespace Common.Data.Vng.Optokinetic
{
    public class OptokineticResultCurveData : VngStatCurveData
    {
        private IList<OptokineticResultGainPoint> m_gainPoints;
        private IList<OptokineticResultGainPoint> m_asymmetryPoints;
        public IList<OptokineticResultGainPoint> GainPoints
        {
            get => m_gainPoints;
            set => SetProperty(value, ref m_gainPoints, "GainPoints");
        }
        public IList<OptokineticResultGainPoint> AsymmetryPoints
        {
            get => m_asymmetryPoints;
            set => SetProperty(value, ref m_asymmetryPoints, "AsymmetryPoints");
        }
        public override void Clear()
        {
            base.Clear();
            GainPoints?.Clear();
            AsymmetryPoints?.Clear();
        }
    }

    public class OptokineticResultGainPoint
    {
        public OptokineticResultGainPoint( double speed, int direction, IList<double> leftGains, IList<double> rightGains, double ageStandart )
        {
            Speed = speed;
            Direction = direction;
            // Null inputs become new empty lists, while non-null lists are kept by reference.
            LeftEyeGains = leftGains ?? new List<double>();
            RightEyeGains = rightGains ?? new List<double>();
            AgeStandart = ageStandart;
        }

        public double Speed { get; set; }
        public int Direction { get; set; }
        public IList<double> LeftEyeGains { get; set; }
        public IList<double> RightEyeGains { get; set; }
        public double AgeStandart { get; set; }
    }

    public class OptokineticCurveData : VngCurveData
    {
        private int m_speed;

        public OptokineticCurveData()
        {
        }
        public OptokineticCurveData( int speed )
        {
            m_speed = speed;
        }

        public int Speed
        {
            get { return m_speed; }
            set { SetProperty( value, ref m_speed, "Speed" ); }
        }
    }
}
