using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Common.Data.Aud.QuickSin;
using Common.Interfaces.Playlists;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudModule.ViewModels.QuickSin
{
    /// <summary>
    /// One QuickSIN sentence list of the speech material: its sentences, its set number and type
    /// (taken from the word list's name and type), and the score of the sentences scored so far.
    /// </summary>
    public class QuickSinSentenceListViewModel : PropertyChangeHelper
    {
        private bool m_isUsed;
        private QuickSinDataPoint m_dataPoint;

        public QuickSinSentenceListViewModel(IWordList wordList)
        {
            WordList = wordList;
            ListName = wordList.Name;
            ListType = ParseListType(wordList.Type);

            // The set number is the first number in the list's name, e.g. "List 3" is set 3.
            var match = Regex.Match(wordList.Name ?? string.Empty, @"\d+");
            SetNumber = match.Success ? int.Parse(match.Value) : (int?)null;

            Sentences = wordList.Words.Select((word, index) => new QuickSinSentenceViewModel(word, index)).ToList();
            foreach (var sentence in Sentences)
            {
                sentence.PropertyChanged += OnSentencePropertyChanged;
            }
        }

        public IWordList WordList { get; }

        public string ListName { get; }

        public QuickSinListType ListType { get; }

        public int? SetNumber { get; }

        public bool IsPracticelist => ListType == QuickSinListType.Practice;

        public IList<QuickSinSentenceViewModel> Sentences { get; }

        /// <summary>
        /// True when the list was stored recently for this client.
        /// </summary>
        public bool IsUsed
        {
            get => m_isUsed;
            set => SetProperty(value, ref m_isUsed);
        }

        /// <summary>
        /// Sum of the words marked right in the scored sentences.
        /// </summary>
        public int Score => Sentences.Where(s => s.IsScored).Sum(s => s.Score);

        /// <summary>
        /// The stored result of this list; its sentence marks are shown in the list.
        /// </summary>
        public QuickSinDataPoint DataPoint
        {
            get => m_dataPoint;
            set
            {
                if (!SetProperty(value, ref m_dataPoint) || m_dataPoint == null)
                {
                    return;
                }

                foreach (var sentence in Sentences)
                {
                    var stored = m_dataPoint.Sentences.FirstOrDefault(s => s.Text == sentence.SentenceData.Text);
                    if (stored != null)
                    {
                        sentence.LoadScore(stored);
                    }
                }
            }
        }

        /// <summary>
        /// Removes every mark, so the list can be presented again.
        /// </summary>
        public void Clear()
        {
            foreach (var sentence in Sentences)
            {
                sentence.Clear();
            }
        }

        private void OnSentencePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(QuickSinSentenceViewModel.Score) ||
                args.PropertyName == nameof(QuickSinSentenceViewModel.IsScored))
            {
                OnPropertyChanged(nameof(Score));
            }
        }

        /// <summary>
        /// The word list type names the list kind ("Practice", "HFE", "HFE-LP"); anything else is a
        /// normal list.
        /// </summary>
        private static QuickSinListType ParseListType(string type)
        {
            var name = (type ?? string.Empty).Replace("-", string.Empty).Replace("_", string.Empty).Replace(" ", string.Empty);
            return Enum.TryParse(name, true, out QuickSinListType listType) && Enum.IsDefined(typeof(QuickSinListType), listType)
                ? listType
                : QuickSinListType.Normal;
        }
    }
}
