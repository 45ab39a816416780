// Stand-in for ZALNERO.Common.HardwareControl.Audiometer.FilterGenerator and its signal filter
// (assembly ZALNERO.Common), outside code no registry serves. Written from its callers: a linear
// phase FIR filter whose gain at each audiogram frequency lifts the signal by the hearing loss
// there, lowered as a whole when the loudest band would pass the maximal level.
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Filtering.FIR;

namespace ZALNERO.Common.HardwareControl.Audiometer
{
    /// <summary>
    /// Designs signal filters from an audiogram (frequency to dB HL).
    /// </summary>
    public class FilterGenerator : IFilterGenerator
    {
        /// <summary>
        /// Sample rate the filters are designed for.
        /// </summary>
        public const int SampleRate = 44100;

        public ISignalFilter GenerateSignalFilter(Dictionary<int, double> audiogram, int order, Dictionary<int, double> retSpl, double maxSpl)
        {
            var points = (audiogram ?? new Dictionary<int, double>()).Where(p => p.Key > 0).OrderBy(p => p.Key).ToList();
            var gains = points.ToDictionary(p => p.Key, p => p.Value);

            // The level of each band is its reference level plus the gain; the loudest band may not
            // pass the maximal level, so all gains come down together when it would.
            double splLevel = points.Count == 0 ? 0 : points.Max(p => p.Value + (retSpl != null && retSpl.TryGetValue(p.Key, out var r) ? r : 0));
            bool reduced = false;
            if (points.Count > 0 && splLevel > maxSpl)
            {
                var reduction = splLevel - maxSpl;
                foreach (var frequency in gains.Keys.ToList())
                    gains[frequency] -= reduction;
                splLevel = maxSpl;
                reduced = true;
            }

            var length = Math.Max(1, order) | 1;
            var coefficients = Design(gains, length);
            var gain = gains.Count == 0 ? 1.0 : Math.Pow(10, gains.Values.Max() / 20);
            return new SignalFilter(coefficients, gain, splLevel, reduced);
        }

        /// <summary>
        /// Frequency sampling design: the wanted magnitude on an even grid up to half the sample
        /// rate (interpolated on a log frequency scale between the audiogram points, flat beyond
        /// them), turned into a symmetric impulse response and Hamming windowed.
        /// </summary>
        private static double[] Design(Dictionary<int, double> gains, int length)
        {
            const int bins = 512;
            var magnitude = new double[bins + 1];
            var points = gains.OrderBy(p => p.Key).ToList();
            for (int k = 0; k <= bins; k++)
            {
                double frequency = (double)k * SampleRate / (2 * bins);
                magnitude[k] = Math.Pow(10, Interpolate(points, frequency) / 20);
            }

            var result = new double[length];
            int middle = length / 2;
            for (int n = 0; n < length; n++)
            {
                double sum = magnitude[0] + magnitude[bins] * Math.Cos(Math.PI * (n - middle));
                for (int k = 1; k < bins; k++)
                    sum += 2 * magnitude[k] * Math.Cos(Math.PI * k * (n - middle) / bins);
                var window = length == 1 ? 1 : 0.54 - 0.46 * Math.Cos(2 * Math.PI * n / (length - 1));
                result[n] = sum / (2 * bins) * window;
            }

            return result;
        }

        private static double Interpolate(List<KeyValuePair<int, double>> points, double frequency)
        {
            if (points.Count == 0)
                return 0;
            if (frequency <= points[0].Key)
                return points[0].Value;
            for (int i = 1; i < points.Count; i++)
            {
                if (frequency <= points[i].Key)
                {
                    var x = Math.Log(frequency / points[i - 1].Key) / Math.Log((double)points[i].Key / points[i - 1].Key);
                    return points[i - 1].Value + x * (points[i].Value - points[i - 1].Value);
                }
            }

            return points[points.Count - 1].Value;
        }
    }

    /// <summary>
    /// A designed filter running on MathNet's online FIR filter.
    /// </summary>
    public class SignalFilter : ISignalFilter
    {
        private readonly OnlineFirFilter m_filter;

        public SignalFilter(double[] coefficients, double gain, double splLevel, bool signalLevelReducedBecauseOfMaximal)
        {
            Coefficients = coefficients;
            Gain = gain;
            SplLevel = splLevel;
            SignalLevelReducedBecauseOfMaximal = signalLevelReducedBecauseOfMaximal;
            m_filter = new OnlineFirFilter(coefficients);
        }

        public double SingleSample(double sample) => m_filter.ProcessSample(sample);

        public void MultipleSamplesInplace(double[] samples)
        {
            for (int i = 0; i < samples.Length; i++)
                samples[i] = m_filter.ProcessSample(samples[i]);
        }

        public double[] MultipleSamples(double[] samples) => m_filter.ProcessSamples(samples);

        public void Reset() => m_filter.Reset();

        public double Gain { get; }

        public double SplLevel { get; }

        public double[] Coefficients { get; }

        public bool SignalLevelReducedBecauseOfMaximal { get; }
    }
}
