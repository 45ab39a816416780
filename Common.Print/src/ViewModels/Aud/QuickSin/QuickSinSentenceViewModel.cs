using System.Collections.Generic;
using Common.Data.Aud.QuickSin;

namespace Common.Print.ViewModels.Aud.QuickSin
{
    /// <summary>
    /// View model for <see cref="QuickSinSentenceData"/>
    /// </summary>
    public class QuickSinSentenceViewModel
    {
        private readonly List<QuickSinWordViewModel> m_words = new List<QuickSinWordViewModel>();

        /// <summary>
        /// Creates a new instance of <see cref="QuickSinSentenceViewModel"/>
        /// </summary>
        public QuickSinSentenceViewModel(QuickSinSentenceData sentence)
        {
            foreach (var word in sentence.GetWords())
            {
                var viewModel = new QuickSinWordViewModel(word.Text, word.IsScoreable, !word.IsScored);
                m_words.Add(viewModel);
            }
        }

        /// <summary>
        /// All words contained within this sentence.
        /// </summary>
        public List<QuickSinWordViewModel> Words => m_words;
    }
}
