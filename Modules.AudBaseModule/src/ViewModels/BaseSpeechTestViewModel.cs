/*
 * Drives an audiometer's speech channel and masking channel for speech tests and keeps them in
 * step with the screen, in both directions. Activate configures both channels under SuspendUpdate
 * and then subscribes handlers on the channels, players and settings, which write hardware-side
 * changes back into the view-model fields. Deactivate stops output and removes most of those
 * handlers. The active side panel chooses either file/CD player mode or word-list mode. In
 * word-list mode, WordlistSaveState keeps the settings a word list overrides and gives them back
 * on return. Derived tests supply settings, scoring and point storage, while this class tracks the
 * current curve and point, PTA/HFA text, VU-meter routing, list-name telemetry and keyboard
 * commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.ViewModels.Common;
using Common.Config;
using Common.Config.Suite;
using Common.Config.Suite.Aud;
using Common.Config.TestSettings.Aud.Common;
using Common.Config.TestSettings.Aud.Speech;
using Common.Config.TestSettings.Aud.SpeechRecognition;
using Common.Config.TestSettings.Aud.WordRecognition;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Aud.Speech;
using Common.Data.Aud.SpeechRecognition;
using Common.Data.Aud.WordRecognition;
using Common.Data.Helpers.Calc;
using Common.Icons;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Aud.Speech;
using Common.Playlists;
using Common.SuiteTools;
using Modules.AudBaseModule.Views;
using Common.Interfaces.Data;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Playlists;
using Seldavex.MvvmTools.Helpers;

namespace Modules.AudBaseModule.ViewModels
{
    public abstract partial class BaseSpeechTestViewModel : BaseAudiometryTestViewModel, ISpeechTest, IVuMeterHelper
    {
        #region Fields

        protected bool m_isTesting; // BUG 50564: needs to distinguish changes from back-end or GUI
        /// <summary>
        /// Backing field for IsSignalPresented. The setter copies it onto SignalChannel and, in
        /// binaural-level mode, onto MaskingChannel too.
        /// </summary>
        protected bool m_isSignalPresented;

        /// <summary>
        /// Backing field for CurrentDataPoint. Its setter also pushes the point into
        /// CurrentCurveData.
        /// </summary>
        private SpeechDataPoint m_currentDataPoint;
        private SpeechCurveData m_currentCurveData;
        /// <summary>
        /// These filtered wrappers start with no base collection and get one later through the
        /// public curve-collection setters. Their predicates read AudioMode each time they are
        /// evaluated, so OnAudioModeChanged must call Update on them for the filter to follow a
        /// mode change.
        /// </summary>
        protected FilteredObservableCollection<WordRecognitionCurveViewModel> m_filteredWrCurveViewModels;
        protected FilteredObservableCollection<SpeechRecognitionCurveViewModel> m_filteredSrtCurveViewModels;

        /// <summary>
        /// Read once in the constructor. GetDefaultWordListType uses it to pick the default list
        /// type for each threshold type.
        /// </summary>
        protected readonly LocalizationSettings m_localizationSettings;

        /// <summary>
        /// Created in the constructor and kept for the view model's lifetime. A change to its
        /// IsCalibrating property is routed to CalibrateInput through OnVuMeterPropertyChanged.
        /// </summary>
        private readonly VuMeterViewModel m_vuMeterViewModel;
        /// <summary>
        /// Rebuilt from CurrentCurveData by UpdateCurrentSpeechPointViewModel whenever the level,
        /// the masking level or the current point changes.
        /// </summary>
        protected SpeechPointViewModel m_currentSpeechPointViewModel;
        /// <summary>
        /// True while side panel 1 (word list) is active, false for panel 0. It decides whether
        /// MediaPlayer, Playlist, ListName and EffectiveSignalChannelSide read the word player or
        /// the file/CD players.
        /// </summary>
        protected bool m_isWordList;
        /// <summary>
        /// Holds the earside, masking type, level lock and masking level as they were before a word
        /// list overrode them. ActivateWordList creates it when panel 1 is entered and restores it,
        /// then drops it, when panel 0 is entered.
        /// </summary>
        private WordlistSaveState m_wordlistSaveState;
        /// <summary>
        /// Maps a test key to the distinct list names used under it. It stays null until
        /// ListNameTelemetry first records a name, and while null TelemetryMetrics reports nothing.
        /// </summary>
        private Dictionary<string, IList<string>> m_playlistTelemetry;
        #endregion Fields

        public abstract SpeechGraphViewModel SpeechGraphViewModel { get; }

        #region Constructors

        /// <summary>
        /// The curve filters get a null base collection here, so SpeechRecognitionCurveViewModels
        /// and WordRecognitionCurveViewModels return null until a collection is assigned. The three
        /// store commands are wired to the abstract StoreScore/StorePoint and the virtual
        /// StorePointStatus, so derived tests define what storing means.
        /// </summary>
        public BaseSpeechTestViewModel(TestId testId, IModuleController moduleController, BaseAudViewModel audViewModel) : base(testId, moduleController, audViewModel)
        {
            SignalType = SpeechSettings.DefaultSignal;
            // The level and masking type are written to their fields rather than through
            // properties, so no channel update runs before Activate has obtained the audiometer.
            m_level = SpeechSettings.DefaultLevel;
            m_maskingSignalType = SignalType.SpeechNoise;

            // Both filters keep only curves whose data match the current AudioMode.
            m_filteredWrCurveViewModels = new FilteredObservableCollection<WordRecognitionCurveViewModel>(
                null, c => c.SpeechCurveData.MatchAudioMode(AudioMode));

            m_filteredSrtCurveViewModels = new FilteredObservableCollection<SpeechRecognitionCurveViewModel>(
                null, c => c.SpeechCurveData.MatchAudioMode(AudioMode));

            m_vuMeterViewModel = new VuMeterViewModel(this);
            // Only the IsCalibrating property is acted upon, in OnVuMeterPropertyChanged.
            m_vuMeterViewModel.PropertyChanged += OnVuMeterPropertyChanged;

            m_actions.Add(new BaseAction(Resources.DataEditor, new ManualCommand(() => { ShowDataEditor(); }), new EditIconLight()));

            CreateMaskingSignalsViewModel(CustomSignalType.SpeechMasking);
            m_localizationSettings = moduleController.SettingsManager.GetSetting<SuiteSettings>().LocalizationSettings;

            // The Converter turns the command parameter into a double with the invariant culture,
            // so a binding parameter such as "0.33" parses the same on comma-decimal systems.
            StoreScoreCommand = new GenericManualCommand<double>(w => { StoreScore(w); }) { Converter = ConvertToDouble };
            StorePointStatusCommand = new GenericCommand<AudStatus>(StorePointStatus);
            StorePointCommand = new GenericManualCommand<Point>(StorePoint);
        }

        #endregion Constructors

        protected SpeechMaterialViewModel SpeechMaterialViewModel
        {
            get { return AudViewModel.SpeechMaterialViewModel; }
        }

        protected ISpeechMaterial SelectedSpeechMaterial
        {
            get
            {
                return SpeechMaterialViewModel.SelectedSpeechMaterial;
            }
        }

        public BaseAudViewModel AudViewModel
        {
            get { return m_audViewModel; }
        }

        #region Properties

        /// <summary>
        /// Builds the label recorded by ListNameTelemetry. In word-list mode it is
        /// "playlist/wordlist" while the word player is active, otherwise null. In player mode it
        /// is the selected track name, prefixed by the playlist name when there is one, and only
        /// while the player is playing. Any other state gives null.
        /// </summary>
        protected string ListName
        {
            get
            {
                if (m_isWordList)
                    return WordPlayerViewModel?.IsActive == true
                        ? $"{WordPlayerViewModel.PlayListName}/{WordPlayerViewModel.WordListName}" : null;

                if (MediaPlayer.IsPlaying)
                {
                    if (MediaPlayerViewModel?.SelectedTrack == null) return null;

                    var name = MediaPlayerViewModel.SelectedTrack.Name;
                    if (string.IsNullOrEmpty(name)) return null;

                    // Strips a short leading track number. For "01-Intro", IndexOfAny finds '-' at
                    // index 2, which is below 3, so the name becomes "Intro". For "100 Words" the
                    // space is at index 3, so the name stays unchanged.
                    if (char.IsDigit(name[0]))
                    {
                        var i = name.IndexOfAny(new[] { ' ', '-' });
                        if (i != -1 && i < 3)
                            name = name.Substring(i + 1);
                    }

                    return !string.IsNullOrEmpty(MediaPlayerViewModel.Playlist?.Name) 
                         ? $"{MediaPlayerViewModel.Playlist.Name}/{name}"
                         : name;
                }
                
                return null;
            }
        }

        /// <summary>
        /// The CD player's view model is used only when the signal is CD. Every other signal type,
        /// including non-media ones, maps to the file player.
        /// </summary>
        protected MediaPlayerViewModel MediaPlayerViewModel => SignalType == SignalType.Cd ? CdPlayerViewModel : FilePlayerViewModel;
        protected IMediaPlayer MediaPlayer => !m_isWordList ? MediaPlayerViewModel?.MediaPlayer : WordPlayerViewModel?.MediaPlayer;
        /// <summary>
        /// In word-list mode the playlist comes from the selected speech material and may be null.
        /// In player mode MediaPlayerViewModel is dereferenced directly.
        /// </summary>
        public IPlaylist Playlist => !m_isWordList ? MediaPlayerViewModel.Playlist : SelectedSpeechMaterial?.Playlist;
        public VuMeterViewModel VuMeterViewModel { get { return m_vuMeterViewModel; } }
        /// <summary>
        /// Evaluates to false while SpeechSettings is null, which is what this base returns.
        /// </summary>
        protected override bool AutoLockMaskingLevel{ get { return SpeechSettings?.AutoLockMaskingLevel == true; } }

        public SpeechRecognitionSettings SpeechRecognitionSettings
        {
            get { return m_audSettings.SpeechRecognitionSettings; }
        }

        public WordRecognitionSettings WordRecognitionSettings
        {
            get { return m_audSettings.WordRecognitionSettings; }
        }

        public GeneralSpeechSettings GeneralSpeechSettings
        {
            get { return m_audSettings.GeneralSpeechSettings; }
        }

        public SpeechNormCurveSettings SpeechNormCurveSettings
        {
            get { return GeneralSpeechSettings.NormCurveSettings; }
        }

        public InputCalibrationSettings InputCalibrationSettings
        {
            get { return AudViewModel.InputCalibrationSettings; }
        }

        /// <summary>
        /// Returns null here. GetDefaultLevel, OnModuleActivation, Activate, SetOutputsViewModel
        /// and the scoring commands dereference it without a check, so a derived test that reaches
        /// them needs a non-null override.
        /// </summary>
        public virtual BaseSpeechSettings SpeechSettings
        {
            get
            {
                return null;
            }
        }

        protected WordPlayerViewModel WordPlayerViewModel
        {
            get
            {
                return AudViewModel.WordPlayerViewModel;
            }
        }

        protected MediaPlayerViewModel FilePlayerViewModel
        {
            get
            {
                return AudViewModel.FilePlayerViewModel;
            }
        }

        protected MediaPlayerViewModel CdPlayerViewModel
        {
            get
            {
                return AudViewModel.CdPlayerViewModel;
            }
        }

        protected override bool IsSpeechAudiometry
        {
            get { return true; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Stopping is always carried out, but starting is refused while test actions are disabled.
        /// Only file and CD signal types drive a hardware player; for any other signal type the
        /// call does nothing.
        /// </summary>
        protected void StartPlayer(bool start)
        {
            if (start && !IsTestActionEnabled) return;

            if (SignalType.IsFile())
            {
                if (start)
                    m_audiometer.WavePlayer?.Play();
                else
                    m_audiometer.WavePlayer?.Stop();
            }
            else if (SignalType.IsCd())
            {
                if (start)
                    m_audiometer.CdPlayer?.Play();
                else
                    m_audiometer.CdPlayer?.Stop();
            }
        }

        #region XXX_IsActive

        public virtual bool IsBinauralTestSupported { get { return false; } }

        /// <summary>
        /// Setting it true also sets IsTesting. IsTesting then assigns IsSignalPresented = true
        /// again, but the field is already updated, so the equality guard ends that re-entry.
        /// Setting it false leaves IsTesting unchanged.
        /// </summary>
        protected virtual bool IsSignalPresented
        {
            get { return m_isSignalPresented; }
            set
            {
                if (value == m_isSignalPresented) return;
                m_isSignalPresented = value;

                // The field must be assigned before this line, otherwise the re-entry from the
                // IsTesting setter would not stop at the guard.
                if (m_isSignalPresented)
                    IsTesting = true;

                SignalChannel.IsSignalPresented = m_isSignalPresented;

                // In binaural-level mode the masking channel carries the second speech channel, so
                // it follows the signal state instead of the masking toggle.
                if (IsLevelBinaural)
                    MaskingChannel.IsSignalPresented = m_isSignalPresented;

                // The wave player is started or stopped here only when the file player panel is
                // active.
                if (FilePlayerViewModel.IsActive)
                    StartPlayer(m_isSignalPresented);
            }
        }

        /// <summary>
        /// IsSignalPresented is cleared before IsTesting. If IsTesting is already false its setter
        /// returns early without stopping the word player, so the explicit Stop on the last line
        /// still stops word playback in that case.
        /// </summary>
        protected override void Stop()
        {
            IsSignalPresented = false;
            IsMaskingPresented = false;
            IsTesting = false;
            WordPlayerViewModel?.Stop();
        }

        /// <summary>
        /// Switching off stops the word player and any hardware player and then clears signal
        /// presentation. Switching on presents the signal. The change notification is raised only
        /// after those side effects.
        /// </summary>
        public virtual bool IsTesting 
        {
            get
            {
                return m_isTesting;
            }
            set
            {
                if (m_isTesting == value) 
                    return;

                m_isTesting = value;
                if (!m_isTesting)
                {
                    WordPlayerViewModel?.Stop();
                    StartPlayer(false);
                }

                IsSignalPresented = m_isTesting;
                OnPropertyChanged("IsTesting");
            }
        }

        /// <summary>
        /// Maps the base class's test toggle onto IsTesting, so starting or stopping a test also
        /// presents or withdraws the signal.
        /// </summary>
        protected override void Test(bool test) { IsTesting = test; }

        #endregion XXX_IsActive

        #region MaskingEarside

        /// <summary>
        /// Only a real change is forwarded. It refreshes the dual-meter flag because masking
        /// routing can affect how many inputs are shown.
        /// </summary>
        public override Earside MaskingEarside
        {
            get
            {
                return base.MaskingEarside;
            }
            set
            {
                if (value == m_maskingEarside) return;
                base.MaskingEarside = value;
                UpdateShowDualVuMeters();
            }
        }

        #endregion MaskingEarside

        #region MaskingSignalType

        /// <summary>
        /// Only the setter is overridden. Input routing is recomputed because
        /// SameSignalAndMaskingChannel, and therefore EffectiveSignalChannelSide, depend on the
        /// masking type, and the masking-signals list is kept showing the new type.
        /// </summary>
        public override SignalType MaskingSignalType
        {
            set
            {
                // Don't do anything if value did not change
                if (value == m_maskingSignalType)
                    return;

                base.MaskingSignalType = value;
                UpdateInputChannelSide();

                if (m_maskingSignalsViewModel != null)
                    m_maskingSignalsViewModel.SignalType = m_maskingSignalType;
            }
        }

        #endregion MaskingSignalType

        #region IsMaskingPresented

        /// <summary>
        /// There is no equality guard, so every assignment recomputes input routing. Presenting
        /// masking from the same media source as the signal makes EffectiveSignalChannelSide become
        /// Both.
        /// </summary>
        public override bool IsMaskingPresented
        {
            get { return base.IsMaskingPresented; }
            set
            {
                base.IsMaskingPresented = value;
                UpdateInputChannelSide();
            }
        }

        #endregion IsMaskingPresented

        #region PTAHFA
        /// <summary>
        /// Both values use the test's current Earside. HFA uses the HFA frequency set instead of
        /// the PTA set.
        /// </summary>
        public int? PTAValue => GetPTAValue(Earside);
        public int? HFAValue => GetPTAValue(Earside, true);

        /// <summary>
        /// Binaural example: PTA left 25, right none, and no HFA on either side gives "PTA: 25/-
        /// dB" (with a thin space before the unit). Single-side example: PTA 30 and HFA 45 give
        /// "PTA: 30 dB, HFA: 45 dB". A part with no values is left out, so the text can be empty.
        /// </summary>
        public string PTAHFAText
        {
            get
            {
                string _tos(int? v) => v?.ToString() ?? "-";

                string r = string.Empty;

                if (Earside.IsBinaural())
                {
                    var pta = new int?[NumberOfSides];
                    var hfa = new int?[NumberOfSides];

                    // Only indexes 0 and 1 are read below, as the two sides' values joined by "/".
                    for (int i = 0; i < NumberOfSides; i++)
                    {
                        pta[i] = GetPTAValue(GeneralSettings.SideToEarside(i));
                        hfa[i] = GetPTAValue(GeneralSettings.SideToEarside(i), true);
                    }

                    if (pta[0] != null || pta[1] != null)
                        r += $"{Resources.PTA}: {_tos(pta[0])}/{_tos(pta[1])}\u2009{Resources.dB}";

                    if (hfa[0] != null || hfa[1] != null)
                    {
                        if (!string.IsNullOrEmpty(r)) 
                            r += ", ";
                        r += $"{Resources.HFA}: {_tos(hfa[0])}/{_tos(hfa[1])}\u2009{Resources.dB}";
                    }
                }
                else
                {
                    if (PTAValue.HasValue) r += $"{Resources.PTA}: {PTAValue.Value}\u2009{Resources.dB}";

                    if (HFAValue.HasValue)
                    {
                        if (!string.IsNullOrEmpty(r))
                            r += ", ";
                        r += $"{Resources.HFA}: {HFAValue.Value}\u2009{Resources.dB}";
                    }
                }

                return r;
            }
        }

        /// <summary>
        /// Raises change notifications for the three PTA members. It is called after earside,
        /// output-channel and activation changes, since GetPTAValue depends on Earside, Transducer
        /// and AudioMode.
        /// </summary>
        private void UpdatePTAs()
        {
            OnPropertyChanged(nameof(PTAValue));
            OnPropertyChanged(nameof(HFAValue));
            OnPropertyChanged(nameof(PTAHFAText));

        }
        #endregion PTAHFA

        /// <summary>
        /// Keeps CurrentCurveData's own current point in step when a curve exists, then rebuilds
        /// the point view model and re-evaluates whether the delete command can run.
        /// </summary>
        public SpeechDataPoint CurrentDataPoint 
        {
            get { return m_currentDataPoint; }
            protected set
            {
                if (m_currentDataPoint == value) return;
                m_currentDataPoint = value;

                if (CurrentCurveData != null)
                    CurrentCurveData.CurrentDataPoint = value;

                UpdateCurrentSpeechPointViewModel();
                DeletePointCommand.Update();
                OnPropertyChanged("CurrentDataPoint");
            }
        }

        /// <summary>
        /// The field is assigned before OnCurrentCurveDataChanged runs, so an override that reads
        /// CurrentCurveData already sees the new curve. The old curve is passed alongside it.
        /// </summary>
        public SpeechCurveData CurrentCurveData 
        {
            get { return m_currentCurveData; }
            set
            {
                if (m_currentCurveData == value)
                    return;

                var oldValue = m_currentCurveData;
                m_currentCurveData = value;
                OnCurrentCurveDataChanged(m_currentCurveData, oldValue);
            }
        }

        /// <summary>
        /// Reports one "Wordlists" entry whose value is the telemetry dictionary itself, or null
        /// when no list name has been recorded yet.
        /// </summary>
        protected override IList<ValueTuple<string, object>> TelemetryMetrics
        {
            get
            {
                if(m_playlistTelemetry == null) return null;
                return new List<ValueTuple<string, object>>(1)
                {
                    ("Wordlists", m_playlistTelemetry)
                };
            }
        }

        /// <summary>
        /// Records the current ListName once per key. Threshold-like types share the bare TestId
        /// key, and other types append their name; for example, SpeechRecognition with UCL gives
        /// "SpeechRecognitionUCL". Names already listed under a key are skipped, so each list keeps
        /// distinct names in first-seen order.
        /// </summary>
        protected void ListNameTelemetry(ThresholdType thresholdType = default)
        {
            if (ListName == null)
                return;

            var key = $"{TestId}";
            if(!thresholdType.IsLikeThreshold())
                key += thresholdType.ToString();

            if(m_playlistTelemetry == null)
                m_playlistTelemetry = new Dictionary<string, IList<string>>();

            if (!m_playlistTelemetry.ContainsKey(key))
                m_playlistTelemetry[key] = new List<string>();

            if (!m_playlistTelemetry[key].Contains(ListName))
            {
                m_playlistTelemetry[key].Add(ListName);
            }
        }

        /// <summary>
        /// The curve is cleared first, so clearing the point afterwards no longer writes into the
        /// old curve's CurrentDataPoint.
        /// </summary>
        public override void ClearData()
        {
            CurrentCurveData = null;
            CurrentDataPoint = null;
        }

        /// <summary>
        /// Hook that derived tests override to react to curve switches. It receives both the new
        /// and the previous curve.
        /// </summary>
        protected virtual void OnCurrentCurveDataChanged(SpeechCurveData currentCurveData, SpeechCurveData oldCurveData)
        {
            
        }

        /// <summary>
        /// Does nothing when there is no current curve or when the curve produces no export text.
        /// Otherwise the text is shown through NotepadHelper.
        /// </summary>
        protected virtual void ExportSpeechData(string label = null)
        {
            if (CurrentCurveData != null)
            {
                var text = CurrentCurveData.ExportText(label);
                if (text != null)
                {
                    NotepadHelper.Show(text);
                }
            }
        }

        /// <summary>
        /// Returns null until a base collection has been assigned, then returns the filtered
        /// wrapper. The setter compares against the wrapped base collection, so assigning the same
        /// source again raises no notification.
        /// </summary>
        public IObservableCollection<SpeechRecognitionCurveViewModel> SpeechRecognitionCurveViewModels
        {
            get { return m_filteredSrtCurveViewModels.BaseObservableCollection == null ? null : m_filteredSrtCurveViewModels; }
            set
            {
                if (value == m_filteredSrtCurveViewModels.BaseObservableCollection)
                    return;

                m_filteredSrtCurveViewModels.BaseObservableCollection = value;
                OnPropertyChanged("SpeechRecognitionCurveViewModels");
            }
        }

        /// <summary>
        /// Same contract as SpeechRecognitionCurveViewModels, filtered by AudioMode.
        /// </summary>
        public IObservableCollection<WordRecognitionCurveViewModel> WordRecognitionCurveViewModels
        {
            get { return m_filteredWrCurveViewModels?.BaseObservableCollection== null ? null : m_filteredWrCurveViewModels; }
            set
            {
                if (value == m_filteredWrCurveViewModels.BaseObservableCollection)
                    return;

                m_filteredWrCurveViewModels.BaseObservableCollection = value;
                OnPropertyChanged("WordRecognitionCurveViewModels");
            }
        }

        public virtual IObservableCollection<WordRecognitionCurveViewModel> OverlayWordRecognitionCurveViewModels => null;

        /// <summary>
        /// Starting calibration plays the word player's calibration signal, but only in word-list
        /// mode. Stopping also rebuilds the masking channel from the current state: its type
        /// becomes EffectiveMaskingSignalType, and it is presented if the signal is on in
        /// binaural-level mode or if masking is on. Input routing is then recomputed.
        /// </summary>
        private void CalibrateInput(bool start)
        {
            if (start)
            {
                if (m_isWordList)
                    WordPlayerViewModel.PlayCalibrationSignal();
            }
            else
            {
                if (m_isWordList)
                    WordPlayerViewModel.StopCalibrationSignal();

                MaskingChannel.SignalType = EffectiveMaskingSignalType;
                MaskingChannel.IsSignalPresented = (IsLevelBinaural && IsSignalPresented) || IsMaskingPresented;
                UpdateInputChannelSide();
            }
        }

        private void OnVuMeterPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsCalibrating")
            {
                CalibrateInput(m_vuMeterViewModel.IsCalibrating);
            }
        }

        /// <summary>
        /// Receives levels for the four inputs registered in Activate and adds 12.5 before showing
        /// them; for example, -10 becomes 2.5. For the microphone, only the input matching the
        /// selected microphone index drives the left meter. For other signals, input index 0 feeds
        /// the left meter and index 1 the right.
        /// </summary>
        private void OnVuLevelChanged(InputType inputType, double level)
        {
            const double vuOffset = 12.5;

            if (SignalType == SignalType.Microphone)
            {
                if (SignalTypeExtensions.ToInputType(SignalType, MicrophoneIndex) == inputType)
                {
                    m_vuMeterViewModel.VuMeterLevelLeft = level + vuOffset;
                }
            }
            else
            {
                if (SignalTypeExtensions.ToInputType(SignalType, 0) == inputType)
                {
                    m_vuMeterViewModel.VuMeterLevelLeft = level + vuOffset;
                }
                else if (SignalTypeExtensions.ToInputType(SignalType, 1) == inputType)
                {
                    m_vuMeterViewModel.VuMeterLevelRight = level + vuOffset;
                }
            }
        }

        /// <summary>
        /// The hardware VU meter is switched on only for signal types that report IsVuMetered,
        /// before the base reacts to the new type.
        /// </summary>
        protected override void OnSignalTypeChanged()
        {
            var vuMeter = m_audiometer?.VuMeter;
            if (vuMeter != null)
                vuMeter.IsActive = SignalType.IsVuMetered();
            base.OnSignalTypeChanged();
        }

        /// <summary>
        /// A real change re-routes the inputs and pushes the side to both media players. When a
        /// player then reports its ChannelSide back, OnMediaPlayerViewModelPropertyChanged assigns
        /// the same value and the guard stops the loop.
        /// </summary>
        public override Earside SignalChannelSide
        {
            get
            {
                return base.SignalChannelSide;
            }
            set
            {
                if (value == m_signalChannelSide) return;
                base.SignalChannelSide = value;
                UpdateInputChannelSide();

                FilePlayerViewModel.ChannelSide = CdPlayerViewModel.ChannelSide = m_signalChannelSide;
            }
        }

        public SpeechPointViewModel CurrentSpeechPointViewModel
        {
            get { return m_currentSpeechPointViewModel; }
            private set
            {
                SetProperty(value, ref m_currentSpeechPointViewModel, "CurrentSpeechPointViewModel");
            }
        }

        /// <summary>
        /// ActivateWordList runs only while the test is active. When the test is inactive, Activate
        /// applies the chosen panel later.
        /// </summary>
        public override ISidePanel ActiveSidePanel
        {
            get { return base.ActiveSidePanel; }
            set
            {
                if (value == m_activeSidePanel)
                    return;

                base.ActiveSidePanel = value;

                if (IsActive)
                    ActivateWordList();
            }
        }

        /// <summary>
        /// Two meters are shown when the signal uses both inputs (Both or Swapped), or when masking
        /// is on and comes from a file or CD source.
        /// </summary>
        protected void UpdateShowDualVuMeters()
        {
            m_vuMeterViewModel.ShowDualVuMeters =
                EffectiveSignalChannelSide == Earside.Both ||
                EffectiveSignalChannelSide == Earside.Swapped ||
                 (m_isMaskingPresented && m_maskingSignalType.IsMedia()); // For files and cd
        }

        /// <summary>
        /// Events are ignored unless the word player is active. "WordViewModels" marks each word as
        /// played if its text already appears in the current data point, so a reloaded list shows
        /// which words were scored at this level.
        /// </summary>
        private void OnSpeechMaterialViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (!WordPlayerViewModel.IsActive)
                return;

            switch (args.PropertyName)
            {
                case "SelectedWordList":
                    UpdateSpeechMaterialState();
                    break;

                case "WordViewModels":
                    if (CurrentDataPoint != null)
                    {
                        SpeechMaterialViewModel.WordViewModels?.ToList().ForEach(x => x.IsPlayed = CurrentDataPoint.Any(y => y.Text == x.Text));
                    }
                    break;

                case "SelectedSpeechMaterial":

                    m_vuMeterViewModel.Update();
                    break;
            }
        }

        /// <summary>
        /// Only events from the active file or CD player are handled. A player starting to play
        /// presents the signal, but a stopping player does not withdraw it.
        /// </summary>
        private void OnMediaPlayerViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var playerViewModel = sender as MediaPlayerViewModel;  // Cd and File players
            if (playerViewModel == null || !playerViewModel.IsActive)
                return;

            switch (args.PropertyName)
            {
                case "Playlist":
                    m_vuMeterViewModel.Update();
                    break;

                case "ChannelSide":
                    SignalChannelSide = playerViewModel.ChannelSide;
                    break;

                case "IsPlaying":
                    if (playerViewModel.IsPlaying)
                        IsSignalPresented = true;
                    break;
            }
        }

        /// <summary>
        /// Playback starting in the word player presents the signal. Playback stopping leaves
        /// presentation unchanged.
        /// </summary>
        private void OnWordPlayerViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsPlaying")
            {
                if (WordPlayerViewModel.IsPlaying)
                    IsSignalPresented = true;
            }
        }

        /// <summary>
        /// An EQ change stops presentation before the hardware EQ is switched, and only while
        /// active with an audiometer. A microphone change is pushed to hardware and then re-raised
        /// so bindings to MicrophoneIndex refresh. A mode change recomputes AudioMode for the
        /// current output type.
        /// </summary>
        private void OnGeneralSpeechPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "SpeechEqType":
                    if (m_audiometer != null && IsActive)
                    {
                        Stop();
                        m_audiometer.SpeechEqType = GeneralSpeechSettings.SpeechEqType;
                    }
                    break;

                case "MicrophoneIndex":
                    if (m_audiometer != null)
                        m_audiometer.MicrophoneIndex = MicrophoneIndex;
                    OnPropertyChanged("MicrophoneIndex");
                    break;

                case "TestAudioMode":
                    AudioMode = GeneralSpeechSettings.TestAudioMode.ToAudioMode(OutputType);
                    break;
            }
        }

        /// <summary>
        /// When broadband EQ is disabled in the general settings, the result is None whatever
        /// speech EQ is selected.
        /// </summary>
        protected override SpeechEqType BroadbandEqType
        {
            get
            {
                return m_audSettings.GeneralAudSettings.BroadbandEqEnabled ? GeneralSpeechSettings.SpeechEqType : SpeechEqType.None;
            }
        }

        // Bug 125396 Set speech test default levels based on PTA
        protected int? GetDefaultLevelByPta(Earside earside, DefaultSpeechLevelMethod method = DefaultSpeechLevelMethod.ItomlB)
        {
            // The comparison with false returns null both when there is no transducer and when the
            // transducer is bone conduction. Otherwise the PTA of the given side is mapped to a
            // level by the chosen method.
            if (Transducer?.Type.IsBC() != false)
                return null;

            var pta = GetPTAValue(earside);
            return pta.HasValue ? method.LevelByPta(pta.Value) : (int?) null;
        }

        /// <summary>
        /// Reads the tone-audiometry data set of the Aud session; First throws if there is no Aud
        /// session. The audiogram for the current transducer is tried first, then one for any
        /// transducer. The result is the PTA over the configured PTA frequencies, or over the HFA
        /// frequencies when isHfa is set, and null when no audiogram exists.
        /// </summary>
        protected int? GetPTAValue(Earside earside, bool isHfa = false)
        {
            // Get current audiogram.  If current not available, use external.
            var audiometryDataSet =
                m_moduleController.Sessions.First(m => m.ModuleId == ModuleId.Aud)
                    .FirstOrDefault(n => n.TestId == TestId.ToneAudiometry) as AudiometryDataSet;

            var commonAudiogram = audiometryDataSet?.GetCommonAudiogram(earside, Transducer, ThresholdType.Threshold, AudioMode);
            if(commonAudiogram == null)
                commonAudiogram = audiometryDataSet?.GetCommonAudiogram(earside, null, ThresholdType.Threshold, AudioMode);

            if (commonAudiogram == null) return null;

            var pta = PTACalculator.Calculate(isHfa ? AudiometryGeneralSettings.HFAFrequencies : AudiometryGeneralSettings.PTAFrequencies,
                commonAudiogram);

            return pta.HasValue ? (int?) pta.Value : null;
        }

        /// <summary>
        /// Passing Invalid means "use the SRT method selected in the settings". The first SRT curve
        /// that matches the side, the selected output's transducer type and AudioMode is used. Its
        /// SRT counts only when its status is like-valid. The level is truncated by the int cast,
        /// so 32.7 becomes 32, before the method maps it.
        /// </summary>
        protected int? GetDefaultLevelBySrt(Earside earside, DefaultSpeechLevelMethod method = DefaultSpeechLevelMethod.SrtPlus20, SrtCalculationMethod srtMethod = SrtCalculationMethod.Invalid)
        {
            // Default to selected method
            if (srtMethod == SrtCalculationMethod.Invalid)
                srtMethod = SpeechRecognitionSettings.SrtCalcualtionMethod;

            var srtDataSet = m_moduleController.Sessions.First(m => m.ModuleId == ModuleId.Aud).FirstOrDefault(n => n.TestId == TestId.SpeechRecognition) as SpeechRecognitionDataSet;
            double? result = null;

            if (srtDataSet != null)
            {
                var curveData = srtDataSet.FirstOrDefault(n =>
                    n.Earside == earside && OutputsViewModel.SelectedOutputViewModel.Transducer.Type.Match(n.TransducerData?.Transducer?.Type)
                        && n.AudioMode == AudioMode);

                if (curveData != null)
                {
                    var calc = new SrtCalculator(srtMethod, curveData, SpeechNormCurveSettings.SelectedCurve?.Curves);
                    if (calc?.Srt != null && calc.Srt.Status.IsLikeValid())
                    {
                        result = calc.Srt.Level;
                    }
                }
            }

            return result.HasValue ? method.LevelBySrt((int)result.Value) : (int?)null;
        }

        /// <summary>
        /// The earside argument is not used here, so derived tests can override per side. With no
        /// outputs view model the level is 0.
        /// </summary>
        protected virtual int GetDefaultLevel(Earside earside)
        {
            if (OutputsViewModel == null)
                return 0;

            return SpeechSettings.DefaultLevel;
        }

        /// <summary>
        /// With both ears, Level holds the left side and Level2 the right, since the second channel
        /// carries the second speech side. Otherwise Level2 is reset to 0.
        /// </summary>
        protected override void SetDefaultLevels()
        {
            if (Earside == Earside.Both)
            {
                Level = GetDefaultLevel(Earside.Left);
                Level2 = GetDefaultLevel(Earside.Right);
            }
            else
            {
                Level = GetDefaultLevel(Earside);
                Level2 = 0;
            }
        }

        /// <summary>
        /// The filters must be re-run because their predicates read AudioMode at evaluation time,
        /// and the graph is given the new mode.
        /// </summary>
        protected override void OnAudioModeChanged()
        {
            m_filteredSrtCurveViewModels.Update();
            m_filteredWrCurveViewModels.Update();
            SpeechGraphViewModel.AudioMode = AudioMode;
        }

        /// <summary>
        /// A change of the audiometric standard re-runs the audio-mode refresh, with the same
        /// re-filtering of the curves.
        /// </summary>
        private void OnGeneralAudSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Standard")
            {
                OnAudioModeChanged();
            }
        }

        /// <summary>
        /// Output is stopped before the side changes. The base update and the masking output change
        /// are made inside one SuspendUpdate scope, and the PTA text is refreshed afterwards
        /// because it depends on Earside.
        /// </summary>
        protected override void OnEarsideChanged()
        {
            Stop(); // Stop tone playback

            using (new SuspendUpdate(m_audiometer))
            {
                base.OnEarsideChanged();

                UpdateMaskingChannelEarside();
            }
            UpdatePTAs();
        }

        /// <summary>
        /// The base update, the audio mode derived from the new output type and the default levels
        /// are all applied inside one suspension of the audiometer.
        /// </summary>
        protected override void UpdateOutputType(OutputType outputType)
        {
            using (new SuspendUpdate(m_audiometer))
            {
                base.UpdateOutputType(outputType);

                AudioMode = GeneralSpeechSettings.TestAudioMode.ToAudioMode(outputType);
                SetDefaultLevels();
            }
        }

        /// <summary>
        /// Reflects changes made on the signal channel itself back into the view model. Level is
        /// written to the field rather than to the Level property, so the value is not written back
        /// to the channel; the level commands and the point view model are then refreshed.
        /// </summary>
        protected void OnMainChannelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "IsSignalPresented":
                    if(SignalChannel.IsSignalPresented)
                        IsTesting = true;
                    break;

                case "Level":
                    m_level = ToIntLevel(SignalChannel.Level);
                    LevelUpCommand.Update();
                    LevelDownCommand.Update();
                    DeletePointCommand.Update();
                    UpdateCurrentSpeechPointViewModel();
                    OnPropertyChanged("Level");
                    break;

                // A new signal type stops the test first. A media signal also offers itself as an
                // input-based masking choice, and any other signal removes that choice.
                case "SignalType":
                    Stop();
                    SignalType = SignalChannel.SignalType;
                    OnPropertyChanged("SignalType");

                    if (SignalType.IsMedia())
                    {
                        m_maskingSignalsViewModel.InputBasedMaskingSignal = new MaskingSignalViewModel(SignalType);
                    }
                    else
                    {
                        m_maskingSignalsViewModel.InputBasedMaskingSignal = null;
                    }

                    m_vuMeterViewModel.Update();
                    break;

                // The point for the new output is looked up without being created, and the PTA
                // text is refreshed.
                case "OutputChannel":
                    CurrentDataPoint = GetCurrentSpeechPoint(false);
                    UpdatePTAs();
                    break;

                case "MaxLevel":
                    OnPropertyChanged("MaxLevel");
                    break;

                case "MinLevel":
                    OnPropertyChanged("MinLevel");
                    break;
            }
        }

        /// <summary>
        /// In binaural-level mode the masking channel carries the second speech side, so its
        /// presentation does not count as masking and its signal type is not copied into
        /// MaskingSignalType.
        /// </summary>
        protected void OnMaskingChannelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "IsSignalPresented":
                    m_isMaskingPresented = !IsLevelBinaural && MaskingChannel.IsSignalPresented;
                    OnPropertyChanged("IsMaskingPresented");
                    break;

                case "Level":
                    // The masking level goes into the field directly, like the main level, and is
                    // announced as Level2.
                    m_level2 = ToIntLevel(MaskingChannel.Level);
                    UpdateCurrentSpeechPointViewModel();
                    OnPropertyChanged("Level2");
                    Level2DownCommand.Update();
                    Level2UpCommand.Update();
                    break;

                case "SignalType":
                    if (!IsLevelBinaural && m_maskingSignalType != MaskingChannel.SignalType)
                    {
                        m_maskingSignalType = MaskingChannel.SignalType;
                        OnPropertyChanged("MaskingSignalType");
                    }
                    break;

                case "MaxLevel":
                    OnPropertyChanged("MaxLevel2");
                    Level2UpCommand.Update();
                    break;

                case "MinLevel":
                    OnPropertyChanged("MinLevel2");
                    Level2DownCommand.Update();
                    break;
            }
        }

        /// <summary>
        /// Runs only on activation, and only when an outputs view model exists, a default output
        /// type is set and resetting on activation is enabled. It falls back to the first available
        /// output if the default type is missing.
        /// </summary>
        public override void OnModuleActivation(bool activate)
        {
            if (!activate) return;

            // Bug 63002: Set output type use from module settings
            if (OutputsViewModel == null || 
                SpeechSettings.DefaultOutputType == OutputType.Undefined || 
                SpeechSettings.ResetOutputOnActivate == false)
                return;

            OutputsViewModel.SelectedOutputViewModel =
                OutputsViewModel.AvailableOutputs.FirstOrDefault(n => n.OutputType == SpeechSettings.DefaultOutputType)
                ?? OutputsViewModel.AvailableOutputs.FirstOrDefault();
        }

        /// <summary>
        /// Returns at once when already active. With loadDefault, the test is first forced to a
        /// single earside. Hardware setup, channel handlers and VU callbacks are applied only when
        /// an audiometer interface is found; the player and settings handlers are subscribed either
        /// way.
        /// </summary>
        public override void Activate(bool loadDefault = true)
        {
            if (IsActive)
                return;

            if (loadDefault)
                EarsideController.MakeSingleEarside();

            SetOutputsViewModel();

            // A bone-conduction output is replaced by the default output type, or by the first
            // available output, when the settings disallow bone conduction as the default.
            if (OutputsViewModel.OutputType.IsBC() && SpeechSettings.AllowDefaultBcOutput == false)
            {
                OutputsViewModel.SelectedOutputViewModel =
                    OutputsViewModel.AvailableOutputs.FirstOrDefault(n => n.OutputType == SpeechSettings.DefaultOutputType)
                    ?? OutputsViewModel.AvailableOutputs.FirstOrDefault();
            }

            if (m_audiometer == null)
                m_audiometer = m_audViewModel.Hardware.Device.GetInterface<IAudiometer>();

            
            // Binaural level follows Earside Both, and the players show both channels in that
            // case.
            IsLevelBinaural = Earside == Earside.Both;
            FilePlayerViewModel.ShowBothChannels = CdPlayerViewModel.ShowBothChannels = IsLevelBinaural;

            if (m_maskingOutputsViewModel == null)
                SetMaskingOutputsViewModel();

            // Initialization
            if (m_audiometer != null)
            {
                // Prevent call to "UpdateAll" when properties change
                using (new SuspendUpdate(m_audiometer))
                {
                    AudioMode = GeneralSpeechSettings.TestAudioMode.ToAudioMode(OutputType);
                    m_audiometer.AudioMode = AudioMode;
                    AudSettings.GeneralAudSettings.PropertyChanged += OnGeneralAudSettingsPropertyChanged;

                    // The main channel takes the current level, a continuous pulse, an output for
                    // the effective signal side, no frequency and the input of the current side.
                    // It is presented if a test is already running.
                    SignalChannel.Level = m_level;
                    SignalChannel.PulseType = PulseType.Continuous;
                    SignalChannel.OutputChannel = OutputsViewModel.CreateOutputChannel(EffectiveSignalEarside);
                    SignalChannel.SignalType = SignalType;
                    SignalChannel.Frequency = 0;
                    SignalChannel.InputChannel = m_signalChannelSide.Index();
                    SignalChannel.IsSignalPresented = m_isTesting;

                    MaskingChannel.SignalType = EffectiveMaskingSignalType;
                    MaskingChannel.Frequency = 0;
                    MaskingChannel.Level = m_level2;
                    MaskingChannel.PulseType = PulseType.Continuous;
                    // In binaural-level mode the masking channel is presented with the test, since
                    // it carries speech. Its input is the side opposite the signal.
                    MaskingChannel.IsSignalPresented = IsLevelBinaural ? IsTesting : IsMaskingPresented;
                    MaskingChannel.InputChannel = m_signalChannelSide.Opposite().Index();

                    m_audiometer.SpeechEqType = GeneralSpeechSettings.SpeechEqType;
                    m_audiometer.MicrophoneIndex = MicrophoneIndex;

                    UpdateMaskingChannelEarside();

                    m_vuMeterViewModel.Update();
                }

                // Existing callbacks are dropped before both wave inputs and both transducer
                // inputs are registered. OnVuLevelChanged then decides which meter each input
                // drives.
                if (m_audiometer.VuMeter != null)
                {
                    m_audiometer.VuMeter.UnRegisterCallbacks();
                    m_audiometer.VuMeter.RegisterCallback(InputType.WaveLeft, OnVuLevelChanged);
                    m_audiometer.VuMeter.RegisterCallback(InputType.WaveRight, OnVuLevelChanged);
                    m_audiometer.VuMeter.RegisterCallback(InputType.TransducerLeft, OnVuLevelChanged);
                    m_audiometer.VuMeter.RegisterCallback(InputType.TransducerRight, OnVuLevelChanged);
                    m_audiometer.VuMeter.IsActive = SignalType.IsVuMetered();
                }

                UpdateInputChannelSide();

                FilePlayerViewModel.ChannelSide = CdPlayerViewModel.ChannelSide = SignalChannelSide;

                // All three players may play only while test actions are enabled, the same rule
                // StartPlayer applies to starting.
                FilePlayerViewModel.CanPlayDelegate = () => IsTestActionEnabled;
                CdPlayerViewModel.CanPlayDelegate = () => IsTestActionEnabled;
                WordPlayerViewModel.CanPlayDelegate = () => IsTestActionEnabled;

                OnPropertyChanged(nameof(IsTestActionEnabled));

                SignalChannel.PropertyChanged += OnMainChannelPropertyChanged;
                MaskingChannel.PropertyChanged += OnMaskingChannelPropertyChanged;
            }

            OnPropertyChanged("Earside");

            base.Activate(loadDefault); // Call last
            SpeechMaterialViewModel.AutoAdvanceGroup = true;
            ActivateWordList(loadDefault);
            CdPlayerViewModel.Activate(loadDefault);
            
            // These subscriptions match the ones removed in Deactivate. The base activation and
            // the word-list setup run before them.
            FilePlayerViewModel.PropertyChanged += OnMediaPlayerViewModelPropertyChanged;
            CdPlayerViewModel.PropertyChanged += OnMediaPlayerViewModelPropertyChanged; // Bug 133475
            GeneralSpeechSettings.PropertyChanged += OnGeneralSpeechPropertyChanged;

            WordPlayerViewModel.PropertyChanged += OnWordPlayerViewModelPropertyChanged;
            SpeechMaterialViewModel.PropertyChanged += OnSpeechMaterialViewModelPropertyChanged;

            UpdatePTAs();
        }

        /// <summary>
        /// Output is stopped before the base deactivates. The handlers added in Activate are then
        /// removed, and the word, file and CD players are switched off.
        /// </summary>
        public override void Deactivate(bool resetTest)
        {
            Stop();
            base.Deactivate(resetTest);

            AudSettings.GeneralAudSettings.PropertyChanged -= OnGeneralAudSettingsPropertyChanged;
            FilePlayerViewModel.PropertyChanged -= OnMediaPlayerViewModelPropertyChanged;
            CdPlayerViewModel.PropertyChanged -= OnMediaPlayerViewModelPropertyChanged;
            GeneralSpeechSettings.PropertyChanged -= OnGeneralSpeechPropertyChanged;

            SpeechMaterialViewModel.PropertyChanged -= OnSpeechMaterialViewModelPropertyChanged;
            WordPlayerViewModel.PropertyChanged -= OnWordPlayerViewModelPropertyChanged;
            WordPlayerViewModel.IsActive = false;

            FilePlayerViewModel.Deactivate();
            CdPlayerViewModel.Deactivate();

            if (m_audiometer?.VuMeter != null)
            {
                m_audiometer.VuMeter.IsActive = false;
                m_audiometer.VuMeter.UnRegisterCallbacks();

                SignalChannel.PropertyChanged -= OnMainChannelPropertyChanged;
                MaskingChannel.PropertyChanged -= OnMaskingChannelPropertyChanged;
            }
        }

        /// <summary>
        /// Runs once, since an existing outputs view model is kept. Without a default output type
        /// the base builds it. Otherwise it is built from the transducer settings and preselects
        /// the default output type or the first available output.
        /// </summary>
        protected override void SetOutputsViewModel()
        {
            if (OutputsViewModel != null)
                return;

            if (SpeechSettings.DefaultOutputType == OutputType.Undefined)
            {
                base.SetOutputsViewModel();
                return;
            }

            OutputsViewModel = new OutputsViewModel(AudSettings.GeneralAudSettings.TransducerSettings, m_audViewModel, null);
            OutputsViewModel.SelectedOutputViewModel =
                OutputsViewModel.AvailableOutputs.FirstOrDefault(n => n.OutputType == SpeechSettings.DefaultOutputType)
                ?? OutputsViewModel.AvailableOutputs.FirstOrDefault();
        }

        /// <summary>
        /// Denied only when the device exposes feature control that denies speech. A missing device
        /// or feature interface leaves the decision to the base.
        /// </summary>
        public override bool IsFeatureAllowed
        {
            get
            {
                return base.IsFeatureAllowed && Hardware?.Device?.GetInterface<IFeatureControl>()?.IsDenied(AudFeature.Speech) != true;
            }
        }

        public bool ShowMicrophoneSelection
        {
            get
            {
                return m_audiometer.MicrophoneNumber > 1;
            }
        }

        /// <summary>
        /// Stored in the general speech settings. While active, a change notification from those
        /// settings reaches OnGeneralSpeechPropertyChanged, which pushes the index to the
        /// audiometer.
        /// </summary>
        public int MicrophoneIndex
        {
            get { return GeneralSpeechSettings.MicrophoneIndex; }
            set
            {
                if (MicrophoneIndex == value) return;
                GeneralSpeechSettings.MicrophoneIndex = value;
            }
        }

        /// <summary>
        /// A null curve cannot be deleted. Holding Shift skips the Yes/No confirmation, which names
        /// the curve's earside and transducer type.
        /// </summary>
        protected override bool CanDeleteCurve(IBaseAudiometryCurveData curve)
        {
            if (curve != null)
            {
                if (!KeyboardHelper.IsShiftDown)
                {
                    return MessageBox.Show(
                        $"{Resources.DeleteCurve}: {curve.Earside} {curve.TransducerData?.Transducer?.Type}\n\n{Resources.Continue_Question}",
                        null, MessageBoxButton.YesNo) == MessageBoxResult.Yes;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// For example, "0.5" gives 0.5 even when the current culture uses a comma as the decimal
        /// separator.
        /// </summary>
        protected double ConvertToDouble(Object arg)
        {
            return Convert.ToDouble(arg, CultureInfo.InvariantCulture);
        }

        public GenericCommand<AudStatus> StorePointStatusCommand { get; }

        /// <summary>
        /// For Threshold the type depends on the test: word recognition and SRT have their own
        /// settings, and any other test falls back to the word-recognition type. UCL and MCL use
        /// their own settings, and any other threshold type throws.
        /// </summary>
        protected virtual WordListType GetDefaultWordListType(ThresholdType thresholdType = ThresholdType.Threshold)
        {
            switch (thresholdType)
            {
                case ThresholdType.Threshold:
                    switch (TestId)
                    {
                        case TestId.WordRecognition: return m_localizationSettings.DefaultWrWordListType;
                        case TestId.SpeechRecognition: return m_localizationSettings.DefaultSrtWordListType;
                        default: return m_localizationSettings.DefaultWrWordListType;
                    }

                case ThresholdType.UCL: return m_localizationSettings.DefaultUclWordListType;
                case ThresholdType.MCL: return m_localizationSettings.DefaultMclWordListType;

                default: throw new ArgumentOutOfRangeException("thresholdType", thresholdType, null);
            }
        }

        /// <summary>
        /// Always true in this base, and the setter discards values. Derived tests may override
        /// both.
        /// </summary>
        public virtual bool IsScoringEnabled
        {
            get
            {
                return true;
            }
            set { }
        }

        public GenericManualCommand<double> StoreScoreCommand { get; }

        /// <summary>
        /// Scores the current word with the given weight (0 wrong, 1 right, or a weighted part).
        /// </summary>
        protected abstract void StoreScore(double weight);

        /// <summary>
        /// Stores the point clicked on the speech graph.
        /// </summary>
        protected abstract void StorePoint(Point point);

        /// <summary>
        /// The data point at the current (or the given) levels; with create, one is added when
        /// there is none yet.
        /// </summary>
        protected abstract SpeechDataPoint GetCurrentSpeechPoint(bool create = true, int? level = null, int? level2 = null);

        /// <summary>
        /// Ignored while a word is playing. Otherwise it fetches or creates the point at the
        /// current levels, makes it current, clears its fixed score and sets the status, as the
        /// no-response, uncomfortable and no-report commands do.
        /// </summary>
        protected virtual void StorePointStatus(AudStatus status)
        {
            if(WordPlayerViewModel.IsPlaying)
                return;

            CurrentDataPoint = GetCurrentSpeechPoint();

            CurrentDataPoint.FixedScore = 0;
            CurrentDataPoint.Status = status;
        }

        #region CurrentSpeechPointViewModel

        /// <summary>
        /// With binaural ears a point must match both the level and the masking level. With one ear
        /// only the level is compared. A fresh view model wraps the point found, or null when none
        /// matches.
        /// </summary>
        protected void UpdateCurrentSpeechPointViewModel()
        {
            SpeechDataPoint speechPoint;

            if(Earside.IsBinaural())
                speechPoint = CurrentCurveData?.FirstOrDefault(n => n.Level == m_level && n.MaskingLevel == m_level2);
            else
                speechPoint = CurrentCurveData?.FirstOrDefault(n => n.Level == m_level);

            CurrentSpeechPointViewModel = speechPoint == null ? null : new SpeechPointViewModel(speechPoint);
            OnPropertyChanged("CurrentSpeechPointViewModel");
        }

        #endregion CurrentSpeechPointViewModel

        /// <summary>
        /// True when the signal comes from a file or CD source and the masking channel uses the
        /// same source type.
        /// </summary>
        private bool SameSignalAndMaskingChannel
        {
            get
            {
                return (SignalChannel.SignalType.IsMedia() && SignalChannel.SignalType == MaskingChannel.SignalType);
            }
        }

        /// <summary>
        /// Checked in this order: masking from the same media source means both inputs; in
        /// word-list mode, the selected list decides; otherwise the chosen signal side is used. A
        /// binaural list gives Both only when the test supports binaural and the ears are binaural,
        /// and otherwise the current Earside.
        /// </summary>
        protected Earside EffectiveSignalChannelSide
        {
            get
            {
                if (SameSignalAndMaskingChannel && IsMaskingPresented)
                    return Earside.Both;

                if (m_isWordList)
                {
                    var wordlist = SpeechMaterialViewModel.SelectedWordList;
                    if (wordlist != null)
                    {
                        if (wordlist.IsBinaural)
                            return IsBinauralTestSupported && Earside.IsBinaural() ? Earside.Both : Earside;
                        else
                            return SpeechMaterialViewModel.SelectedWordList.Earside;
                    }
                }
                return m_signalChannelSide;
            }
        }

        /// <summary>
        /// The masking input follows the signal side in binaural-level mode. Otherwise it takes the
        /// opposite side, so a Left signal gives Right masking.
        /// </summary>
        protected Earside EffectiveMaskingChannelSide
        {
            get
            {
                return IsLevelBinaural ? EffectiveSignalChannelSide : EffectiveSignalChannelSide.Opposite();
            }
        }

        #region IsBinaural

        /// <summary>
        /// On a real change the base is updated and both media players show or hide their second
        /// channel to match.
        /// </summary>
        public override bool IsLevelBinaural
        {
            get
            {
                return base.IsLevelBinaural;
            }
            set
            {
                if (base.IsLevelBinaural == value)
                    return;

                base.IsLevelBinaural = value;
                FilePlayerViewModel.ShowBothChannels = CdPlayerViewModel.ShowBothChannels = IsLevelBinaural;
            }
        }

        #endregion IsBinaural

        #region Level Units

        public override int LevelUnits
        {
            get
            {
                return 5;
            }
        }

        public override int LevelUnitUpStep
        {
            get { return 1; }
        }

        public override int LevelUnitDownStep
        {
            get { return 1; }
        }

        #endregion Level Units

        /// <summary>
        /// Routes hardware inputs from the effective signal side. For Left and Right each channel
        /// gets its side's input index, and a mono masking source of the same type copies the
        /// signal's input gain, otherwise the gain is 0. Both and Swapped use fixed input indexes,
        /// with input swapping set to match. Other side values leave the routing untouched.
        /// </summary>
        protected void UpdateInputChannelSide()
        {
            if (m_audiometer == null) return;

            m_vuMeterViewModel.SignalChannelSide = EffectiveSignalChannelSide;

            using (new SuspendUpdate(m_audiometer))
            {
                switch (EffectiveSignalChannelSide)
                {
                    case Earside.Left:
                    case Earside.Right:
                        SignalChannel.InputChannel = EffectiveSignalChannelSide.Index();
                        MaskingChannel.InputChannel = EffectiveMaskingChannelSide.Index();

                        m_vuMeterViewModel.Update();

                        if (SignalChannel.SignalType == MaskingChannel.SignalType && MaskingChannel.SignalType.IsMono())
                            MaskingChannel.InputGain = SignalChannel.InputGain;
                        else
                            MaskingChannel.InputGain = 0;

                        break;

                    case Earside.Both:
                        SignalChannel.InputChannel = 2;
                        MaskingChannel.InputChannel = 0;
                        SignalChannel.SwapInputChannels = false;

                        m_vuMeterViewModel.Update();
                        break;

                    case Earside.Swapped:
                        SignalChannel.InputChannel = 1;
                        MaskingChannel.InputChannel = 0;
                        SignalChannel.SwapInputChannels = true;

                        m_vuMeterViewModel.Update();
                        break;
                }

                UpdateShowDualVuMeters();
            }
        }

        /// <summary>
        /// In binaural-level mode the masking channel outputs the second speech side: both ears
        /// with binaural masking, otherwise Right. Opposite masking needs a single-ear test; with
        /// binaural ears the output is left unchanged. Unknown masking sides throw.
        /// </summary>
        protected void UpdateMaskingChannelEarside()
        {
            if (m_audiometer == null) return;

            using (new SuspendUpdate(m_audiometer))
            {
                if (IsLevelBinaural)
                {
                    MaskingChannel.OutputChannel = MaskingOutputsViewModel.CreateOutputChannel(IsBinauralMasking ? Earside.Both : Earside.Right);
                    return;
                }

                switch (MaskingEarside)
                {
                    case Earside.Left:
                    case Earside.Right:
                    case Earside.Both:
                        MaskingChannel.OutputChannel = MaskingOutputsViewModel.CreateOutputChannel(MaskingEarside);
                        return;

                    case Earside.Opposite:
                        if (Earside.IsSingleSide())
                        {
                            MaskingChannel.OutputChannel = MaskingOutputsViewModel.CreateOutputChannel(Earside.Opposite());
                            return;
                        }
                        break;

                    case Earside.Current:
                        MaskingChannel.OutputChannel = MaskingOutputsViewModel.CreateOutputChannel(Earside);
                        return;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Mask, level and offset are controlled by Calibration
        /// Earside and signal type are controlled by user selections
        /// </summary>
        protected void UpdateSpeechMaterialState()
        {
            // Nothing is changed before the audiometer exists. Each ??= below saves a value only
            // if none is saved yet, so switching between lists keeps the value from before the
            // first override and restores it once a list no longer overrides it. Forced masking is
            // switched on but never restored here.
            if (m_audiometer == null) return;

            using (new SuspendUpdate(m_audiometer))
            {
                UpdateInputChannelSide();

                // Created here when a word-list update arrives before ActivateWordList has taken a
                // snapshot.
                if (m_wordlistSaveState == null)
                    m_wordlistSaveState = new WordlistSaveState(this);

                if (WordPlayerViewModel.IsBinaural && IsBinauralTestSupported)
                {
                    if (!Earside.IsBinaural())
                    {
                        m_wordlistSaveState.Earside ??= Earside;
                        Earside = Earside.Both;
                    }
                }
                else
                {
                    if (m_wordlistSaveState.Earside.HasValue)
                        Earside = m_wordlistSaveState.Earside.Value;
                }

                if (WordPlayerViewModel.DefaultMaskingSignalType != SignalType.Undefined)
                {
                    m_wordlistSaveState.MaskingSignalType ??= MaskingSignalType; 
                    MaskingSignalType = WordPlayerViewModel.DefaultMaskingSignalType;
                }
                else if (m_wordlistSaveState.MaskingSignalType.HasValue)
                {
                    MaskingSignalType = m_wordlistSaveState.MaskingSignalType.Value;
                }

                if (WordPlayerViewModel.DefaultMaskingForced)
                {
                    IsMaskingPresented = true;
                }

                if (WordPlayerViewModel.DefaultLevelsLocked)
                {
                    m_wordlistSaveState.IsLevelLocked ??= IsLevelLocked; 
                    IsLevelLocked = true;
                }
                else if (m_wordlistSaveState.IsLevelLocked.HasValue)
                {
                    IsLevelLocked = m_wordlistSaveState.IsLevelLocked.Value;
                }

                // With a masking level offset, the masking level follows the speech level, so
                // Level 50 sets Level2 to 50.
                if (WordPlayerViewModel.DefaultIsMaskingLevelOffset)
                {
                    m_wordlistSaveState.MaskingLevel ??= Level2;
                    Level2 = Level;
                }
                else if (m_wordlistSaveState.MaskingLevel.HasValue)
                {
                    Level2 = m_wordlistSaveState.MaskingLevel.Value;
                }
            }
        }

        /// <summary>
        /// Panel index 0 is player mode and 1 is word-list mode; any other index, including not
        /// found, changes nothing. Entering player mode returns the signal channel to SignalType
        /// and restores, then discards, the word-list snapshot. Entering word-list mode takes a
        /// fresh snapshot before forcing the Speech signal and applying the list's defaults.
        /// </summary>
        protected void ActivateWordList(bool reset = true)
        {
            switch (SidePanels.IndexOf(m_activeSidePanel))
            {
                case 0:
                    m_isWordList = false;
                    IsMaskingPresented = false;
                    WordPlayerViewModel.IsActive = false;
                    FilePlayerViewModel.Activate(reset);

                    m_vuMeterViewModel.Update();
                    SignalChannel.SignalType = SignalType;
                    UpdateInputChannelSide();

                    m_wordlistSaveState?.Restore();
                    m_wordlistSaveState = null;

                    UpdateShowDualVuMeters();
                    VuMeterViewModel.IsCalibrating = false;
                    break;

                case 1:
                    m_isWordList = true;
                    FilePlayerViewModel.Deactivate();
                    WordPlayerViewModel.IsActive = true;

                    m_vuMeterViewModel.Update();

                    m_wordlistSaveState = new WordlistSaveState(this);

                    SignalChannel.SignalType = SignalType.Speech;

                    UpdateSpeechMaterialState();
                    UpdateShowDualVuMeters();

                    break;
            }
        }

        protected override void ToggleSession(int index)
        {
            // No session availabel to toggle
        }

        /// <summary>
        /// Only the level is compared, even in binaural tests, and the first point at that level is
        /// the one DeletePoint removes.
        /// </summary>
        protected override bool CanDeletePoint()
        {
            return CurrentCurveData != null && CurrentCurveData.Any(n => n.Level == m_level);
        }

        protected override bool DeletePoint()
        {
            if (!CanDeletePoint())
                return false;

            var result = CurrentCurveData.Remove(CurrentCurveData.FirstOrDefault(n => n.Level == m_level));
            UpdateCurrentSpeechPointViewModel();
            DeletePointCommand.Update();

            return result;
        }

        /// <summary>
        /// Returning true means the command was handled here. The test on/off, earside and
        /// test-type commands perform their action and then fall through to the base. Test on/off
        /// is ignored in word-list mode. Partial scores are stored only when the configured
        /// weighting allows them. Signal shortcuts switch only to available types.
        /// </summary>
        public override bool CommandExecuter(Commands command)
        {
            switch (command)
            {
                case Commands.TestOnOff:
                    if (!m_isWordList)
                        IsSignalPresented = !IsSignalPresented;
                    return true;

                case Commands.PTS63:
                case Commands.SisiTest:
                    IsSignalPresented = false;
                    break;

                case Commands.EarsideLeft:
                    SignalChannelSide = Earside.Left;
                    break;

                case Commands.EarsideRight:
                    SignalChannelSide = Earside.Right;
                    break;

                // Let derived decide if score is allowed when it was implemented
                case Commands.IncorrectWord:
                    StoreScore(0);
                    return true;

                case Commands.CorrectWord:
                    StoreScore(1);
                    return true;

                case Commands.Score033:
                    if(SpeechSettings.ScoreWeighting.Has3366()) 
                        StoreScore(0.33);
                    return true;

                case Commands.Score066:
                    if (SpeechSettings.ScoreWeighting.Has3366())
                        StoreScore(0.66);
                    return true;

                case Commands.Score050:
                    if (SpeechSettings.ScoreWeighting.Has50())
                        StoreScore(0.5);
                    return true;
  
                case Commands.SignalLocalNoiseYn:
                    if (AvailableSignalTypes.Contains(SignalType.Microphone))
                    {
                        SignalType = SignalType.Microphone;
                    }
                    return true;

                case Commands.SignalSpeech:
                    if (AvailableSignalTypes.Contains(SignalType.Speech))
                    {
                        SignalType = SignalType.Speech;
                    }
                    return true;

                case Commands.CdSignal:
                    if (AvailableSignalTypes.Contains(SignalType.Cd))
                    {
                        SignalType = SignalType.Cd;
                    }
                    return true;

                case Commands.WordList1:
                    if (m_isWordList)
                        WordPlayerViewModel?.PlayWord();
                    return true;

                // Advances to the next word only when none is playing, so an advance cannot cut
                // off the current word.
                case Commands.WordList2:
                    if (!WordPlayerViewModel.IsPlaying && m_isWordList)
                        WordPlayerViewModel?.Advance(1);
                    return true;

                case Commands.AbsentYNL:
                    StorePointStatusCommand?.Execute(AudStatus.NoResponse);
                    return true;

                case Commands.UncomfortablyLoudYNU:
                    StorePointStatusCommand?.Execute(AudStatus.Uncomfortable);
                    return true;

                case Commands.NoReport:
                    StorePointStatusCommand?.Execute(AudStatus.NoReport);
                    return true;
            }

            return base.CommandExecuter(command);
        }

        /// <summary>
        /// Reloads the selected norm curve and then reassigns it through null, so the setting sees
        /// a change even though the same curve ends up selected.
        /// </summary>
        private void UpdateNormCurve()
        {
            if(SpeechNormCurveSettings?.SelectedCurve != null)
            {
                SpeechNormCurveSettings.SelectedCurve.Load();
                var selectedCurve = SpeechNormCurveSettings.SelectedCurve;
                SpeechNormCurveSettings.SelectedCurve = null;
                SpeechNormCurveSettings.SelectedCurve = selectedCurve;
            }
        }

        #endregion Methods

        public ManualCommand SwitchSignalEarsideCommand
        {
            get;
        }

        public GenericManualCommand<Point> StorePointCommand
        {
            get;
        }
    }
}
