namespace Common.Print.ViewModels.Aud.QuickSin
{
    /// <summary>
    /// View model for a single word of a QuickSIN sentence
    /// </summary>
    public class QuickSinWordViewModel
    {
        /// <summary>
        /// Creates a new instance of <see cref="QuickSinWordViewModel"/>
        /// </summary>
        public QuickSinWordViewModel(string text, bool isScoreable, bool isNotHeard)
        {
            Text = text;
            IsScoreable = isScoreable;
            // Strict is true only for scoreable words that were not heard; unscoreable words never
            // count as missed.
            Strict = IsScoreable & isNotHeard;
        }

        /// <summary>
        /// Text to display
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// Whether the word counts toward the sentence score.
        /// </summary>
        public bool IsScoreable { get; }
        /// <summary>
        /// True for a scoreable word that was not heard.
        /// </summary>
        public bool Strict { get; }
    }
}
