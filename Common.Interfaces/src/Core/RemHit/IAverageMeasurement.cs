using Common.Interfaces.Core.Common;
using Common.Interfaces.Hardware;

namespace Common.Interfaces.Core.RemHit
{
    /// <summary>
    /// Measurement that averages the points passed to it.
    /// </summary>
    public interface IAverageMeasurement : IMeasurement
    {
        /// <summary>Sampling interval</summary>
        double SamplingInterval { get; set; }

        /// <summary>This factor tells how much exponential averaging is time faster than RMS averaging</summary>
        double? AveragingTimeFactor { get; set; }

        /// <summary>Averaging time</summary>
        double AverageTime { set; get; }

        /// <summary>Forget all previous data</summary>
        void Reset();

        /// <summary>Number of measurements in the current average</summary>
        int Count { get; }
        /// <summary>
        /// Adds points to the average and returns the new average.
        /// </summary>
        ProbePoint[] Process(ProbePoint[] points);
        /// <summary>
        /// Current average.
        /// </summary>
        ProbePoint[] Points { get; }
        /// <summary>
        /// Raises the new-data event for one ear.
        /// </summary>
        void InvokeNewDataAvailable(Interfaces.Enums.Earside earside);
    }
}
