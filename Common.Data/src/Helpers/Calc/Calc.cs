/*
 * Numeric helpers for frequency-response data. They cover dB and linear conversions, log-spaced
 * band indexing, interpolation and lookup, power-summed levels over whole lists or bandwidth
 * windows, exponential averaging, median and moving-average smoothing, and mean and standard
 * deviation. Most generic helpers use the list only for its Count and read each value through an
 * index delegate, so the caller picks which field is used. The ProbePoint and GainPoint overloads
 * wrap the generic ones by supplying those delegates. Range sums, nearest-point searches and
 * lookups stop at the first point at or beyond a bound, so they expect points in ascending
 * frequency. Level values are treated as dB, converted to power for summing and converted back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Seldavex.MvvmTools.Collections;
using Common.Interfaces.Core.Common;

namespace Common.Data.Helpers.Calc
{
    public static class Calc
    {
        #region Public Constants

        /// <summary>
        /// Default reach for GetAveragingAlpha: with 0.99, after `time` has elapsed the old value
        /// keeps a weight of 0.01, so the average has covered 99% of a step change.
        /// </summary>
        public const double FastAveragingReachFactor = 0.99;

        /// <summary>
        /// Slower reach for GetAveragingAlpha: after `time` has elapsed the old value still keeps a
        /// weight of one minus this, about 0.368.
        /// </summary>
        public const double DefaultAveragingReachFactor = 0.6321205588285577;

        #endregion

        #region Public Methods

        /// <summary>
        /// Values are read through getValue and written through putValue by index. When both
        /// delegates address the same storage, each window after the first reads medians already
        /// written by earlier windows. Returns false only when the window rounds to a single
        /// sample.
        /// </summary>
        public static bool MedianSmooth(int window, int count, Func<int, double> getValue, Action<int, double> putValue, int? windowWeight = null)
        {
            // Forces an odd window so there is a centre sample: 4 becomes 5, 5 stays 5, 0 becomes
            // 1.
            window = window | 1;

            // Half-width on each side of the centre: a window of 5 gives 2.
            int w = window / 2;

            // Windows of 0 or 1 leave w at 0, so nothing is read or written.
            if (w == 0)
            {
                return false;
            }

            // Rank taken from the sorted window. The default w is the middle element, the true
            // median; 0 would take the minimum. Must lie in 0..window-1.
            int ww = windowWeight ?? w;
            // One buffer is reused for every window, so each window is a fresh copy that the sort
            // can reorder freely.
            double[] additionalMemory = new double[window];

            // For count 10 and window 5, i runs 0..5 and writes centres 2..7. When count is
            // smaller than window, no window is processed.
            for (int i = 0; i < count - window + 1; i++)
            {
                for (int j = 0; j < window; j++)
                {
                    additionalMemory[j] = getValue(i + j);
                }

                Array.Sort(additionalMemory);

                putValue(i + w, additionalMemory[ww]);
            }


            // The first and last w indices have no full window, so their own values are copied
            // across. For count 10 and w 2 these are indices 0, 1, 9 and 8.
            for (int i = 0; i < w; i++)
            {
                putValue(i, getValue(i));
                putValue(count - i - 1, getValue(count - i - 1));
            }

            return true;
        }

        /// <summary>
        /// Midpoints go away from zero (2.5 → 3, -2.5 → -3), unlike the to-even default of
        /// Math.Round, which gives 2.5 → 2.
        /// </summary>
        public static double Round(double value, int fractionDigits = 0) => Math.Round(value, fractionDigits, MidpointRounding.AwayFromZero);

        public static int RoundI(double value) => (int)Math.Round(value, MidpointRounding.AwayFromZero);

        /// <summary>
        /// Power ratio from dB: 10 dB → 10, 3 dB → about 2.
        /// </summary>
        public static double Db2Pow(double value) => Math.Pow(10, value / 10);

        /// <summary>
        /// Zero or negative power maps to a -120 dB floor instead of -infinity or NaN; every RMS
        /// helper here relies on this for empty sums.
        /// </summary>
        public static double Pow2Db(double value) => (value > 0) ? (10 * Math.Log10(value)) : -120;

        /// <summary>
        /// Amplitude ratio from dB uses 20 per decade: 6 dB → about 2.
        /// </summary>
        public static double Db2Amp(double value) => Math.Pow(10, value / 20);

        public static double Amp2Db(double value) => (value > 0) ? (20 * Math.Log10(value)) : -120;

        /// <summary>
        /// Log-spaced band index to frequency: with 24 bands and a 125 Hz start, index 24 → 250 Hz,
        /// index 12 → about 176.8 Hz, index -24 → 62.5 Hz.
        /// </summary>
        public static double Index2Frequency(int index, int bandsPerOctave = 24, double startFrequency = 125.0) => startFrequency * Math.Pow(2, index / (double)bandsPerOctave);

        /// <summary>
        /// Inverse of Index2Frequency, rounded: 1000 Hz is 3 octaves above 125 Hz, giving 72.
        /// </summary>
        public static int Frequency2Index(double frequency, int bandsPerOctave = 24, double startFrequency = 125.0) => RoundI(bandsPerOctave * Math.Log(frequency / startFrequency, 2));

        /// <summary>
        /// 100 to 800 Hz gives 3. Equal bounds give 0, and a reversed range gives a negative count.
        /// </summary>
        public static double NumberOfOctaves(double minFrequency, double maxFrequency) => ((minFrequency == maxFrequency) ? 0.0 : Math.Log(maxFrequency / minFrequency, 2));

        /// <summary>
        /// Uses only the first and last points, so the list is taken as sorted. Fewer than two
        /// points give 0.
        /// </summary>
        public static double NumberOfOctaves(IList<ProbePoint> points) => ((points == null || points.Count < 2) ? 0.0 : NumberOfOctaves(points[0].Frequency, points[points.Count - 1].Frequency));

        /// <summary>
        /// Truncates, then adds one to count both ends: 125 to 1000 Hz at 24 bands gives 72 + 1 =
        /// 73.
        /// </summary>
        public static int NumberOfFrequencies(double minFrequency, double maxFrequency, int bandsPerOctave) => ((minFrequency == maxFrequency) ? 0 : (int)(Math.Log(maxFrequency / minFrequency, 2) * bandsPerOctave) + 1);

        /// <summary>
        /// Divides the count of points, not the count of gaps, by the octave span: 73 points over 3
        /// octaves gives 24.33, rounded to 24.
        /// </summary>
        public static int BandsPerOctave(int totalCount, double minFrequency, double maxFrequency) => RoundI(totalCount / Math.Log(maxFrequency / minFrequency, 2));

        /// <summary>
        /// These overloads read the first and last entries, so the list needs at least one element.
        /// </summary>
        public static int BandsPerOctave(IList<int> frequencies) => BandsPerOctave(frequencies.Count, frequencies[0], frequencies[frequencies.Count - 1]);

        public static int BandsPerOctave(IList<ProbePoint> points) => BandsPerOctave(points.Count, points[0].Frequency, points[points.Count - 1].Frequency);

        public static int BandsPerOctave(IList<GainPoint> points) => BandsPerOctave(points.Count, points[0].Frequency, points[points.Count - 1].Frequency);

        /// <summary>
        /// The bandwidth in octaves is split evenly around the centre. For 1000 Hz and 1 octave the
        /// multiplier is about 1.414, giving 707.1 to 1414.2. Results are clamped to 20–20000.
        /// </summary>
        public static (double from, double to) BandwidthToFrequency(double frequency, double bandwidth)
        {
            double multiplier = Math.Pow(2, 0.5 * bandwidth);
            return (Math.Max(20, frequency / multiplier), Math.Min(20000, frequency * multiplier));
        }

        /// <summary>
        /// The lower edge is floored and the upper edge ceiled, so the window only widens. For 1000
        /// Hz and 1/12 octave this gives 971 to 1030.
        /// </summary>
        public static (int from, int to) BandwidthToFrequency(int frequency, double bandwidth)
        {
            double multiplier = Math.Pow(2, 0.5 * bandwidth);
            return (Math.Max(20, (int)Math.Floor(frequency / multiplier)), Math.Min(20000, (int)Math.Ceiling(frequency * multiplier)));
        }

        /// <summary>
        /// Inverse of BandwidthToFrequency: the octave distance to the cutoff doubled, taken as
        /// absolute so either side works. 1000 Hz and 707 Hz give about 1.0.
        /// </summary>
        public static double FrequencyToBandwidth(double centerFrequency, double cutoffFrequency) => Math.Abs(Math.Log(centerFrequency / cutoffFrequency, 2) * 2);

        /// <summary>
        /// Straight-line interpolation. Exact key matches return the stored value directly. Key 15
        /// between (10, 2) and (20, 6) gives 4.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Interpolate(double key, double key1, double value1, double key2, double value2)
        {
            if (key == key1)
            {
                return value1;
            }
            else if (key == key2)
            {
                return value2;
            }

            return value1 + ((value2 - value1) / (key2 - key1) * (key - key1));
        }

        /// <summary>
        /// Keys are interpolated on a natural-log axis while values stay linear, so all keys must
        /// be positive. Key 200 between (100, 0) and (400, 6) is halfway in log terms and gives 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double LogInterpolate(double key, double key1, double value1, double key2, double value2)
        {
            if (key == key1)
            {
                return value1;
            }
            else if (key == key2)
            {
                return value2;
            }


            key = Math.Log(key);
            key1 = Math.Log(key1);
            key2 = Math.Log(key2);

            return value1 + ((value2 - value1) / (key2 - key1) * (key - key1));
        }

        /// <summary>
        /// Passes the element by reference so the action can change the element stored in the
        /// array, including value-type elements.
        /// </summary>
        public delegate void PointAction<TPoint>(ref TPoint point);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ForEach<TPoint>(TPoint[] points, PointAction<TPoint> actionPredicate)
        {
            for (int i = 0; i < points.Length; i++)
            {
                actionPredicate(ref points[i]);
            }
        }

        /// <summary>
        /// The condition receives the element by value; only the action gets the reference into the
        /// array.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ForEach<TPoint>(TPoint[] points, Func<TPoint, bool> conditionPredicate, PointAction<TPoint> actionPredicate)
        {
            for (int i = 0; i < points.Length; i++)
            {
                if (conditionPredicate(points[i]))
                {
                    actionPredicate(ref points[i]);
                }
            }
        }

        /// <summary>
        /// The list supplies only the count; the predicate receives the index and reads whatever it
        /// needs.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Sum<TPoint>(IList<TPoint> points, Func<int, double> valuePredicate)
        {
            double sum = 0;

            for (int i = 0; i < points.Count; i++)
            {
                sum += valuePredicate(i);
            }

            return sum;
        }

        /// <summary>
        /// A strict comparison keeps the first of equal maxima. Returns -1 when startIndex is at or
        /// past Count. NaN values never compare greater, so they are never chosen.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int MaxIndex<TPoint>(IList<TPoint> points, Func<int, double> valuePredicate, int startIndex = 0)
        {
            double max = double.MinValue;
            int index = -1;
            for (int i = startIndex; i < points.Count; i++)
            {
                double value = valuePredicate(i);
                if (value > max)
                {
                    max = value;
                    index = i;
                }
            }

            return index;
        }

        /// <summary>
        /// Mirror of MaxIndex: the first of equal minima wins, and -1 is returned when no index is
        /// scanned.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int MinIndex<TPoint>(IList<TPoint> points, Func<int, double> valuePredicate, int startIndex = 0)
        {
            double min = double.MaxValue;
            int index = -1;
            for (int i = startIndex; i < points.Count; i++)
            {
                double value = valuePredicate(i);

                if (value < min)
                {
                    min = value;
                    index = i;
                }
            }

            return index;
        }
        /// <summary>
        /// Linear scan with no ordering needed. It returns the first index with the smallest
        /// absolute difference, or -1 when nothing is scanned.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int FindClosest<TPoint>(IList<TPoint> points, double closestTo, Func<int, double> valuePredicate, int startIndex = 0)
        {
            double min = double.MaxValue;
            int index = -1;
            for (int i = startIndex; i < points.Count; i++)
            {
                double delta = Math.Abs(closestTo - valuePredicate(i));
                if (delta < min)
                {
                    min = delta;
                    index = i;
                }
            }

            return index;
        }

        /// <summary>
        /// Expects ascending values. It stops at the first value at or above compareTo and chooses
        /// between that value and its predecessor, even when the predecessor lies before
        /// startIndex. Returns -1 when every value is below compareTo.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int FindClosestSorted(int count, double compareTo, Func<int, double> getValue, int startIndex = 0)
        {
            for (int i = startIndex; i < count; i++)
            {
                var res = getValue(i);

                if (res < compareTo)
                {
                    continue;
                }

                if (i < 1) // zero based cell #
                {
                    return i;
                }

                // Ties go to the upper value: with 100 and 200 and compareTo 150, both distances
                // are 50 and index 1 is returned.
                if (Math.Abs(getValue(i - 1) - compareTo) >= Math.Abs(res - compareTo))
                {
                    return i;
                }
                return i - 1;

            }
            return -1;
        }

        /// <summary>
        /// Linear scan for the first key at or above the target. Keys are taken as ascending.
        /// Outside the key range on either side the result is null. Keys 100 and 200 with values 0
        /// and 6 give 3 for key 150 when linear.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double? FindPoint<TPoint>(IList<TPoint> points, double key, Func<int, double> keyPredicate, Func<int, double> valuePredicate, bool islogarithmic = false)
        {
            int ind = -1;

            for (int i = 0; i < points.Count && ind == -1; i++)
            {
                if (keyPredicate(i) >= key)
                {
                    ind = i;
                }
            }

            if (ind < 0)
            {
                return null;
            }

            // An exact key match skips interpolation. This also covers the first point, where the
            // next check would otherwise return null.
            if (keyPredicate(ind) == key)
            {
                return valuePredicate(ind);
            }

            if (ind == 0)
            {
                return null;
            }

            return islogarithmic ? LogInterpolate(key, keyPredicate(ind - 1), valuePredicate(ind - 1), keyPredicate(ind), valuePredicate(ind)) :
                Interpolate(key, keyPredicate(ind - 1), valuePredicate(ind - 1), keyPredicate(ind), valuePredicate(ind));
        }

        /// <summary>
        /// Relies on MaxIndex finding an index, so the list must have at least one point.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Max<TPoint>(IList<TPoint> points, Func<int, double> valuePredicate) => valuePredicate(MaxIndex(points, valuePredicate));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Min<TPoint>(IList<TPoint> points, Func<int, double> valuePredicate) => valuePredicate(MinIndex(points, valuePredicate));

        /// <summary>
        /// Sums power, not an average: two points at 0 dB give 2, that is 3.01 dB. An empty list
        /// sums to 0 and returns the -120 floor.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Rms<TPoint>(IList<TPoint> points, Func<int, double> valuePredicate)
        {
            double rms = 0;

            for (int i = 0; i < points.Count; i++)
            {
                rms += Db2Pow(valuePredicate(i));
            }

            return Pow2Db(rms);
        }

        /// <summary>
        /// Mean power: 0 dB and 10 dB give (1 + 10) / 2 = 5.5, that is 7.4 dB. An empty list
        /// divides 0 by 0, and the NaN fails the check in Pow2Db, giving -120.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double RmsAverage<TPoint>(IList<TPoint> points, Func<int, double> valuePredicate)
        {
            double rms = 0;

            for (int i = 0; i < points.Count; i++)
            {
                rms += Db2Pow(valuePredicate(i));
            }

            return Pow2Db(rms / points.Count);
        }

        /// <summary>
        /// Unlike the generic overload, a null or empty list returns 0 here rather than -120.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Rms(IList<ProbePoint> points, ProbePoint.Type type = ProbePoint.Type.Output)
        {
            if (points == null || points.Count == 0)
            {
                return 0;
            }

            double rms = 0;

            for (int i = 0; i < points.Count; i++)
            {
                rms += Db2Pow(points[i].GetValue(type));
            }

            rms = Pow2Db(rms);

            return rms;
        }

        /// <summary>
        /// A bound of 0 means the matching end of the list. The loop breaks at the first point
        /// above maxFreq, so points must be ascending. A range holding no points returns -120.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double RmsRange(IList<ProbePoint> points, ProbePoint.Type type = ProbePoint.Type.Output, double minFreq = 0, double maxFreq = 0)
        {
            if (points == null || points.Count == 0)
            {
                return 0;
            }

            double rms = 0;

            if (minFreq == 0)
            {
                minFreq = points[0].Frequency;
            }

            if (maxFreq == 0)
            {
                maxFreq = points[points.Count - 1].Frequency;
            }

            for (int i = 0; i < points.Count; i++)
            {
                if (points[i].Frequency < minFreq) continue;
                if (points[i].Frequency > maxFreq) break;

                rms += Db2Pow(points[i].GetValue(type));
            }

            rms = Pow2Db(rms);

            return rms;
        }

        /// <summary>
        /// Computes the Input and Output power sums in one pass over the list.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Rms(IList<ProbePoint> points, out double inputRms, out double outputRms)
        {
            inputRms = outputRms = 0;

            if (points == null || points.Count == 0)
            {
                return;
            }

            for (int i = 0; i < points.Count; i++)
            {
                inputRms += Db2Pow(points[i].Input);
                outputRms += Db2Pow(points[i].Output);
            }

            inputRms = Pow2Db(inputRms);
            outputRms = Pow2Db(outputRms);
        }

        /// <summary>
        /// When the range covers the whole list, the full Rms is used. A maxFreq of 0 fails that
        /// check and is then replaced with the last frequency, giving the same result.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void RmsRange(IList<ProbePoint> points, out double inputRms, out double outputRms, double minFreq = 0, double maxFreq = 0)
        {
            inputRms = outputRms = 0;

            if (points == null || points.Count == 0)
            {
                return;
            }

            if (minFreq <= points[0].Frequency && maxFreq >= points[points.Count - 1].Frequency)
            {
                Rms(points, out inputRms, out outputRms);
                return;
            }

            if (minFreq == 0)
            {
                minFreq = points[0].Frequency;
            }

            if (maxFreq == 0)
            {
                maxFreq = points[points.Count - 1].Frequency;
            }

            for (int i = 0; i < points.Count; i++)
            {
                if (points[i].Frequency < minFreq) continue;
                if (points[i].Frequency > maxFreq) break;

                inputRms += Db2Pow(points[i].Input);
                outputRms += Db2Pow(points[i].Output);
            }

            inputRms = Pow2Db(inputRms);
            outputRms = Pow2Db(outputRms);
        }

        /// <summary>
        /// Rounds the centre and uses the integer window from BandwidthToFrequency. That window is
        /// at least 20, so the zero-means-end defaults of RmsRange are not triggered. At 1000 Hz
        /// and 1/12 octave, points from 971 to 1030 are summed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void RmsBandwidth(IList<ProbePoint> points, out double inputRms, out double outputRms, double frequency, double bandwidth = 1.0 / 12)
        {
            (int from, int to) = BandwidthToFrequency((int)Math.Round(frequency, MidpointRounding.AwayFromZero), bandwidth);
            RmsRange(points, out inputRms, out outputRms, from, to);
        }

        /// <summary>
        /// Single-channel version of the window sum above, reading the chosen value type.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double RmsBandwidth(IList<ProbePoint> points, double frequency, double bandwidth = 1.0 / 12, ProbePoint.Type type = ProbePoint.Type.Output)
        {
            (int from, int to) = BandwidthToFrequency((int)Math.Round(frequency, MidpointRounding.AwayFromZero), bandwidth);
            return RmsRange(points, type, from, to);
        }

        /// <summary>
        /// Goes through the generic overload, so an empty list yields -120.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Rms(IList<GainPoint> points) => Rms(points, i => points[i].Gain);

        /// <summary>
        /// Every point is tested against the window without breaking early, so point order does not
        /// matter here. The window edges are integers compared with the point frequencies.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Rms<TPoint>(IList<TPoint> points, double frequency, double bandwidth, Func<int, double> frequencyPredicate, Func<int, double> valuePredicate)
        {
            (int from, int to) = BandwidthToFrequency((int)Math.Round(frequency, MidpointRounding.AwayFromZero), bandwidth);

            double rms = 0;

            for (int i = 0; i < points.Count; i++)
            {
                double point_freq = frequencyPredicate(i);

                if (point_freq < from || point_freq > to)
                {
                    continue;
                }

                rms += Db2Pow(valuePredicate(i));
            }

            rms = Pow2Db(rms);

            return rms;
        }

        /// <summary>
        /// Mean power over the points inside the window. When no point falls inside, it returns 0
        /// instead of the -120 floor.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double RmsAverage<TPoint>(IList<TPoint> points, double frequency, double bandwidth, Func<int, double> frequencyPredicate, Func<int, double> valuePredicate)
        {
            (int from, int to) = BandwidthToFrequency((int)Math.Round(frequency, MidpointRounding.AwayFromZero), bandwidth);

            double rms = 0;
            int elements = 0;

            for (int i = 0; i < points.Count; i++)
            {
                double point_freq = frequencyPredicate(i);

                if (point_freq < from || point_freq > to)
                {
                    continue;
                }

                rms += Db2Pow(valuePredicate(i));

                ++elements;
            }

            if (elements == 0)
            {
                return 0;
            }

            rms = Pow2Db(rms / elements);

            return rms;
        }
        
        /// <summary>
        /// Reads Output unless another value delegate is given.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Rms(IList<ProbePoint> points, double frequency, double bandwidth = 1.0/12, Func<int, double> valuePredicate = null) => Rms(points, frequency, bandwidth, ( i ) => points[i].Frequency, valuePredicate ?? (( i ) => points[i].Output));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double RmsAverage(IList<ProbePoint> points, double frequency, double bandwidth = 1.0 / 12, Func<int, double> valuePredicate = null) => RmsAverage(points, frequency, bandwidth, (i) => points[i].Frequency, valuePredicate ?? ((i) => points[i].Output));

        /// <summary>
        /// Uses Gain for both the summed and the averaged window forms.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Rms(IList<GainPoint> points, double frequency, double bandwidth = 1.0 / 12) => Rms(points, frequency, bandwidth, ( i ) => points[i].Frequency, ( i ) => points[i].Gain);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double RmsAverage(IList<GainPoint> points, double frequency, double bandwidth = 1.0 / 12) => RmsAverage(points, frequency, bandwidth, ( i ) => points[i].Frequency, ( i ) => points[i].Gain);

        /// <summary>
        /// Yields alpha = (1 - reachFactor)^(samplingTime / time). For time 1 s, samplingTime 0.1 s
        /// and 0.99, alpha is about 0.631, and ten updates leave 0.631^10 = 0.01 of the old value.
        /// A time of 0 gives alpha 0, meaning no averaging.
        /// </summary>
        public static double GetAveragingAlpha(double time, double samplingTime, double reachFactor = FastAveragingReachFactor) => time == 0 ? 0 : Math.Pow(1 / (1 - reachFactor), -samplingTime / time);

        /// <summary>
        /// Equivalent to alpha·old + (1 - alpha)·new. A NaN old value seeds the average with the
        /// new one; alpha 1 holds the old value.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double AverageLinear(double newValue, double oldValue, double alpha) => double.IsNaN(oldValue) ? newValue : (newValue + alpha * (oldValue - newValue));

        /// <summary>
        /// Blends in the power domain: new 0 dB, old 10 dB and alpha 0.5 give 1 + 0.5·(10 - 1) =
        /// 5.5, that is 7.4 dB, where AverageLinear would give 5 dB.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double AverageDb(double newValue, double oldValue, double alpha)
        {
            if (double.IsNaN(oldValue))
            {
                return newValue;
            }

            newValue = Db2Pow(newValue);
            return Pow2Db(newValue + alpha * (Db2Pow(oldValue) - newValue));
        }

        #region Calculate point at freq

        /// <summary>
        /// Unlike the key-based FindPoint, this clamps. Frequencies above the last point return the
        /// last value, and those below the first point return the first value. Only in-between
        /// frequencies are interpolated, linearly.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double? FindPoint<TPoint>(IList<TPoint> points, int frequency, Func<int, double> valuePredicate) where TPoint : IProbePoint
        {
            int ind = points?.FindIndex(p => p.Frequency >= frequency) ?? -1;

            // No point reaches the frequency, so the last point's value is used.
            if (ind < 0)
            {
                return valuePredicate(points.Count - 1);
            }

            if (points[ind].Frequency == frequency || ind == 0)
            {
                return valuePredicate(ind);
            }

            return Interpolate(frequency, points[ind - 1].Frequency, valuePredicate(ind - 1), points[ind].Frequency, valuePredicate(ind));
        }

        /// <summary>
        /// Reads the chosen value type of each ProbePoint.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double? FindPoint(IList<ProbePoint> points, int frequency, ProbePoint.Type type = ProbePoint.Type.Output) => FindPoint(points, frequency, ( i ) => points[i].GetValue(type));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double? FindPoint(IList<GainPoint> points, int frequency) => FindPoint(points, frequency, ( i ) => points[i].Gain);

        /// <summary>
        /// Same nearest-neighbour rule as FindClosestSorted, comparing integer frequencies; ties go
        /// to the upper point.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int FindClosest<TPoint>(IList<TPoint> points, int frequency, int startIndex = 0) where TPoint : IProbePoint
        {
            for (int i = startIndex; i < points.Count; i++)
            {
                if (points[i].Frequency < frequency)
                {
                    continue;
                }

                if (i < 1) // zero based cell #
                {
                    return i;
                }

                if (Math.Abs(points[i - 1].Frequency - frequency) >= Math.Abs(points[i].Frequency - frequency))
                {
                    return i;
                }
                return i - 1;

            }
            return -1;
        }

        // Calculate and find additives - calculate hfa
        public static double? CalculateHfa(IEnumerable<int> hfaFrequencies, IList<ProbePoint> points, ProbePoint.Type type = ProbePoint.Type.Output)
        {
            // Averages the looked-up dB values arithmetically, not in power: -3 at one frequency
            // and -5 at another give -4. An empty frequency sequence returns null.
            double sum = 0;
            int number = 0;

            foreach (var frequency in hfaFrequencies)
            {
                var value = FindPoint(points, frequency, type);

                if (value != null)
                {
                    ++number;
                    sum += (double)value;
                }
            }

            return number > 0 ? sum / number : (double?)null;
        }

        #endregion

        #region Probe point operation

        // ProbePointOperation
        public static void Add(ref ProbePoint point, double k)
        {
            // Applies the same scalar to both channels; on dB values this shifts the level.
            point.Input += k;
            point.Output += k;
        }

        public static void Subtract(ref ProbePoint point, double k)
        {
            point.Input -= k;
            point.Output -= k;
        }

        public static void Add(ref ProbePoint point, ref ProbePoint addend)
        {
            point.Input += addend.Input;
            point.Output += addend.Output;
        }

        /// <summary>
        /// Combines two levels by power: 0 dB and 0 dB give 3.01 dB on each channel.
        /// </summary>
        public static void AddPower(ref ProbePoint point, ref ProbePoint addend)
        {
            point.Input = Pow2Db(Db2Pow(point.Input) + Db2Pow(addend.Input));
            point.Output = Pow2Db(Db2Pow(point.Output) + Db2Pow(addend.Output));
        }

        public static void Subtract(ref ProbePoint point, ref ProbePoint subbtrahend)
        {
            point.Input -= subbtrahend.Input;
            point.Output -= subbtrahend.Output;
        }

        /// <summary>
        /// Scales both channels; Smooth uses Divide to turn a running sum into a mean.
        /// </summary>
        public static void Multiply(ref ProbePoint point, double k)
        {
            point.Input *= k;
            point.Output *= k;
        }

        public static void Divide(ref ProbePoint point, double k)
        {
            point.Input /= k;
            point.Output /= k;
        }

        /// <summary>
        /// Channel-by-channel product and quotient: Input pairs with Input, Output with Output.
        /// </summary>
        public static void Multiply(ref ProbePoint point, ref ProbePoint multiplier)
        {
            point.Input *= multiplier.Input;
            point.Output *= multiplier.Output;
        }

        public static void Divide(ref ProbePoint point, ref ProbePoint divisor)
        {
            point.Input /= divisor.Input;
            point.Output /= divisor.Output;
        }

        #endregion

        #region Calculate smooth

        /// <summary>
        /// Moving average, with the first and last points repeated beyond the edges. Input and
        /// Output are averaged as stored, with no dB-to-power conversion. Returns null for null
        /// input, fewer than 12 bands per octave, an array shorter than the window, or a window of
        /// one.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ProbePoint[] Smooth(ProbePoint[] points, int smoothIndex = 0)
        {
            if (points == null)
            {
                return null;
            }
                  
            // For 290 points the automatic width is 2·290/145 = 4, which becomes 5 and then a
            // half-width of 2, averaging 5 points.
            if (BandsPerOctave(points) >= 12)
            {
                if (smoothIndex <= 0)
                {
                    // This branch only runs when smoothIndex <= 0, so the width is derived from
                    // the number of points instead.
                    smoothIndex = (int)Math.Round(2 * (double)points.Length / 145);
                }

                smoothIndex |= 1; // make odd 1,3,5,7...   

                // Compared before halving, so a width of 5 needs at least 5 points.
                if (points.Length < smoothIndex)
                {
                    return null; // can't smooth
                }

                // Turns the odd full width into a half-width: 5 → 2, 3 → 1, 1 → 0.
                smoothIndex /= 2; // for backward compatibility
            }
            else
            {
                return null;
            }
       
            if (smoothIndex == 0)
            {
                return null; // can't smooth        
            }

            

            ProbePoint[] smooth = new ProbePoint[points.Length];

            // Save start point
            ProbePoint point = new ProbePoint()
            {
                Input = points[0].Input * (smoothIndex + 1),
                Output = points[0].Output * (smoothIndex + 1)
            };

            // The starting sum is p0 counted smoothIndex + 1 times plus p1..pk. With k = 2 this is
            // 3·p0 + p1 + p2, which is the window for index 0 with the left side padded by p0.
            for (int i = 1; i <= smoothIndex; i++)
            {
                Add(ref point, ref points[i]);
            }

            int denominator = 2 * smoothIndex + 1;
            int subtract = -smoothIndex;
            int add = smoothIndex + 1;

            // Each step emits sum / denominator, then drops index subtract (clamped to 0) and adds
            // index add (clamped to the last index). With k = 2, after i = 0 the sum becomes 2·p0
            // + p1 + p2 + p3, the window for index 1.
            for (int i = 0; i < points.Length; i++)
            {
                // The output point takes this point's frequency and the running sum, and is then
                // divided into the mean.
                smooth[i] = new ProbePoint(points[i].Frequency, ref point);
                Divide(ref smooth[i], denominator);

                Subtract(ref point, ref points[subtract <= 0 ? 0 : subtract]);
                Add(ref point, ref points[add >= points.Length ? points.Length - 1 : add]);

                subtract++;
                add++;
            }

            return smooth;
        }

        /// <summary>
        /// Same moving average as the ProbePoint overload, applied to Gain only, with the same null
        /// cases and edge padding.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static GainPoint[] Smooth(GainPoint[] points, int smoothIndex = 0)
        {
            if (points == null)
            {
                return null;
            }
            
            if (BandsPerOctave(points) >= 12)
            {
                if (smoothIndex <= 0)
                {
                    smoothIndex = (int)Math.Round(2 * (double)points.Length / 145);
                }

                smoothIndex |= 1; // make odd 1,3,5,7...   

                if (points.Length < smoothIndex)
                {
                    return null; // can't smooth
                }

                smoothIndex /= 2; // for backward compatibility
            }
            else
            {
                return null;
            }
       
            if (smoothIndex == 0)
            {
                return null; // can't smooth        
            }
            
            GainPoint[] smooth = new GainPoint[points.Length];

            // Save start point
            GainPoint point = new GainPoint()
            {
                Gain = points[0].Gain * (smoothIndex + 1)
            };

            // Builds the padded starting sum, for example 3·g0 + g1 + g2 when the half-width is 2.
            for (int i = 1; i <= smoothIndex; i++)
            {
                point.Gain += points[i].Gain;
            }
                        
            int denominator = 2 * smoothIndex + 1;
            int subtract = -smoothIndex;
            int add = smoothIndex + 1;

            for (int i = 0; i < points.Length; i++)
            {
                smooth[i] = new GainPoint(points[i].Frequency, ref point);
                smooth[i].Gain /= denominator;

                // The slide updates the running sum in place, so the output depends on the order
                // of the subtraction and the addition per step only through their clamped indices.
                point.Gain -= points[subtract <= 0 ? 0 : subtract].Gain;
                point.Gain += points[add >= points.Length ? points.Length - 1 : add].Gain;

                subtract++;
                add++;
            }

            return smooth;
        }

        #endregion

        #region Calculate mean, standard deviation

        /// <summary>
        /// Arithmetic mean of the values whose frequency lies in the range; a bound of 0 means the
        /// matching end of the array. An empty array or an empty range returns 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double CalcMean<TPoint>(TPoint[] points, Func<int, double> valuePredicate, int minFreq = 0, int maxFreq = 0)
            where TPoint : IProbePoint
        {
            if (points.Length == 0)
            {
                return 0;
            }

            if (minFreq == 0)
            {
                minFreq = points[0].Frequency;
            }

            if (maxFreq == 0)
            {
                maxFreq = points[points.Length - 1].Frequency;
            }

            int number_of_freq = 0;
            double mean = 0;

            for (int i = 0; i < points.Length; i++)
            {
                // Breaking at the first frequency above maxFreq skips the rest, so ascending
                // frequencies are needed for a correct result.
                if (points[i].Frequency > maxFreq)
                {
                    break; // freqs are sorted
                }

                if (points[i].Frequency >= minFreq)
                {
                    mean += valuePredicate(i);
                    number_of_freq++;
                }
            }

            return number_of_freq > 0 ? mean / number_of_freq : 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double CalcMean(GainPoint[] points, int minFreq = 0, int maxFreq = 0)
            => CalcMean(points, i => points[i].Gain, minFreq, maxFreq);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double CalcMean(ProbePoint[] points, ProbePoint.Type type = ProbePoint.Type.Output, int minFreq = 0, int maxFreq = 0)
            => CalcMean(points, i => points[i].GetValue(type), minFreq, maxFreq);

        /// <summary>
        /// One-pass running mean and variance update, returning the population standard deviation
        /// (divided by n) together with the mean. An empty array or range gives (0, 0).
        /// </summary>
        public static (double stdDev, double mean) CalcStdDev<TPoint>(TPoint[] points, Func<int, double> valuePredicate, int minFreq = 0, int maxFreq = 0) where TPoint : IProbePoint
        {
            if (points.Length == 0)
            {
                return (0, 0);
            }

            if (minFreq == 0)
            {
                minFreq = points[0].Frequency;
            }

            if (maxFreq == 0)
            {
                maxFreq = points[points.Length - 1].Frequency;
            }

            double mean = 0;
            double M2 = 0;
            int number_of_freq = 0;

            for (int i = 0; i < points.Length; i++)
            {
                if (points[i].Frequency > maxFreq)
                {
                    break; // freqs are sorted
                }

                if (points[i].Frequency >= minFreq)
                {
                    number_of_freq++;

                    double x = valuePredicate(i);
                    // For values 2 and 4, the second step has delta 2, the mean becomes 3, and M2
                    // grows by 2·(4 - 3) = 2, so the deviation is sqrt(2 / 2) = 1 with mean 3.
                    double delta = x - mean;
                    mean += delta / number_of_freq;
                    M2 += delta * (x - mean);
                }
            }

            return number_of_freq > 0 ? (Math.Sqrt(M2 / number_of_freq), mean) : (0, 0);
        }

        /// <summary>
        /// Uses Gain; the ProbePoint overload below reads the chosen value type.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static (double stdDev, double mean) CalcStdDev(GainPoint[] points, int minFreq = 0, int maxFreq = 0)
            => CalcStdDev(points, ( i ) => points[i].Gain, minFreq, maxFreq);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static (double stdDev, double mean) CalcStdDev(ProbePoint[] points, ProbePoint.Type type = ProbePoint.Type.Output, int minFreq = 0, int maxFreq = 0)
            => CalcStdDev(points, ( i ) => points[i].GetValue(type), minFreq, maxFreq);

        #endregion

        #endregion
    }
}
