/*
 * Keeps the chosen speech material, its playable word lists and the current word for a speech
 * test, and steps through the words. Selecting a material checks its schema, fills WordLists,
 * selects the first list and its first word, and stores the material name in the shared settings.
 * A later change to that stored name selects the named material again. SelectedWord and
 * SelectedWordViewModel mirror each other, and MoveToNextWord and MoveToPrevWord walk the words,
 * crossing into the neighbouring list when AutoAdvanceGroup is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.Interfaces.Playlists;
using Common.Playlists;
using Common.Config.TestSettings.Common;
using Common.SuiteTools;
using Seldavex.MvvmTools.Interfaces;
namespace Modules.AudBaseModule.ViewModels
{
    public class SpeechMaterialViewModel : PropertyChangeHelper
    {
        private readonly ISpeechMaterialManager m_speechMaterialManager;
        private readonly SpeechMaterialSelectorViewModel m_speechMaterialSelectorViewModel;
        private readonly IObservableCollection<IWordList> m_wordlists;
        private readonly SpeechMaterialSettings m_speechMaterialSettings;
        private ISpeechMaterial m_selectedSpeechMaterial;
        private IEnumerable<ISpeechMaterial> m_speechMaterials;
        private ISpeechMaterial m_quickSinMaterial;
        private IWordList m_selectedWordList;
        private IWord m_selectedWord;
        private IList<WordViewModel> m_wordViewModels;
        private WordViewModel m_selectedWordViewModel;
        private bool m_autoAdvanceGroup;

        public SpeechMaterialViewModel(ISpeechMaterialManager speechMaterialManager, SpeechMaterialSettings speechMaterialSettings)
        {
            m_speechMaterialManager = speechMaterialManager;
            // The selector dialog view model gets this instance so that it works on the same
            // selection.
            m_speechMaterialSelectorViewModel = new SpeechMaterialSelectorViewModel(this);
            m_wordlists = new ObservableCollection<IWordList>();
            m_speechMaterialSettings = speechMaterialSettings;

            // Runs before the settings subscription, so the name written back during this first
            // selection does not reach the change handler.
            SelectLastOrDefault();

            m_speechMaterialSettings.PropertyChanged += OnSpeechMaterialSettingsPropertyChanged;

            ShowSpeechMaterialSelectorCommand = new ManualCommand(ShowSpeechMaterialSelector);
        }

        public ISpeechMaterialManager SpeechMaterialManager => m_speechMaterialManager;

        public void Refresh()
        {
            m_speechMaterialManager.Refresh();
            // Clearing the cache makes the next read of SpeechMaterials query the refreshed
            // manager.
            m_speechMaterials = null;
            OnPropertyChanged(nameof(SpeechMaterials));
            SelectLastOrDefault();
        }

        private void SelectLastOrDefault()
        {
            try
            {
                // Prefers the material last used, matched by name, and falls back to the first
                // one. With no materials at all the selection becomes null.
                SelectedSpeechMaterial = m_speechMaterialManager.SpeechMaterials
                                             .FirstOrDefault(n => n.Name == m_speechMaterialSettings.LastSpeechMaterialName) ??
                                         m_speechMaterialManager.SpeechMaterials.FirstOrDefault();
            }
            catch (Exception)
            {
                // A material that cannot be selected gives way to the first one that can.
                foreach (var material in m_speechMaterialManager.SpeechMaterials)
                {
                    // Candidates are tried in list order. A material whose schema is rejected is
                    // never stored, because CheckSchema throws before the assignment, so the loop
                    // moves on to the next one.
                    try
                    {
                        SelectedSpeechMaterial = material;
                        return;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void OnSpeechMaterialSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(SpeechMaterialSettings.LastSpeechMaterialName):
                    // Writing LastSpeechMaterialName in the SelectedSpeechMaterial setter also
                    // lands here. When the name is unique, it resolves to the material just
                    // chosen, and the setter's equality check returns at once.
                    SelectedSpeechMaterial = m_speechMaterialManager.SpeechMaterials
                                                 .FirstOrDefault(n => n.Name == m_speechMaterialSettings.LastSpeechMaterialName) ??
                                             m_speechMaterialManager.SpeechMaterials.FirstOrDefault();
                    break;
            }
        }

        private void ShowSpeechMaterialSelector()
        {
            m_speechMaterialSelectorViewModel.SelectedSpeechMaterial = m_selectedSpeechMaterial;
            SuiteProps.Dialog.ShowDialog(m_speechMaterialSelectorViewModel);
        }

        /// <summary>
        /// Only Normal materials are listed, and the filtered sequence is cached until Refresh
        /// clears it.
        /// </summary>
        public IEnumerable<ISpeechMaterial> SpeechMaterials => m_speechMaterials ?? (m_speechMaterials = m_speechMaterialManager.SpeechMaterials.Where(n => n.Type == SpeechMaterialType.Normal));
        /// <summary>
        /// Cached on first read. When no QuickSin material exists this is null, and the lookup runs
        /// again on the next read.
        /// </summary>
        public ISpeechMaterial QuickSinMaterial => m_quickSinMaterial ?? (m_quickSinMaterial = m_speechMaterialManager.SpeechMaterials.FirstOrDefault(n => n.Type == SpeechMaterialType.QuickSin));
        public IObservableCollection<IWordList> WordLists => m_wordlists;

        private static readonly Version SUPPORTED_SCHEMA = new Version("3.3.0.0");

        void CheckSchema(ISpeechMaterial sm)
        {
            if (!string.IsNullOrEmpty(sm?.Schema))
            {
                var fileSchema = new Version(sm.Schema);
                if (fileSchema > SUPPORTED_SCHEMA)
                    throw new System.Exception(Common.Localization.Properties.Resources.UpdateRequired);
            }
        }

        public ISpeechMaterial SelectedSpeechMaterial
        {
            get { return m_selectedSpeechMaterial; }
            set
            {
                if (value == m_selectedSpeechMaterial) return;

                // The check runs before the field is assigned, so a material with a newer schema
                // never becomes the selection.
                CheckSchema(value);

                m_selectedSpeechMaterial = value;

                if (m_selectedSpeechMaterial != null)
                {
                    m_wordlists.Clear();

                    // Skips empty lists and the list on the calibration track, and keeps only
                    // WordList instances, so other IWordList implementations are left out.
                    foreach (var wordlist in m_selectedSpeechMaterial.WordLists.Where(n => n.Words.Count > 0 && n.TrackIndex != m_selectedSpeechMaterial.CalibrationFileIndex))
                        if (wordlist is WordList w)
                            m_wordlists.Add(w);

                    SelectedWordList = m_wordlists.FirstOrDefault();
                    // Remembered by name so that SelectLastOrDefault can pick it again next time.
                    m_speechMaterialSettings.LastSpeechMaterialName = m_selectedSpeechMaterial.Name;
                }
                else
                    m_wordlists.Clear();

                OnPropertyChanged("SelectedSpeechMaterial");
            }
        }

        public IWordList SelectedWordList
        {
            get { return m_selectedWordList; }
            set
            {
                if (value == m_selectedWordList) return;
                m_selectedWordList = value;
                // The view models are rebuilt before the first word is selected, so the lookup in
                // SelectedWord finds the matching entry in the new list. A null list leaves
                // WordViewModels null.
                WordViewModels = m_selectedWordList?.Words.Select(w => new WordViewModel(w)).ToList();
                if (m_selectedWordList != null)
                    SelectedWord = m_selectedWordList.Words.FirstOrDefault();
                OnPropertyChanged("SelectedWordList");
            }
        }

        public IList<WordViewModel> WordViewModels
        {
            get { return m_wordViewModels; }
            set { SetProperty(value, ref m_wordViewModels); }
        }

        public WordViewModel SelectedWordViewModel
        {
            get { return m_selectedWordViewModel; }
            set
            {
                // This setter and SelectedWord feed each other; the loop stops when SetProperty
                // reports no change on the second pass.
                if (SetProperty(value, ref m_selectedWordViewModel))
                    SelectedWord = value?.Word;
            }
        }

        public IWord SelectedWord
        {
            get { return m_selectedWord; }
            set
            {
                if (SetProperty(value, ref m_selectedWord))
                    SelectedWordViewModel = WordViewModels?.FirstOrDefault(w => w.Word == m_selectedWord);
            }
        }

        public bool AutoAdvanceGroup
        {
            get { return m_autoAdvanceGroup; }
            set { SetProperty(value, ref m_autoAdvanceGroup); }
        }

        public bool MoveToNextWord()
        {
            if (m_selectedWordList == null)
                return false;

            // IndexOf gives -1 when the word is not in the list, so the next word is then the
            // first one.
            var idx = m_selectedWordList.Words.IndexOf(m_selectedWord);
            // With three words and the last one selected, idx is 2, which is not below 2, so
            // control goes on to the list change.
            if (idx < m_selectedWordList.Words.Count - 1)
            {
                SelectedWord = m_selectedWordList.Words[idx + 1];
            }
            else if (m_autoAdvanceGroup)
            {
                idx = m_wordlists.IndexOf(m_selectedWordList) + 1;
                if (idx < m_wordlists.Count)
                {
                    // Switching lists selects that list's first word through SelectedWordList, yet
                    // false is returned here although the selection moved.
                    SelectedWordList = m_wordlists[idx];
                    return false;
                }
            }
            else
                return false;
            // Reached after a step within the list, and also when AutoAdvanceGroup is on and the
            // last list is already selected, in which case nothing moved.
            return true;
        }

        public bool MoveToPrevWord()
        {
            if (m_selectedWordList == null)
                return false;

            var idx = m_selectedWordList.Words.IndexOf(m_selectedWord);
            if (idx > 0)
            {
                SelectedWord = m_selectedWordList.Words[idx - 1];
            }
            else if (m_autoAdvanceGroup)
            {
                idx = m_wordlists.IndexOf(m_selectedWordList) - 1;
                if (idx >= 0)
                {
                    SelectedWordList = m_wordlists[idx];
                    // Going back into the previous list lands on its last word instead of the
                    // first word that SelectedWordList picks.
                    SelectedWord = m_selectedWordList.Words.LastOrDefault();
                }
            }
            else
                return false;
            // As in MoveToNextWord, true is also returned at the first list with AutoAdvanceGroup
            // on, where nothing moved.
            return true;
        }

        public ManualCommand ShowSpeechMaterialSelectorCommand { get; }
    }

    public class WordViewModel : PropertyChangeHelper
    {
        private bool m_scored;
        public WordViewModel()
        {
        }

        public WordViewModel(IWord word)
        {
            Word = word;
        }

        public IWord Word { get; set; }

        public string Text
        {
            get { return Word?.Text; }
        }

        /// <summary>
        /// Backed by m_scored and raises change notification through SetProperty.
        /// </summary>
        public bool IsPlayed
        {
            get { return m_scored; }
            set { SetProperty(value, ref m_scored); }
        }
    }
}
