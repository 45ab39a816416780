namespace Common.Interfaces.Enums
{
    /// <summary>
    /// What the speech tests ask of the signal and scoring enums.
    /// </summary>
    internal static class AudEnumExtensions
    {
        /// <summary>
        /// Signals that reach the audiometer as an input stream (speech, microphone, files, CD,
        /// aux and external inputs), which the VU meter measures.
        /// </summary>
        public static bool IsVuMetered(this SignalType signal)
        {
            return signal.IsSpeech() || signal.IsMicrophone() || signal.IsExternal();
        }

        /// <summary>
        /// The weighting offers the scores 33 % and 66 %.
        /// </summary>
        public static bool Has3366(this SpeechScoringType scoring)
        {
            return scoring == SpeechScoringType.Weighted_33_66 || scoring == SpeechScoringType.Weighted_33_50_66 || scoring == SpeechScoringType.Weighted;
        }

        /// <summary>
        /// The weighting offers the score 50 %.
        /// </summary>
        public static bool Has50(this SpeechScoringType scoring)
        {
            return scoring == SpeechScoringType.Weighted_50 || scoring == SpeechScoringType.Weighted_33_50_66;
        }
    }
}
