using System;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Extension methods for the <seealso cref="ScreenSide"/> enums
    /// </summary>
    public static class ScreenSideExtensions
    {
        /// <summary>
        /// Checks if a screen side is assigned, i.e. not undefined
        /// </summary>
        /// <param name="screenSide">Screen side to check</param>
        /// <returns>True if the screen side is defined</returns>
        public static bool IsAssigned(this ScreenSide screenSide)
        {
            return screenSide != ScreenSide.Undefined;
        }

        /// <summary>
        /// Checks if the screen side is a single side, i.e. assigned and not all
        /// </summary>
        /// <param name="screenSide">Screen side to check</param>
        /// <returns>True if the screen side is a single side</returns>
        public static bool IsSide(this ScreenSide screenSide)
        {
            // All is assigned but is not a single side.
            return IsAssigned(screenSide) && screenSide != ScreenSide.All;
        }

        /// <summary>
        /// Check if a screen side includes another screen side
        /// </summary>
        /// <param name="screenSide">Screen side to check if or has the screen side</param>
        /// <param name="includedScreenSide">Screen side to check for</param>
        /// <returns></returns>
        public static bool Includes(this ScreenSide screenSide, ScreenSide includedScreenSide)
        {
            // True if any flag is shared, not only when every flag is included; Undefined includes
            // nothing.
            return (screenSide & includedScreenSide) != 0;
        }

        /// <summary>
        /// Converts the screenside to its integer representation
        /// </summary>
        /// <param name="screenSide">Screen side to convert</param>
        /// <returns>The integer value of the screen side</returns>
        public static int ToInt(this ScreenSide screenSide)
        {
            return (int)screenSide;
        }

        /// <summary>
        /// Convert a integer to the screen side
        /// </summary>
        /// <param name="id">Integer to convert</param>
        /// <returns>The corresponding screen side</returns>
        public static ScreenSide ToScreenSide(this int id)
        {
            // No range check is made, so an integer with no matching value still casts.
            return (ScreenSide)id;
        }
    }
}
