/*
 * Value type holding an integer time with the reference and probe RMS values measured at it.
 */
namespace Common.Interfaces.Core.RemHit
{
    public struct StreamRmsPoint
    {
        public StreamRmsPoint(int time, double refRms, double probeRms)
        {
            Time = time;
            ReferenceRms = refRms;
            ProbeRms = probeRms;
        }

        public int Time { get; set; }
        public double ReferenceRms { get; set; }
        public double ProbeRms { get; set; }
    }
}
