using Common.Data.Aud.Common;
using Common.Data.Aud.QuickSin;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Playlists;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.AudBaseModule.ViewModels;
using Modules.AudModule.Views.QuickSin;
using Modules.AudModule.Views.QuickSin.SidePanels;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Modules.AudModule.ViewModels.QuickSin
{
    #region QuickSinTestViewModel

    /// <summary>
    /// Test view model for the QuickSIN test
    /// </summary>
    internal class QuickSinTestViewModel : BaseAudiometryTestViewModel
    {
        #region Constants

        /// <summary>
        /// The interval of the progress bar in ms
        /// </summary>
        private const int ProgressTimerInterval = 50;

        #endregion

        #region Fields

        /// <summary>
        /// The data set containing all available data points
        /// </summary>
        private QuickSinDataSet m_dataSet;

        /// <summary>
        /// Whether currently testing or not
        /// </summary>
        private bool m_isTesting;

        /// <summary>
        /// The currently selected list
        /// </summary>
        private QuickSinSentenceListViewModel m_selectedList;

        /// <summary>
        /// The view model for the sentence being presented
        /// </summary>
        private QuickSinSentenceViewModel m_currentSentence;

        /// <summary>
        /// Whether the current sentence is the final sentence
        /// </summary>
        private bool m_isLastSentence;

        /// <summary>
        /// The average SNR loss
        /// </summary>
        private double? m_averageSnrLoss;

        /// <summary>
        /// String describing the amount of average SNR loss for this frequency
        /// </summary>
        private string m_averageSnrLossComment;

        /// <summary>
        /// Sentence playtime percentage passed
        /// </summary>
        private double m_percent;

        /// <summary>
        /// The speech material before this test was activated
        /// </summary>
        private ISpeechMaterial m_prevSpeechMaterial;

        /// <summary>
        /// Timer for updating the Duration progressbar.
        /// </summary>
        private DispatcherTimer m_progressTimer;

        #endregion

        #region SubViewModels

        /// <summary>
        /// The view models for all sentence lists
        /// </summary>
        private readonly IObservableCollection<QuickSinSentenceListViewModel> m_sentenceListVms = new ObservableCollection<QuickSinSentenceListViewModel>();

        #endregion
        
        #region Static Definitions

        /// <summary>
        /// Available quickSin scores to choose from (Sum of scores should correlate to the sentence SNR)
        /// </summary>
        private readonly int[] m_availableScores = new[] {0, 1, 2, 3, 4, 5};

        #endregion

        #region Lifetime Management

        /// <summary>
        /// Initializes a new instance of the <see cref="QuickSinTestViewModel"/> class.
        /// </summary>
        /// <param name="moduleController">.</param>
        /// <param name="audViewModel">The audiometry view model.</param>
        public QuickSinTestViewModel(IModuleController moduleController, AudViewModel audViewModel)
            : base(TestId.QuickSin, moduleController, audViewModel)
        {
            // The default presentation level for this test is 70.
            m_level = 70;
            
            //Init commands
            StartStopCommand = new ManualCommand(() =>
                                                 {
                                                     if (IsTesting)
                                                     {
                                                         IsTesting = false;
                                                     }
                                                     else
                                                     {
                                                         Start();
                                                     }
                                                 }, CanStart);

            // Play is disabled while the shared word player is playing, so a sentence cannot be
            // started twice.
            PlayCommand = new ManualCommand(() => PlaySentence(), () =>
                            AudViewModel?.WordPlayerViewModel != null
                            && !WordPlayerViewModel.IsPlaying);

            // Next is blocked during playback in the same way as Play.
            NextCommand = new ManualCommand(PlayNextSentence, () =>
                            AudViewModel?.WordPlayerViewModel != null
                            && !WordPlayerViewModel.IsPlaying);

            // Finishing is allowed only on the last sentence of a non-practice list.
            FinishCommand = new Command(FinishList, () => CanStore);

            DeletePointCommand = new GenericManualCommand<QuickSinDataPoint>(DeletePoint);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reference to the audiometry view model
        /// </summary>
        private AudViewModel AudViewModel => m_audViewModel as AudViewModel;

        /// <summary>
        /// The read-only data set interface
        /// </summary>
        protected override IDataSet IDataSet => m_dataSet;

        #endregion

        #region InitializeOutputs

        /// <summary>
        /// Whether masking is supported for this test view model.
        /// </summary>
        public override bool IsMaskingSupported => false;

        /// <summary>
        /// Whether the secondary level is supported for this test view model.
        /// </summary>
        public override bool IsLevel2Supported => true;
        
        /// <summary>
        /// Whether the feature is allowed
        /// </summary>
        public override bool IsFeatureAllowed => base.IsFeatureAllowed
                                                 && Hardware?.Device?.GetInterface<Common.Interfaces.Core.Common.IFeatureControl>()?.IsDenied(AudFeature.QuickSin) != true;

        /// <summary>
        /// Overrides the base function to set output channel view model to the speaker output only
        /// </summary>
        protected override void SetOutputsViewModel()
        {
            if (m_outputsViewModel == null)
            {
                // Only the speaker output is offered for this test.
                OutputsViewModel = new AudBaseModule.ViewModels.OutputsViewModel(
                    new ObservableCollection<OutputType>
                    {
                        OutputType.FF
                    },
                    m_audViewModel,
                    m_audViewModel.AudSettings.GeneralAudSettings.TransducerSettings);

                // Select the first available output
                OutputsViewModel.SelectedOutputViewModel = OutputsViewModel.AvailableOutputs.FirstOrDefault();
            }
        }

        /// <summary>
        /// Overrides the base function to not create a masking output channels
        /// Masking is not supported for quickSin test
        /// </summary>
        protected override void SetMaskingOutputsViewModel()
        {
        }

        #endregion

        #region SidepanelSetup

        #region CreateSidepanel

        /// <summary>
        /// Overrides the base function to load additional side panel
        /// </summary>
        protected override void CreateSidePanels()
        {
            // QuickSin Test side panel
            if (m_sidePanels.Count == 0)
            {
                // The controls side panel is created once and made active.
                m_sidePanels.Add(new BaseSidePanel(null, new ControlsView(this), false));
                ActiveSidePanel = m_sidePanels[0];
            }
        }

        #endregion

        #endregion

        #region Test Control

        #region Utilities

        /// <summary>
        /// View model for the shared Word player
        /// </summary>
        private WordPlayerViewModel WordPlayerViewModel => AudViewModel.WordPlayerViewModel;

        /// <summary>
        /// Speech motorial view model used by the word player
        /// </summary>
        private SpeechMaterialViewModel SpeechMaterialViewModel => AudViewModel.SpeechMaterialViewModel;

        /// <summary>
        /// Called when the word player has been used for presenting a sentence.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnWordPlayerViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(WordPlayerViewModel.IsPlaying))
            {
                // Commands are refreshed on every playing change because Play and Next depend on
                // IsPlaying.
                UpdateCommands();
                if (!WordPlayerViewModel.IsPlaying)
                {
                    // Done playing sentence. Stop timer and progress bar
                    StopPlaying();
                }
            }
        }

        /// <summary>
        /// Deletes the given data point
        /// </summary>
        private void DeletePoint(QuickSinDataPoint dataPoint)
        {
            // With Shift held, the whole data set is cleared instead of the single point.
            if (KeyboardHelper.IsShiftDown)
            {
                DataSet?.Clear();
            }
            else
            {
                DataSet?.Remove(dataPoint);
            }

            // Update Average SNR LOSS and Comment
            if (DataSet.Where(x => x.Earside == Earside).Count() > 0)
            {
                // The average covers only points of the current ear side and is rounded to 2
                // decimals. It becomes null when no such point remains.
                AverageSnrLoss = Math.Round(DataSet.Where(x=>x.Earside==Earside).Average(x => x.SnrLoss), 2);
            }
            else
            {
                AverageSnrLoss = null;
            }
        }

        #endregion

        #region Can Controls

        /// <summary>
        /// Whether the test is active but not busy testing
        /// </summary>
        /// <returns></returns>
        private bool CanStart()
        {
            // Starting needs an active test, at least one sentence list and test actions enabled.
            return IsActive
                   && m_sentenceListVms.Count > 0
                   && IsTestActionEnabled;
        }

        /// <summary>
        /// Stops the test.
        /// </summary>
        protected override void Stop()
        {
            StopPlaying();
        }

        #endregion

        /// <summary>
        /// Presents given sentence to the patient, if null the current sentence is presented.
        /// </summary>
        private void PlaySentence(QuickSinSentenceViewModel sentence = null)
        {
            if (sentence != null)
            {
                CurrentSentence = sentence;
            }

            // A recently used list needs confirmation before playing. Declining leaves the
            // sentence unplayed and the list unchanged.
            if (m_selectedList.IsUsed)
            {
                if (!SuiteProps.QuestionMessageBox(
                    $"Sentence set {m_selectedList.SetNumber} have been used recently.\n\nContinue?", null, MessageBoxButton.YesNo))
                {
                    return;
                }

                // Once confirmed, the flag and the list's scores are reset, so the warning is not
                // shown again for each sentence.
                m_selectedList.IsUsed = false;
                m_selectedList.Clear();
            }

            CurrentSentence.IsPlayed = true;

            WordPlayerViewModel.PlayWord();

            // Start the progress bar timer
            m_progressTimer.Tag = DateTime.Now;
            m_progressTimer.Start();
        }

        /// <summary>
        /// Stop the audio and the timer 
        /// </summary>
        private void StopPlaying()
        {
            WordPlayerViewModel.Stop();
            m_progressTimer.Stop();
            Percent = 0;
        }

        /// <summary>
        /// Advances the current sentence
        /// </summary>
        /// <returns>True if successful, False otherwise.</returns>
        private bool AdvanceSentence()
        {
            // Advancing relies on a sentence's Index matching its position in the list. It returns
            // false on the last sentence without changing the current one.
            int index = CurrentSentence.Index + 1;
            if (index < m_selectedList.Sentences.Count)
            {
                CurrentSentence = m_selectedList.Sentences[index];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Plays the next sentence in the list
        /// </summary>
        private void PlayNextSentence()
        {
            if (AdvanceSentence())
            {
                PlaySentence();
            }
            else
            {
                // Last Sentence
                IsTesting = false;
            }
        }


        /// <summary>
        /// Executes the quickSin list test.
        /// </summary>
        private void FinishList()
        {
            StorePoint();
        }

        /// <summary>
        /// Updates the data.
        /// </summary>
        /// <param name="session">The session data model</param>
        public override void UpdateDataSet(ISession session)
        {
            if (session == null)
            {
                // With no session given, the first audiometry session of the module controller is
                // used.
                session = m_moduleController.Sessions.First(m => m.ModuleId == ModuleId.Aud);
            }

            if (session == null)
            {
                return;
            }

            var dataSet = session.FirstOrDefault(n => n.TestId == TestId.QuickSin) as QuickSinDataSet;
            if (dataSet == null)
            {
                DataSet = new QuickSinDataSet();
                // A newly created data set is added to the session so later stored points belong
                // to it.
                session.Add(m_dataSet);
            }
            else
            {
                DataSet = dataSet;
            }

            // Handle showing of average SNR for selected ear channel
            if (DataSet.Where(x => x.Earside == Earside).Count() > 0)
            {
                AverageSnrLoss = Math.Round(DataSet.Where(x => x.Earside == Earside).Average(x => x.SnrLoss), 2);
            }
            else
            {
                AverageSnrLoss = null;
            }
        }

        /// <summary>
        /// Updates the sentence sets to determine whether they have been used.
        /// </summary>
        private void UpdateHaveBeenUsed()
        {
            var client = m_moduleController.Database.SelectedClient;
            // Only audiometry sessions created less than 3 days ago count towards the
            // recently-used warning.
            var sessions = client?.Sessions.Where(s => s.ModuleId == ModuleId.Aud && DateTime.Now.Subtract(s.CreationDate).TotalDays < 3);
            if (sessions == null) return;

            bool isFirstSession = true;
            foreach (var session in sessions)
            {
                var dataSet = session.Where(s => s.TestId == TestId.QuickSin).FirstOrDefault() as QuickSinDataSet;

                foreach (var listVm in m_sentenceListVms)
                {
                    if (listVm.ListType != QuickSinListType.Practice)
                    {
                        // IsUsed accumulates over the session passes. It is true when the current
                        // data set or any session's QuickSIN data holds a point with the same set
                        // number. Practice lists never get the flag.
                        listVm.IsUsed = (!isFirstSession && listVm.IsUsed)
                                        || (m_dataSet != null && m_dataSet.Any(point => point.SetNumber == listVm.SetNumber))
                                        || (dataSet != null && dataSet.Any(point => point.SetNumber == listVm.SetNumber));
                    }
                }
                isFirstSession = false;
            }
        }

        /// <summary>
        /// Toggles the word score.
        /// </summary>
        /// <param name="index">The word index to toggle.</param>
        private void ToggleWordScore(int index)
        {
            if (CurrentSentence != null && IsTesting)
            {
                IList<QuickSinWordViewModel> scoreList = CurrentSentence.Words.Where(n => n.IsScoreable).ToList();
                scoreList[index].IsScored = !scoreList[index].IsScored;
            }
        }

        /// <summary>
        /// Starts the test.
        /// </summary>
        public void Start()
        {
            if (!CanStart())
            {
                return;
            }
            IsTesting = true;
        }

        /// <summary>
        /// Activates the test.
        /// </summary>
        public override void Activate(bool loadDefaults = true)
        {
            if (IsActive)
            {
                return;
            }

            // The audiometer interface and the data set are fetched only on the first activation.
            if (m_audiometer == null)
            {
                // AC audiometer
                m_audiometer = m_audViewModel.Hardware.Device.GetInterface<IAudiometer>();
                UpdateDataSet(null);
            }

            if (m_outputsViewModel == null)
            {
                SetOutputsViewModel();
            }

            // Populate the word list from audiometer
            if (m_sentenceListVms.Count == 0)
            {
                PopulateWordlists();
            }

            // Setup the progress bar timer
            m_progressTimer = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 0, 0, ProgressTimerInterval) };
            m_progressTimer.Tick += OnProgressTimerTick;

            // Transfter Values
            OnEarsideChanged();
            // Channel settings are applied inside SuspendUpdate so the audiometer gets them as one
            // batch.
            using (new SuspendUpdate(m_audiometer))
            {
                if (m_audiometer != null)
                {
                    // Main channel
                    SignalChannel.PropertyChanged += OnMainChannelPropertyChanged;
                    SignalChannel.Level = m_level;
                    SignalChannel.PulseType = PulseType.Continuous;
                    SignalChannel.OutputChannel = OutputsViewModel.CreateOutputChannel(EffectiveSignalEarside);
                    SignalChannel.SignalType = SignalType.Speech;
                    // Frequency 0 selects noise in HL for speech material.
                    SignalChannel.Frequency = 0; // Noise in HL
                    SignalChannel.InputChannel = 0;
                    SignalChannel.IsSignalPresented = true;
                    SignalChannel.InputGain = 0; // No masking
                    
                    // Aux Channel
                    MaskingChannel.PropertyChanged += OnAuxChannelPropertyChanged;
                    MaskingChannel.Level = m_level2;
                    MaskingChannel.PulseType = PulseType.Continuous;
                    // The masking channel gets an output and presents a signal only in binaural
                    // mode. Otherwise its output is null.
                    MaskingChannel.OutputChannel = IsLevelBinaural ? OutputsViewModel.CreateOutputChannel(EffectiveMaskingEarside) : null;
                    MaskingChannel.SignalType = SignalType.Speech;
                    MaskingChannel.Frequency = 0; // Noise in HL
                    MaskingChannel.InputChannel = 0;
                    MaskingChannel.IsSignalPresented = IsLevelBinaural;
                    MaskingChannel.InputGain = 0; // No masking
                }
            }

            // Hijack the current speech material to push the selected sentences to the output channels
            if (SpeechMaterialViewModel.SelectedSpeechMaterial != SpeechMaterialViewModel.QuickSinMaterial)
            {
                // Save the current speech material to restore when the test is deactivated
                m_prevSpeechMaterial = SpeechMaterialViewModel.SelectedSpeechMaterial;

                // Select the hijacked speech material
                SpeechMaterialViewModel.SelectedSpeechMaterial = SpeechMaterialViewModel.QuickSinMaterial;
            }
            
            // Update controls
            WordPlayerViewModel.PropertyChanged += OnWordPlayerViewModelPropertyChanged;
            WordPlayerViewModel.IsActive = true;

            m_audViewModel.PropertyChanged += OnAudViewModelPropertyChanged;

            UpdateHaveBeenUsed();
            // Used flags are computed before base activation and before the first list is
            // selected.
            base.Activate(loadDefaults);

            // Select first list
            if (loadDefaults)
            {
                // Update speech material with selected word list
                SelectedList = m_sentenceListVms.FirstOrDefault();
            }

            // Start test
            Start();
            UpdateCommands();
        }

        /// <summary>
        /// Deactivates the test.
        /// </summary>
        public override void Deactivate(bool resetTest)
        {
            base.Deactivate(resetTest);

            IsTesting = false;

            StopPlaying();
            // The timer is released here and rebuilt on the next Activate.
            m_progressTimer = null;

            m_audViewModel.PropertyChanged -= OnAudViewModelPropertyChanged;

            // Update controls
            WordPlayerViewModel.PropertyChanged -= OnWordPlayerViewModelPropertyChanged;
            WordPlayerViewModel.IsActive = false;

            // Clean up
            if (m_audiometer != null)
            {
                SignalChannel.PropertyChanged -= OnMainChannelPropertyChanged;
                MaskingChannel.PropertyChanged -= OnAuxChannelPropertyChanged;
            }

            // Return to the previous speech material
            if (resetTest)
            {
                // The prior speech material is restored only when the test is reset.
                SpeechMaterialViewModel.SelectedSpeechMaterial = m_prevSpeechMaterial;
            }
        }

        /// <summary>
        /// Populates the word lists from the speech material.
        /// </summary>
        private void PopulateWordlists()
        {
            // Update list of available word lists
            ISpeechMaterial speechMaterial = SpeechMaterialViewModel.QuickSinMaterial;
            if (speechMaterial == null)
            {
                return;
            }

            // Update list of available list
            foreach (IWordList wordList in speechMaterial.WordLists.Where(n => n.Words.Count > 0 && n.TrackIndex != speechMaterial.CalibrationFileIndex))
            {
                m_sentenceListVms.Add(new QuickSinSentenceListViewModel(wordList));
            }

            UpdateCommands();
        }

        /// <summary>
        /// Clears any accumulated test data stored with this view model
        /// </summary>
        public override void ClearData()
        {
            m_dataSet?.Clear();

            if (m_sentenceListVms != null)
            {
                foreach (var vm in m_sentenceListVms)
                {
                    // Each list loses both its used flag and its scores, so a cleared test shows
                    // no warnings.
                    if (vm != null)
                    {
                        vm.IsUsed = false;
                        vm.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Finds the matching dat point in the data set, if any.
        /// </summary>
        /// <param name="list">The list view model.</param>
        /// <returns></returns>
        private QuickSinDataPoint FindDataPoint(QuickSinSentenceListViewModel list)
        {
            if (m_dataSet == null)
            {
                return null;
            }

            // A point matches on ear, level, aided state, list name, list type and transducer
            // type. The second level is compared only when binaural.
            return m_dataSet.FirstOrDefault(x => x.Earside == Earside
                                                && x.Level == Level
                                                && (IsLevelBinaural ? x.Level2 == Level2 : true)
                                                && x.ListName == list.ListName
                                                && x.Type == list.ListType
                                                && x.IsAided == IsAided
                                                && m_outputsViewModel.SelectedOutputViewModel.Transducer.Type.Match(x.TransducerData?.Transducer?.Type));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the data set.
        /// </summary>
        /// <value>The data set.</value>
        public QuickSinDataSet DataSet
        {
            get => m_dataSet;
            set
            {
                // Assigning the same data set again skips re-linking the list data points.
                if (value == m_dataSet)
                {
                    return;
                }
                m_dataSet = value;

                // Update the data points of each list
                if (m_dataSet != null)
                {
                    // Each list's data point is looked up again against the new data set.
                    foreach (var list in Lists)
                    {
                        list.DataPoint = FindDataPoint(list);
                    }
                }

                OnPropertyChanged(nameof(DataSet));
            }
        }

        /// <summary>
        /// The calculated Average SNR loss from all data points in the data set
        /// </summary>
        public double? AverageSnrLoss
        {
            get { return m_averageSnrLoss; }
            set
            {
                if (SetProperty(value, ref m_averageSnrLoss))
                {
                    UpdateAverageSnrLossComment();
                }

            }
        }

        /// <summary>
        /// A comment based on thresholds of SNR LOSS - describing the hearing difficulty
        /// </summary>
        public string AverageSnrLossComment
        {
            get { return m_averageSnrLossComment; }
            set { SetProperty(value, ref m_averageSnrLossComment); }
        }

        /// <summary>
        /// Update the AverageSnrLossComment 
        /// </summary>
        private void UpdateAverageSnrLossComment()
        {
            // Bands are > 15 severe, over 7 up to 15 moderate, over 3 up to 7 mild, and 3 or less
            // normal. For example, 7.0 is mild and 15.0 is moderate. A null average matches no
            // band, so the previous comment text stays.
            if (AverageSnrLoss > 15)
            {
                AverageSnrLossComment = Resources.QuickSin_DegreeOfSNRLoss_Severe;
            }
            else if (AverageSnrLoss <= 15 && AverageSnrLoss > 7)
            {
                AverageSnrLossComment = Resources.QuickSin_DegreeOfSNRLoss_Moderate;
            }
            else if (AverageSnrLoss <= 7 && AverageSnrLoss > 3)
            {
                AverageSnrLossComment = Resources.QuickSin_DegreeOfSNRLoss_Mild;
            }
            else if (AverageSnrLoss <= 3)
            {
                AverageSnrLossComment = Resources.QuickSin_DegreeOfSNRLoss_Normal;
            }
        }


        /// <summary>
        /// Stores the sentence data in the given data point, or replaces the current sentence data.
        /// </summary>
        /// <param name="sentenceData">The data to be stored.</param>
        private void StoreSentenceData(QuickSinDataPoint dataPoint, QuickSinSentenceData sentenceData)
        {
            // Sentences are matched by text. A match gets only its score mask replaced, otherwise
            // a copy of the data is added.
            var replacePoint = dataPoint.Sentences.FirstOrDefault(x => x.Text == sentenceData.Text);
            if (replacePoint != null)
            {
                replacePoint.ScoreMask = sentenceData.ScoreMask;
            }
            else
            {
                dataPoint.Sentences.Add(new QuickSinSentenceData(sentenceData));
            }
        }

        /// <summary>
        /// Stores the data point of the selected list.
        /// </summary>
        private void StorePoint()
        {
            // Don't save any data to the data set for the practice lists
            if (m_selectedList.IsPracticelist)
            {
                return;
            }

            // Find the matching data point, if any
            var dataPoint = FindDataPoint(m_selectedList);
            if (dataPoint == null)
            {
                // Create a new data point
                dataPoint = new QuickSinDataPoint
                {
                    Earside = m_audViewModel.Earside,
                    Level = Level,
                    Level2 = IsLevelBinaural ? Level2 : (int?)null,
                    IsAided = IsAided,
                    ListName = m_selectedList.ListName,
                    Type = m_selectedList.ListType,
                    SetNumber = m_selectedList.SetNumber,
                    TransducerData = new TransducerData(m_outputsViewModel.SelectedOutputViewModel.Transducer, Earside)
                };
            }

            // Append or create sentences in the data point
            dataPoint.Sentences.Clear();
            foreach (var sentence in m_selectedList.Sentences.Where(x => x.IsScored))
            {
                StoreSentenceData(dataPoint, sentence.SentenceData);
            }

            // Marking the list used makes the next play of it ask for confirmation.
            m_selectedList.IsUsed = true;
            if (!m_dataSet.Contains(dataPoint))
            {
                m_dataSet.Add(dataPoint);
            }

            // Update Average SNR LOSS and Comment
            if (DataSet.Where(x => x.Earside == Earside).Count() > 0)
            {
                // The average is refreshed for the current ear only after the new point is in the
                // data set.
                AverageSnrLoss = Math.Round(DataSet.Where(x => x.Earside == Earside).Average(x => x.SnrLoss), 2);
            }
            else
            {
                AverageSnrLoss = null;
            }
        }

        #region IsTesting

        /// <summary>
        /// Gets or sets the flag for if currently testing or not
        /// </summary>
        public bool IsTesting
        {
            get { return m_isTesting; }
            set
            {
                if (value == m_isTesting)
                {
                    return;
                }

                m_isTesting = value;
                // Leaving the testing state always stops audio and the progress bar.
                if (!m_isTesting)
                {
                    StopPlaying();
                }
                UpdateCommands();
                OnPropertyChanged(nameof(IsTesting));
            }
        }

        #endregion

        #region SelectedList

        /// <summary>
        /// Gets or sets the selected sentence list.
        /// </summary>
        public QuickSinSentenceListViewModel SelectedList
        {
            get => m_selectedList;
            set
            {
                if (value == m_selectedList)
                {
                    return;
                }

                // Stop any ongoing test and audio
                m_selectedList = value;
                Stop();

                if (m_selectedList != null)
                {
                    // Select the same word list in audiometer
                    SpeechMaterialViewModel.SelectedWordList = m_selectedList.WordList;
                    CurrentSentence = m_selectedList.Sentences.FirstOrDefault();
                }

                UpdateCommands();
                OnPropertyChanged(nameof(SelectedList));
                // Selecting a list restarts testing when the start conditions hold.
                Start();
            }
        }

        #endregion

        #region CurrentSentence

        /// <summary>
        /// Gets or sets the view model for the sentence being presented
        /// </summary>
        public QuickSinSentenceViewModel CurrentSentence
        {
            get { return m_currentSentence; }
            set
            {
                // Changing sentences always stops any playback first.
                if (value == m_currentSentence) { return; }

                // Stop any ongoing playback
                StopPlaying();

                // If the current was already played, store the score
                if (m_currentSentence != null)
                {
                    // Holding Ctrl while leaving a sentence marks it scored even if it was never
                    // played.
                    if (m_currentSentence.IsPlayed || KeyboardHelper.IsCtrlDown)
                    {
                        m_currentSentence.IsScored = true;
                    }
                }

                m_currentSentence = value;

                // Update whether the sentence is the last of the list
                if (m_selectedList != null)
                {
                    // Changing IsLastSentence also raises CanStore, which enables the finish
                    // command.
                    IsLastSentence = (m_selectedList.Sentences.Last() == m_currentSentence);
                    // The audiometer's selected word follows the current sentence, so PlayWord
                    // plays that sentence.
                    SpeechMaterialViewModel.SelectedWord = m_currentSentence.Word;
                }

                OnPropertyChanged(nameof(CurrentSentence));
            }
        }

        /// <summary>
        /// Returns the score of the currently selected List in the test
        /// </summary>
        public int CurrentScore => SelectedList?.Score ?? 0;

        /// <summary>
        /// Returns the SNR of the currently selected List in the test
        /// </summary>
        public double CurrentSnr => 25.5 - CurrentScore;

        #endregion

        /// <summary>
        /// Called when [output type changed].
        /// </summary>
        /// <param name="type">The type.</param>
        protected override void OnOutputTypeChanged(OutputType type)
        {
            base.OnOutputTypeChanged(type);
            IsAidedAllowed = type.IsFreeField();
        }

        /// <summary>
        /// Gets the lists of QuickSIN sentences
        /// </summary>
        public IObservableCollection<QuickSinSentenceListViewModel> Lists => m_sentenceListVms;

        /// <summary>
        /// Gets a value indicating whether the stop button can be used
        /// </summary>
        public bool CanStore => IsLastSentence && !SelectedList.IsPracticelist;

        /// <summary>
        /// Gets whether the current sentence is the last in the list.
        /// </summary>
        public bool IsLastSentence
        {
            get { return m_isLastSentence; }
            private set
            {
                if (SetProperty(value, ref m_isLastSentence))
                {
                    OnPropertyChanged(nameof(CanStore));
                }
            }
        }

        /// <summary>
        /// Get the available scores
        /// </summary>
        public IEnumerable<int> AvailableScores => m_availableScores;

        /// <summary>
        /// The sentence playtime percentage passed
        /// </summary>
        public double Percent
        {
            get { return m_percent; }
            private set { SetProperty(value, ref m_percent); }
        }

        #region Events

        /// <summary>
        /// Called when aud view model property changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnAudViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if ((args.PropertyName == nameof(m_audViewModel.Earside)) && IsActive)
            {
                // An ear change stops playback and reroutes both channels to the new ear side.
                StopPlaying();
                using (new SuspendUpdate(m_audiometer))
                {
                    SignalChannel.OutputChannel = OutputsViewModel.CreateOutputChannel(EffectiveSignalEarside);
                    SignalChannel.IsSignalPresented = true;
                    MaskingChannel.OutputChannel = IsLevelBinaural ? OutputsViewModel.CreateOutputChannel(EffectiveMaskingEarside) : null;
                    MaskingChannel.IsSignalPresented = IsLevelBinaural;

                    if (IsLevelBinaural)
                    {
                        // In binaural mode the second level is set equal to the main level.
                        Level2 = Level;
                    }
                }
            }
        }

        /// <summary>
        /// Called when [main channel property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void OnMainChannelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(SignalChannel.IsSignalPresented):
                    // The main channel's presentation state is mirrored into this view model.
                    IsSignalPresented = SignalChannel.IsSignalPresented;
                    break;
                case nameof(SignalChannel.Level):
                    OnPropertyChanged(nameof(Level));
                    break;
            }
        }

        /// <summary>
        /// Called when [aux channel property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void OnAuxChannelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MaskingChannel.Level))
            {
                // A level change on the aux channel is reported as a change of Level2.
                OnPropertyChanged(nameof(Level2));
            }
        }

        /// <summary>
        /// Determine if test is monaural or binaural
        /// </summary>
        public override bool IsLevelBinaural => Earside.IsBinaural();

        /// <summary>
        /// Called when the ear side has changed.
        /// </summary>
        protected override void OnEarsideChanged()
        {
            base.OnEarsideChanged();

            // Handle showing of average SNR for selected ear channel
            if (DataSet.Where(x => x.Earside == Earside).Count() > 0)
            {
                // The average shown always belongs to the ear side now selected.
                AverageSnrLoss = Math.Round(DataSet.Where(x => x.Earside == Earside).Average(x => x.SnrLoss), 2);
            }
            else
            {
                AverageSnrLoss = null;
            }

            OnPropertyChanged(nameof(ShowLevel));
            OnPropertyChanged(nameof(ShowLevel2));
            OnPropertyChanged(nameof(IsLevelBinaural));
        }

        /// <summary>
        /// Gets a value indicating whether to show the levels
        /// </summary>
        public override bool ShowLevel => true;

        /// <summary>
        /// Gets a value indicating whether to show the second level.
        /// </summary>
        public override bool ShowLevel2 => Earside == Earside.Both;
        #endregion

        #endregion

        #region Functions

        #region Properties

        /// <summary>
        /// The duration of the current sentence in ms
        /// </summary>
        private int SentenceDuration => m_currentSentence.Word.StopTime - m_currentSentence.Word.StartTime;

        #endregion

        #region Event Handlers

        /// <summary>
        /// Called when a tick happens for the progress timer
        /// - Update progress bar
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnProgressTimerTick(object sender, EventArgs e)
        {
            // Calculate the progress, increment the progress bar
            Percent = (DateTime.Now - (DateTime)m_progressTimer.Tag).TotalMilliseconds * 100d / SentenceDuration;

            // The timer stops itself at full duration, so the bar resets even if the player's
            // IsPlaying change arrives later.
            if (Percent >= 100d)
            {
                // We are done playing
                m_progressTimer.Stop();
                Percent = 0;
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Executes a command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns>True if successful, False otherwise.</returns>
        public override bool CommandExecuter(Commands command)
        {
            switch (command)
            {
                // Commands 68 to 72
                case Commands.ToggleQuickSinWord0:
                case Commands.ToggleQuickSinWord1:
                case Commands.ToggleQuickSinWord2:
                case Commands.ToggleQuickSinWord3:
                case Commands.ToggleQuickSinWord4:
                    
                    // Subtracting ToggleWordBoxEOne turns each toggle command into a zero-based
                    // offset. That offset indexes only the scoreable words of the current
                    // sentence, not all of its words.
                    ToggleWordScore(command - Commands.ToggleQuickSinWord0);
                    break;

                // Command 1
                case Commands.PresentSignal:
                    
                    // if first sentence and score = 0 advance to next 
                    if (CurrentSentence != null && CurrentSentence.Index == 0 && CurrentSentence.IsScored)
                    {
                        AdvanceSentence();
                    }
                    PlaySentence();
                    break;
                
                // Command 58,59
                case Commands.StopSignal:
                case Commands.HardStopSignal:

                    StopPlaying();
                    break;

                // Command 38
                case Commands.ToggleEarside:
                    
                    SwitchEarsideCommand.Execute(null);
                    break;

                    // Command 73
                case Commands.Next: 
                    
                    // A hardware Next only acts while testing and while the player is idle, the
                    // same rule the on-screen button uses.
                    if (NextCommand.CanExecute(null) && IsTesting)
                    {
                        NextCommand.Execute(null);
                    }
                    break;

                default:
                    return base.CommandExecuter(command);
            }

            return true;
        }

        /// <summary>
        ///  Update command
        /// </summary>
        private void UpdateCommands()
        {
            PlayCommand.Update();
            NextCommand.Update();
            StartStopCommand.Update();
        }

        #endregion

        #endregion

        #region Commands

        /// <summary>
        /// Gets or sets the start/stop command.
        /// </summary>
        /// <value>The start/stop command.</value>
        public ManualCommand StartStopCommand { get; set; }

        /// <summary>
        /// Gets or sets the play command.
        /// </summary>
        /// <value>The play command.</value>
        public ManualCommand PlayCommand { get; set; }

        /// <summary>
        /// Gets or sets the next command.
        /// </summary>
        /// <value>The next command.</value>
        public ManualCommand NextCommand { get; set; }

        #endregion

        #region Misc Commands

        /// <summary>
        /// Gets or sets the delete point command
        /// </summary>
        public ICommand DeletePointCommand { get; set; }

        /// <summary>
        /// Gets or sets the finish command.
        /// </summary>
        /// <value>The finish command.</value>
        public ICommand FinishCommand { get; set; }

        #endregion

        #region GenerateTestView

        /// <summary>
        /// Generates the view of this test.
        /// </summary>
        /// <returns>FrameworkElement.</returns>
        protected override FrameworkElement GenerateView() => new QuickSinTestView(this);

        #endregion
    }

    #endregion
}
