/*
 * Builds a printable speech audiometry graph element. Load reads the audiometry settings, creates
 * a SpeechGraphViewModel and a SpeechGraphView in icon and printing mode, and places the view in
 * Content. It then fills two curve collections from the session whose module is Aud. The graph
 * view model is handed this object, which exposes those collections through ISpeechDataViewModel.
 * The lists are cleared and refilled when Sessions, the ear side, the audio mode or either show
 * flag changes. They stay empty until Content exists and an Aud session has been found.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Aud;
using Common.Data.Aud.Common;
using Common.Data.Aud.Speech;
using Common.Data.Aud.SpeechRecognition;
using Common.Data.Aud.WordRecognition;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Aud.Speech;
using Common.ElvaNia.Module.Views.Aud.Speech;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Aud.Speech.Settings;
using Common.Print.Views.Standard;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Aud.Speech
{
    /// <summary>
    /// Opt-in serialization writes only members marked JsonProperty: here the two show flags and
    /// the audio mode. Load and the Sessions setter rebuild the session, graph and curves.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintSpeechGraphViewModel : PrintElementEarsideViewModel, ISpeechDataViewModel
    {

        /*--------------------------------------------------------------------*/
        #region Fields
        
        private SpeechGraphViewModel m_speechGraphViewModel;
        private SpeechGraphView m_speechGraphView; 
        /// <summary>
        /// Stays null until Sessions is set with a collection holding a session whose ModuleId is
        /// Aud. Until then UpdateSpeechCurves leaves both lists empty.
        /// </summary>
        private ISession m_audSession;
        private AudSettings m_audSettings;

        /// <summary>
        /// Readonly, so the single instance handed out through SpeechRecognitionCurveViewModels is
        /// cleared and refilled in place, never replaced.
        /// </summary>
        private readonly IObservableCollection<SpeechRecognitionCurveViewModel> m_speechRecognitionCurveViewModels = new AsyncObservableCollection<SpeechRecognitionCurveViewModel>();
        private readonly IObservableCollection<WordRecognitionCurveViewModel> m_wordRecognitionCurveViewModels = new AsyncObservableCollection<WordRecognitionCurveViewModel>();

        /// <summary>
        /// Both curve types start shown and the audio mode starts at HL until these properties are
        /// set.
        /// </summary>
        private bool m_isSpeechRecognitionShown = true;
        private bool m_isWordRecognitionShown = true;
        private AudioMode m_audioMode = AudioMode.HL;
        #endregion

        /*--------------------------------------------------------------------*/
        #region Constructors
        
        public PrintSpeechGraphViewModel()
        {
            Name = PrintModuleResources.AUDSpeechGraphHeader;
            GroupId = PrintElementGroupId.Aud;
        }

        #endregion

        #region ISpeechDataViewModel Members

        /*--------------------------------------------------------------------*/
        public TestId DataTestId { get { return TestId.Undefined; } }
        #endregion

        /*--------------------------------------------------------------------*/
        #region Properties

        public override double? DefaultWidth
        {
            // The element defaults to half the page width and a fixed height of 430.
            get { return DefaultHalfPageWidth; }
        }

        /*--------------------------------------------------------------------*/

        public override double? DefaultHeight
        {
            get { return 430; }
        }


        /*--------------------------------------------------------------------*/

        public override bool Load(bool printing)
        {
            base.Load(printing);

            m_audSettings = SettingsManager.GetSetting<AudSettings>();
            // UpdateGraphView must run first because it assigns Content. UpdateSpeechCurves
            // returns with empty lists while Content is null.
            UpdateGraphView();
            UpdateSpeechCurves();

            // The settings view is created only for on-screen use and only once; a later
            // non-printing Load keeps the existing one.
            if (!printing && SettingsView == null) SettingsView = new PrintSpeechGraphSettingsView(this);

            return true;
        }

        /*--------------------------------------------------------------------*/

        public AudSettings AudSettings
        {
            // Reads the setting from SettingsManager on each get rather than returning the copy
            // taken in Load.
            get { return SettingsManager.GetSetting<AudSettings>(); }
        }

        /*--------------------------------------------------------------------*/

        // --- ISpeechDataViewModel Members ---

        public IObservableCollection<SpeechRecognitionCurveViewModel> SpeechRecognitionCurveViewModels
        {
            get { return m_speechRecognitionCurveViewModels; }
        }

        public IObservableCollection<WordRecognitionCurveViewModel> WordRecognitionCurveViewModels
        {
            get { return m_wordRecognitionCurveViewModels; }
        }

        /// <summary>
        /// A printed graph shows no overlay curves.
        /// </summary>
        public IObservableCollection<WordRecognitionCurveViewModel> OverlayWordRecognitionCurveViewModels => null;

        /*--------------------------------------------------------------------*/

        public override System.Collections.Generic.IList<ISession> Sessions
        {
            get { return base.Sessions; }
            set
            {
                base.Sessions = value;
                // Takes the first session whose ModuleId is Aud, or null if there is none. When
                // Sessions is null, the previously found session is kept.
                if (Sessions != null) m_audSession = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
                UpdateSpeechCurves();
            }
        }

        /*--------------------------------------------------------------------*/

        [JsonProperty]
        public bool IsSpeechRecognitionShown
        {
            get { return m_isSpeechRecognitionShown; }
            set
            {
                // The rebuild runs only when SetProperty reports that the value actually changed.
                if (SetProperty(value, ref m_isSpeechRecognitionShown))
                {
                    UpdateSpeechCurves();
                    // The graph view model is null before the first Load. ShowSrt keeps the
                    // graph's speech-recognition display in step with the flag.
                    if (m_speechGraphViewModel != null) m_speechGraphViewModel.ShowSrt = IsSpeechRecognitionShown;
                }
            }
        }

        /*--------------------------------------------------------------------*/

        [JsonProperty]
        public bool IsWordRecognitionShown
        {
            get { return m_isWordRecognitionShown; }
            set { if (SetProperty(value, ref m_isWordRecognitionShown)) UpdateSpeechCurves(); }
        }

        /*--------------------------------------------------------------------*/

        [JsonProperty]
        public AudioMode AudioMode
        {
            get { return m_audioMode; }
            set
            {
                SetProperty(value, ref m_audioMode);
                // OnEarsideChanged rebuilds both the curves and the graph, so the new mode reaches
                // a fresh SpeechGraphViewModel through its initializer.
                OnEarsideChanged();
            }
        }

        /*--------------------------------------------------------------------*/
        #endregion

        /*--------------------------------------------------------------------*/
        #region Private Methods

        private void UpdateSpeechCurves()
        {
            // Both lists are cleared before any check, so an early return leaves them empty rather
            // than holding curves from an older session or setting.
            m_speechRecognitionCurveViewModels.Clear();
            m_wordRecognitionCurveViewModels.Clear();
            if (Content == null || m_audSession == null) return;
            if (IsSpeechRecognitionShown)
            {
                // Only the first data set with TestId SpeechRecognition is used. If it is not a
                // SpeechRecognitionDataSet, the as-cast yields null and the block is skipped.
                var speechRecognitionDataSet = m_audSession.FirstOrDefault(n => n.TestId == TestId.SpeechRecognition) as SpeechRecognitionDataSet;
                if (speechRecognitionDataSet != null)
                {
                    // The side filter works like this: with m_earside Left only curves recorded
                    // for Left pass, while with Both every curve passes whatever its side.
                    foreach (var speechRecognitionCurveData in speechRecognitionDataSet.Where(n => n.Earside == m_earside || m_earside == Earside.Both))
                    {
                        // A curve must also match the current AudioMode to be shown.
                        if (speechRecognitionCurveData.MatchAudioMode(AudioMode)) m_speechRecognitionCurveViewModels.Add(new SpeechRecognitionCurveViewModel(speechRecognitionCurveData, this, null));
                    }
                }
            }
            if (IsWordRecognitionShown)
            {
                var wordRecognitionDataSet = m_audSession.FirstOrDefault(n => n.TestId == TestId.WordRecognition) as WordRecognitionDataSet;
                if (wordRecognitionDataSet != null)
                {
                    // The word recognition curves use the same side filter as the speech curves.
                    foreach (var wordRecognitionCurveData in wordRecognitionDataSet.Where(n => n.Earside == m_earside || m_earside == Earside.Both))
                    {
                        if (wordRecognitionCurveData.MatchAudioMode(AudioMode)) m_wordRecognitionCurveViewModels.Add(new WordRecognitionCurveViewModel(wordRecognitionCurveData, this, null));
                    }
                }
            }
        }

        /*--------------------------------------------------------------------*/

        private void UpdateGraphView()
        {
            // A new view model and view are built on every call, taking the current Earside, show
            // flag and audio mode only at construction.
            m_speechGraphViewModel = new SpeechGraphViewModel(Earside, this, null) { ShowSrt = IsSpeechRecognitionShown, AudioMode =  AudioMode} ;
            m_speechGraphViewModel.IsIcon = true;
            m_speechGraphViewModel.IsPrinting = true;

            m_speechGraphView = new SpeechGraphView(m_speechGraphViewModel);
            // Setting Content is what lets UpdateSpeechCurves fill the lists.
            Content = m_speechGraphView;
        }

        /*--------------------------------------------------------------------*/

        protected override void OnEarsideChanged()
        {
            // Both parts are refreshed because the graph view model receives the ear side only in
            // its constructor.
            UpdateSpeechCurves();
            UpdateGraphView();
        }

        #endregion
    }
}
