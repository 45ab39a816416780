/*
 * Wraps a word recognition curve view model for editing by building a fixed set of point editors,
 * all sharing the curve's data object. The description is copied from the wrapped view model once,
 * at construction. The remaining properties read straight through to that curve data.
 */
using Common.Data.Aud.Speech;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.ElvaNia.Module.ViewModels.Aud.Speech;

namespace Modules.AudModule.ViewModels.WordRecognition
{
    public class WordRecognitionCurveDataEditorViewModel : PropertyChangeHelper
    {

        private readonly WordRecognitionCurveViewModel m_wordRecognitionCurveViewModel;
        private readonly IObservableCollection<WordRecognitionDataPointEditorViewModel> m_points = new ObservableCollection<WordRecognitionDataPointEditorViewModel>();
        private string m_description;

        public WordRecognitionCurveDataEditorViewModel(WordRecognitionCurveViewModel wordRecognitionCurveViewModel)
        {
            m_wordRecognitionCurveViewModel = wordRecognitionCurveViewModel;
            // The loop runs from 0 to 120 inclusive in steps of 5 (0, 5, …, 120), which gives 25
            // point editors.
            for (int i = 0; i <= 120; i += 5)
            {
                m_points.Add(new WordRecognitionDataPointEditorViewModel(i, m_wordRecognitionCurveViewModel.WordRecognitionCurveData));
            }

            // UpdateDescription is called only here, so a later change to the wrapped view model's
            // description does not reach this editor.
            UpdateDescription();
        }

        private void UpdateDescription()
        {
            Description = m_wordRecognitionCurveViewModel.Description;
        }

    #region Public Properties

        public IObservableCollection<WordRecognitionDataPointEditorViewModel> Points
        {
            get { return m_points; }
        }

        public SpeechCurveData WordRecognitionCurveData
        {
            get { return m_wordRecognitionCurveViewModel.WordRecognitionCurveData; }
        }

        public bool IsScoreSupported
        {
            get
            {
                SpeechCurveData speechCurveData = WordRecognitionCurveData;
                // With no curve data, scoring counts as supported; otherwise the threshold type
                // decides.
                return speechCurveData == null || speechCurveData.ThresholdType.IsLikeThreshold();
            }
        }

        #endregion

        public string Description
        {
            get { return m_description; }
            set { SetProperty(value, ref m_description); }
        }

        public bool IsLevelBinaural
        {
            get { return WordRecognitionCurveData.IsBinaural; }
        }
    }
}
