/*
 * Regroups a measured frequency response into logarithmically spaced bands. CalcBins, called
 * directly or from the constructor, fills the shared bin list, and both Calc overloads return null
 * until it holds bins. Each Calc makes one forward pass over the bins and the points together, so
 * points are expected in ascending frequency order. In that pass, dB levels are converted to
 * power, summed or averaged per bin, and converted back to dB at the bin's center frequency.
 */
using Common.Interfaces.Core.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Data.Helpers.Calc
{
    public class FftRecalulations
    {
        #region Precalc

        /// <summary>
        /// One band in integer Hz: Low and High are the inclusive limits a point's frequency is
        /// tested against, and Center is the frequency the result is reported at.
        /// </summary>
        private class Bin
        {
            public int Center;
            public int Low;
            public int High;
            public override string ToString()
            {
                return string.Format("{0}: [{1}:{2}]", Center, Low, High);
            }
        }

        /// <summary>
        /// Kept in ascending Center order: the lower loop in CalcBins inserts at the front, and the
        /// upper loop appends.
        /// </summary>
        private readonly List<Bin> m_bins = new List<Bin>();

        public FftRecalulations() { }

        public FftRecalulations(int bandsPerOctave, int minFreq, int maxFreq)
        {
            CalcBins(bandsPerOctave, minFreq, maxFreq);
        }

        public bool IsEmpty { get { return m_bins.Count == 0; } }

        public bool CalcBins(int bandsPerOctave, int minFreq, int maxFreq)
        {
            m_bins.Clear();

            // Centers use even indices and edges use odd ones, so centers end up 1/bandsPerOctave
            // octave apart. For example, with 3 bands the step is 6, centers fall at 125 and 157,
            // and the first bin spans 111..140.
            int step = bandsPerOctave * 2;

            if (minFreq < 125)
            {
                // Walks down from 125 Hz and stops at the first center below minFreq or at zero,
                // so every bin added here lies at or above minFreq.
                int index = -2;
                while (true)
                {
                    Bin bin = new Bin();
                    bin.Center = Index2Frequency(index, step);
                    if (bin.Center < minFreq || bin.Center <= 0)
                        break;
                    bin.Low = Index2Frequency(index - 1, step);
                    bin.High = Index2Frequency(index + 1, step);
                    m_bins.Insert(0, bin);
                    index -= 2;
                }
                // The lowest center is pulled down to minFreq so the requested start frequency
                // appears in the output.
                if (m_bins.Count != 0 && m_bins.First().Center > minFreq)
                    m_bins.First().Center = minFreq;
                // The upper loop now starts at 125 Hz with index 0, continuing the same grid. When
                // minFreq is already 125 or more, the grid starts at minFreq instead.
                minFreq = 125;
            }
            int idx = 0;
            while (true)
            {
                Bin bin = new Bin();
                bin.Center = Index2Frequency(idx, step, minFreq);
                // The first center at or past maxFreq becomes the final bin with its center set to
                // maxFreq. If that bin's lower edge already lies above maxFreq, it is dropped.
                if (bin.Center >= maxFreq)
                {
                    bin.Low = Index2Frequency(idx - 1, step, minFreq);
                    if (bin.Low > maxFreq)
                        break;
                    // Raising Low by one keeps this bin from sharing an edge frequency with the
                    // previous bin.
                    if (m_bins.Any() && m_bins.Last().High == bin.Low)
                        bin.Low += 1;
                    bin.Center = maxFreq;
                    bin.High = Index2Frequency(idx + 1, step, minFreq);
                    m_bins.Add(bin);
                    break;
                }
                if (bin.Center >= minFreq)
                {
                    bin.Low = Index2Frequency(idx - 1, step, minFreq);
                    bin.High = Index2Frequency(idx + 1, step, minFreq);
                    if (m_bins.Any() && bin.Low == m_bins.Last().High)
                        bin.Low += 1;
                    m_bins.Add(bin);
                }
                idx += 2;
            }
            return m_bins.Any();
        }

        public static int BandsPerOctave(int totalCount, double minFrequency, double maxFrequency)
        {
            // Number of points divided by the octaves spanned. For example, 31 points from 20 to
            // 20000 Hz give 31 / log2(1000) ≈ 3.11, which rounds to 3.
            return (int)Math.Round(totalCount/Math.Log(maxFrequency/minFrequency, 2D), MidpointRounding.AwayFromZero);
        }

        public static int BandsPerOctave(GainPoint[] points)
        {
            // Uses the first and last points as the frequency range, so the array must not be
            // empty.
            return BandsPerOctave(points.Length, points[0].Frequency, points[points.Length - 1].Frequency);
        }

        public static int BandsPerOctave(ProbePoint[] points)
        {
            return BandsPerOctave(points.Length, points[0].Frequency, points[points.Length - 1].Frequency);
        }

        public static int Index2Frequency(int index, int bandsPerOctave = 24, int startFrequency = 125)
        {
            // Each step of bandsPerOctave in the index doubles the frequency. For example, index
            // 24 with the defaults gives 250.
            double value = startFrequency * Math.Pow(2, index / (double)bandsPerOctave);
            return (int)Math.Round(value, MidpointRounding.AwayFromZero);
        }

        #endregion

        #region Calc

        public GainPoint[] Calc(GainPoint[] points, bool normalize = true)
        {
            if (points == null || points.Length == 0 || m_bins.Count == 0) 
                return null;
            List<GainPoint> result = new List<GainPoint>();                       // Результат
            int idxBin = 0;
            int idxPoint = 0;
            for (; idxBin < m_bins.Count(); idxBin++)
            {
                Bin bin = m_bins[idxBin];
                // Bins lying wholly above the last point are skipped, which ends the output there.
                if (bin.Low > points.Last().Frequency) break;
                double level = 0;                                                 // уровень
                int count = 0;
                // Only High is tested, so points below the first bin's Low are also counted into
                // the first bin.
                while (idxPoint < points.Length && points[idxPoint].Frequency <= bin.High)
                {
                    level += Db2Pow(points[idxPoint].Level);
                    idxPoint++;
                    count++;
                }
                // если точек не вошло в диапазон, то берем по одной слева и справа (если есть)
                if (count == 0)
                {
                    // справа
                    if (idxPoint < points.Length)
                    {
                        level += Db2Pow(points[idxPoint].Level);
                        count++;
                    }
                    // слева
                    if (idxPoint != 0)
                    {
                        level += Db2Pow(points[idxPoint - 1].Level);
                        count++;
                    }
                }
                // если есть данные для расчета
                if (count != 0)
                {
                    // Averaging power rather than dB: two 0 dB points give 0 dB when normalized
                    // and about 3.01 dB when summed.
                    if (normalize) level /= count;
                    level = Pow2db(level);
                    result.Add(new GainPoint(bin.Center, level));
                }
            }
            return result.ToArray();
        }

        public ProbePoint[] Calc(ProbePoint[] points, bool normalize = true)
        {
            // Same pass as the gain overload, with input and output handled in parallel under one
            // shared count.
            if (points == null || points.Length == 0 || m_bins.Count == 0) return null;
            List<ProbePoint> result = new List<ProbePoint>();                  // Результат
            int idxBin = 0;
            int idxPoint = 0;
            for (; idxBin < m_bins.Count(); idxBin++)
            {
                Bin bin = m_bins[idxBin];
                if (bin.Low > points.Last().Frequency) break;
                double input = 0d;                                                 // входной уровень
                double output = 0d;                                                // выходной уровень
                int count = 0;
                while (idxPoint < points.Length && points[idxPoint].Frequency <= bin.High)
                {
                    input += Db2Pow(points[idxPoint].Input);
                    output += Db2Pow(points[idxPoint].Output);
                    idxPoint++;
                    count++;
                }
                // если точек не вошло в диапазон, то берем по одной слева и справа (если есть)
                if (count == 0)
                {
                    // справа
                    if (idxPoint < points.Length)
                    {
                        input += Db2Pow(points[idxPoint].Input);
                        output += Db2Pow(points[idxPoint].Output);
                        count++;
                    }
                    // слева
                    if (idxPoint != 0)
                    {
                        input += Db2Pow(points[idxPoint - 1].Input);
                        output += Db2Pow(points[idxPoint - 1].Output);
                        count++;
                    }
                }
                // если есть данные для расчета
                if (count != 0)
                {
                    if (normalize)
                    {
                        input /= count;
                        output /= count;
                    }
                    input = Pow2db(input);
                    output = Pow2db(output);
                    result.Add(new ProbePoint(bin.Center, input, output));
                }
            }
            return result.ToArray();
        }

        private double Db2Pow(double value)
        {
            // dB to power ratio: 10 dB gives 10, and -10 dB gives 0.1.
            return Math.Pow(10, value / 10);
        }

        private double Pow2db(double value)
        {
            if (value > 0)
                return 10 * Math.Log10(value);
            // Non-positive power has no logarithm, so -120 dB serves as the floor.
            return -120;
        }

        #endregion
       
    }

}
