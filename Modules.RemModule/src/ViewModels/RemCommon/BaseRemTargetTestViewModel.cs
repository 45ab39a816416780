/*
 * Extends the REM test view model with target-curve overlays, target-based curve colouring, a
 * speech banana transform and test-specific side panels. Target levels from the test settings feed
 * a sorted list. Two per-ear converter collections turn that list into target curve view models.
 * These are merged with the current-level targets and m_kemarCurves into the one collection
 * exposed as Targets and given to the data table. Changes to settings, target calculators, level,
 * curve type and HL mode are routed into UpdateTargets, UpdateCurrentLevelTargets or
 * UpdateSpeechBanana to rebuild the overlays. REM view model subscriptions are made in Activate
 * and dropped in Deactivate, while the database subscription is made once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Common.Config.TestSettings.Rem;
using Common.Data.Aud.Audiometry;
using Common.Data.Rem.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Targets;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.ElvaNia.Module.Views.Aud.Audiometry.Audiogram.Curves;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.ViewModels.Common;
using Modules.RemModule.Views.ReXr.Sidepanels;

namespace Modules.RemModule.ViewModels.RemCommon
{
    public abstract class BaseRemTargetTestViewModel : BaseRemTestViewModel, ITargetLevelControl
    {
        #region Private Members

        /// <summary>
        /// Index 0 holds left-ear targets and index 1 right-ear targets, matching i.ToEarside() in
        /// the constructor and LeftTargets/RightTargets; each collection holds one curve per entry
        /// of m_targetLevels.
        /// </summary>
        protected readonly ConverterObservableCollection<TargetLevel, ITargetCurveViewModel>[] m_targets = new ConverterObservableCollection<TargetLevel, ITargetCurveViewModel>[2];
        // targets at the current level.
        protected readonly IObservableCollection<ITargetCurveViewModel> m_currentLevelTargets = new ObservableCollection<ITargetCurveViewModel>();
        /// <summary>
        /// Combines both ears' targets, the current-level targets and m_kemarCurves so that
        /// Targets, the speech-o-gram toggle and the data table all reach every curve through one
        /// collection.
        /// </summary>
        protected MergingObservableCollection<ITargetCurveViewModel> m_mergedTargets;

        /// <summary>
        /// Created in CreateGraphViewModels and shared by every RemGraphViewModel;
        /// UpdateSpeechBanana decides whether graphs actually use it.
        /// </summary>
        protected SpeechBananaTransform m_speechBananaTransform;

        /// <summary>
        /// List of visitable target levels
        /// </summary>
        protected SortedObservableCollection<TargetLevel> m_targetLevels = new SortedObservableCollection<TargetLevel>((IObservableCollection<TargetLevel>) null, (i, j) => i.Level - j.Level);

        /// <summary>
        /// Whether the target level has been set once for this test instance.
        /// </summary>
        private bool m_targetLevelSet;

        #endregion

        #region Constructors

        /// <summary>
        /// The per-ear target collections are built over m_targetLevels, which has no source until
        /// Construct, CreateGraphViewModels, Activate or the TestSettings setter binds it to
        /// settings.
        /// </summary>
        public BaseRemTargetTestViewModel(BaseRemViewModel remViewModel, TestId testId)
            : base(remViewModel, testId)
        {
            m_moduleController.Database.PropertyChanged += OnDatabasePropertyChanged;
            for (int i = 0; i < 2; i++)
            {
                var earside = i.ToEarside();
                // Each curve takes the calculator for its ear index and its shown state from the
                // TargetLevel; m_testSettings may still be null here, so speech-o-gram falls back
                // to off with an offset of 3.0.
                m_targets[i] = new ConverterObservableCollection<TargetLevel, ITargetCurveViewModel>(m_targetLevels, tl => new TargetCurveViewModel(FittingCurveType, m_remViewModel.GetTargetCalculator(earside.Index()), tl.Level, earside) {IsShown = tl.IsShown, IsSpeechOGram = m_testSettings?.SpeechOGramOverlaySettings?.ShowSpeechOGram ?? false, DefaultSpeechOGramOffset = m_testSettings?.SpeechOGramOverlaySettings?.DefaultSpeechOGramOffset ?? 3.0}, true);
            }
            m_mergedTargets = new MergingObservableCollection<ITargetCurveViewModel>(false, m_targets[0], m_targets[1], m_currentLevelTargets, m_kemarCurves);
        }

        #endregion

        #region RemViewModel Properties

        protected string FittingPrescription => m_remViewModel.FittingSidePanelViewModel.FittingPrescription;

        /// <summary>
        /// Subclasses can override this mapping; an Undefined result turns off target colouring,
        /// current-level targets and colour lookup.
        /// </summary>
        protected virtual FittingCurveType FittingCurveType => CurveType.ToFittingCurveType(TestId);

        #endregion

        #region ViewModel

        /// <inheritdoc />
        protected override void Construct()
        {
            // Prevents setup from running twice when both the TestSettings setter and a caller
            // invoke Construct.
            if (m_isConstructed) return;
            base.Construct();

            // Settings without TargetOverlaySettings keep the previous level source; only null
            // settings clear it.
            if (m_testSettings != null)
            {
                if (m_testSettings.TargetOverlaySettings != null)
                    m_targetLevels.BaseObservableCollection = new ConverterObservableCollection<int, TargetLevel>(
                        m_testSettings.TargetOverlaySettings.TargetLevels, l => new TargetLevel(l), false);
            }
            else
                m_targetLevels.BaseObservableCollection = null;

            // Runs after binding so the per-ear collections rebuild from the newly bound levels.
            UpdateTargets();
        }
        #endregion

        #region IRemTest Implementation

        public override int Level
        {
            get { return base.Level; }
            set
            {
                base.Level = value;
                // While a test runs with target colours enabled, every live curve is recoloured to
                // match the new level's target colour.
                if (IsRunning && GeneralRemSettings.UseTargetColors && FittingCurveType!= FittingCurveType.Undefined)
                {
                    foreach (var curveVm in LiveRemCurves)
                    {
                        SetCurveColorByTarget(curveVm);

                    }
                }

            }
        }
        protected override Color? GetCurveColor(IRemCurveViewModel curveVm)
        {
            // A null result means the curve gets no target-based colour.
            if (CanSetCurveColorByTarget(curveVm))
                return GetColorByTarget(curveVm?.BaseRemCurveData);
            return null;
        }

        protected void SetCurveColorByTarget(IRemCurveViewModel curveVm)
        {
            if (CanSetCurveColorByTarget(curveVm))
                curveVm.Color = GetColorByTarget(curveVm?.BaseRemCurveData);
        }

        protected virtual bool CanSetCurveColorByTarget(IRemCurveViewModel curveVm)
        {
            // Target colouring applies to ReXr curves of the listed tests and to every LSM curve,
            // and only when target colours are on and the fitting curve type is defined.
            return GeneralRemSettings.UseTargetColors && FittingCurveType!= FittingCurveType.Undefined
                                         &&(curveVm is ReXrCurveViewModel curve && (curve.TestId == TestId.REUR || curve.TestId == TestId.REAR || curve.TestId == TestId.REIG || curve.TestId == TestId.REOR || curve.TestId == TestId.OeReXr || curve.TestId == TestId.OeReOrOer ||curve.TestId == TestId.TBSpan)||curveVm is LsmCurveViewModel);
        }

        private Color? GetColorByTarget(BaseRemCurveData curveData)
        {
            if (FittingCurveType == FittingCurveType.Undefined)
                return null;
            // When the level is disabled or expressed as a percentage, the colour follows the
            // signal level stored with the curve; a recorded 64.6 rounds to 65 and takes the
            // colour for 65.
            if (!IsLevelEnabled || LevelStatus.IsPercent())
            {
                var signalLevel = curveData?.Conditions?.SignalLevel;
                // Curves without recorded conditions or signal level get no colour.
                if (!signalLevel.HasValue)
                    return null;
                return TargetCurveViewModel.GetColor((int)Math.Round(signalLevel.Value));
            }
            // Otherwise the colour follows the current test level.
            return TargetCurveViewModel.GetColor(Level);
        }


        #endregion

        #region AbstractRemTest Implementation

        protected override void CreateGraphViewModels()
        {
            // Rebinds levels to the current settings before graphs are built; missing overlay
            // settings leave the existing source in place.
            if (TestSettings?.TargetOverlaySettings!=null)
                m_targetLevels.BaseObservableCollection = new ConverterObservableCollection<int, TargetLevel>(
                    TestSettings.TargetOverlaySettings.TargetLevels, l => new TargetLevel(l), false);
            // A fresh transform is made before the base builds graphs, so it already exists when
            // CreateRemGraphViewModel attaches it.
            m_speechBananaTransform = new SpeechBananaTransform();
            // The selected client is supplied only when fitting settings have none; later client
            // changes arrive through OnDatabasePropertyChanged.
            if (FittingSettings?.GetClient() == null)
                FittingSettings?.SetClient(m_moduleController.Database.SelectedClient);
            base.CreateGraphViewModels();


        }

        protected override BaseRemGraphViewModel CreateRemGraphViewModel(Earside earside)
        {
            BaseRemGraphViewModel vm = base.CreateRemGraphViewModel(earside);
            // Only RemGraphViewModel instances receive the speech banana transform; other graph
            // types are returned unchanged.
            if (vm is RemGraphViewModel rem)
                rem.SpeechBananaTransform = m_speechBananaTransform;
            return vm;
        }

        #endregion

        #region Event Handlers

        private void OnDatabasePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {

                // nameof yields just "SelectedClient", so this matches the database's change
                // notification for that property.
                case nameof(m_moduleController.Database.SelectedClient):
                    FittingSettings?.SetClient(m_moduleController.Database.SelectedClient);
                    break;
            }
        }

        private void OnRemViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // A new calculator for one ear rebuilds only that ear's target collection, then
                // refreshes the current-level targets, that ear's audiometry curves and the Y
                // range so the new targets fit.
                case nameof(m_remViewModel.LeftTargetCalculator):
                    m_targets[0].Update();
                    UpdateCurrentLevelTargets();
                    UpdateAudiometryCurves(Earside.Left);
                    EnsureMaxTargetVisibility();
                    break;

                case nameof(m_remViewModel.RightTargetCalculator):
                    m_targets[1].Update();
                    UpdateCurrentLevelTargets();
                    UpdateAudiometryCurves(Earside.Right);
                    EnsureMaxTargetVisibility();
                    break;

                // A prescription type change can switch the MSS speech banana on or off.
                case nameof(FittingPrescriptionType):
                    UpdateSpeechBanana();
                    break;
            }
        }

        private void OnTargetCalculatorTargetsUpdated(
            Earside earside, IList<FittingCurveType> changedTargets)
        {
            // Only Location or Power target changes affect the audiometry curves; other changed
            // types are ignored.
            if (changedTargets.Contains(FittingCurveType.Location) ||
                changedTargets.Contains(FittingCurveType.Power))
                UpdateAudiometryCurves(earside);
        }

        #endregion

        #region IViewModel

        public override void Activate(bool loadDefaults = true)
        {
            base.Activate(loadDefaults);
            // Removing before adding leaves exactly one subscription even when Activate runs
            // repeatedly without Deactivate.
            m_remViewModel.PropertyChanged -= OnRemViewModelPropertyChanged;
            m_remViewModel.PropertyChanged += OnRemViewModelPropertyChanged;
            m_remViewModel.TargetsUpdated -= OnTargetCalculatorTargetsUpdated;
            m_remViewModel.TargetsUpdated += OnTargetCalculatorTargetsUpdated;

            if (TestSettings?.TargetOverlaySettings != null)
            {

                // Binds only when no level source exists yet, so reactivation does not replace an
                // existing binding.
                if (m_targetLevels.BaseObservableCollection == null)
                {
                    m_targetLevels.BaseObservableCollection = new ConverterObservableCollection<int, TargetLevel>(
                        TestSettings.TargetOverlaySettings.TargetLevels, l => new TargetLevel(l), false);
                }
            }

            // The starting level is chosen once per instance; if no suitable target exists the
            // flag stays false and the choice is tried again on the next activation.
            if (!m_targetLevelSet)
            {
                // Needs at least one calculated target for the current ear whose input level lies
                // within 10 of 65.
                if (m_targets[Earside.Index()].Where(t => t?.IsCalculated ?? false).Any(t => Math.Abs(65 - t.InputLevel) <= 10))
                {
                    // Takes the target nearest 65; with 50, 65 and 80 the level becomes 65, with
                    // only 50 and 80 (15 away) the check above fails, and with 60 and 70 both are
                    // 5 away so the stable OrderBy keeps whichever comes first.
                    Level = m_targets[Earside.Index()].OrderBy(t => Math.Abs(65 - t.InputLevel)).First().InputLevel;
                    m_targetLevelSet = true;
                }
            }
        }

        public override void Deactivate(bool resetTest)
        {
            m_remViewModel.PropertyChanged -= OnRemViewModelPropertyChanged;
            m_remViewModel.TargetsUpdated -= OnTargetCalculatorTargetsUpdated;
            base.Deactivate(resetTest);
            // Detaches audiometry so the transform holds no audiogram data while the test is
            // inactive.
            m_speechBananaTransform.AudiometryDataSet = null;
        }

        #endregion

        #region IRemTestSettingsViewModel

        public override RemTestSettings TestSettings
        {
            get { return base.TestSettings; }
            set
            {
                // Assigning the same settings object again does nothing.
                if (m_testSettings == value) return;

                base.TestSettings = value;

                // Before construction, Construct performs the level binding and target update
                // itself.
                if (!m_isConstructed)
                {

                    Construct();
                    return;

                }
                // After construction, new settings rebind the level source; settings without
                // overlay settings keep the old source, and null settings clear it.
                if (m_testSettings != null)
                {
                    {
                        if (m_testSettings.TargetOverlaySettings != null)
                            m_targetLevels.BaseObservableCollection = new ConverterObservableCollection<int, TargetLevel>(
                                m_testSettings.TargetOverlaySettings.TargetLevels, l => new TargetLevel(l), false);
                    }
                }
                else
                    m_targetLevels.BaseObservableCollection = null;


            }
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// Ensure that all targets are visible.
        /// </summary>
        protected void EnsureMaxTargetVisibility()
        {
            // Targets is null in HL mode, so no graph range is adjusted there.
            if (Targets == null)
                return;

            // Max over nullable values skips targets whose Levels is null; with no targets or no
            // levels the result is null and the graphs are left alone.
            var maxTargetY = Targets.Any() ? Targets.Max(t => t.Levels?.Max(l => l)) : null;
            if (maxTargetY == null) return;

            // Caps the height the graphs must reach at 160.
            maxTargetY = Math.Min(160, maxTargetY.Value);

            foreach (var graph in m_remGraphViewModel)
            {
                // How far the highest target lies above the graph's top edge, StartY + RangeY.
                var yDiff = maxTargetY.Value - (graph.StartY + graph.RangeY);
                if (yDiff > 0)
                {
                    // The shift is yDiff rounded up to whole tens, plus a full 10 when it is
                    // already a multiple: top 120 with a target at 127 gives 7 - 7 + 10 = 10,
                    // while a target at 140 gives 20 - 0 + 10 = 30.
                    graph.StartY += (int)(yDiff - yDiff % 10 + 10); // show the next decade above the target
                }
            }
        }

        #endregion

        #region Side Pane

        protected override void CreateSidePanels()
        {
            // Panels are built on the view's thread; calls from other threads are re-run through
            // its dispatcher and this call returns.
            if (!View.Dispatcher.CheckAccess())
            {
                View.Dispatcher.Invoke(CreateSidePanels);
                return;
            }

            // The controls panel is added only once, as the first panel.
            if (!m_sidePanels.Any())
                m_sidePanels.Add(new BaseSidePanel(new Common.Icons.ControlsIcon(), new Controls(this)));

            // Remembers the active panel so it can be restored after the list is rebuilt.
            var activeSidePanel = ActiveSidePanel;
            
            // Removing the shared fitting and overlay panels first means repeated calls never add
            // them twice.
            m_sidePanels.Remove(m_remViewModel.FittingSidePanelViewModel);
            m_sidePanels.Remove(m_remViewModel.OverlaySidePanelViewModel);
            // REUR, REAR, REIG, REOR and OeReXr get both panels, HL gets only the fitting panel,
            // and any other test keeps just the controls panel.
            switch (TestId)
            {
                case TestId.REUR:
                case TestId.REAR:
                case TestId.REIG:
                case TestId.REOR:
                case TestId.OeReXr:
                    m_sidePanels.Add(m_remViewModel.FittingSidePanelViewModel);
                    m_sidePanels.Add(m_remViewModel.OverlaySidePanelViewModel);
                    break;

                case TestId.HL:
                    m_sidePanels.Add(m_remViewModel.FittingSidePanelViewModel);
                    break;
            }

            // Restores the previous panel if it is still listed, otherwise selects the first one.
            ActiveSidePanel = activeSidePanel != null && m_sidePanels.Contains(activeSidePanel)
                ? activeSidePanel
                : m_sidePanels.FirstOrDefault();
        }

        #endregion

        public override void Update(bool all = false)
        {
            base.Update(all);
            // Targets are rebuilt only on a full update.
            if (all)
            {
                UpdateTargets();
            }
        }

        #region AbstractRemTest Implementation

        protected override bool PreStart(Earside earside)
        {
            if (RequireReur)
            {
                // && binds tighter than ||, so this is true when any included ear lacks a recorded
                // REUR curve; a side including both ears with only the left recorded fails on the
                // right.
                if (earside.Includes(Earside.Left) && m_reurCurve[0] == null || earside.Includes(Earside.Right) && m_reurCurve[1] == null)
                {
                    // Returning false cancels the start.
                    SuiteProps.WarningMessageBox(Resources.Start_Please_recored_a_REUR_first, null);
                    return false;
                }
            }
            // Read from general settings on each start, so a changed setting applies to the next
            // measurement.
            RemCore.UseInlineSpeakerCalibration = GeneralRemSettings.FFSpeakerSettings.UseInlineSpeakerCalibration;
            return base.PreStart(earside);
        }

        protected override void OnStarted(bool autoStop)
        {
            base.OnStarted(autoStop);

        }

        protected override void OnStopped(bool saveData)
        {
            ClearLiveCurves();

            if (saveData)
            {
                for (int i = 0; i < 2; i++)
                {
                    var earside = i.ToEarside();
                    // Disabled or non-savable ears are skipped without stopping the other ear from
                    // being saved.
                    if (!IsEarsideEnabled(earside) || !CanSave(earside))
                        continue;

                    if (Save(earside))
                    {
                        // Visible curves are refreshed only for ears whose save succeeded.
                        UpdateVisibleCurves(earside);

                    }
                }
            }

            foreach (var curveVm in VisibleRemCurves)
                curveVm.IsHighlighted = false;
                
                // Auto-level stepping: while the auto level is below the highest target level, the
                // run moves to the next listed level and restarts.
                if (m_autoTestLevel.HasValue && m_autoTestLevel.Value <
                    m_targetLevels.Last().Level)
                {
                    // With levels 50, 65 and 80 and an auto level of 50, SkipWhile stops at 50,
                    // Skip(1) passes it and 65 is taken; at 80 the check above ends the sequence.
                    m_autoTestLevel =
                        (int)m_targetLevels.SkipWhile(l => l.Level != m_autoTestLevel.Value).Skip(1).FirstOrDefault();

                    if (m_autoTestLevel.HasValue)
                    {
                        Level = m_autoTestLevel.Value;
                        // Restarts with the same auto-stop setting, so each stop triggers the next
                        // step until the highest level.
                        Start(IsAutoStop);

                    }
                }
            
        }

        #endregion

        #region ITargetLevelControl Implementation

        /// <summary>
        /// Hidden in HL mode; the IsHlMode setter raises a change for Targets when the mode
        /// switches.
        /// </summary>
        public override IObservableCollection<ITargetCurveViewModel> Targets => IsHlMode? null: m_mergedTargets;


        public IObservableCollection<TargetLevel> TargetLevels => m_targetLevels;

        public IObservableCollection<ITargetCurveViewModel> LeftTargets => m_targets[0];
        public IObservableCollection<ITargetCurveViewModel> RightTargets => m_targets[1];
        protected override void OnSignalChanged()
        {
            base.OnSignalChanged();
            UpdateCurrentLevelTargets();
        }

        public override bool IsRunning
        {
            get { return base.IsRunning; }
            protected set
            {
                // Skips unchanged values so curves are faded only on a real state change.
                if (value == base.IsRunning)
                    return;

                base.IsRunning = value;

                // Stored curves are faded while a measurement runs and restored when it stops.
                foreach (var curveVm in VisibleRemCurves)
                    curveVm.IsFaded = base.IsRunning;
            }
        }

        protected override void OnLevelChanged(int level)
        {
            base.OnLevelChanged(level);
            if (LevelStatus.IsPercent()) return;

            // Elements are the TargetCurveViewModel instances added by UpdateCurrentLevelTargets;
            // they follow the new level without being rebuilt.
            foreach (TargetCurveViewModel tVm in m_currentLevelTargets)
            {
                tVm.InputLevel = level;
            }
        }

        public override bool IsHlMode
        {
            get { return base.IsHlMode; }
            set
            {
                if (value == m_isHlMode)
                    return;

                base.IsHlMode = value;
                // Targets depends on HL mode, so bindings must be told it changed.
                OnPropertyChanged(nameof(Targets));
                UpdateSpeechBanana();
            }
        }

        protected override void UpdateCurveType()
        {
            base.UpdateCurveType();
            UpdateTargets();
        }

        protected virtual void UpdateTargets()
        {
            // Does nothing before construction; Construct calls this again once levels are bound.
            if (!m_isConstructed) return;

            for (int i = 0; i < 2; i++)
                m_targets[i].Update();

            // Runs after the per-ear rebuild so the Y range reflects the new targets.
            EnsureMaxTargetVisibility();
            UpdateCurrentLevelTargets();
            // Passing true also recalculates the speech banana transform when it is in use.
            UpdateSpeechBanana(true);
        }

        protected virtual void UpdateCurrentLevelTargets()
        {
            // Old current-level targets are disposed before clearing because they are replaced,
            // not updated.
            m_currentLevelTargets.ForEach(t => t?.Dispose());
            m_currentLevelTargets.Clear();
            if (FittingCurveType == FittingCurveType.Undefined)
                return;

            // Shown only when enabled in overlay settings, the level is enabled and in DB, and HL
            // mode is off.
            if (!(m_testSettings?.TargetOverlaySettings?.ShowTargetForCurrentLevel ?? false)
                || !IsLevelEnabled || LevelStatus != LevelStatus.DB || IsHlMode)
                return;

            // One target per ear at the current level, each using that ear's calculator.
            m_currentLevelTargets.Add(new TargetCurveViewModel(FittingCurveType,
                m_remViewModel.LeftTargetCalculator, m_level, Earside.Left, true)
            {
                IsSpeechOGram = m_testSettings?.SpeechOGramOverlaySettings?.ShowSpeechOGram ?? false,
                DefaultSpeechOGramOffset = m_testSettings?.SpeechOGramOverlaySettings?.DefaultSpeechOGramOffset ?? 3.0
            });

            m_currentLevelTargets.Add(new TargetCurveViewModel(FittingCurveType,
                m_remViewModel.RightTargetCalculator, m_level, Earside.Right, true)
            {
                IsSpeechOGram = m_testSettings?.SpeechOGramOverlaySettings?.ShowSpeechOGram ?? false,
                DefaultSpeechOGramOffset = m_testSettings?.SpeechOGramOverlaySettings?.DefaultSpeechOGramOffset ?? 3.0
            });

        }
        #endregion

        #region IUpdatableViewModel

        public bool RequireReur
        {
            get { return m_requireReur; }
            set
            {
                if (value == m_requireReur)
                    return;

                m_requireReur = value;
                // Marks data for refresh and drops visible curves so they are rebuilt under the
                // new REUR requirement.
                m_dataNeedsUpdate = true;

                OnPropertyChanged(nameof(RequireReur));
                DestroyVisibleCurves(false);
            }
        }


        #endregion

        protected override void OnOverlaySettingsChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case(nameof(IRemTargetOverlaySettings.ShowTargetForCurrentLevel)):
                    UpdateCurrentLevelTargets();
                    break;
                case(nameof(IRemSpeechOGramOverlaySettings.ShowSpeechOGram)):
                    // Applies the new flag to every merged curve, including current-level and
                    // m_kemarCurves targets; targets created later read it from m_testSettings.
                    foreach (var target in m_mergedTargets)
                        target.IsSpeechOGram = (sender as IRemSpeechOGramOverlaySettings).ShowSpeechOGram;
                    break;
                case (nameof(IRemHLOverlaySettings.ShowCanoe)):
                    UpdateSpeechBanana();
                    break;

                // All other overlay properties are handled by the base class.
                default:
                    base.OnOverlaySettingsChanged(sender, args);
                    break;
            }
        }

        /// <summary>
        /// Tests allowed to show the MSS speech banana; subclasses can override the list.
        /// </summary>
        protected virtual bool CanShowMSSTarget => TestId == TestId.REUR || TestId == TestId.REAR || TestId == TestId.REIG || TestId == TestId.REOR || TestId==TestId.TBSpan;
        protected virtual void UpdateSpeechBanana(bool recalculate = false)
        {
            bool showSpeechBanana = false;
            SpeechBananaTransform tf = null;
            // In HL mode the graph shows its own banana when ShowCanoe is set, and no transform is
            // used.
            if (IsHlMode)
                showSpeechBanana = TestSettings?.HLOverlaySettings?.ShowCanoe ?? false;
            else
            {
                
                // Outside HL mode the transform is used only for MSS prescriptions, curve types
                // not like gain, and tests allowed by CanShowMSSTarget.
                if (FittingPrescriptionType == FittingPrescriptionType.MSS && !CurveType.IsLikeGain() && CanShowMSSTarget)
                    showSpeechBanana= true;

                // Audiometry is assigned before any recalculation so Update works on the current
                // data.
                if (showSpeechBanana)
                    m_speechBananaTransform.AudiometryDataSet = AudDataSet;
                    
                if (showSpeechBanana)
                {
                    tf = m_speechBananaTransform;
                    if (recalculate) m_speechBananaTransform.Update();
                }
            }
            
            // Graphs without IRemSpeechBananaViewModel are untouched; the rest get the transform,
            // or null to hide it.
            foreach (var graph in m_remGraphViewModel)
            {
                if (graph is IRemSpeechBananaViewModel rem)
                {
                    if (IsHlMode)
                    {
                        rem.ShowHLSpeechBanana = showSpeechBanana;
                        rem.SpeechBananaTransform = null;
                    }
                    else
                    {
                        rem.SpeechBananaTransform = tf;
                    }
                    
                }
            }
        }
        
        protected override RemDataTableViewModel CreateDataTableViewModel()
        {

            List<IRemCurveViewModel> curves = null;
            // The HL test gets no RECD curves.
            if (TestId != TestId.HL)
                for (int i = 0; i <= 1; i++)
                {
                    var recdCurveViewModel = m_remViewModel.CreateRecdCurveViewModel(i.ToEarside());
                    // Only ears with RECD data are added, with their colour cleared.
                    if (recdCurveViewModel != null && recdCurveViewModel.RecdCurveData.HaveRecd)
                    {
                        // The list is created lazily, so it stays null when there are no extra
                        // curves.
                        if (curves == null)
                            curves = new List<IRemCurveViewModel>();
                        recdCurveViewModel.Color = null;
                        curves.Add(recdCurveViewModel);
                    }

                }
            // MPO curves are added for every test except MPO itself.
            if (TestId!=TestId.MPO && m_mpoCurves!=null)
                foreach (var vm in m_mpoCurves)
                {
                    if (curves == null)
                        curves = new List<IRemCurveViewModel>();
                    curves.Add(vm);
                }

            // The table receives visible curves, all merged targets, audiogram curves and the
            // optional extra curves.
            return new RemDataTableViewModel(TestId, m_visibleRemCurves, m_mergedTargets,
                m_audiogramCurves, curves);

        } 
    }
}
