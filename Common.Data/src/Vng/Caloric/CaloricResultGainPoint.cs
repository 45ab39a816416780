/*
 * Plain holder for one caloric gain result, with auto-properties that stay settable after
 * construction. The two constructors differ only in Saccade, which the five-argument constructor
 * leaves null. Unlike the gain points in the Gaze, Saccade, Spontaneous and Optokinetic
 * namespaces, each eye's gain here is a single double rather than a list.
 */
namespace Common.Data.Vng.Caloric
{
    public class CaloricResultGainPoint
    {
        public CaloricResultGainPoint(double speed, int direction, SaccadeData saccade,
            double leftGains, double rightGains, double ageStandart)
        {
            Speed = speed;
            Direction = direction;
            Saccade = saccade;
            LeftEyeGains = leftGains;
            RightEyeGains = rightGains;
            AgeStandart = ageStandart;
        }
        public CaloricResultGainPoint(double speed, int direction,
            double leftGains, double rightGains, double ageStandart)
        {
            Speed = speed;
            Direction = direction;
            LeftEyeGains = leftGains;
            RightEyeGains = rightGains;
            AgeStandart = ageStandart;
        }

        public SaccadeData Saccade { get; set; }
        public double Speed { get; set; }
        public int Direction { get; set; }
        public double LeftEyeGains { get; set; }
        public double RightEyeGains { get; set; }
        public double AgeStandart { get; set; }
    }
}
