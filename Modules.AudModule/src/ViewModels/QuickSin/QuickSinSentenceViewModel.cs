using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Data.Aud.QuickSin;
using Common.Interfaces.Playlists;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudModule.ViewModels.QuickSin
{
    /// <summary>
    /// One sentence of a QuickSIN list: the word that plays it, its scoreable words and the score
    /// kept in its sentence data (one bit per word marked right).
    /// </summary>
    public class QuickSinSentenceViewModel : PropertyChangeHelper
    {
        private bool m_isPlayed;

        public QuickSinSentenceViewModel(IWord word, int index)
        {
            Word = word;
            Index = index;
            SentenceData = new QuickSinSentenceData(word.Text);
            Words = QuickSinSentenceData.GetWords(word.Text)?
                        .Select((w, i) => new QuickSinWordViewModel(w.Text, i, w.IsScoreable, SentenceData))
                        .ToList() ?? new List<QuickSinWordViewModel>();

            // A word marked right or wrong sets its bit in the sentence data.
            foreach (var wordViewModel in Words)
            {
                wordViewModel.PropertyChanged += OnWordPropertyChanged;
            }

            SentenceData.PropertyChanged += OnSentenceDataPropertyChanged;
        }

        /// <summary>
        /// The track part that plays this sentence.
        /// </summary>
        public IWord Word { get; }

        /// <summary>
        /// Position of the sentence in its list.
        /// </summary>
        public int Index { get; }

        public QuickSinSentenceData SentenceData { get; }

        public IList<QuickSinWordViewModel> Words { get; }

        public bool IsPlayed
        {
            get => m_isPlayed;
            set => SetProperty(value, ref m_isPlayed);
        }

        /// <summary>
        /// A scored sentence counts towards the list's score.
        /// </summary>
        public bool IsScored
        {
            get => SentenceData.IsScored;
            set => SentenceData.IsScored = value;
        }

        /// <summary>
        /// Number of scoreable words marked right.
        /// </summary>
        public int Score => SentenceData.Score;

        /// <summary>
        /// Takes the marks of a stored sentence.
        /// </summary>
        public void LoadScore(QuickSinSentenceData stored)
        {
            SentenceData.CopyScoreFrom(stored);
            UpdateWords();
        }

        public void Clear()
        {
            SentenceData.Clear();
            IsPlayed = false;
            UpdateWords();
        }

        private void UpdateWords()
        {
            foreach (var wordViewModel in Words)
            {
                wordViewModel.IsScored = SentenceData.GetScore(wordViewModel.Index);
            }
        }

        private void OnWordPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(QuickSinWordViewModel.IsScored) && sender is QuickSinWordViewModel word &&
                SentenceData.GetScore(word.Index) != word.IsScored)
            {
                SentenceData.SetScore(word.Index, word.IsScored);
            }
        }

        private void OnSentenceDataPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(QuickSinSentenceData.IsScored):
                    OnPropertyChanged(nameof(IsScored));
                    break;
                case nameof(QuickSinSentenceData.Score):
                    OnPropertyChanged(nameof(Score));
                    break;
            }
        }
    }
}
