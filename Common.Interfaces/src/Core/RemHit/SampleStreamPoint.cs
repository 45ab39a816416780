/*
 * Value type holding one time-stamped pair of raw samples, reference and probe. The constructor
 * takes the time as timeMs.
 */
namespace Common.Interfaces.Core.RemHit
{
    public struct SampleStreamPoint
    {
        public SampleStreamPoint(double timeMs, double refSample, double probeSample)
        {
            Time = timeMs;
            ReferenceSample = refSample;
            ProbeSample = probeSample;
        }

        public double Time { get; set; }
        public double ReferenceSample { get; set; }
        public double ProbeSample { get; set; }
    }
}
