/*
 * Runs a speech recognition test screen. It keeps the client's speech recognition data set and
 * finds or creates the curve and data point that match the current ear, transducer, audio mode,
 * threshold type, masking and aided state. It then records scores into them, either from word-list
 * scoring or from Ctrl-clicks on the graph. GetCurrentSpeechPoint is the hub: property setters,
 * ear changes and the store methods all call it to move CurrentCurveData and CurrentDataPoint
 * before they change data. The data set feeds a converted collection of curve view models, which
 * is filtered per ear into the left and right legends. Event handlers keep the output channel,
 * default levels and SRT calculation method in step with the ear and settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.Config.TestSettings.Aud.Common;
using Common.Config.TestSettings.Aud.Speech;
using Common.Data.Aud.Common;
using Common.Data.Aud.Speech;
using Common.Data.Aud.Speech.SpeechRecognition;
using Common.Data.Aud.SpeechRecognition;
using Common.Data.Aud.WordRecognition;
using Common.Data.Common;
using Common.Data.Helpers.Calc;
using Common.Icons;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Aud.Speech;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.AudBaseModule.ViewModels;
using Modules.AudBaseModule.Views;
using Modules.AudModule.Views.SpeechRecognition;
using Modules.AudModule.Views.SpeechRecognition.SidePanels;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.AudModule.ViewModels.SpeechRecognition
{
    internal class SpeechRecognitionTestViewModel : BaseSpeechTestViewModel, ISpeechTestViewModel, ISpeechDataViewModel, ILegendCommands
    {
        /// <summary>
        /// Holds the session's data set. It is replaced only through the DataSet setter, which also
        /// repoints the curve view-model collection at the new set.
        /// </summary>
        private SpeechRecognitionDataSet m_dataSet;
        
        private SpeechPointViewModel m_currentSpeechRecognitionPointViewModel;

        private SpeechRecognitionDataEditorViewModel m_speechRecognitionDataEditorViewModel;

        private readonly ConverterObservableCollection<SpeechRecognitionCurveData, SpeechRecognitionCurveViewModel>
            m_internalSrtCurveViewModels;

        /// <summary>
        /// One legend collection per side, indexed by the Earside value. LeftLegends reads index 0
        /// and RightLegends reads index 1.
        /// </summary>
        private readonly IObservableCollection<SpeechRecognitionLegendViewModel>[] m_legend;

        private readonly SpeechGraphViewModel m_speechGraph;

        /// <summary>
        /// Starts as Threshold. It is part of the key GetCurrentSpeechPoint uses to pick a curve,
        /// so changing it moves scoring to a different curve.
        /// </summary>
        protected ThresholdType m_thresholdType;

        /// <summary>
        /// Stays null until the first current-curve change creates it. After that it is only
        /// updated: its curve and calculation method are set in place.
        /// </summary>
        private SrtCalculator m_srtCalculator;

        public SpeechRecognitionTestViewModel(IModuleController moduleController, AudViewModel audViewModel)
            : base(TestId.SpeechRecognition, moduleController, audViewModel)
        {
            m_thresholdType = ThresholdType.Threshold;

            // The curves of the data set, wrapped for the graph and split per ear for the legends.
            m_internalSrtCurveViewModels = new ConverterObservableCollection<SpeechRecognitionCurveData, SpeechRecognitionCurveViewModel>(
                m_dataSet, curve => new SpeechRecognitionCurveViewModel(curve, this, this));
            SpeechRecognitionCurveViewModels = m_internalSrtCurveViewModels;

            // Each loop index is cast to an Earside, so the filter for slot i keeps only curves
            // whose ear has the enum value i.
            m_legend = new IObservableCollection<SpeechRecognitionLegendViewModel>[NumberOfSides];
            for (var i = 0; i < m_legend.Length; i++)
            {
                var earside = (Earside)i;
                m_legend[i] = new ConverterObservableCollection<SpeechRecognitionCurveViewModel, SpeechRecognitionLegendViewModel>(
                    new FilteredObservableCollection<SpeechRecognitionCurveViewModel>(m_internalSrtCurveViewModels,
                        curve => curve.SpeechRecognitionCurveData.Earside == earside),
                    curve => new SpeechRecognitionLegendViewModel(curve, this));
            }

            // The graph covers both ears and receives this view model for two of its constructor
            // arguments.
            m_speechGraph = new SpeechGraphViewModel(Earside.Both, this, this, m_audViewModel.EarsideController);

            ChangeLevelCommand = new GenericManualCommand<Point>(ChangeLevel);
            // The legend copy command reuses the base class's copy command, which ends in
            // CopyToOppositeEar below.
            CopyLegendItemToOppositeEarCommand = CopyToOppositeEarCommand;

            // Both subscriptions are made once for the life of the view model. The test-level
            // handler, by contrast, is attached in Activate and detached in Deactivate.
            m_audViewModel.PropertyChanged += OnAudViewModelPropertyChanged;
            SpeechRecognitionSettings.PropertyChanged += OnSpeechSettingsPropertyChanged;
        }

        #region ISpeechTestViewModel

        public override BaseSpeechSettings SpeechSettings => SpeechRecognitionSettings;

        public TestId DataTestId => TestId.SpeechRecognition;

        #endregion ISpeechTestViewModel

        #region DataRelated Properties and Methods

        protected override IDataSet IDataSet => m_dataSet;

        public SpeechRecognitionDataSet DataSet
        {
            get => m_dataSet;

            set
            {
                // Assigning the same instance again is ignored, so the curve lookup and
                // notifications do not re-run.
                if (m_dataSet == value)
                {
                    return;
                }

                m_dataSet = value;
                // Repointing the converter rebuilds the curve view models, and with them both
                // filtered legend collections.
                m_internalSrtCurveViewModels.BaseCollection = m_dataSet;
                // The lookup passes create false, so assigning a set never adds an empty curve or
                // point to it.
                CurrentDataPoint = GetCurrentSpeechPoint(false);

                DeletePointCommand.Update();
                OnPropertyChanged(nameof(DataSet));
            }
        }

        protected override void OnCurrentCurveDataChanged(SpeechCurveData currentCurveData, SpeechCurveData oldCurveData)
        {
            // The calculator is built with the current settings method and the selected norm
            // curve's curves, or null when no norm curve is selected.
            if (m_srtCalculator == null)
            {
                m_srtCalculator = new SrtCalculator(SpeechRecognitionSettings.SrtCalcualtionMethod,
                                                    SpeechNormCurveSettings.SelectedCurve?.Curves);
            }

            // Every change hands the new current curve to the calculator. A null curve passes
            // through the cast as null.
            m_srtCalculator.CurveData = (SpeechRecognitionCurveData)currentCurveData;
        }

        public SpeechPointViewModel CurrentSpeechRecognitionPointViewModel
        {
            get => m_currentSpeechRecognitionPointViewModel;
            private set => SetProperty(value, ref m_currentSpeechRecognitionPointViewModel);
        }

        #endregion

        protected override void CreateSidePanels()
        {
            // Panels are built only once; later calls keep the existing list and the active panel.
            if (m_sidePanels.Count == 0)
            {
                m_sidePanels.Add(new BaseSidePanel(new ControlsIcon(), new ControlsView(this)));
                m_sidePanels.Add(new BaseSidePanel(new WordListIcon(), new WordListControlsView(this)));
                // With DefaultStartWordlist set, the word-list panel (index 1) opens first;
                // otherwise the controls panel (index 0) does.
                ActiveSidePanel = m_sidePanels[SpeechRecognitionSettings.DefaultStartWordlist ? 1 : 0];
            }
        }

        #region Activation and Deactivation

        public override void Activate(bool loadDefault = true)
        {
            // A repeated call while active returns at once. This keeps the ear setting as it is
            // and stops the property handler from being attached twice.
            if (IsActive)
            {
                return;
            }

            // Switches to a single ear before base activation, so the test never starts in
            // both-ears mode.
            m_audViewModel.EarsideController.MakeSingleEarside();

            base.Activate(loadDefault);

            // First throws if there is no Aud session. Word recognition curves are wrapped only
            // when that session holds a WordRecognitionDataSet; otherwise the previous collection
            // is kept.
            if (m_moduleController.Sessions.First(m => m.ModuleId == ModuleId.Aud)
                    .FirstOrDefault(n => n.TestId == TestId.WordRecognition) is WordRecognitionDataSet dataSet)
            {
                WordRecognitionCurveViewModels =
                    new ConverterObservableCollection<WordRecognitionCurveData, WordRecognitionCurveViewModel>(dataSet,
                                                                                                               curve => new WordRecognitionCurveViewModel(curve,
                                                                                                                       this, null));
            }

            // Attached here and removed in Deactivate, so automatic SDT scoring happens only while
            // the test is active.
            PropertyChanged += OnSpeechRecognitionTestPropertyChanged;
            AudViewModel.SpeechMaterialViewModel.AutoAdvanceGroup = true;

            // Runs after base activation, so the default levels use the ear and output that are
            // now active.
            SetDefaultLevels();
        }

        public override void Deactivate(bool resetTest)
        {
            base.Deactivate(resetTest);
            PropertyChanged -= OnSpeechRecognitionTestPropertyChanged;
        }

        #endregion Activation and Deactivation

        #region ICommander

        public virtual void DeleteCurrentCurve()
        {
            if (CurrentCurveData == null)
            {
                return;
            }

            // The current curve is cleared only when DeleteCurve succeeds. The lookup that
            // follows, with create false, selects another curve with the same key if one exists,
            // and otherwise leaves no current point.
            if (DeleteCurve(CurrentCurveData))
            {
                CurrentCurveData = null;
                UpdateCurrentSpeechPointViewModel();
                CurrentDataPoint = GetCurrentSpeechPoint(false);
            }
        }

        public override void ClearData()
        {
            // Clearing happens only when there is data. The played flags of the words are reset so
            // the list shows as unplayed again, and the current point view model's data is
            // emptied. base.ClearData runs in every case.
            if (m_dataSet?.HasData == true)
            {
                m_dataSet.Clear();

                if (SpeechMaterialViewModel.WordViewModels != null)
                {
                    foreach (WordViewModel word in SpeechMaterialViewModel.WordViewModels)
                    {
                        word.IsPlayed = false;
                    }
                }

                CurrentSpeechPointViewModel?.DataPoint?.Clear();
            }

            base.ClearData();
        }

        /// <summary>
        /// Ctrl held on open exports the data instead of showing the editor. The editor is made on
        /// each open, on the current client's data set, ear and transducer.
        /// </summary>
        protected override void ShowDataEditor(ICurveData curveData = null)
        {
            if (KeyboardHelper.IsCtrlDown)
            {
                ExportSpeechData(Resources.Srt);
                return;
            }

            m_speechRecognitionDataEditorViewModel =
                new SpeechRecognitionDataEditorViewModel(SpeechRecognitionCurveViewModels, m_dataSet);

            m_speechRecognitionDataEditorViewModel.SelectedEarside = Earside;
            m_speechRecognitionDataEditorViewModel.SelectedTransducer =
                m_outputsViewModel.SelectedOutputViewModel.Transducer;

            m_moduleController.DialogHelper.ShowDialog(m_speechRecognitionDataEditorViewModel);
        }

        private void ChangeLevel(Point point)
        {
            // Only points with Y at or below zero change the level, and X is truncated by the
            // cast, so 42.7 becomes 42. With Ctrl held the second level is set instead of the main
            // one.
            if (point.Y <= 0)
            {
                if (KeyboardHelper.IsCtrlDown)
                {
                    Level2 = (int)point.X;
                }
                else
                {
                    Level = (int)point.X;
                }
            }
        }
        #endregion ICommander

        private void OnAudViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(Earside))
            {
                // Ear changes while the test is inactive are ignored; Activate handles setup
                // later.
                if (!IsActive)
                {
                    return;
                }

                // Presentation stops before the channel is rebuilt, so no signal keeps playing to
                // the previous ear.
                Stop();

                // All steps run inside one SuspendUpdate scope on the audiometer, and it is
                // disposed only after the default levels are set.
                using (new SuspendUpdate(m_audiometer))
                {
                    SignalChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside);
                    // The point for the new ear is looked up without creating, so switching ears
                    // never adds an empty curve.
                    CurrentDataPoint = GetCurrentSpeechPoint(false);

                    OnPropertyChanged(nameof(Earside));
                    // The PTA value and whether it exists depend on the ear, so both are
                    // re-announced.
                    OnPropertyChanged(nameof(PTAValue));
                    OnPropertyChanged(nameof(IsPTACalculated));

                    UpdateInputChannelSide();

                    SetDefaultLevels();
                }
            }
        }

        private void OnSpeechRecognitionTestPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Level):
                case nameof(IsSignalPresented):
                    // In SDT mode, a level change or a new presentation while testing records a
                    // score of 0. StoreScore adds no word for SDT, so this only places the point
                    // at the presented level.
                    if (ThresholdType.IsSDT() && IsTesting && IsSignalPresented)
                    {
                        StoreScore(0);
                    }
                    break;
            }
        }

        private void OnSpeechSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only an existing calculator is updated. If none exists yet,
            // OnCurrentCurveDataChanged reads the current method when it creates one.
            if (e.PropertyName == nameof(SpeechRecognitionSettings.SrtCalcualtionMethod) &&
                m_srtCalculator != null)
            {
                m_srtCalculator.SrtCalculationMethod = SpeechRecognitionSettings.SrtCalcualtionMethod;
            }
        }

        protected override void OnOutputTypeChanged(OutputType type)
        {
            // IsPTACalculated is raised before the base handling runs.
            OnPropertyChanged(nameof(IsPTACalculated));
            base.OnOutputTypeChanged(type);
        }

        protected override bool DeleteCurve(IBaseAudiometryCurveData curve)
        {
            // Removal is attempted only when CanDeleteCurve allows it. The cast expects every
            // curve here to be a SpeechRecognitionCurveData.
            return CanDeleteCurve(curve) && m_dataSet.Remove((SpeechRecognitionCurveData)curve);
        }

        protected override void CopyToOppositeEar(object curveData)
        {
            // Copies the curve within the same data set and passes the override question text for
            // the case where the other ear already has a curve.
            SpeechCurveCopy.CopyToOppositeEar(m_dataSet, (SpeechRecognitionCurveData)curveData, Resources.OverrideQuestion);
        }

        protected override void StorePoint(Point point)
        {
            // Only Ctrl-clicks with Y above zero store a point. Clicks at or below zero are
            // handled by ChangeLevel instead.
            if (!KeyboardHelper.IsCtrlDown || point.Y <= 0)
            {
                return;
            }

            int level = RoundLevel(point.X);

            // create true makes the curve and the point at this level if they are missing.
            CurrentDataPoint = GetCurrentSpeechPoint(true, level);
            CurrentDataPoint.Level = level;

            if (m_thresholdType == ThresholdType.Threshold)
            {
                CurrentDataPoint.Status = AudStatus.Heard;
                // The score is Y rounded to even and clamped to 0..100. For example, 104.6 becomes
                // 105 and then 100, 37.4 becomes 37, and 62.5 becomes 62.
                CurrentDataPoint.FixedScore = (int)Math.Max(Math.Min(Math.Round(point.Y), 100), 0);
            }
            else
            {
                CurrentDataPoint.Status = AudStatus.Heard;
                // For other threshold types the click marks the point Heard with a fixed score of
                // 0, whatever the Y value.
                CurrentDataPoint.FixedScore = 0;
            }

            CurrentDataPoint.FixedWordCount = null;
            CurrentDataPoint.MaskingLevel = IsMaskingPresented ? (double?)m_level2 : null;
            CurrentCurveData.LastScoredDataPoint = CurrentDataPoint;
            UpdateCurveData();

            // The word list type is always the default for Threshold, whatever the current
            // threshold type is.
            CurrentCurveData.WordListType = GetDefaultWordListType(ThresholdType.Threshold);
            CurrentCurveData.ListName = ListName;

            ListNameTelemetry(ThresholdType.Threshold);

            // Level is set last to the stored level, so later lookups land on the point just
            // stored.
            Level = level;
        }

        protected override void StoreScore(double weight)
        {
            string word = null;
            // Uses the defaults: create the point if needed, at the current level.
            CurrentDataPoint = GetCurrentSpeechPoint();
            WordListType type = WordListType.None;

            // In word-list mode, the list type and the current word's text are taken before the
            // list advances, so the stored word is the one just scored. The player is stopped only
            // outside SDT.
            if (m_isWordList)
            {
                type = SpeechMaterialViewModel.SelectedWordList.Type.Parse();

                word = SpeechMaterialViewModel.SelectedWord?.Text;

                if (!m_thresholdType.IsSDT())
                {
                    WordPlayerViewModel.Stop();
                }

                // Advancing happens only outside SDT. The next word auto-plays only if the move
                // succeeded and AutoPlayNextWord is on.
                if (CanAdvanceWordlist && SpeechMaterialViewModel.MoveToNextWord() &&
                    SpeechRecognitionSettings.AutoPlayNextWord)
                {
                    WordPlayerViewModel.PlayWordCommand.Execute(null);
                }
            }
            // When scoring moves to a different point than the curve's current one, that point
            // becomes current. With ResetAtRetestLevel, returning to an earlier level erases that
            // level's previous words before the new one is added.
            if (CurrentDataPoint != CurrentCurveData.CurrentDataPoint)
            {
                CurrentCurveData.CurrentDataPoint = CurrentDataPoint;
                if (SpeechRecognitionSettings.ResetAtRetestLevel)
                {
                    CurrentDataPoint.Clear();
                    CurrentDataPoint.FixedScore = null;
                }
            }

            // Any fixed score, such as one set by a Ctrl-click in StorePoint, is dropped and the
            // status is reset, because the point now receives word scores.
            CurrentDataPoint.FixedScore = null;
            CurrentDataPoint.Status = AudStatus.Undefined;

            if (m_thresholdType.IsThreshold())
            {
                // Only threshold types add a word, carrying its weight and text. In SDT mode
                // nothing is added.
                CurrentDataPoint.Add(new SpeechWord {Weight = weight, Text = word});
            }

            CurrentDataPoint.MaskingLevel = IsMaskingPresented ? (double?)m_level2 : null;

            CurrentCurveData.LastScoredDataPoint = CurrentDataPoint;
            UpdateCurveData();
            // Falls back to the default Threshold word list type when the localization settings
            // ignore file types or no list type was found.
            CurrentCurveData.WordListType = m_localizationSettings.IgnoreWordListFileTypes || type == WordListType.None
                                                ? GetDefaultWordListType(ThresholdType.Threshold)
                                                : type;
            CurrentCurveData.ListName = ListName;

            ListNameTelemetry(ThresholdType.Threshold);
        }

        private void UpdateCurveData()
        {
            // Transducer data is replaced only when it differs from the current transducer and
            // ear; null counts as different.
            if (CurrentCurveData.TransducerData?.Equals(m_outputsViewModel.Transducer, Earside) != true)
            {
                CurrentCurveData.TransducerData = m_outputsViewModel.CreateTransducerData(Earside);
            }

            CurrentCurveData.Signal = SignalType;

            CurrentCurveData.MaskingSignal = m_maskingSignalType;
            CurrentCurveData.MaskingEarside = m_maskingEarside;
            // Masking transducer data is kept only when the curve has masked points and the
            // masking transducer differs from the main one; otherwise it is null.
            CurrentCurveData.MaskingTransducerData = CurrentCurveData.HaveMasked &&
                                                     m_outputsViewModel.Transducer !=
                                                     m_maskingOutputsViewModel.Transducer
                                                        ? new TransducerData(m_maskingOutputsViewModel.Transducer,
                                                               CurrentCurveData.MaskingEarside)
                                                        : null;
        }

        protected SpeechRecognitionCurveData CurrentSrtCurveData
        {
            get => (SpeechRecognitionCurveData)CurrentCurveData;
            set => CurrentCurveData = value;
        }

        public override void UpdateDataSet(ISession session)
        {
            // A null session is replaced by the first Aud session; First throws if there is none.
            session ??= m_moduleController.Sessions.First(m => m.ModuleId == ModuleId.Aud);

            if (session == null)
            {
                return;
            }

            // If the session has no speech recognition set, a new one is assigned through DataSet,
            // which refreshes the collections, and is then added to the session.
            if (session.FirstOrDefault(n => n.TestId == TestId.SpeechRecognition) is not SpeechRecognitionDataSet dataSet)
            {
                DataSet = new SpeechRecognitionDataSet();
                session.Add(m_dataSet);
            }
            else
            {
                DataSet = dataSet;
            }

            OnPropertyChanged(nameof(PTAValue));
            OnPropertyChanged(nameof(IsPTACalculated));
        }

        protected override SpeechDataPoint GetCurrentSpeechPoint(bool create = true, int? level = default, int? level2 = default)
        {
            // Returns null until the outputs view model exists, so callers must handle a null
            // point.
            if (m_outputsViewModel == null)
            {
                return null;
            }

            if (level == null)
            {
                level = m_level;
            }

            if (Earside.IsBinaural() && level2 == null)
            {
                level2 = m_level2;
            }

            // A curve matches on ear, transducer type, audio mode, threshold type and aided state.
            // The masked state is compared only when SeparateMaskedScore is on; with it off,
            // masked and unmasked scores at the same ear share one curve.
            CurrentCurveData = m_dataSet.FirstOrDefault(n => n.Earside == m_audViewModel.Earside &&
                                                             m_outputsViewModel.SelectedOutputViewModel.Transducer
                                                                 .Type.Match(n.TransducerData?.Transducer?.Type) &&
                                                             n.AudioMode == AudioMode &&
                                                             n.ThresholdType.Match(m_thresholdType) &&
                                                             (!SpeechSettings.SeparateMaskedScore ||
                                                              n.IsMasked ==
                                                              IsMaskingPresented) &&
                                                             n.IsAided == IsAided);

            SpeechDataPoint point;

            // A new curve starts with one point at the level. That point carries the second level
            // as its masking level only while masking is presented. Adding the curve to the set
            // makes it appear on the graph and in the legends.
            if (CurrentCurveData == null && create)
            {
                CurrentCurveData = new SpeechRecognitionCurveData
                {
                    Earside = m_audViewModel.Earside,
                    AudioMode = m_audioMode,
                    IsAided = m_isAided,
                    ThresholdType = m_thresholdType,
                    TransducerData = new TransducerData(m_outputsViewModel.SelectedOutputViewModel.Transducer,
                                                        m_audViewModel.Earside)
                };

                point = new SpeechDataPoint {Level = level.Value, MaskingLevel = m_isMaskingPresented ? (double?)m_level2 : null};

                CurrentCurveData.Add(point);
                m_dataSet.Add(CurrentSrtCurveData);
            }
            else
            {
                if (CurrentCurveData == null)
                {
                    // With create false and no matching curve, the result is null and
                    // CurrentCurveData stays null.
                    return null;
                }

                // Points match on exact level. With create false and no point at that level, null
                // is returned while CurrentCurveData stays set.
                point = CurrentCurveData.FirstOrDefault(n => n.Level == level);

                if (CurrentCurveData.ThresholdType.IsSDT())
                {
                    if (create && point == null)
                    {
                        // An SDT curve keeps a single point. For example, with a point at 30 and a
                        // score at 35, the curve is cleared and then holds only the new point at
                        // 35.
                        CurrentCurveData.Clear();
                    }
                }

                if (point == null && create)
                {
                    point = new SpeechDataPoint {Level = level.Value, MaskingLevel = m_isMaskingPresented ? (double?)m_level2 : null};

                    CurrentCurveData.Add(point);
                }
            }

            return point;
        }

        protected override void StorePointStatus(AudStatus status)
        {
            // Before the base class stores an invalid status, all points already marked invalid on
            // the current curve are removed.
            if (status.IsInvalid())
            {
                CurrentCurveData?.RemoveAll(d => d.Status.IsInvalid());
            }

            base.StorePointStatus(status);
        }

        protected override bool DeletePoint(Point point)
        {
            int level = RoundLevel(point.X);
            // Takes the first point whose level is less than 2 away from the rounded click level.
            // A click at 41 can remove a point at 40 or 42 but not one at 43.
            SpeechDataPoint p = CurrentCurveData?.FirstOrDefault(p => Math.Abs(p.Level - level) < 2);

            if (p != null && CurrentCurveData.Remove(p))
            {
                // A curve left empty is removed from the set and is no longer current, so it
                // disappears from the graph and legends.
                if (CurrentCurveData.Count == 0)
                {
                    m_dataSet.Remove(CurrentSrtCurveData);

                    CurrentCurveData = null;
                }

                return true;
            }

            return false;
        }

        protected override int GetDefaultLevel(Earside earside)
        {
            // Bone conduction output, or the Default method, always uses the fixed default level.
            // Otherwise the PTA-based level is used, falling back to the fixed level when it
            // returns null.
            if (SpeechRecognitionSettings.DefaultLevelMethod == DefaultSpeechLevelMethod.Default ||
                OutputType.IsBC())
            {
                return SpeechRecognitionSettings.DefaultLevel;
            }

            return GetDefaultLevelByPta(earside, SpeechRecognitionSettings.DefaultLevelMethod) ??
                   SpeechRecognitionSettings.DefaultLevel;
        }

        #region Properties

        /// <summary>
        /// The word list advances only outside SDT, because SDT does not score individual words.
        /// </summary>
        protected bool CanAdvanceWordlist => !m_thresholdType.IsSDT();

        public bool IsPTACalculated => PTAValue is not null;

        public bool IsThresholdTypeVisible => false;

        public override bool IsScoringEnabled => !ThresholdType.IsSDT();

        public ThresholdType ThresholdType
        {
            get => m_thresholdType;

            set
            {
                if (value == m_thresholdType)
                {
                    return;
                }

                // Presentation stops before the switch. The lookup then selects, without creating,
                // the curve for the new threshold type.
                Stop();

                m_thresholdType = value;
                CurrentDataPoint = GetCurrentSpeechPoint(false);

                // Aided testing is allowed only on free-field output and only for the Threshold
                // type.
                IsAidedAllowed = m_outputsViewModel.SelectedOutputViewModel.OutputType.IsFreeField() &&
                                 m_thresholdType == ThresholdType.Threshold;

                if (ThresholdType.IsSDT() && CurrentDataPoint != null)
                {
                    // In SDT the level snaps to the existing point's level, rounded away from
                    // zero, so 42.5 becomes 43.
                    Level = (int)Math.Round(CurrentDataPoint.Level, MidpointRounding.AwayFromZero);
                }

                OnPropertyChanged(nameof(IsScoringEnabled));
                OnPropertyChanged(nameof(ThresholdType));
            }
        }

        public bool SupportDualEarsideWordList => false;

        public override SpeechGraphViewModel SpeechGraphViewModel => m_speechGraph;
        
        public IObservableCollection<SpeechRecognitionLegendViewModel> LeftLegends => m_legend[0];
        
        public IObservableCollection<SpeechRecognitionLegendViewModel> RightLegends => m_legend[1];

        #endregion Properties

        public override bool CommandExecuter(Commands command)
        {
            // Mark plays the current word in word-list mode and otherwise toggles the signal. In
            // SDT mode, the property handler may then store a score. All other commands go to the
            // base class.
            if (command == Commands.Mark)
            {
                if (m_isWordList)
                {
                    WordPlayerViewModel.PlayWordCommand.Execute(null);
                }
                else
                {
                    IsSignalPresented = !IsSignalPresented;
                }

                return true;
            }

            return base.CommandExecuter(command);
        }

        public ICommand ChangeLevelCommand { get; }

        #region ICommands

        protected override ISetup GenerateSetup()
        {
            return new SpeechRecognitionSettingsViewModel(m_moduleController.SettingsManager);
        }

        protected override FrameworkElement GenerateView()
        {
            return new SpeechRecognitionTestView(this);
        }

        /// <summary>
        /// The earside argument is not consulted; the point goes to the curve for the current ear.
        /// </summary>
        public void StorePoint(Point point, Earside earside, bool needControlToBeDown = false)
        {
            if (needControlToBeDown && !KeyboardHelper.IsCtrlDown)
            {
                return;
            }

            StorePoint(point);
        }

        public void DeletePoint(Point point, Earside earside, bool needControlToBeDown = false)
        {
            if (needControlToBeDown && !KeyboardHelper.IsCtrlDown)
            {
                return;
            }

            DeletePoint(point);
        }

        /// <summary>
        /// Returns true whenever a data set is assigned, whatever the point is.
        /// </summary>
        public bool CanDeletePoint(Point point, Earside earside)
        {
            return m_dataSet != null;
        }

        /// <summary>
        /// The flag is not consulted; ChangeLevel checks Ctrl itself to decide which level to set.
        /// </summary>
        public void ChangeLevel(Point point, bool needControlToBeDown = false)
        {
            ChangeLevel(point);
        }

        public ICommand DeleteLegendItemCommand => DeleteCurveCommand;

        public ICommand CopyLegendItemToOppositeEarCommand { get; }

        public ICommand EditLegendItemCommentsCommand { get; }

        #endregion ICommands

        /// <summary>
        /// These explicit interface members forward to the inherited properties of the same names.
        /// </summary>
        IPatientResponse ISpeechTestViewModel.PatientResponse => PatientResponse;

        IObservableCollection<SpeechRecognitionCurveViewModel> ISpeechDataViewModel.SpeechRecognitionCurveViewModels =>
            SpeechRecognitionCurveViewModels;

        IObservableCollection<WordRecognitionCurveViewModel> ISpeechDataViewModel.WordRecognitionCurveViewModels =>
            WordRecognitionCurveViewModels;

        ICommand ILegendCommands.EditLegendItemDataCommand => EditLegendItemDataCommand;
    }
}
