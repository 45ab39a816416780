/*
 * Drives the two fitting tests, HitFitting and HitMPO, each with one graph per ear. It also keeps
 * a set of expected target curves for each ear, computed by one target calculator per ear. The
 * curves sit in a merging collection with one sub-collection per ear index, plus an optional extra
 * curve at the current level held in m_currentLevelTarget. Many events lead to UpdateTargets,
 * which reuses or replaces each ear's calculator and rebuilds that ear's curves: prescription,
 * audiogram data set, target levels, ear side, curve type, and the Recd or Reug switches. A
 * calculator's own TargetsUpdated event rebuilds just the ear it reports. Activate builds the
 * targets before it reads DefaultLevel, because that level is picked from the current ear's
 * curves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Collections.Specialized;
using System.Windows.Media;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.Views;
using Modules.HitModule.ViewModels.Common;
using Modules.HitModule.ViewModels.Tests;
using Modules.HitModule.Views.Fitting;
using Modules.RemModule.ViewModels.RemCommon;

using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Hit;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Data.Hit.Common;
using Common.Data.Rem.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.ElvaNia.Module.ViewModels.Hit;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.ElvaNia.Module.Views.Hit;
using Common.TargetCalculator;

namespace Modules.HitModule.ViewModels.Fitting {
    /// <summary>
    /// A generic view model used for the HitFitting tests.
    /// </summary>
    internal partial class HitFittingTestViewModel : FrequencyTestViewModel, IHitTargetViewModel, ITargetLevelControl
    {
        #region Variables and Properties

        #region Variables
        //*********************************************************************
        //*********************************************************************
        // a plot for the second side
        private BaseHitGraphViewModel m_rightGraphViewModel;

        // Optional: A ViewModel managing the "Fitting" UI elements in the sidepanel (FittingPrescription, FittingSettingsPlot, Targets etc.).
        protected readonly FittingSidePanelViewModel m_fittingSidePanelViewModel;

        /// <summary>
        /// Set at the end of the first Activate, so later activations keep the level the user chose
        /// instead of resetting it to DefaultLevel.
        /// </summary>
        private bool m_wasActivated;

        //*********************************************************************
        //*********************************************************************
        // drawings for exp target curves
        protected readonly MergingObservableCollection<ITargetCurveViewModel> m_targets = new MergingObservableCollection<ITargetCurveViewModel>(new ObservableCollection<ITargetCurveViewModel>(), new ObservableCollection<ITargetCurveViewModel>(), false);

        // drawing for current target to exp level, could be null
        protected ITargetCurveViewModel[] m_currentLevelTarget = new ITargetCurveViewModel[2];

        // target calculator per ear side
        protected ITargetCalculator[] m_targetCalculator = new ITargetCalculator[2];

        // The target levels
        protected ObservableCollection<TargetLevel> m_targetLevels = new ObservableCollection<TargetLevel>();

        // whether to use Recd to adjust the gain
        private bool m_useRecd = true;

        // whether to use Reug to adjust the gain
        private bool m_useReug = true;
        #endregion
        
        #region Constructors
        /// <summary>
        /// Constructor.
        /// <param name="testId"></param>
        /// <param name="hitModuleViewModel">The overall Hit viewmodel</param>
        /// <param name="hitTestViewModel">The hit viewmodel of the test to be performed</param>
        /// </summary>
        public HitFittingTestViewModel(TestId testId, HitModuleViewModel hitModuleViewModel, IHitTestViewModel hitTestViewModel)
            : base(hitModuleViewModel, hitTestViewModel, testId)
        {
            // ...when the module dataset changes, recalculate the targets, because Gain Unity might depend on the Hearing Level
            m_hitModuleViewModel.PropertyChanged += OnHitModuleViewModelPropertyChanged;

            // Created before anything reads FittingSettings, because that property reads through
            // m_fittingSidePanelViewModel and would throw if the panel were still null.
            m_fittingSidePanelViewModel = new FittingSidePanelViewModel(m_hitModuleViewModel, m_hitModuleViewModel.TargetCalculatorManager, this, TestId.HitFitting);
            // A new prescription means a different calculator type, so both ears' targets are
            // rebuilt.
            m_fittingSidePanelViewModel.PropertyChanged += OnFittingSidePanelViewModelPropertyChanged;

            HitFittingSettings.PropertyChanged += OnHitFittingSettingsPropertyChanged;

            // Binds the database's selected client only when the settings hold none yet; later
            // client changes arrive through OnDatabasePropertyChanged.
            if (FittingSettings?.GetClient() == null)
            {
                UpdateClient();
            }

            // HitMPO gets one fixed target level of 90 and no change handler. Other tests copy the
            // configured levels and subscribe only after AddRange, so the first fill does not
            // start a rebuild.
            if (testId == TestId.HitMPO)
            {
                m_targetLevels.Add(new TargetLevel(90));
            }
            else
            {
                m_targetLevels.AddRange(HitFittingSettings.TargetLevels.Select(l =>
                {
                    return new TargetLevel(l);
                }));
                m_targetLevels.CollectionChanged += OnTargetLevelsCollectionChanged;
            }

            // Tracks client selection so the fitting settings follow the selected client.
            m_moduleController.Database.PropertyChanged += OnDatabasePropertyChanged;
        }
        #endregion

        public HitModuleViewModel ModuleViewModel { get { return m_hitModuleViewModel; } }
        private HitFittingSettings HitFittingSettings { get { return HitSettings.HitFittingSettings; } }
        private FittingSettings FittingSettings { get { return m_fittingSidePanelViewModel.FittingSettings; } }
        #endregion
        #region Graph Stuff

        /// <summary>
        /// Create one graph by default, but this can be overridden to create more
        /// </summary>
        protected override void CreateGraphViewModels()
        {
            // Both ears always get a graph, and GraphViewModels returns them left first, then
            // right.
            m_graphViewModel = CreateGraphViewModel(Earside.Left);
            m_rightGraphViewModel = CreateGraphViewModel(Earside.Right);
        }

        public override IList<IHitGraphViewModel> GraphViewModels
        {
            get
            {
                // A new list is built on each read, so callers can't add graphs to this view model
                // through it.
                return new List<IHitGraphViewModel>(2)
                {
                    m_graphViewModel,
                    m_rightGraphViewModel
                };
            }
        }

        protected override bool UseGlobalCurveType { get { return false; } }
        #endregion

        #region Targets

        /// <summary>
        /// A no-op when the side panel has no fitting settings.
        /// </summary>
        private void UpdateClient()
        {
            FittingSettings?.SetClient(m_moduleController.Database.SelectedClient);
        }

        protected override int? DefaultLevel
        {
            get
            {
                // HitMPO always starts at 90. Otherwise, if any calculated target of the current
                // ear lies within 10 of 65, the input level nearest 65 is used, else 65. Example:
                // levels 55 and 80 give 55 (distance 10), levels 50 and 80 give 65.
                if (TestId == TestId.HitMPO)
                    return 90;

                var targets = m_targets.GetCollection(Earside.Index());
                return targets.Any(t => t != null && t.IsCalculated && Math.Abs(65 - t.InputLevel) <= 10)
                    ? targets.OrderBy(t => Math.Abs(65 - t.InputLevel)).First().InputLevel
                    : 65;
            }
        }

        /// <summary>
        /// After the base defaults, HitMPO forces level 90 both here and in the running test, where
        /// the test exposes a level.
        /// </summary>
        protected override void PresetTestDefaults()
        {
            base.PresetTestDefaults();
            if (TestId == TestId.HitMPO)
            {
                m_level = 90;
                if (HitTest is IHitTestLevel hitTestLevel)
                    hitTestLevel.Level = 90;
            }
        }

        /// <summary>
        /// Each test id reads its own default curve type from the fitting settings; any other id
        /// falls back to the base.
        /// </summary>
        protected override HitCurveType DefaultCurveType
        {
            get
            {
                if (m_testId == TestId.HitFitting)
                    return HitFittingSettings.DefaultCurveType;

                if (m_testId == TestId.HitMPO)
                    return HitFittingSettings.DefaultMpoCurveType;

                return base.DefaultCurveType;
            }
        }

        protected override IList<HitCurveType> CreateCurveTypes()
        {
	        // Besides choosing the curve types, this also sets the starting level: 65 for
	        // HitFitting, 90 for HitMPO, where only Spl is offered. Any other test id throws, so
	        // this view model supports only these two.
	        switch (TestId)
            {
                case TestId.HitFitting:
                    m_level = 65;
                    return new List<HitCurveType>(2)
                    {
                        HitCurveType.Gain,
                        HitCurveType.Spl
                    };
                case TestId.HitMPO:
                    m_level = 90;
                    return new List<HitCurveType>(2)
                    {
                        HitCurveType.Spl
                    };
            }

            throw new ArgumentException();
        }

        protected override void OnCurveTypeUpdated()
        {
            base.OnCurveTypeUpdated();

            // A curve type change can alter the fitting curve type, and with it the output (Spl)
            // flag, so both ears are rebuilt.
            UpdateTargets(Earside.Undefined);
        }
        #endregion

        #region Settings
        /// <summary>
        /// These settings also supply MaxFrequency for both graphs.
        /// </summary>
        protected override MeasurementSettings MeasurementSettings => m_hitModuleViewModel.HitSettings.FittingMeasurementSettings;

        /// <summary>
        /// Create an individual plot for the Earside
        /// </summary>
        /// <returns></returns>
        protected override BaseHitGraphViewModel CreateGraphViewModel(Earside? earside)
        {
            // earside must have a value, since reading Value on a null Nullable throws;
            // CreateGraphViewModels always passes Left or Right.
            var graph = new HitGraphViewModel(earside.Value, this, m_hitTestViewModel, this)
            {
                MaxFrequency = MeasurementSettings.MaxFrequency,
            };

            return graph;
        }
        #endregion

        #region Properties
        /// <summary>
        /// HitMPO always reports a fixed level, whatever the base says.
        /// </summary>
        public override bool IsLevelFixed => base.IsLevelFixed || TestId == TestId.HitMPO;

        /// <summary>
        /// The current-level target and the live curve colour both depend on the level, so both are
        /// refreshed before Level is announced.
        /// </summary>
        protected override void OnLevelChanged(int level)
        {
            base.OnLevelChanged(level);

            UpdateCurrentLevelTarget();
            UpdateLiveCurvesColor();

            OnPropertyChanged("Level");
        }

        /// <summary>
        /// Setting UseDualPlot goes through the overridden setter, which returns at once when the
        /// value already matches. Its write back to the settings therefore ends here without a
        /// loop.
        /// </summary>
        private void OnHitFittingSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "ShowTargetForCurrentLevel":
                    UpdateCurrentLevelTarget();
                    break;
                case "UseDualPlot":
                    UseDualPlot = HitFittingSettings.UseDualPlot;
                    break;
            }
        }

        private void OnDatabasePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "SelectedClient")
                UpdateClient();
        }

        /// <summary>
        /// Any add or remove of a target level rebuilds both ears.
        /// </summary>
        private void OnTargetLevelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateTargets();
        }


        private void OnFittingSidePanelViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "FittingPrescription")
                UpdateTargets();
        }

        /// <summary>
        /// Targets are rebuilt and IsRecdAvailable is re-announced, because both depend on the
        /// selected ear.
        /// </summary>
        protected override void OnEarsideChanged()
        {
            base.OnEarsideChanged();

            UpdateTargets();
            OnPropertyChanged("IsRecdAvailable");
        }

        /// <summary>
        /// Updates the measured target curves in compare with expected gain.
        /// </summary>
        /// <param name="earside">The ear side to update.</param>
        private void UpdateTargets(Earside earside = Earside.Undefined)
        {
            // Undefined, the default, and other dual-like values are split into one call per ear.
            // Each recursive call then handles a single index.
            if (earside.IsLikeDualSide())
            {
                UpdateTargets(Earside.Left);
                UpdateTargets(Earside.Right);
                return;
            }

            int index = earside.Index();

            ITargetCalculator calculator = null;

            // The existing calculator is kept only while its FittingType still matches the side
            // panel's prescription; otherwise a new one is created for that prescription.
            if (m_targetCalculator[index] != null && m_targetCalculator[index].FittingType == m_fittingSidePanelViewModel.FittingPrescriptionType)
            {
                calculator = m_targetCalculator[index];
            }
            else
            {
                calculator = TargetCalculatorManager.CreateTargetCalculator(m_fittingSidePanelViewModel.FittingPrescriptionType);
            }

            if (calculator != null)
            {
                // These inputs are pushed on every call, reused calculator or not, so new data
                // sets, settings or Recd/Reug choices reach it. A switch that is off, or missing
                // data, leaves Recd or Reug null.
                calculator.Earside = earside;
                calculator.Settings = m_fittingSidePanelViewModel.FittingSettings;
                calculator.DataSet = m_hitModuleViewModel.AudDataSet;
                calculator.Recd = UseRecd ? GetRecd(earside)?.CalcRecd() : null;
                // Reug points are copied into GainPoint values with the same frequency and gain.
                calculator.Reug = UseReug ? GetReug(earside)?.Points?.Select(p => new GainPoint(p.Frequency, p.Gain)).ToArray() : null;
            }

            // The old calculator's handler is removed before it is replaced, so a calculator no
            // longer used can't trigger rebuilds.
            if (m_targetCalculator[index] != null)
            {
                m_targetCalculator[index].TargetsUpdated -= OnTargetCalculatorTargetsUpdated;
            }

            m_targetCalculator[index] = calculator;

            if (m_targetCalculator[index] != null)
            {
                // Removing before adding keeps a reused calculator hooked exactly once, however
                // many times this runs.
                m_targetCalculator[index].TargetsUpdated -= OnTargetCalculatorTargetsUpdated;
                m_targetCalculator[index].TargetsUpdated += OnTargetCalculatorTargetsUpdated;
            }

            // Every old curve of this ear, the current-level one included, is disposed and removed
            // before the new ones are built.
            var collection = m_targets.GetCollection(index);

            collection.ForEach(t =>
            {
                if (t != null)
                    t.Dispose();
                return;
            });

            collection.Clear();

            if (m_targetCalculator == null)
                return;

            foreach (var level in m_targetLevels)
            {
                // One curve is created per configured target level, and each keeps that level's
                // visibility. The output (Spl) flag is passed only for the normal fitting test,
                // never for MPO.
                var targetVM = new TargetCurveViewModel(FittingCurveType, m_targetCalculator[index], level.Level, earside, false, CurveType == HitCurveType.Spl && m_testId != TestId.HitMPO)
                {
                    IsShown = level.IsShown
                };
                // Curves are added in the order of m_targetLevels.
                collection.Add(targetVM);
            }

            // Rebuilds the current-level curves of both ears, not only this one, because the Clear
            // above also removed this ear's current-level curve.
            UpdateCurrentLevelTarget();
        }

        /// <summary>
        /// HitFitting maps the selected curve type to its fitting curve type, HitMPO always uses
        /// CouplerOSPL90, and any other test id throws.
        /// </summary>
        protected virtual FittingCurveType FittingCurveType
        {
            get
            {
                switch (m_testId)
                {
                    case TestId.HitFitting:
                        return m_curveType.FittingCurveType();
                    case TestId.HitMPO:
                        return FittingCurveType.CouplerOSPL90;
                    default:
                        throw new ArgumentException("FittingCurveType");
                }
            }
        }

        /// <summary>
        /// For each ear index 0 and 1, the old current-level curve is removed and the slot cleared.
        /// A new one at m_level is made only for tests other than HitMPO, and only while
        /// ShowTargetForCurrentLevel is on.
        /// </summary>
        private void UpdateCurrentLevelTarget()
        {
            for (int index = 0; index < 2; index++)
            {
                var collection = m_targets?.GetCollection(index);
                if (collection != null)
                    collection.Remove(m_currentLevelTarget[index]);

                m_currentLevelTarget[index] = null;

                if (m_testId == TestId.HitMPO)
                    continue;
                if (!HitFittingSettings.ShowTargetForCurrentLevel)
                    continue;

                if (m_targetCalculator != null)
                {
                    m_currentLevelTarget[index] = new TargetCurveViewModel(FittingCurveType, m_targetCalculator[index], m_level, index.ToEarside(), true, CurveType == HitCurveType.Spl);
                }

                collection.Add(m_currentLevelTarget[index]);
            }
        }

        /// <summary>
        /// With target colours on in HitFitting, the live curve takes the same colour as the target
        /// curve for the current level, so measurement and target can be matched by eye.
        /// </summary>
        protected override Color GetLiveCurveColor()
        {
            if (TestId == TestId.HitFitting && HitFittingSettings.UseTargetColors && FittingCurveType != FittingCurveType.Undefined)
                return TargetCurveViewModel.GetColor(Level);
            return base.GetLiveCurveColor();
        }

        /// <summary>
        /// Same rule as GetLiveCurveColor, but it also needs a running test. It recolours curves
        /// already drawn and stores the colour in m_liveColor.
        /// </summary>
        private void UpdateLiveCurvesColor()
        {
            if (IsRunning && TestId == TestId.HitFitting && HitFittingSettings.UseTargetColors && FittingCurveType != FittingCurveType.Undefined)
            {
                foreach (var liveCurve in LiveHitCurves)
                {
                    m_liveColor = TargetCurveViewModel.GetColor(Level);
                    liveCurve.Color = m_liveColor;
                }
            }
        }

        private void OnTargetCalculatorTargetsUpdated(Earside earside, IList<FittingCurveType> fittingCurveTypes)
        {
            // Only updates that touch the view's curve type (the current-level target's too)
            // trigger a rebuild of that ear. Other curve-type updates are ignored here.
            if (fittingCurveTypes.Contains(FittingCurveType))
                UpdateTargets(earside);
        }

        /// <summary>
        /// Only the AudDataSet property matters here; other module property changes are ignored.
        /// </summary>
        private void OnHitModuleViewModelPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "AudDataSet")
                UpdateTargets();
        }
        #endregion

        #region Properties
        #region Bindings
        #region Middle sidepanel

        public override int Level
        {
            get { return base.Level; }
            set
            {
                // Equal values return early, so no rebuild or notification happens.
                if (value == Level)
                    return;

                base.Level = value;
                // Only the current ear's current-level curve is moved to the new input level; the
                // other ear's curve is left as it is.
                if (m_currentLevelTarget[Earside.Index()] is TargetCurveViewModel target)
                    target.InputLevel = value;

                OnPropertyChanged("Level");
            }
        }

        /// <summary>
        /// Returns whether or not recd is available.
        /// </summary>
        public bool IsRecdAvailable => GetRecd(Earside)?.HaveRecd ?? false;

        /// <summary>
        /// Gets or sets a value indicating whether or not to use Recd to adjust targets.
        /// </summary>
        public bool UseRecd
        {
            get
            {
                return m_useRecd;
            }
            set
            {
                // The calculator's Recd is only set inside UpdateTargets, so a changed switch has
                // to rebuild both ears to take effect.
                if (SetProperty(value, ref m_useRecd))
                {
                    UpdateTargets();
                }
            }
        }

        /// <summary>
        /// Returns whether or not Reug is available.
        /// </summary>
        public bool IsReugAvailable
        {
            get
            {
                // No Reug data for the current ear counts as not available, and so does an empty
                // point list.
                var reug = GetReug(Earside);
                return reug == null ? false : reug.Points.Any();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not to use Reug to adjust targets.
        /// </summary>
        public bool UseReug
        {
            get
            {
                return m_useReug;
            }
            set
            {
                // As with UseRecd, Reug reaches the calculators only through a rebuild.
                if (SetProperty(value, ref m_useReug))
                {
                    UpdateTargets();
                }
            }
        }

        public IObservableCollection<TargetLevel> TargetLevels
        {
            get { return m_targetLevels; }
            // A value that is not an ObservableCollection<TargetLevel> makes the cast throw
            // InvalidCastException.
            set { SetProperty((ObservableCollection<TargetLevel>)value, ref m_targetLevels); }
        }

        /// <summary>
        /// Gets a list of target views.
        /// </summary>
        public IObservableCollection<ITargetCurveViewModel> Targets
        {
            // Holds both ears' curves in one merged collection; LeftTargets and RightTargets give
            // the single sub-collection for an ear.
            get { return m_targets; }
        }

        /// <summary>
        /// Gets a list of target views.
        /// </summary>
        public IObservableCollection<ITargetCurveViewModel> LeftTargets
        {
            get { return m_targets.GetCollection(Earside.Left.Index()); }
        }

        /// <summary>
        /// Gets a list of target views.
        /// </summary>
        public IObservableCollection<ITargetCurveViewModel> RightTargets
        {
            get { return m_targets.GetCollection(Earside.Right.Index()); }
        }

        #endregion
        #endregion
        #endregion
        #region Methods
        #region Overrides
        public override void Activate(bool loadDefaults = true)
        {
            // A second call while already active does nothing.
            if (IsActive)
                return;

            // The plot layout comes from the settings before the targets are built.
            UseDualPlot = HitFittingSettings.UseDualPlot;

            // Targets must exist before DefaultLevel is read, because it chooses from the current
            // ear's curves.
            UpdateTargets();

            // Only the first activation sets the default level; later ones keep the last level.
            if (!m_wasActivated)
                Level = DefaultLevel.Value;

            base.Activate(loadDefaults);
            CreateSidePanels();

            // Both availability flags depend on per-ear data that may have changed while the view
            // was inactive.
            OnPropertyChanged("IsRecdAvailable");
            OnPropertyChanged("IsReugAvailable");

            m_wasActivated = true;
        }

        public FittingSidePanelViewModel FittingSidePanelViewModel
        {
            get { return m_fittingSidePanelViewModel; }
        }

        protected override void SaveTestResult()
        {
            // Only tests that expose probe-point results are saved; for any other test nothing is
            // written.
            if (HitTest is IHitTestProbePointsResult hitTest)
            {
                var result = hitTest.ResultData;
                Save(new HitProbeCurveData(result));
            }
        }

        public override bool UseDualPlot
        {
            get
            {
                return base.UseDualPlot;
            }
            set
            {
                // An unchanged value returns before Stop, so a running measurement is not ended
                // for nothing.
                if (UseDualPlot == value)
                {
                    return;
                }

                // The measurement is stopped before the layout changes. The new value is then
                // written back to the settings so it is used on the next Activate.
                Stop();
                base.UseDualPlot = value;
                HitFittingSettings.UseDualPlot = UseDualPlot;
            }
        }

        public override bool CommandExecuter(Commands command)
        {
            // While setup is open every command is refused, and false tells the caller it was not
            // handled.
            if (m_hitModuleViewModel.IsShowingSetup)
            {
                return false;
            }

            switch (command)
            {
                // UseDualPlot toggles the layout, while the other two commands set it to single or
                // dual. All three report the command as handled.
                case Commands.UseDualPlot:
                    UseDualPlot = !UseDualPlot;
                    return true;
                case Commands.UseSinglePlot:
                    UseDualPlot = false;
                    return true;
                case Commands.SetDualSidePlot:
                    UseDualPlot = true;
                    return true;
            }

            return false;
        }



        //-----------------------------------------------------------------------------
        //-----------------------------------------------------------------------------
        #region Setup

        protected override ISetup GenerateSetup()
        {
            // The setup edits the same HitFittingSettings that this view model reads its defaults
            // and plot layout from.
            return new HitTestSetupViewModel(m_hitModuleViewModel, HitFittingSettings, TestId.HitFitting);
        }
        #endregion
        #endregion
        #endregion
        #region View Instantiation
        protected override FrameworkElement GenerateView()
        {
            // The view gets this instance, which provides its graphs, targets and side-panel
            // bindings.
            return new FittingTestView(this);
        }
        #endregion
    }
}
