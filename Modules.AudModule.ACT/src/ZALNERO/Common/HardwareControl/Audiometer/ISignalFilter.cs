/*
 * Filters audio one sample or one block at a time; Reset clears state kept between calls.
 */
using MathNet.Filtering.FIR;

namespace ZALNERO.Common.HardwareControl.Audiometer
{
    public interface ISignalFilter
    {
        double SingleSample(double sample);

        /// <summary>
        /// Overwrites the given array, whereas MultipleSamples returns its results as an array.
        /// </summary>
        void MultipleSamplesInplace(double[] samples);

        double[] MultipleSamples(double[] samples);

        void Reset();

        double Gain { get; }

        double SplLevel { get; }

        double[] Coefficients { get; }

        bool SignalLevelReducedBecauseOfMaximal { get; }
    }
}
