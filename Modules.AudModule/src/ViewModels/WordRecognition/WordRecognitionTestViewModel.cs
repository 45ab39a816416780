/*
 * Runs a word recognition speech test. It keeps a data set of curves, each keyed by ear side,
 * transducer type, threshold type, audio mode, aided state, binaural-level flag and masking state.
 * It exposes those curves to a graph and to three per-ear legends, and records responses from the
 * word player, the media players or graph clicks into the matching data point.
 * GetCurrentSpeechPoint is the central lookup: it resolves or creates the current curve and point,
 * and most setters call it again after changing a key. Activate attaches the settings, self and
 * media-player handlers, and Deactivate detaches them. Default levels come from a stored MCL curve
 * first, then from settings via SRT, PTA or a fixed value.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.AudBaseModule.ViewModels;
using Modules.AudBaseModule.Views;
using Modules.AudModule.ViewModels.SpeechRecognition;
using Modules.AudModule.Views.WordRecognition;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Common;
using Common.Icons;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.Common;
using Common.Config.TestSettings.Aud.Speech;
using Common.Data.Aud.Common;
using Common.Data.Aud.Speech;
using Common.Data.Aud.Speech.SpeechRecognition;
using Common.Data.Aud.SpeechRecognition;
using Common.Data.Aud.WordRecognition;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Aud.Speech;

namespace Modules.AudModule.ViewModels.WordRecognition
{
    #region InternalClasses

    /// <summary>
    /// View model behind the word recognition test view. It also serves the legends and the speech
    /// data views through the interfaces it implements.
    /// </summary>
    internal class WordRecognitionTestViewModel : BaseSpeechTestViewModel, ILegendCommands, ISpeechTestViewModel, INotifyPropertyChanged, ISpeechDataViewModel
    {
        #region Private Fields

        /// <summary>
        /// Word recognition curves of the current session. Replacing the set through DataSet also
        /// rebinds the curve view model collection.
        /// </summary>
        private WordRecognitionDataSet m_dataSet;
        /// <summary>
        /// Counts words auto-played in a row. When it equals AutoAdvanceLimit minus one, StoreScore
        /// shows a message and resets it instead of playing the next word.
        /// </summary>
        private int m_autoAdvanceLimitCount;

        /// <summary>
        /// One legend collection per ear side, indexed by the integer value of Earside. The
        /// constructor fills slot i with curves whose side is (Earside)i, and the Left, Right and
        /// Both getters index by the cast enum, so those values must fall in 0..2.
        /// </summary>
        private readonly IObservableCollection<WordRecognitionLegendViewModel>[] m_legend =
            new IObservableCollection<WordRecognitionLegendViewModel>[3];

        /// <summary>
        /// Wraps each curve of the current data set in a WordRecognitionCurveViewModel. The three
        /// legend collections are layered on top of this collection, so swapping its BaseCollection
        /// refreshes the graph and all legends together.
        /// </summary>
        private readonly ConverterObservableCollection<WordRecognitionCurveData, WordRecognitionCurveViewModel>
            m_internalWrCurveViewModels;

        private readonly SpeechGraphViewModel m_speechGraph;

        /// <summary>
        /// Backing field for SrtValue, raised through SetProperty.
        /// </summary>
        private double? m_srtValue;

        #endregion

        public WordRecognitionTestViewModel(IModuleController moduleController, AudViewModel audViewModel)
            : base(TestId.WordRecognition, moduleController, audViewModel)
        {
            // The test starts in plain threshold mode. Later changes go through the ThresholdType
            // setter, which carries the side effects.
            m_thresholdType = ThresholdType.Threshold;

            // The curves of the data set, wrapped for the graph and split per ear side (left, right
            // and both) for the legends.
            m_internalWrCurveViewModels = new ConverterObservableCollection<WordRecognitionCurveData, WordRecognitionCurveViewModel>(
                m_dataSet, curve => new WordRecognitionCurveViewModel(curve, this, this));
            WordRecognitionCurveViewModels = m_internalWrCurveViewModels;

            // Each legend is a filter followed by a converter. The filter keeps curve view models
            // whose Earside matches the slot, and the converter wraps the survivors as legend
            // items, so legends follow additions to and removals from the data set.
            for (var i = 0; i < m_legend.Length; i++)
            {
                // The side is copied into a per-iteration local so that each filter lambda
                // captures its own side rather than the shared counter i.
                var earside = (Earside)i;
                m_legend[i] = new ConverterObservableCollection<WordRecognitionCurveViewModel, WordRecognitionLegendViewModel>(
                    new FilteredObservableCollection<WordRecognitionCurveViewModel>(m_internalWrCurveViewModels,
                        curve => curve.WordRecognitionCurveData.Earside == earside),
                    curve => new WordRecognitionLegendViewModel(curve, this));
            }

            // One graph shows both ears, using the shared ear side controller from the parent view
            // model.
            m_speechGraph = new SpeechGraphViewModel(Earside.Both, this, this, m_audViewModel.EarsideController);

            // The command's array carries up to three values: units, up step and down step. See
            // OnLevelUnits.
            LevelUnitsCommand = new GenericCommand<int[]>(OnLevelUnits);
            CopyLegendItemToOppositeEarCommand = CopyToOppositeEarCommand;

            // These three subscriptions last for the object's lifetime. The ones made in Activate
            // are removed again in Deactivate.
            m_audViewModel.PropertyChanged += OnAudViewModelPropertyChanged;
            SpeechMaterialViewModel.PropertyChanged += SpeechMaterialViewModelOnPropertyChanged;
            WordRecognitionSettings.PropertyChanged += OnSpeechSettingsPropertyChanged;
        }

        #region SpeechData

        public override BaseSpeechSettings SpeechSettings
        {
            get { return WordRecognitionSettings; }
        }

        public TestId DataTestId
        {
            get { return TestId.WordRecognition; }
        }

        protected override IDataSet IDataSet
        {
            get { return m_dataSet; }
        }

        protected override void OnEarsideChanged()
        {
            // Both steps run inside one SuspendUpdate block on the audiometer, so the binaural
            // flag and the base ear side handling change together.
            using (new SuspendUpdate(m_audiometer))
            {
                // Binaural ear side means two speech levels. Single side means one level, with
                // Level2 used for masking.
                IsLevelBinaural = Earside.IsBinaural();
                base.OnEarsideChanged();
            }
        }

        public override bool IsMaskingPresented
        {
            get { return m_isMaskingPresented; }
            // In binaural mode, turning masking on turns the second level into a masking level.
            // For that reason IsLevelBinaural becomes the inverse of value, and the signal output,
            // masking signal type, masking ear side and input side are rebuilt.
            set
            {
                if (m_isMaskingPresented == value)
                    return;
                base.IsMaskingPresented = value;
                if (Earside.IsBinaural())
                {
                    // The running test is stopped before the channels are rebuilt under the
                    // suspended update.
                    Stop();
                    using (new SuspendUpdate(m_audiometer))
                    {
                        IsLevelBinaural = !value;
                        SignalChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(EffectiveSignalEarside);
                        MaskingChannel.SignalType = EffectiveMaskingSignalType;
                        if (IsActive)
                            MaskingChannel.IsSignalPresented = IsLevelBinaural ? IsTesting : value;
                        UpdateMaskingChannelEarside();
                        UpdateInputChannelSide();
                    }
                }
                else if (IsActive)
                    MaskingChannel.IsSignalPresented = IsLevelBinaural ? IsTesting : value;

                // The current point is looked up again because masking state is part of curve
                // matching when SeparateMaskedScore is set.
                CurrentDataPoint = GetCurrentSpeechPoint(false);
                UpdateShowDualVuMeters();
            }
        }

        public WordRecognitionDataSet DataSet
        {
            get { return m_dataSet; }
            // Rebinding BaseCollection updates the graph curves and all three legends.
            // DeletePointCommand is re-evaluated because the legend's CanDeletePoint only checks
            // that DataSet is non-null.
            set
            {
                if (m_dataSet == value)
                    return;
                m_dataSet = value;

                m_internalWrCurveViewModels.BaseCollection = m_dataSet;

                DeletePointCommand.Update();
                OnPropertyChanged("DataSet");
            }
        }

        protected override void OnCurrentCurveDataChanged(SpeechCurveData currentCurveData,
            SpeechCurveData oldCurveData)
        {
            // The calculator is created lazily from the current settings on the first curve
            // change. Later settings edits reach it through OnSpeechSettingsPropertyChanged.
            if (m_wrCalculator == null)
                m_wrCalculator = new WrCalculator(WordRecognitionSettings.WrCalcualtionMethod,
                    WordRecognitionSettings.WrCalculationScore);
            m_wrCalculator.CurveData = (WordRecognitionCurveData)currentCurveData;
        }

        #endregion

        #region Side Panels

        protected override void CreateSidePanels()
        {
            // The panels are added only once. DefaultStartWordlist chooses index 1, the word list
            // panel, or index 0, the controls panel, as the active one.
            if (m_sidePanels.Count == 0)
            {
                m_sidePanels.Add(new BaseSidePanel(new ControlsIcon(), new Modules.AudModule.Views.WordRecognition.SidePanels.ControlsView(this), false));
                m_sidePanels.Add(new BaseSidePanel(new WordListIcon(), new WordListControlsView(this), false));
                ActiveSidePanel = m_sidePanels[WordRecognitionSettings.DefaultStartWordlist ? 1 : 0];
            }
        }

        public double? SrtValue
        {
            get { return m_srtValue; }
            set { SetProperty(value, ref m_srtValue); }
        }

        /// <summary>
        /// Scores the current curve. It is created in OnCurrentCurveDataChanged and kept in sync
        /// with the settings.
        /// </summary>
        private WrCalculator m_wrCalculator;

        protected ThresholdType m_thresholdType;

        public ThresholdType ThresholdType
        {
            get { return m_thresholdType; }
            // Threshold type is part of the curve key, so the setter stops the test and resolves
            // the current point again. It allows aided testing only for free-field output in UCL
            // mode. For MCL or UCL it snaps Level to the existing point's level, rounding half
            // away from zero, so 62.5 becomes 63.
            set
            {
                if (value == m_thresholdType)
                    return;
                Stop();
                m_thresholdType = value;
                CurrentDataPoint = GetCurrentSpeechPoint(false);
                IsAidedAllowed = m_outputsViewModel.SelectedOutputViewModel.OutputType.IsFreeField() && m_thresholdType == ThresholdType.UCL;
                if (m_thresholdType.IsMclUcl() && CurrentDataPoint != null)
                    Level = (int)Math.Round(CurrentDataPoint.Level, MidpointRounding.AwayFromZero);
                // IsScoringEnabled is derived from the threshold type, so its change notification
                // is raised here.
                OnPropertyChanged("IsScoringEnabled");
                OnPropertyChanged("ThresholdType");
            }
        }

        public bool IsThresholdTypeVisible { get { return true; } }

        /// <summary>
        /// The level unit values are read from the settings. The LevelUnits notification is
        /// re-raised from OnWordRecognitionSettingsPropertyChanged.
        /// </summary>
        public override int LevelUnits
        {
            get
            {
                return WordRecognitionSettings.LevelUnits;
            }
        }

        public override int LevelUnitUpStep
        {
            get
            {
                return WordRecognitionSettings.LevelUnitUpStep;
            }
        }

        public override int LevelUnitDownStep
        {
            get
            {
                return WordRecognitionSettings.LevelUnitDownStep;
            }
        }

        /// <summary>
        /// Array positions map to LevelUnits, LevelUnitUpStep and LevelUnitDownStep in that order.
        /// A zero or absent entry leaves that setting unchanged. For example, [5, 0] sets the units
        /// to 5 and leaves both steps as they are.
        /// </summary>
        private void OnLevelUnits(int[] units)
        {
            if (units == null)
                return;

            if (units.Length > 0)
            {
                if (units[0] != 0)
                    WordRecognitionSettings.LevelUnits = units[0];
            }

            if (units.Length > 1)
            {
                if (units[1] != 0)
                    WordRecognitionSettings.LevelUnitUpStep = units[1];
            }

            if (units.Length > 2)
            {
                if (units[2] != 0)
                    WordRecognitionSettings.LevelUnitDownStep = units[2];
            }
        }

        public override SpeechGraphViewModel SpeechGraphViewModel
        {
            get { return m_speechGraph; }
        }

        public IObservableCollection<WordRecognitionLegendViewModel> LeftLegends
        {
            get { return m_legend[(int)Earside.Left]; }
        }

        public IObservableCollection<WordRecognitionLegendViewModel> RightLegends
        {
            get { return m_legend[(int)Earside.Right]; }
        }

        public IObservableCollection<WordRecognitionLegendViewModel> BothLegends
        {
            get { return m_legend[(int)Earside.Both]; }
        }

        private void OnAudViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // The handler acts only on Earside changes, and only while the test is active. It
            // stops the test and rebuilds the channels for the new side under one suspended
            // update.
            if (args.PropertyName == "Earside")
            {
                if (!IsActive)
                    return;

                Stop();
                using (new SuspendUpdate(m_audiometer))
                {
                    if (Earside.IsBinaural())
                    {
                        IsLevelBinaural = true;
                        // In binaural mode, masking is switched off. If masking was on, this runs
                        // the setter above, which also rebuilds the channels.
                        IsMaskingPresented = false;
                    }
                    else //Single
                        IsLevelBinaural = false;

                    SignalChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(EffectiveSignalEarside);
                    // Restores the masking side last remembered for binaural or for single-ear
                    // testing, whichever the new side is.
                    MaskingEarside = Earside.IsBinaural() ? m_lastMaskingEarsideBoth : m_lastMaskingEarsideSingle;
                    MaskingChannel.SignalType = EffectiveMaskingSignalType;
                    UpdateMaskingChannelEarside();
                    UpdateInputChannelSide();
                    // Default levels are applied again for the new side, which can load stored MCL
                    // or UCL levels.
                    SetDefaultLevels();
                }

                CurrentDataPoint = GetCurrentSpeechPoint(false);
                // ToggleIsMaskingCommand is re-evaluated because the binaural state may have
                // changed whether masking can be toggled.
                ToggleIsMaskingCommand.Update();
            }
        }

        private void OnMediaPlayerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // In MCL or UCL mode during a test, each time a wave or CD player starts playing, a
            // zero-weight score is stored. StoreScore returns without storing while the word
            // player is playing.
            if (args.PropertyName == "IsPlaying")
            {
                if (ThresholdType.IsMclUcl())
                {
                    if (IsTesting)
                    {
                        if (MediaPlayer?.IsPlaying == true)
                            StoreScore(0d);
                    }
                }
            }

        }
        private void OnWordRecognitionTestPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // In MCL or UCL mode during a test, each level change or signal onset stores a
            // zero-weight score at the current level. Level2 changes count only with binaural
            // levels, where Level2 is the second ear's speech level and not a masking level.
            switch (args.PropertyName)
            {
                case "Level":
                case "IsSignalPresented":
                    {
                        if (ThresholdType.IsMclUcl() && IsTesting && IsSignalPresented)
                        {
                            StoreScore(0);
                        }
                        break;
                    }
                case "Level2":

                    
                    if (ThresholdType.IsMclUcl() && IsLevelBinaural && IsTesting)
                    {
                        StoreScore(0);
                    }
                    break;

            }
        }


        private void OnWordRecognitionSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Attached only while the test is active. A LevelUnits change re-raises the unit and
            // level-limit properties so that bound controls read them again.
            switch (args.PropertyName)
            {
                case "AutoAdvanceGroup":
                    {
                        SpeechMaterialViewModel.AutoAdvanceGroup = WordRecognitionSettings.AutoAdvanceGroup;
                        break;
                    }

                case "ShowPatientResponse":
                    {
                        UpdatePatientResponse();
                        break;
                    }
                case "LevelUnits":
                    {
                        OnPropertyChanged("LevelUnits");
                        OnPropertyChanged("MinLevel");
                        OnPropertyChanged("MaxLevel");
                        OnPropertyChanged("MinLevel2");
                        OnPropertyChanged("MaxLevel2");

                        break;
                    }
            }
        }

        private void UpdatePatientResponse()
        {
            // While the setting is on, this takes the audiometer's patient response and enables
            // it. While it is off, it disables the response and releases it. The null checks stop
            // repeated calls from fetching or disabling it twice.
            if (WordRecognitionSettings.ShowPatientResponse)
            {
                if (PatientResponse == null)
                {
                    PatientResponse = m_audiometer.PatientResponse;
                    if (PatientResponse != null)
                        PatientResponse.IsEnabled = true;
                }
            }
            else
            {
                if (PatientResponse != null)
                {
                    PatientResponse.IsEnabled = false;
                    PatientResponse = null;
                }
            }
        }

        private void SpeechMaterialViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // A new speech material selection only affects the input channel side while the word
            // player is active.
            if (!WordPlayerViewModel.IsActive)
                return;

            if (args.PropertyName == "SelectedSpeechMaterial")
                UpdateInputChannelSide();
        }

        protected override void OnOutputTypeChanged(OutputType type)
        {
            base.OnOutputTypeChanged(type);

            // Uses the same aided rule as the ThresholdType setter: free-field output and UCL. The
            // two places must stay in sync.
            IsAidedAllowed = m_outputsViewModel.SelectedOutputViewModel.OutputType.IsFreeField() && m_thresholdType == ThresholdType.UCL;
        }

        public override void Activate(bool loadDefault = true)
        {
            // Repeated calls while already active do nothing. Handlers added below are removed in
            // Deactivate, so this pairing must hold.
            if (IsActive)
                return;

            base.Activate(loadDefault);

            // First throws if the controller has no Aud session. The test lookups use
            // FirstOrDefault with a type check, so a missing data set simply yields null.
            var speechRecognitionDataSet =
              m_moduleController.Sessions.First(m => m.ModuleId == ModuleId.Aud).FirstOrDefault(
                n => n.TestId == TestId.SpeechRecognition) as SpeechRecognitionDataSet;

            // Speech recognition curves are shown beside the word recognition curves only when the
            // session holds an SRT data set.
            if (speechRecognitionDataSet != null)
                SpeechRecognitionCurveViewModels = new ConverterObservableCollection<SpeechRecognitionCurveData, SpeechRecognitionCurveViewModel>(speechRecognitionDataSet, curve => new SpeechRecognitionCurveViewModel(curve, this, this));

            var dataSet = m_moduleController.Sessions.First(m => m.ModuleId == ModuleId.Aud).FirstOrDefault(
                n => n.TestId == TestId.WordRecognition) as WordRecognitionDataSet;

            if (dataSet != null)
            {
                m_internalWrCurveViewModels.BaseCollection = dataSet;
            }

            // Default levels are set before OnWordRecognitionTestPropertyChanged is attached, so
            // these level changes do not store MCL or UCL scores.
            SetDefaultLevels();

            SpeechMaterialViewModel.AutoAdvanceGroup = WordRecognitionSettings.AutoAdvanceGroup;

            WordRecognitionSettings.PropertyChanged += OnWordRecognitionSettingsPropertyChanged;
            PropertyChanged += OnWordRecognitionTestPropertyChanged;
            CurrentDataPoint = GetCurrentSpeechPoint(false);
            if (m_audiometer.WavePlayer != null)
                m_audiometer.WavePlayer.PropertyChanged += OnMediaPlayerPropertyChanged;
            if (m_audiometer.CdPlayer != null)
                m_audiometer.CdPlayer.PropertyChanged += OnMediaPlayerPropertyChanged;
            // The patient response is applied last, after the handlers are attached.
            UpdatePatientResponse();
        }

        public override void Deactivate(bool resetTest)
        {
            // Reverses the handler subscriptions made in Activate. The patient response is
            // disabled but the reference is kept.
            base.Deactivate(resetTest);
            if (m_audiometer.WavePlayer != null)
                m_audiometer.WavePlayer.PropertyChanged -= OnMediaPlayerPropertyChanged;
            if (m_audiometer.CdPlayer != null)
                m_audiometer.CdPlayer.PropertyChanged -= OnMediaPlayerPropertyChanged;
            WordRecognitionSettings.PropertyChanged -= OnWordRecognitionSettingsPropertyChanged;

            PropertyChanged -= OnWordRecognitionTestPropertyChanged;

            if (PatientResponse != null)
                PatientResponse.IsEnabled = false;
        }

        public override void ClearData()
        {
            // Clearing happens only when the set holds data. It empties the set, marks every word
            // as not played, and resets the current point's fixed score, status and words. The
            // base clearing runs in either case.
            if (m_dataSet?.HasData == true)
            {
                m_dataSet.Clear();
                if (SpeechMaterialViewModel.WordViewModels != null)
                {
                    foreach (var wordViewModel in SpeechMaterialViewModel.WordViewModels)
                    {
                        wordViewModel.IsPlayed = false;
                    }
                }

                if (CurrentSpeechPointViewModel != null)
                {
                    CurrentSpeechPointViewModel.DataPoint.FixedScore = 0;
                    CurrentSpeechPointViewModel.DataPoint.Status = AudStatus.Ok;
                    CurrentSpeechPointViewModel?.DataPoint?.Clear();
                }
            }
            base.ClearData();
        }

        protected override void ShowDataEditor(ICurveData curveData = null)
        {
            // Holding Ctrl exports the speech data under the word recognition resource label
            // instead of opening the editor.
            if (KeyboardHelper.IsCtrlDown)
            {
                ExportSpeechData(Resources.Wr);
                return;
            }

            // The editor opens preset to the current ear side and the selected transducer, with
            // the given curve as the starting selection.
            var viewModel = new WordRecognitionDataEditorViewModel(WordRecognitionCurveViewModels, m_dataSet, curveData as SpeechCurveData)
                                {
                                    SelectedEarside = Earside,
                                    SelectedTransducer = m_outputsViewModel.SelectedOutputViewModel.Transducer
                                };

            m_moduleController.DialogHelper.ShowDialog(viewModel);
        }

        protected override bool DeleteCurve(IBaseAudiometryCurveData curve)
        {
            // The short-circuit means Remove is not attempted unless CanDeleteCurve allows it. The
            // cast throws if the curve is not a word recognition curve.
            return
                CanDeleteCurve(curve) &&
                m_dataSet.Remove((WordRecognitionCurveData)curve);
        }

        protected override void CopyToOppositeEar(object curveData)
        {
            SpeechCurveCopy.CopyToOppositeEar(m_dataSet, (WordRecognitionCurveData)curveData);
        }

        protected override void StorePoint(Point point)
        {
            // Handles a graph click. X is clamped to 0..120 and rounded to the level grid. For
            // example, Ctrl-clicking at (135, 80) in UCL mode stores RoundLevel(120) with a fixed
            // score of 80.
            int level = RoundLevel((int)Math.Max(Math.Min
                (point.X, 120), 0));
            // A click at or below Y 0, on the level axis, only moves the level: Level normally,
            // Level2 with Ctrl.
            if (point.Y <= 0)
            {
                if (KeyboardHelper.IsCtrlDown)
                    Level2 = level;
                else
                    Level = level;
                return;
            }
            // Clicks above the axis store a point only while Ctrl is held.
            if (!KeyboardHelper.IsCtrlDown)
                return;

            CurrentDataPoint = GetCurrentSpeechPoint(true, level);
            CurrentDataPoint.Level = level;
            // Only UCL keeps the clicked Y, clamped to 0..100, as a fixed score. Other types store
            // 0.
            if (m_thresholdType == ThresholdType.UCL)
                CurrentDataPoint.FixedScore = (int)Math.Max(Math.Min(point.Y, 100), 0);
            else
                CurrentDataPoint.FixedScore = 0;
            CurrentDataPoint.FixedWordCount = null;
            CurrentDataPoint.Status = AudStatus.Heard;
            // The second level is recorded as the masking level only when there are binaural
            // levels or masking is presented.
            CurrentDataPoint.MaskingLevel = (IsLevelBinaural || IsMaskingPresented) ? (double?)m_level2 : null;
            UpdateCurveData();
            CurrentCurveData.WordListType = GetDefaultWordListType(m_thresholdType);
            CurrentCurveData.ListName = ListName;
            ListNameTelemetry();
            // Moves the current level to the stored point once the point and curve are complete.
            Level = level;
        }

        public override bool IsScoringEnabled
        {
            get
            {
                // MCL and UCL record levels, not word scores, so scoring is turned off for them.
                return !ThresholdType.IsMclUcl();
            }
        }

        protected bool CanAdvanceWordlist
        {
            // MCL and UCL stay on the current word instead of advancing the list.
            get { return !m_thresholdType.IsMclUcl(); }
        }

        /// <summary>
        /// Records one response at the current level. Under threshold, the weight is written to the
        /// current word; under MCL or UCL only the fixed score is cleared. Every path marks the
        /// point heard and refreshes the curve's metadata and word list type.
        /// </summary>
        protected override void StoreScore(double weight)
        {
            string word = null;
            if (WordPlayerViewModel.IsPlaying)
                return;

            CurrentDataPoint = GetCurrentSpeechPoint();
            WordListType elementWordListType = WordListType.Undefined;

            if (m_isWordList)
            {
                elementWordListType = WordListTypeExtensions.Parse((SpeechMaterialViewModel.SelectedWordList.Type));
                word = SpeechMaterialViewModel.SelectedWord?.Text;


                if (!m_thresholdType.IsMclUcl())
                    WordPlayerViewModel.Stop();
                // The list advances before any auto-play, so the play command plays the next word.
                var proceed = CanAdvanceWordlist && SpeechMaterialViewModel.MoveToNextWord();
                // When the point holds no words yet, the auto-advance counter is reset to zero.
                if (CurrentDataPoint.Count == 0)
                       m_autoAdvanceLimitCount = CurrentDataPoint.Count;

                // With AutoAdvanceLimit 5, four words are auto-played (counter 0 to 3 becomes 1 to
                // 4). The next score finds the counter at 4, shows the message, resets it to 0 and
                // plays nothing.
                if (m_autoAdvanceLimitCount == WordRecognitionSettings.AutoAdvanceLimit - 1)
                {
                    m_autoAdvanceLimitCount = 0;

                    m_moduleController.DialogHelper.ShowMessageBox("Limit", "Auto-advance limit reached", MessageBoxButton.OK, null);
                }

                else if (proceed && WordRecognitionSettings.AutoPlayNextWord)
                {
                    WordPlayerViewModel.PlayWordCommand.Execute(null);
                    m_autoAdvanceLimitCount++;
                }
            }

            if (m_thresholdType.IsThreshold())
            {
                CurrentDataPoint.FixedScore = null;
                if (weight >= 0)
                {
                    // An existing word with the same text is reweighted and the point rescored.
                    // Otherwise a new entry is added; with no word list, word is null and each
                    // call adds a null-text entry. A negative weight adds nothing.
                    if (word != null && CurrentDataPoint.Any(x => x.Text == word))
                    {
                        CurrentDataPoint.Where(x => x.Text == word).FirstOrDefault().Weight = weight;
                        CurrentDataPoint.UpdateScore();
                    }
                    else
                        CurrentDataPoint.Add(new SpeechWord(word, weight));
                }
            }
            else if (m_thresholdType.IsMclUcl())
                CurrentDataPoint.FixedScore = null;
            
            CurrentDataPoint.Status = AudStatus.Heard;
            CurrentDataPoint.MaskingLevel = (IsLevelBinaural || IsMaskingPresented) ? (double?)m_level2 : null;
            UpdateCurveData();
            // The list type from the word list file is used unless the localization settings
            // ignore file types or the parsed type is Undefined.
            CurrentCurveData.WordListType = m_localizationSettings.IgnoreWordListFileTypes || elementWordListType == WordListType.Undefined ? GetDefaultWordListType(m_thresholdType) : elementWordListType;
            CurrentCurveData.ListName = ListName;
            ListNameTelemetry(ThresholdType);
        }

        private void UpdateCurveData()
        {
            // Transducer data is recreated only when it no longer matches the current transducer
            // and ear side.
            if (CurrentCurveData.TransducerData?.Equals(m_outputsViewModel.Transducer, Earside) != true)
                CurrentCurveData.TransducerData = m_outputsViewModel.CreateTransducerData(Earside);
            CurrentCurveData.Signal = SignalType;
            CurrentCurveData.MaskingSignal = (IsLevelBinaural ? SignalType.Speech : EffectiveMaskingSignalType);
            CurrentCurveData.MaskingEarside = EffectiveMaskingEarside;
            // A masking transducer is stored only for masked curves without binaural levels whose
            // masking transducer differs from the signal transducer.
            CurrentCurveData.MaskingTransducerData = IsLevelBinaural ? null :
                CurrentCurveData.HaveMasked && OutputsViewModel.Transducer != MaskingOutputsViewModel.Transducer ? new TransducerData(MaskingOutputsViewModel.Transducer, CurrentCurveData.MaskingEarside) : null;
        }

        private SpeechDataPoint FindDataPoint(Point point)
        {
            // Finds the point under a graph position by rounded level. MCL and UCL return nothing,
            // so their points cannot be deleted by clicking. With binaural levels it falls back to
            // matching the second level.
            if (CurrentCurveData == null)
                return null;
            if (m_thresholdType.IsMclUcl())
                return null;
            int level = RoundLevel(point.X);
            SpeechDataPoint dp = CurrentCurveData.FirstOrDefault(n => n.Level == level);
            if (dp != null)
                return dp;
            if (IsLevelBinaural)
            {
                dp = CurrentCurveData.FirstOrDefault(n => n.MaskingLevel == level);
            }
            if (dp != null)
                return dp;
            return null;
        }

        protected override bool CanDeletePoint(Point point)
        {
            return FindDataPoint(point) != null;
        }

        protected override bool DeletePoint(Point point)
        {
            // When the last point of the curve is removed, the empty curve is also removed from
            // the data set and the current curve is cleared.
            if (CanDeletePoint(point))
            {
                SpeechDataPoint dp = FindDataPoint(point);
                if (dp != null && CurrentCurveData.Remove(dp))
                {
                    if (CurrentCurveData.Count == 0)
                    {
                        m_dataSet.Remove(CurrentWrCurveData);
                        CurrentCurveData = null;
                    }
                    return true;
                }
            }
            return false;
        }

        protected WordRecognitionCurveData CurrentWrCurveData
        {
            // The cast throws if the current curve is of another type.
            get { return (WordRecognitionCurveData)CurrentCurveData; }
            set { CurrentCurveData = value; }
        }

        public override void UpdateDataSet(ISession session)
        {
            // A null session falls back to the Aud session. A session without a word recognition
            // set gets a new one, so DataSet is assigned in both branches.
            if (session == null)
                session = m_moduleController.Sessions.First(m => m.ModuleId == ModuleId.Aud);

            if (session == null) return;

            var dataSet =
                session.FirstOrDefault(n => n.TestId == TestId.WordRecognition) as WordRecognitionDataSet;

            if (dataSet == null)
            {
                DataSet = new WordRecognitionDataSet();
                // m_dataSet is already the new set, assigned through DataSet on the line above.
                session.Add(m_dataSet);
            }
            else
            {
                DataSet = dataSet;
            }
        }

        protected override SpeechDataPoint GetCurrentSpeechPoint(bool create = true, int? level = null, int? level2 = null)
        {
            // Missing levels default to the current levels. The second level is filled in only for
            // a binaural ear side.
            if (level == null)
                level = m_level;
            if (Earside.IsBinaural() && level2 == null)
                level2 = m_level2;

            // Resolves the current curve from the full key. The binaural-level flag is compared
            // only when the ear side is not single, and masking state only when
            // SeparateMaskedScore is set. CurrentCurveData is assigned even when the result is
            // null.
            CurrentCurveData =
                m_dataSet.FirstOrDefault(n =>
                                (Earside.IsSingleSide() || IsLevelBinaural==n.IsBinaural)
                                    && n.Earside == Earside
                                    && m_outputsViewModel.SelectedOutputViewModel.Transducer.Type.Match(n.TransducerData?.Transducer?.Type)
                                    && n.ThresholdType == m_thresholdType
                                    && n.AudioMode == AudioMode
                                    && n.IsAided == IsAided
                                    && (!SpeechSettings.SeparateMaskedScore || n.IsMasked == IsMaskingPresented));

            SpeechDataPoint dataPoint;
            if (CurrentCurveData == null && create)
            {
                // With create, a missing curve is built from the current state with one point and
                // added to the data set. Without create, the method returns null.
                CurrentCurveData = new WordRecognitionCurveData()
                {
                    Earside = m_audViewModel.Earside,
                    ThresholdType = m_thresholdType,
                    AudioMode = m_audioMode,
                    IsAided = m_isAided,
                    Signal = SignalType,
                    MaskingSignal = (IsLevelBinaural ? SignalType.Speech : EffectiveMaskingSignalType),
                    TransducerData = m_outputsViewModel.CreateTransducerData(Earside)
                };

                dataPoint = new SpeechDataPoint { Level = level.Value, MaskingLevel = (IsLevelBinaural || IsMaskingPresented) ? (double?)m_level2 : null };

                CurrentCurveData.Add(dataPoint);
                m_dataSet.Add(CurrentWrCurveData);

            }
            else if (CurrentCurveData == null)
                return null;
            else
            {
                // A UCL curve keeps points at several levels. For other types, creating a point at
                // a new level first clears the curve; for example, a threshold curve with a point
                // at 50 holds only the new point after a score at 55.
                if (CurrentCurveData.ThresholdType == ThresholdType.UCL)
                {
                    dataPoint =
                    CurrentCurveData.FirstOrDefault(n => n.Level == level &&
                        (level2 == null ? true :
                        n.MaskingLevel == m_level2));
                }
                else
                {
                    dataPoint =
                    CurrentCurveData.FirstOrDefault(n => n.Level == level &&
                        (level2 == null ? true :
                        n.MaskingLevel == level2));
                    if (create && dataPoint == null)
                        CurrentCurveData.Clear();
                }

                if (dataPoint == null && create)
                {
                    dataPoint = new SpeechDataPoint { Level = level.Value,
                        MaskingLevel = (IsLevelBinaural || IsMaskingPresented) ? (double?)m_level2 : null };
                    CurrentCurveData.Add(dataPoint);
                }
            }

            return dataPoint;
        }

        protected override void SetDefaultLevels()
        {
            // For binaural testing, when both ears have a UCL word recognition score, Level takes
            // the left ear's level and Level2 the right ear's, truncated to int. Otherwise the
            // base defaults apply.
            if (Earside.IsBinaural())
            {
                var dataLeft = m_dataSet.GetCommonData(Earside.Left, ThresholdType.UCL, null, AudioMode, false);
                var dataRight = m_dataSet.GetCommonData(Earside.Right, ThresholdType.UCL, null, AudioMode, false);

                if (dataLeft?.WrScore != null && dataRight?.WrScore != null)
                {
                    Level = (int)dataLeft.WrScore.Level;
                    Level2 = (int)dataRight.WrScore.Level;
                }
                else
                    base.SetDefaultLevels();
            }
            else
                base.SetDefaultLevels();
        }

        protected override int GetDefaultLevel(Earside earside)
        {
            // An existing MCL curve for the current ear side takes priority. Note that it matches
            // on the Earside property, not the parameter. In Both mode, Right reads the first
            // point's masking level and Left reads its level; an empty curve yields 0. Results are
            // truncated to int.
            if (m_outputsViewModel == null)
                return 0;

            var dataSet = m_dataSet.FirstOrDefault(n =>
                                      n.Earside == Earside
                                      && Transducer.Type.Match(n.TransducerData?.Transducer?.Type)
                                      && n.ThresholdType == ThresholdType.MCL
                                      && n.AudioMode == m_audioMode
                                      && n.IsAided == m_isAided);

            if (dataSet != null)
            {
                double defaultLevel = 0;
                if (Earside == Earside.Both)
                {
                    if (earside == Earside.Right)
                    {
                        var level = dataSet.Select(n => n.MaskingLevel).FirstOrDefault();
                        if (level != null)
                            defaultLevel = (double)level;
                    }
                    else if (earside == Earside.Left)
                        defaultLevel = dataSet.Select(n => n.Level).FirstOrDefault();
                }
                else
                    defaultLevel = dataSet.Select(n => n.Level).FirstOrDefault();
                return (int)defaultLevel;
            }

            // Without a stored MCL curve, the method picks the default level from the settings: an
            // SRT-based, PTA-based or fixed default.
            var defaultMethod = WordRecognitionSettings.DefaultLevelMethod;
            switch (defaultMethod)
            {
                case DefaultSpeechLevelMethod.Default:
                    return WordRecognitionSettings.DefaultLevel;

                case DefaultSpeechLevelMethod.Srt:
                case DefaultSpeechLevelMethod.SrtPlus20:
                case DefaultSpeechLevelMethod.SrtPlus25:
                case DefaultSpeechLevelMethod.SrtPlus30:
                case DefaultSpeechLevelMethod.SrtPlus40:
                case DefaultSpeechLevelMethod.SrtPlus50:
                case DefaultSpeechLevelMethod.SrtDiv2Plus50:
                    {
                        var level = GetDefaultLevelBySrt(earside, defaultMethod);
                        if (level != null)
                            return (int)level;

                        // If no SRT is available, it falls back to plain PTA, not to the offset of
                        // the chosen SRT method.
                        level = GetDefaultLevelByPta(earside, DefaultSpeechLevelMethod.Pta);
                        if (level != null)
                            return (int)level;
                    }
                    break;

                case DefaultSpeechLevelMethod.Pta:
                case DefaultSpeechLevelMethod.PtaPlus20:
                case DefaultSpeechLevelMethod.PtaPlus25:
                case DefaultSpeechLevelMethod.PtaPlus30:
                case DefaultSpeechLevelMethod.PtaPlus40:
                case DefaultSpeechLevelMethod.PtaPlus50:
                case DefaultSpeechLevelMethod.PtaDiv2Plus50:
                    {
                        var level = GetDefaultLevelByPta(earside, defaultMethod);
                        if (level != null)
                            return (int)level;
                    }
                    break;
            }

            // Unresolved SRT or PTA cases fall through to the fixed default level.
            return WordRecognitionSettings.DefaultLevel;
        }

        public override bool IsBinauralTestSupported
        {
            get
            {
                // Binaural testing needs an output type that is not monophonic.
                return !OutputType.IsMonophonic();
            }
        }

        public override bool CommandExecuter(Commands command)
        {
            // In word list mode the stimulus key plays a word; otherwise it toggles the signal.
            // Other commands go to the base.
            if (command == Commands.ToggleStimulus)
            {
                if (m_isWordList)
                    AudViewModel.WordPlayerViewModel.PlayWordCommand.Execute(null);
                else
                    IsSignalPresented = !IsSignalPresented;
                return true;
            }

            return base.CommandExecuter(command);
        }

        #endregion

        #region ILegend

        public void StorePoint(Point point, Earside earside, bool needControlToBeDown = false)
        {
            // The legend overloads ignore the ear side. They only add an optional Ctrl gate before
            // the single-point handlers.
            if (needControlToBeDown && !KeyboardHelper.IsCtrlDown)
                return;

            StorePoint(point);
        }

        public void DeletePoint(Point point, Earside earside, bool needControlToBeDown = false)
        {
            if (needControlToBeDown && !KeyboardHelper.IsCtrlDown)
                return;

            DeletePoint(point);
        }

        public bool CanDeletePoint(Point point, Earside earside)
        {
            // Returns true whenever a data set exists, whatever the point. DeletePoint then checks
            // for the point itself through FindDataPoint.
            return DataSet != null;
        }

        public void ChangeLevel(Point point, bool needControlToBeDown = false)
        {
            // Like StorePoint's axis branch, but X is truncated without clamping or rounding.
            // needControlToBeDown is not used.
            if (point.Y <= 0)
            {
                if (KeyboardHelper.IsCtrlDown)
                    Level2 = (int)point.X;
                else
                    Level = (int)point.X;
            }
        }

        private void OnSpeechSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Pushes a changed calculation method or score into the existing calculator. If there
            // is none yet, the next curve change creates one from the current settings.
            if (e.PropertyName == "WrCalcualtionMethod" || e.PropertyName == "WrCalculationScore")
            {
                if (m_wrCalculator != null)
                {
                    m_wrCalculator.WrCalculationMethod = WordRecognitionSettings.WrCalcualtionMethod;
                    m_wrCalculator.WrCalculationScore = WordRecognitionSettings.WrCalculationScore;
                }
            }
        }

        public ICommand DeleteLegendItemCommand
        {
            // The legend commands reuse the curve commands, so legend and graph actions share one
            // implementation.
            get { return DeleteCurveCommand; }
        }

        public ICommand CopyLegendItemToOppositeEarCommand { get; }

        public ICommand EditLegendItemCommentsCommand { get; }

        ICommand ILegendCommands.EditLegendItemDataCommand
        {
            get { return base.EditLegendItemDataCommand; }
        }

        #endregion

        protected override ISetup GenerateSetup()
        {
            return new WordRecognitionSetupViewModel(m_moduleController.SettingsManager);
        }

        protected override FrameworkElement GenerateView()
        {
            return new WordRecognitionTestView(this);
        }

        //Avoid hiding methods
        IPatientResponse ISpeechTestViewModel.PatientResponse
        {
            // These explicit interface implementations forward to the base members, so interface
            // callers read the base values.
            get { return base.PatientResponse; }
        }

        IObservableCollection<SpeechRecognitionCurveViewModel> ISpeechDataViewModel.SpeechRecognitionCurveViewModels
        {
            get { return base.SpeechRecognitionCurveViewModels; }
        }

        IObservableCollection<WordRecognitionCurveViewModel> ISpeechDataViewModel.WordRecognitionCurveViewModels
        {
            get { return base.WordRecognitionCurveViewModels; }
        }
    }

    #endregion
}
