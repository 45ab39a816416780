namespace Common.Interfaces.Enums
{
    public static class AudioFrequencyExtensions
    {
        /// <summary>
        /// This is a strict comparison that relies on declaration order, so EightThousand itself is not
        /// high frequency.
        /// </summary>
        public static bool IsHighFrequency(this AudioFrequencies f) => f > AudioFrequencies.EightThousand;
    }
    
    public static class SpeechEqTypeExtensions
    {
        /// <summary>
        /// This relies on declaration order: Linear and every member declared after it count as
        /// enabled.
        /// </summary>
        public static bool IsEnabled(this SpeechEqType type) => type >= SpeechEqType.Linear;
        public static bool IsCustom(this SpeechEqType type) => type == SpeechEqType.Custom;
    }
}
