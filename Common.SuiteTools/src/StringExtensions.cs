namespace Common.SuiteTools
{
    /// <summary>
    /// Resource and culture look-ups called on a string key or culture code.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// The resource text for the key, or the key itself when no resource holds it.
        /// </summary>
        public static string ResourceStringOrDefault(this string key) =>
            key == null ? null : SuiteProps.ResourceStringOrDefault(key);

        /// <summary>
        /// True when the code's region is the current region.
        /// </summary>
        public static bool IsRegion(this string cultureCode) => CultureProps.IsRegion(cultureCode);

        /// <summary>
        /// True when the code's language is the current language.
        /// </summary>
        public static bool IsLanguage(this string cultureCode) => CultureProps.IsLanguage(cultureCode);
    }
}
