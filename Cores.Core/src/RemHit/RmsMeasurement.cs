using System;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// Overall level of the reference and the probe microphone from the bands of one FFT block:
    /// the band levels within the frequency range are weighted and summed by power, then averaged
    /// exponentially over AverageTime.
    /// </summary>
    public class RmsMeasurement : IRmsMeasurement
    {
        private double m_refRms = double.NaN;
        private double m_probeRms = double.NaN;

        /// <summary>Time between two blocks [s].</summary>
        public double SamplingInterval { get; set; } = 0.1;

        public double? AveragingTimeFactor { get; set; }

        /// <summary>Averaging time [s]; 0 or less takes each block as it is.</summary>
        public double AverageTime { get; set; }

        public double AverageCount { get; set; }

        public WeightingType WeightingType { get; set; } = WeightingType.Z;

        /// <summary>Centre of a band to measure alone [Hz]; null measures MinFrequency..MaxFrequency.</summary>
        public double? Frequency { get; set; }

        /// <summary>Width of the band around Frequency [octaves].</summary>
        public double? FrequencyBandwidth { get; set; }

        public double? MinFrequency { get; set; }

        public double? MaxFrequency { get; set; }

        public double RefRms => m_refRms;

        public double ProbeRms => m_probeRms;

        public event Action<Earside, double> NewRefRmsValueAvailable;

        public event Action<Earside, double> NewTubeRmsValueAvailable;

        public event Action<Earside, double, double> NewRmsValuesAvailable;

        public void Reset()
        {
            m_refRms = double.NaN;
            m_probeRms = double.NaN;
        }

        /// <summary>
        /// Takes one block of band levels [dB] and raises the averaged levels.
        /// </summary>
        public void Process(Earside earside, ProbePoint[] points)
        {
            if (points == null || points.Length == 0)
                return;

            GetRange(out var min, out var max);
            double refPower = 0, probePower = 0;
            foreach (var p in points)
            {
                if (p.Frequency < min || p.Frequency > max)
                    continue;
                var weight = Weighting(WeightingType, p.Frequency);
                refPower += Math.Pow(10, (p.Input + weight) / 10);
                probePower += Math.Pow(10, (p.Output + weight) / 10);
            }

            if (refPower <= 0 && probePower <= 0)
                return;

            m_refRms = Average(m_refRms, ToLevel(refPower));
            m_probeRms = Average(m_probeRms, ToLevel(probePower));
            AverageCount++;
            NewRefRmsValueAvailable?.Invoke(earside, m_refRms);
            NewTubeRmsValueAvailable?.Invoke(earside, m_probeRms);
            NewRmsValuesAvailable?.Invoke(earside, m_refRms, m_probeRms);
        }

        private void GetRange(out double min, out double max)
        {
            if (Frequency.HasValue)
            {
                var half = (FrequencyBandwidth ?? 1.0 / 3.0) / 2;
                min = Frequency.Value * Math.Pow(2, -half);
                max = Frequency.Value * Math.Pow(2, half);
                return;
            }
            min = MinFrequency ?? 0;
            max = MaxFrequency ?? double.MaxValue;
        }

        private double Average(double last, double level)
        {
            var time = AverageTime * (AveragingTimeFactor ?? 1.0);
            if (double.IsNaN(last) || time <= 0)
                return level;
            var alpha = Math.Min(1.0, SamplingInterval / time);
            // Averaged by power, as a level meter does.
            return ToLevel((1 - alpha) * Math.Pow(10, last / 10) + alpha * Math.Pow(10, level / 10));
        }

        private static double ToLevel(double power)
        {
            return power > 0 ? 10 * Math.Log10(power) : double.NegativeInfinity;
        }

        /// <summary>
        /// Frequency weighting [dB] of IEC 61672 (A, C) and the former B curve; Z and Undefined
        /// are flat.
        /// </summary>
        public static double Weighting(WeightingType weighting, double frequency)
        {
            double f2 = frequency * frequency;
            const double c1 = 20.6 * 20.6, c2 = 12194.0 * 12194.0;
            switch (weighting)
            {
                case WeightingType.A:
                    var ra = c2 * f2 * f2 / ((f2 + c1) * Math.Sqrt((f2 + 107.7 * 107.7) * (f2 + 737.9 * 737.9)) * (f2 + c2));
                    return 20 * Math.Log10(ra) + 2.0;
                case WeightingType.B:
                    var rb = c2 * f2 * frequency / ((f2 + c1) * Math.Sqrt(f2 + 158.5 * 158.5) * (f2 + c2));
                    return 20 * Math.Log10(rb) + 0.17;
                case WeightingType.C:
                    var rc = c2 * f2 / ((f2 + c1) * (f2 + c2));
                    return 20 * Math.Log10(rc) + 0.06;
                default:
                    return 0.0;
            }
        }
    }
}
