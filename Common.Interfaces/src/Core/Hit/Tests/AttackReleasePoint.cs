/*
 * Value type pairing a time with an output value. The ref constructor copies both fields from an
 * existing point.
 */
namespace Common.Interfaces.Core.Hit.Tests
{
    public struct AttackReleasePoint
    {
        public AttackReleasePoint(double time = 0.0, double output = 0.0)
        {
            Time = time;
            Output = output;
        }

        public AttackReleasePoint(ref AttackReleasePoint p)
        {
            Time = p.Time;
            Output = p.Output;
        }

        public double Time { get; set; }
        public double Output { get; set; }
    }
}
