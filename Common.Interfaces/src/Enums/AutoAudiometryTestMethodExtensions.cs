namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Extension methods for the <seealso cref="AutoAudiometryTestMethod"/> enums
    /// </summary>
    public static class AutoAudiometryTestMethodExtensions
    {
        /// <summary>
        /// Checks if the test method is ascending only
        /// </summary>
        /// <param name="m">Test method to check</param>
        /// <returns>True if the test method is ascending only, false otherwise</returns>
        public static bool IsAscending(this AutoAudiometryTestMethod m)
        {
            return m == AutoAudiometryTestMethod.Ascending;
        }

        /// <summary>
        /// Checks if the test method is ascending only
        /// </summary>
        /// <param name="m">Test method to check</param>
        /// <returns>True if the test method is ascending only, false otherwise</returns>
        public static bool IsLikeAscending(this AutoAudiometryTestMethod m)
        {
            // Every method other than Bracketing behaves like ascending, including ones added
            // later.
            return m != AutoAudiometryTestMethod.Bracketing;
        }

        /// <summary>
        /// Checks if the test method is bracketing
        /// </summary>
        /// <param name="m">Test method to check</param>
        /// <returns>True if the test method is bracketing, false otherwise</returns>
        public static bool IsBracketing(this AutoAudiometryTestMethod m)
        {
            return m == AutoAudiometryTestMethod.Bracketing;
        }
    }
}
