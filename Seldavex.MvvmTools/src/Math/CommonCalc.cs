using System;
using System.Collections.Generic;

namespace Seldavex.MvvmTools.Math
{
	using Math = System.Math;

	/// <summary>
	/// Common mathematical calculations
	/// </summary>
	public static class CommonCalc
	{
		/// <summary>
		/// Lowest dB boundary that will transform back to near-zero without going to -Infinity
		/// </summary>
		public const double DB_DC_OFFSET = -500.0;

		/// <summary>
		/// Amplitude that matches DB_DC_OFFSET: 10^(-500/20) = 1e-25.
		/// </summary>
		public const double AMP_DC_OFFSET = 1e-25;

		/// <summary>
		/// Power that matches DB_DC_OFFSET: 10^(-500/10) = 1e-50.
		/// </summary>
		public const double POW_DC_OFFSET = 1e-50;

		public static double Db2Amp(double value)
		{
			// At or below -500 dB the result is exactly 0, so Db2Amp(Amp2Db(0)) returns 0.
			if (value > DB_DC_OFFSET)
			{
				return Math.Pow(10, value / 20.0);
			}
			else
			{
				return 0;
			}
		}

		public static double Amp2Db(double value)
		{
			// Zero and negative amplitudes have no logarithm. They map to the -500 dB floor
			// instead of -Infinity or NaN.
			if (value > 0)
			{
				return 20.0 * Math.Log10(value);
			}
			else
			{
				return DB_DC_OFFSET;
			}
		}

		public static double Db2Pow(double value)
		{
			if (value > DB_DC_OFFSET)
			{
				return Math.Pow(10, value / 10.0);
			}
			else
			{
				return 0;
			}
		}

		public static double Pow2Db(double value)
		{
			if (value > 0)
			{
				return 10.0 * Math.Log10(value);
			}
			else
			{
				return DB_DC_OFFSET;
			}
		}

		public static double Round(double value, int fractionDigits = 0)
		{
			return Math.Round(value, fractionDigits, MidpointRounding.AwayFromZero);
		}

		public static int RoundI(double value)
		{
			return (int)Math.Round(value, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Index 24 at 24 bands per octave from 125 Hz gives 250 Hz. Index -24 gives 63, because
		/// 62.5 rounds away from zero.
		/// </summary>
		public static int Index2Frequency(int index, int bandsPerOctave = 24, double startFrequency = 125)
		{
			return RoundI(startFrequency * Math.Pow(2, (double)index / bandsPerOctave));
		}

		/// <summary>
		/// Inverse of Index2Frequency, rounded to the nearest band. For example, 250 Hz gives index
		/// 24.
		/// </summary>
		public static int Frequency2Index(double frequency, int bandsPerOctave = 24, double startFrequency = 125)
		{
			return RoundI(bandsPerOctave * Math.Log(frequency / startFrequency, 2));
		}

		public static double NumberOfOctaves(double minFrequency, double maxFrequency)
		{
			return Math.Log(maxFrequency / minFrequency, 2);
		}

		public static int NumberOfFrequencies(double minFrequency, double maxFrequency, int bandsPerOctave)
		{
			// Both ends are counted: 125 to 250 Hz at 3 bands per octave gives 1*3 + 1 = 4. A
			// partial band at the top is truncated away.
			return (int)(Math.Log(maxFrequency / minFrequency, 2) * bandsPerOctave) + 1;
		}

		/// <summary>
		/// Returns bands per octave for given frequency table
		/// </summary>
		public static int BandsPerOctave(int totalCount, double minFrequency, double maxFrequency)
		{
			// Equal bounds would divide by log2(1) = 0.
			if (maxFrequency == minFrequency)
			{
				return 0;
			}
			else
			{
				// For example, 240 entries spanning 20 to 20480 Hz (10 octaves) give 24.
				return RoundI(totalCount / Math.Log(maxFrequency / minFrequency, 2));
			}
		}

		public static int BandsPerOctave(IList<int> frequencies)
		{
			// The list must be non-empty and ordered from low to high, because the first and last
			// entries are taken as the range.
			return BandsPerOctave(frequencies.Count, frequencies[0], frequencies[frequencies.Count - 1]);
		}

		/// <summary>
		/// Calculate frequency range for the frequency with given 1/N octave bandwidth
		/// </summary>
		/// <param name="frequency">Center frequency of the band</param>
		/// <param name="bandwidth">Octaves bandwidth</param>
		public static (double low, double high) BandwidthToFrequency(double frequency, double bandwidth)
		{
			// Half the bandwidth goes on each side. One octave around 1000 Hz gives factor
			// sqrt(2), about 707 to 1414 Hz, clamped to 20..20000 Hz.
			var factor = Math.Pow(2, 0.5 * bandwidth);
			return (
				Math.Max(20, frequency / factor),
				Math.Min(20000, frequency * factor));
		}
		public static (int low, int high) BandwidthToFrequency(int frequency, double bandwidth)
		{
			var factor = Math.Pow(2, 0.5 * bandwidth);
			// Floor and Ceiling round the integer limits outward, so the range still covers the
			// exact band.
			return (
				Math.Max(20, (int)Math.Floor(frequency / factor)),
				Math.Min(20000, (int)Math.Ceiling(frequency * factor)));
		}

		/// <summary>
		/// Calculate frequency range for the frequency with given 1/N octave bandwidth
		/// </summary>
		/// <param name="frequency">Center frequency of the band</param>
		/// <param name="bandwidth">Octaves bandwidth relative to center</param>
		public static (double low, double high) BandwidthToFrequency(double frequency, (double low, double high) bandwidth)
		{
			// Each side uses its own octave span in full, without halving.
			return (
				Math.Max(20, frequency / Math.Pow(2, bandwidth.low)),
				Math.Min(20000, frequency * Math.Pow(2, bandwidth.high)));
		}
		public static (int low, int high) BandwidthToFrequency(int frequency, (double low, double high) bandwidth)
		{
			return (
				Math.Max(20, (int)Math.Floor(frequency / Math.Pow(2, bandwidth.low))),
				Math.Min(20000, (int)Math.Ceiling(frequency * Math.Pow(2, bandwidth.high))));
		}

		/// <summary>
		/// Calculates 1/N octave frequency bandwidth
		/// </summary>
		/// <param name="centerFrequency">Center frequency of the band</param>
		/// <param name="cutoffFrequency">Low or high frequency of the band relative to center</param>
		/// <returns>Octaves bandwidth relative to center</returns>
		public static double FrequencyToBandwidth(double centerFrequency, double cutoffFrequency)
		{
			// Doubled because the cutoff lies half a band from the center. Center 1000 Hz with
			// cutoff 707 Hz gives about 1 octave.
			return Math.Abs(Math.Log(centerFrequency / cutoffFrequency, 2) * 2);
		}

		/// <summary>
		/// Calculates 1/N octave frequency bandwidth
		/// </summary>
		/// <param name="centerFrequency">Center frequency of the band</param>
		/// <param name="cutoffFrequency">Low and high frequency of the band</param>
		public static (double low, double high) FrequencyToBandwidth(double centerFrequency, (double low, double high) cutoffFrequency)
		{
			// Not doubled, matching the tuple overload of BandwidthToFrequency.
			return (
				Math.Abs(Math.Log(centerFrequency / cutoffFrequency.low, 2)),
				Math.Abs(Math.Log(centerFrequency / cutoffFrequency.high, 2)));
		}
	}
}
