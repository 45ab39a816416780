using System;
using System.Linq;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Common
{
    public static class AudConstants
    {
        /// <summary>
        /// Returns speech correction
        /// </summary>
        public static double SpeechCorrection => 12.5;

        /// <summary>
        /// Returns 'true' if frequency is primary octave frequency in chain n/1 or n/2 or n/4
        /// </summary>
        public static bool IsPrimaryFrequency(int frequency)
        {
            // Integer division: 1000 becomes 8, a power of two, so it is primary; 750 becomes 6,
            // which is not.
            frequency /= 125;
            // Clearing the lowest set bit leaves zero only for powers of two and for zero.
            return (frequency & (frequency - 1)) == 0;
        }

        /// <summary>
        /// Returns an Frequencies array.
        /// </summary>
        public static int[] Frequencies { get; } =
            Enum.GetValues(typeof(AudioFrequencies))
                .Cast<int>()
                .Where(f => f <= (int)AudioFrequencies.EightThousand).ToArray();

        /// <summary>
        /// Returns an all Frequencies array.
        /// </summary>
        public static int[] AllFrequencies { get; } =
            Enum.GetValues(typeof(AudioFrequencies))
                .Cast<int>().ToArray();

        /// <summary>
        /// Returns a list of the frequencies that are valid to use in AUD.
        /// </summary>
        public static int[] AllAudFrequencies { get; } =
            Enum.GetValues(typeof(AudioFrequencies))
                .Cast<int>()
                .Where(f => f <= (int)AudioFrequencies.EightThousand ||
                            f == (int)AudioFrequencies.TwelveThousandFiveHundred ||
                            f == (int)AudioFrequencies.SixteenThousand ||
                            f == (int)AudioFrequencies.TwentyThousand)
                .ToArray();

        /// <summary>
        /// Returns a list of the mid-frequencies.
        /// </summary>
        public static int[] MidFrequencies { get; } =
            Enum.GetValues(typeof(AudioFrequencies))
                .Cast<int>()
                .Where(f => f > (int)AudioFrequencies.EightThousand &&
                            f <= (int)AudioFrequencies.TwelveThousandFiveHundred)
                .ToArray();
        /// <summary>
        /// Returns a list of the high frequencies.
        /// </summary>
        public static int[] HighFrequencies { get; } =
            Enum.GetValues(typeof(AudioFrequencies))
                .Cast<int>()
                .Where(f => f > (int)AudioFrequencies.EightThousand)
                .ToArray();
    }
}
