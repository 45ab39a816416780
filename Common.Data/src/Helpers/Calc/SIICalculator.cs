using Common.Data.Aud.Audiometry;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Enums;

namespace Common.Data.Helpers.Calc
{
    /// <summary>
    /// Speech Intelligibility Index
    /// </summary>
    public class SIICalculator : AudiogramObserver
    {
        /// <summary>
        /// The four tables are parallel, in the same order and of the same length. FindPoint
        /// indexes them all with the same i.
        /// </summary>
        private static readonly short[] m_frequencies = { 250, 500, 1000, 2000, 4000, 8000 };
        private static readonly float[] m_bandImportanceOctave = { .0617f, .1671f, .2373f, .2648f, .2142f, .0549f };
        private static readonly float[] m_vocalEffortNormalSpeech = { 34.75f, 34.27f, 25.01f, 17.32f, 9.33f, 1.13f };
        private static readonly float[] m_internalNoiseSpectrum = { -3.9f, -9.7f, -12.5f, -17.7f, -25.9f, -7.1f };
        /// <summary>
        /// Every one of the six bands must have a level, or no SII is given.
        /// </summary>
        private const int m_minCount = 6;

        private double? m_sii;
        
        public SIICalculator(AudiometryCurveData dataCurve)
            : base(dataCurve)
        { }

        public double? SII
        {
            get { return m_sii; }
            set { SetProperty(value, ref m_sii); }
        }

        /// <summary>
        /// Calculates the internal noise spectrum at a given frequency by means of logarithmic interpolation
        /// </summary>
        /// <param name="frequency">frequency in Hz</param>
        /// <returns>internal noise at given frequency</returns>
        public static double? GetInternalNoiseSpectrum(int frequency)
        {
            return FindPoint(m_internalNoiseSpectrum, frequency);
        }

        /// <summary>
        /// Calculates the vocal effort for normal speech at a given frequency by means of logarithmic interpolation
        /// </summary>
        /// <param name="frequency">frequency in Hz</param>
        /// <returns>vocal effort at given frequency</returns>
        public static double? GetVocalEffort(int frequency)
        {
            return FindPoint(m_vocalEffortNormalSpeech, frequency);
        }

        /// <summary>
        /// Calculates the band importance at a given frequency by means of logarithmic interpolation
        /// </summary>
        /// <param name="frequency">frequency in Hz</param>
        /// <returns>band importance at given frequency</returns>
        public static double? GetBandImportance(int frequency)
        {
            return FindPoint(m_bandImportanceOctave, frequency);
        }

        /// <summary>
        /// Calculates SII based on the given points (ordered by frequency)
        /// </summary>
        /// <param name="curveData">source audiometric curve</param>
        /// <returns>SII if calculation is possible, null else</returns>
        public static double? CalculateSII(AudiometryCurveData curveData)
        {
            // Bone-conduction curves and curves that are not in HL mode yield null.
            if (curveData.TransducerData?.Type.IsBC() == true || !curveData.AudioMode.IsHL()) return null;

            IList<AudiometryDataPoint> points = GetSiiPoints(curveData);
            if (points == null) return null;

            double correction = 1d;

            int count = points.Count;
            double sii = 0;
            for (int i = 0; i < count; i++)
            {
                double? importance = GetBandImportance(points[i].Frequency);
                double? vocal = GetVocalEffort(points[i].Frequency);
                double? internalNoise = GetInternalNoiseSpectrum(points[i].Frequency);

                if (!importance.HasValue || !vocal.HasValue || !internalNoise.HasValue) return null;

                // The band's audibility is clamped to 0..1. At 1000 Hz with level 40: (25.01 − (40
                // − 12.5) + 15) / 30 = 0.417. With level 20 the value is 1.08, which clamps to 1.
                double weighting = System.Math.Max(0, System.Math.Min(1,
                        (vocal.Value - (points[i].Level + internalNoise.Value) + 15) / 30d));

                double normalized = correction * weighting;

                // The band importances sum to 1.0, so the SII stays within 0..1.
                sii += importance.Value * normalized;
            }
            sii = System.Math.Round(sii, 4);
            return sii;
        }

        private static IList<AudiometryDataPoint> GetSiiPoints(AudiometryCurveData curveData)
        {
            List<AudiometryDataPoint> plot = new List<AudiometryDataPoint>();
            for (int fi = 0; fi < m_frequencies.Length; fi++)
            {
                double? level = curveData.FindLevel(m_frequencies[fi], false);
                if (level.HasValue) plot.Add(new AudiometryDataPoint(m_frequencies[fi], level.Value));
            }

            // if the 0.25kHz or 8kHz points are not present, neighbouring levels are used instead
            if (plot.Count < m_minCount)
            {
                if (!plot.Any(p => p.Frequency == 250))
                {
                    double? p500 = curveData.FindLevel(500, false);
                    if (p500.HasValue) plot.Add(new AudiometryDataPoint(250, p500.Value));
                }
            }
            if (plot.Count < m_minCount)
            {
                if (!plot.Any(p => p.Frequency == 8000))
                {
                    // 6000 Hz is preferred. 4000 Hz is used only when 6000 Hz is missing.
                    double? p6000 = curveData.FindLevel(6000, false) ?? curveData.FindLevel(4000, false);
                    if (p6000.HasValue) plot.Add(new AudiometryDataPoint(8000, p6000.Value));
                }
            }

            // Substitutes are appended at the end, and this restores frequency order.
            plot = plot.OrderBy(p => p.Frequency).ToList();

            // Bands 500 to 4000 Hz have no substitute, so a gap there gives null.
            if (plot.Count < m_minCount) return null;

            return plot;
        }

        protected override void OnChanged()
        {
            CalculateSII();
        }

        private void CalculateSII()
        {
            SII = CalculateSII(CurveData);
        }

        /// <summary>
        /// Finds the first table frequency at or above the given one. An exact match returns the
        /// table value. Below 250 Hz the 250 Hz value is used. Between bands, the two neighbours
        /// are interpolated, e.g. 3000 Hz between 2000 and 4000. Above 8000 Hz the result is null.
        /// </summary>
        private static double? FindPoint(float[] points, float frequency)
        {
            for (int i = 0; i < m_frequencies.Length; i++)
            {
                if (m_frequencies[i] < frequency) continue;
                if (m_frequencies[i] == frequency) return points[i];
                if (i == 0) return points[0];
                return Calc.LogInterpolate(
                    frequency,
                    m_frequencies[i - 1], points[i - 1],
                    m_frequencies[i], points[i]
                    );
            }
            return null;
        }
    }
}
