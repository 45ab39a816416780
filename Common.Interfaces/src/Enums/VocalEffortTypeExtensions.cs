using System;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Converts an integer to VocalEffortType and gets min and max vocal effort values for a vocal effort type
    /// </summary>
    public static class VocalEffortTypeExtensions
    {
        /// <summary>
        /// Convert an integer that specifies a dB sound presure level to a VocalEffortType
        /// </summary>
        /// <param name="level">Speaker output level to convert in dB SPL</param>
        /// <returns>A vocal effort type</returns>
        public static VocalEffortType ToVocalEffortType(this int level)
        {
            // Bands: 71-74 is Raised, 75-82 Loud and 83-90 Shout. Anything else, including levels
            // above 90, is Normal.
            if (level >= 71 && level <= 74)
            {
                return VocalEffortType.Raised;
            }
            if (level >= 75 && level <= 82)
            {
                return VocalEffortType.Loud;
            }
            if (level >= 83 && level <= 90)
            {
                return VocalEffortType.Shout;
            }

            return VocalEffortType.Normal;
        }

        /// <summary>
        /// Convert an double that specifies a dB sound presure level to a VocalEffortType
        /// </summary>
        /// <param name="level">Speaker output level to convert in dB SPL</param>
        /// <returns>A vocal effort type</returns>
        public static VocalEffortType ToVocalEffortType(this double level)
        {
            // Rounds half away from zero, so 70.5 becomes 71 and is Raised, while 70.4 stays
            // Normal.
            return ToVocalEffortType((int)Math.Round(level, MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// Gets min and max vocal effort values for a vocal effort type
        /// </summary>
        /// <param name="type">VocalEffortType to get min and max values for</param>
        /// <returns>Min and max vocal effort values</returns>
        public static (int, int) ToLevelRange(this VocalEffortType type)
        {
            switch (type)
            {
                case VocalEffortType.Raised:
                    return (71, 74);
                case VocalEffortType.Loud:
                    return (75, 82);
                case VocalEffortType.Shout:
                    return (83, 90);
                case VocalEffortType.Normal:
                default:
                    // Normal's range is 40 to 70, but ToVocalEffortType also gives Normal outside
                    // it, so the two do not round-trip.
                    return (40, 70);
            }
        }
    }
}
