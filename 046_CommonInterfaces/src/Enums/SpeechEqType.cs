namespace Common.Interfaces.Enums
{
    public static class AudioFrequencyExtensions
    {
        /// <summary>
        /// This is a strict comparison that relies on declaration order, so Hz8000 itself is not
        /// high frequency.
        /// </summary>
        public static bool IsHighFrequency(this AudioFrequencies f) => f > AudioFrequencies.Hz8000;
    }
    
    public static class SpeechEqTypeExtensions
    {
        /// <summary>
        /// This relies on declaration order: Native80 and every member declared after it count as
        /// enabled.
        /// </summary>
        public static bool IsEnabled(this SpeechEqType type) => type >= SpeechEqType.Native80;
        public static bool IsCustom(this SpeechEqType type) => type == SpeechEqType.Custom;
    }
}
