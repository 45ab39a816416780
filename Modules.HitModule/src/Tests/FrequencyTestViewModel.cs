/*
 * Drives the frequency-based hearing-aid tests (gain, SPL, distortion, induction coil, battery
 * current, coupler fitting) in the UI. The constructor picks the hardware test once from the
 * TestId and builds one graph. It then listens to the module, general and measurement settings and
 * pushes their changes into the graph and curves. A run goes through PrepareStart, which sets
 * levels, live curves and smoothing, then Start, which begins the test or its MSC path, then Stop,
 * which ends it and warns on failure states. Results are saved as curve data into the data set.
 * The chosen curve type is shared across instances through a static field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.ElvaNia.Module.ViewModels.Hit;
using Common.ElvaNia.Module.ViewModels.Hit.FrequencyResponse;
using Common.SuiteTools;
using Common.Data.Hit.Common;
using Common.Data.Hit.FrequencyResponse;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.HitModule.Views.Test;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

namespace Modules.HitModule.ViewModels.Tests
{
    /// <summary>
    /// Keeps one graph and two live curves over the same live data: an output curve and an optional
    /// input curve. The input curve is shown only alongside the SPL reference.
    /// </summary>
    class FrequencyTestViewModel : BaseHitTestViewModel, IHitDataViewModel
    {
        #region Constructor

        /// <summary>
        /// Assigned once in the constructor from HitTest. After that it is the test that every
        /// Preset, Start, Stop and Save step talks to. It is null for test ids whose HitTest case
        /// yields nothing.
        /// </summary>
        protected readonly IHitTest m_test;

        protected BaseHitGraphViewModel m_graphViewModel;
        
        /// <summary>
        /// Created by CreateLiveCurveViewModels. It is added to m_liveHitCurves only by
        /// UpdateInputCurve, when the reference is shown on an SPL curve.
        /// </summary>
        private IHitCurveViewModel m_liveInputCurve = null;

        /// <summary>
        /// Creates a new instance of <see cref=" FrequencyTestViewModel"/>.
        /// </summary>
        public FrequencyTestViewModel(HitModuleViewModel hitModuleViewModel, IHitTestViewModel hitTestViewModel, TestId testId)
            : base(hitModuleViewModel, hitTestViewModel, testId)
        {
            // Subscribed before m_test is assigned, so a module change raised during construction
            // reaches handlers that null-check the live curves before using them.
            m_hitModuleViewModel.PropertyChanged += OnHitModuleViewModelPropertyChanged;
            
            // m_test is read-only and set once here, so the test type follows the TestId passed to
            // the base constructor. The Undefined to FrequencyResponse remap below comes after this line, so it does
            // not change which test is fetched.
            m_test = HitTest;

            // Undefined is also the "not given" marker in CreateCurveViewModel, so it is replaced by
            // FrequencyResponse before the graph and curve types are built.
            if (m_testId == TestId.Undefined)
                TestId = TestId.FrequencyResponse;

            // Runs after the TestId remap, so the graph is built for the final test id. It reads
            // the current Earside and MeasurementSettings.MaxFrequency.
            CreateGraphViewModels();

            // Subscribed only after the graph exists, because the MaxFrequency handler walks
            // GraphViewModels, which wraps m_graphViewModel.
            GeneralHitSettings.PropertyChanged += OnGeneralHitSettingsPropertyChanged;
            MeasurementSettings.PropertyChanged += OnMeasurementSettingsPropertyChanged;
        }

        #endregion Constructor
        #region Test

        /// <summary>
        /// Read again on each use, while the constructor subscribes to the instance returned at
        /// construction time.
        /// </summary>
        protected virtual MeasurementSettings MeasurementSettings => m_hitModuleViewModel.MeasurementSettings;

        /// <summary>
        /// Creates graph view model(s).
        /// </summary>
        protected virtual void CreateGraphViewModels()
        {
            m_graphViewModel = CreateGraphViewModel();
        }

        /// <summary>
        /// Craates the graph view model.
        /// </summary>
        protected virtual BaseHitGraphViewModel CreateGraphViewModel(Earside? earside = null)
        {
            // A null earside means the graph follows the view model's current Earside.
            // MaxFrequency is copied now and kept in step later by
            // OnMeasurementSettingsPropertyChanged.
            return new HitGraphViewModel(earside ?? Earside, this, m_hitTestViewModel)
            {
                MaxFrequency = MeasurementSettings.MaxFrequency
            };
        }

        /// <summary>
        /// Gets default curve type.
        /// </summary>
        protected override HitCurveType DefaultCurveType
        {
            // Takes the first entry of m_curveTypes. An empty list gives the enum's default value.
            // InitCurveType calls this only after checking that the list is non-null.
            get { return m_curveTypes.FirstOrDefault(); }
        }

        /// <summary>
        /// Get a value indicating wheather use global curve type.
        /// </summary>
        protected virtual bool UseGlobalCurveType => true;
        
        /// <summary>
        /// Initializes curve type.
        /// </summary>
        protected override void InitCurveType()
        {
            if (m_curveTypes == null)
                m_curveTypes = CreateCurveTypes();

            if (m_curveTypes != null)
            {
                // The shared global type is reused only when this test offers it. For example,
                // with a global Distortion and FullOnGain, which offers only Gain, the test falls back
                // to its first type.
                m_curveType = UseGlobalCurveType && m_curveTypes.Contains(m_globalCurveType) ? m_globalCurveType : DefaultCurveType;
                // The reference curve only makes sense for SPL. With Gain selected it stays hidden
                // even when ShowReferenceCurve is on.
                ShowReference = (m_curveType == HitCurveType.Spl) && GeneralHitSettings.ShowReferenceCurve;
            }
        }

        /// <summary>
        /// Updates data set.
        /// </summary>
        protected override void UpdateDataSet(TestId? testId = null)
        {
            // Refreshed before the base rebuilds the data set, so curve view models created during
            // that rebuild get the current HFA frequencies. With no selected hearing aid this
            // becomes null.
            m_hfaFrequencies = m_hitModuleViewModel.SelectedHearingAid?.HfaFrequencies;
            base.UpdateDataSet(testId);
        }

        /// <summary>
        /// Create a list of curve types for this test.
        /// </summary>
        /// <returns></returns>
        protected virtual IList<HitCurveType> CreateCurveTypes()
        {
            // Each case also sets m_level, the stimulus level in dB used by PresetTest. InductionCoil and
            // BatteryCurrent keep the previous level. Any id not listed returns null, and InitCurveType then
            // leaves the curve type unchanged.
            switch (TestId)
            {
                // Offers the same Spl and Distortion pair as FrequencyResponse. Only the level
                // differs: 70 dB here against 60 dB there.
                case TestId.Undefined:
                    m_level = 70;
                    return new List<HitCurveType> { HitCurveType.Spl, HitCurveType.Distortion };

                case TestId.Ospl90:
                case TestId.ReferenceTestGain:
                    m_level = 90;
                    return new List<HitCurveType> { HitCurveType.Spl, HitCurveType.Distortion };

                case TestId.FullOnGain:
                    m_level = 50;
                    return new List<HitCurveType> { HitCurveType.Gain };

                case TestId.FrequencyResponse:
                    m_level = 60;
                    return new List<HitCurveType> { HitCurveType.Spl, HitCurveType.Distortion };

                case TestId.InductionCoil:
                    return new List<HitCurveType> { HitCurveType.Spl };

                case TestId.BatteryCurrent:
                    return new List<HitCurveType> { HitCurveType.Current };

                case TestId.HitFitting:
                    m_level = 65;
                    return new List<HitCurveType> { HitCurveType.Gain, HitCurveType.Distortion };

                case TestId.HitMPO:
                    m_level = 90;
                    return new List<HitCurveType> { HitCurveType.Spl, HitCurveType.Distortion };
            }

            return null;
        }

        #endregion Test
        #region Curve
        /// <summary>
        /// Creates live curve data.
        /// </summary>
        protected override IHitCurveData CreateLiveCurveData()
        {
            // Probe data sends CreateCurveViewModel down its FrequencyCurveViewModel branch for
            // both live curves.
            return new HitProbeCurveData();
        }

        /// <summary>
        /// Create live curve view models.
        /// </summary>
        /// <param name="liveDataCurve">Live data curve.</param>
        protected override void CreateLiveCurveViewModels(IHitCurveData liveDataCurve)
        {
            base.CreateLiveCurveViewModels(liveDataCurve);

            // The input curve is a second view model over the same live data, drawn as Input type.
            // Passing Undefined for both makes the overload fall back to the current earside and test id.
            m_liveInputCurve = CreateCurveViewModel(liveDataCurve, HitCurveType.Input, Earside.Undefined, TestId.Undefined);
        }

        /// <summary>
        /// Create a new <see cref="IHitCurveViewModel"/> instance.
        /// </summary>
        /// <param name="earside">Earside.</param>
        /// <param name="dataCurve"><see cref="IHitCurveData"/>.</param>
        /// <returns></returns>
        protected override IHitCurveViewModel CreateCurveViewModel(Earside earside, IHitCurveData dataCurve)
        {
            // Keeps the current curve type and test id. An Undefined earside is replaced there by
            // the current Earside.
            return CreateCurveViewModel(dataCurve, CurveType, earside, TestId.Undefined);
        }

        #endregion Curve

        #region Test
        /// <summary>
        /// Undefined for the curve type, the earside and the test id are "not given"
        /// markers, each replaced by the current value of this view model.
        /// </summary>
        protected IHitCurveViewModel CreateCurveViewModel(IHitCurveData curveData, HitCurveType curveType = HitCurveType.Undefined, Earside earside = Earside.Undefined, TestId testId = TestId.Undefined)
        {
            // Example: with TestId HitMPO, passing (data, Input, Undefined, Undefined) keeps Input
            // and fills in the current earside and HitMPO.
            if (curveType == HitCurveType.Undefined)
                curveType = CurveType;

            if (earside == Earside.Undefined)
                earside = Earside;

            if (testId == TestId.Undefined)
                testId = TestId;

            // This type is checked first because Save accepts it as a HitProbeCurveData. If the
            // checks were swapped it would go down the generic probe branch.
            if (curveData is FrequencyResponseCurveData)
                return new FrequencyResponseCurveViewModel((FrequencyResponseCurveData)curveData, curveType, earside, GeneralHitSettings.Interpolate, GeneralHitSettings.SmoothIndex) { HfaFrequencies = m_hfaFrequencies };

            if (curveData is HitProbeCurveData)
                return new FrequencyCurveViewModel((HitProbeCurveData)curveData, testId, curveType, earside, GeneralHitSettings.Interpolate, GeneralHitSettings.SmoothIndex) { HfaFrequencies = m_hfaFrequencies };

            // Any other curve data type gets no view model.
            return null;
        }

        protected T GetTest<T>() where T : IHitTest
        {
            // A test that is not a T makes the cast throw InvalidCastException.
            return (T)HitTest;
        }

        /// <summary>
        /// Gets or sets current earside.
        /// </summary>
        public override Earside Earside
        {
            get { return base.Earside; }
            set
            {
                // Returns early so the base setter and its notifications run only on an actual
                // change.
                if (value == Earside)
                    return;

                base.Earside = value;
            }
        }

        /// <summary>
        /// Gets <see cref="IHitTest"/>.
        /// </summary>
        public override IHitTest HitTest
        {
            get
            {
                // Once the constructor has run, m_test is returned whenever it is set. The switch
                // below is reached from the base constructor and whenever the lookup yielded null.
                // EquivalentInputNoise, HarmonicDistortion, InputOutput, AttackRelease and HearingAidInfo give a null test.
                if (m_test != null)
                    return m_test;

                IHitTest test = null;
                switch (TestId)
                {
                    case TestId.Undefined:
                        test = HitControl.GetTest<IBasicFrequencyTest>();
                        break;

                    case TestId.Ospl90:
                    case TestId.ReferenceTestGain:
                        test = HitControl.GetTest<IOspl90Test>();
                        break;

                    case TestId.FullOnGain:
                        test = HitControl.GetTest<IFullOnGainTest>();
                        break;
                        
                    case TestId.FrequencyResponse:
                        test = HitControl.GetTest<IFrequencyResponseTest>();
                        break;
                        
                    case TestId.InductionCoil:
                        test = HitControl.GetTest<IInductionCoilTest>();
                        break;

                    case TestId.BatteryCurrent:
                        test = HitControl.GetTest<IBatteryCurrentTest>();
                        break;

                    case TestId.HitFitting:
                    case TestId.HitMPO:
                        test = HitControl.GetTest<ICouplerFittingTest>();
                        break;

                    case TestId.EquivalentInputNoise:
                        break;

                    case TestId.HarmonicDistortion:
                        break;

                    case TestId.InputOutput:
                        break;

                    case TestId.AttackRelease:
                        break;

                    case TestId.HearingAidInfo:
                        break;
                }

                return test;
            }
        }

        /// <summary>
        /// Gets available curve types.
        /// </summary>
        public IList<HitCurveType> CurveTypes => m_curveTypes;

        /// <summary>
        /// Gets or sets curve type.
        /// </summary>
        public HitCurveType CurveType
        {
            get { return m_curveType; }
            set
            {
                // The early return matters because every assignment below fans out to all curves
                // and raises notifications.
                if (value == m_curveType)
                    return;

                m_curveType = value;
                // Writes the static field, so the next test that uses the global type starts on
                // this choice if it offers it.
                if (UseGlobalCurveType)
                    m_globalCurveType = value;

                // Each visible curve must be a HitCurveViewModel, or the cast throws.
                foreach (var curveViewModel in m_visibleHitCurves)
                    ((HitCurveViewModel)curveViewModel).CurveType = m_curveType;

                if (m_liveOutputCurve != null)
                    ((HitCurveViewModel)m_liveOutputCurve).CurveType = m_curveType;
                
                // Runs while m_showReference still holds its old value. Example: going from
                // Distortion to Spl with ShowReferenceCurve on, this call first removes the input
                // curve. The ShowReference assignment below then flips to true and, if running,
                // adds the curve back.
                UpdateInputCurve();

                ShowReference = (m_curveType == HitCurveType.Spl) && GeneralHitSettings.ShowReferenceCurve;

                // Hook for derived tests, called after all curves carry the new type and before
                // the change notification.
                OnCurveTypeUpdated();

                OnPropertyChanged(nameof(CurveType));
            }
        }

        /// <summary>
        /// Called after the curve type has been updated.
        /// </summary>
        protected virtual void OnCurveTypeUpdated()
        {
        }

        /// <summary>
        /// Switches current curve type to next available option.
        /// </summary>
        public override void ToggleCurveType()
        {
            // A missing list or a single type, as with FullOnGain's Gain only, leaves the curve
            // type unchanged.
            if (CurveTypes == null || CurveTypes.Count <= 1)
                return;

            var curveIndex = CurveTypes.IndexOf(CurveType);
            // Wraps around. With {Spl, Distortion}, Spl goes to Distortion and Distortion goes
            // back to Spl. A current type not in the list starts again at the first entry.
            if (curveIndex == -1 || curveIndex == CurveTypes.Count - 1)
                curveIndex = 0;
            else
                curveIndex++;

            CurveType = CurveTypes[curveIndex];
        }

        protected bool ShowReference
        {
            get
            {
                return m_showReference;
            }
            set
            {
                // The input curve is reworked only when the value changes while a test runs.
                // Otherwise PrepareStart adds it at the next start.
                if (SetProperty(value, ref m_showReference) && IsRunning)
                    UpdateInputCurve();
            }
        }

        protected override void OnLevelChanged(int level)
        {
            base.OnLevelChanged(level);
        }

        protected override void OnFrequencyChanged(int frequency)
        {
            // The base call runs first so that m_frequency already holds the new value before it
            // is forwarded to a test that accepts a frequency.
            base.OnFrequencyChanged(frequency);
            var frequencyTest = m_test as IHitTestFrequency;
            if (frequencyTest != null)
                frequencyTest.Frequency = m_frequency;
        }

        protected override void OnSignalTypeChanged(HitSignalType signalType)
        {
            base.OnSignalTypeChanged(signalType);
        }
        #endregion Test
        #region Events
        private void OnMeasurementSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(MeasurementSettings.MaxFrequency):
                    // GraphViewModels builds a fresh one-element list, so this reaches
                    // m_graphViewModel. Only frequency graphs take the new limit.
                    foreach (var graphViewModel in GraphViewModels)
                    {
                        if (graphViewModel is IHitFrequencyGraphViewModel)
                            ((IHitFrequencyGraphViewModel)graphViewModel).MaxFrequency = MeasurementSettings.MaxFrequency;
                    }
                    break;
            }
        }
        
        private void OnGeneralHitSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(GeneralHitSettings.SmoothIndex):
                    // Both stored and live curves follow the smoothing setting. Each must be a
                    // HitCurveViewModel for the cast.
                    foreach (var hitCurve in m_visibleHitCurves)
                        ((HitCurveViewModel)hitCurve).SmoothIndex = GeneralHitSettings.SmoothIndex;

                    foreach (var hitCurve in m_liveHitCurves)
                        ((HitCurveViewModel)hitCurve).SmoothIndex = GeneralHitSettings.SmoothIndex;
                    break;

                case nameof(GeneralHitSettings.Interpolate):
                    foreach (var hitCurve in m_visibleHitCurves)
                        ((HitCurveViewModel)hitCurve).Interpolation = GeneralHitSettings.Interpolate;

                    foreach (var hitCurve in m_liveHitCurves)
                        ((HitCurveViewModel)hitCurve).Interpolation = GeneralHitSettings.Interpolate;
                    break;

                case nameof(GeneralHitSettings.ShowReferenceCurve):
                    // Same rule as InitCurveType: the reference shows only for SPL with the
                    // setting on.
                    ShowReference = (m_curveType == HitCurveType.Spl) && GeneralHitSettings.ShowReferenceCurve;
                    break;

                case nameof(GeneralHitSettings.ShowFullToneCurve):
                    // Only turning the option on acts here, by dropping bar mode. Turning it off
                    // leaves the curve as is until PrepareStart sets IsFrequencyBar again.
                    if (GeneralHitSettings.ShowFullToneCurve && m_liveOutputCurve != null)
                        m_liveOutputCurve.IsFrequencyBar = false;
                    break;

            }
        }

        private void OnHitModuleViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(HitModuleViewModel.LeftSession):
                case nameof(HitModuleViewModel.RightSession):
                    // A new session means new stored results, so the data set is rebuilt for the
                    // current test.
                    UpdateDataSet();
                    break;

                case nameof(HitModuleViewModel.Earside):
                    if (m_liveOutputCurve != null)
                        m_liveOutputCurve.Earside = m_hitModuleViewModel.Earside;

                    if (m_liveInputCurve != null)
                        m_liveInputCurve.Earside = m_hitModuleViewModel.Earside;

                    // The single-graph list built by this class satisfies this. A list with more
                    // graphs leaves each graph's earside as it was.
                    if(GraphViewModels.Count == 1)
                        GraphViewModel.Earside = m_hitModuleViewModel.Earside;

                    // Earside is read from the base property, so listeners are told to re-read it
                    // after the module's earside changed.
                    OnPropertyChanged(nameof(Earside));
                    break;

                case nameof(HitModuleViewModel.SelectedHearingAid):
                    // Only curves created from now on get the new list, since HfaFrequencies is
                    // copied when a curve view model is built.
                    m_hfaFrequencies = m_hitModuleViewModel.SelectedHearingAid?.HfaFrequencies;
                    break;
            }
        }

        private void UpdateInputCurve()
        {
            if (m_liveInputCurve == null)
                return;

            if (m_showReference && (m_curveType == HitCurveType.Spl))
            {
                // Takes the output curve's color scaled by 1.5f. This dereferences
                // m_liveOutputCurve, so it relies on the output curve existing whenever the input
                // curve is shown.
                m_liveInputCurve.Color = m_liveOutputCurve.Color * 1.5f;
                // The Contains check keeps repeated calls, such as from both CurveType and
                // ShowReference, from adding the curve twice.
                if (!m_liveHitCurves.Contains(m_liveInputCurve))
                    m_liveHitCurves.Add(m_liveInputCurve);
            }
            else
            {
                m_liveHitCurves.Remove(m_liveInputCurve);
            }
        }

        #endregion Events

        #region Properties

        /// <summary>
        /// A new list is built on each call, so adding to or removing from it does not change the
        /// graph this view model holds.
        /// </summary>
        public override IList<IHitGraphViewModel> GraphViewModels => new List<IHitGraphViewModel> { m_graphViewModel };
        
        #endregion Properties
        #region Prepare & Import & Export
        /// <summary>
        /// Presets test before it starts.
        /// </summary>
        protected virtual void PresetTest()
        {
            // Each setting is pushed only to tests that implement the matching interface. For
            // example, a BatteryCurrent test that takes no level is left alone.
            if (m_test is IHitTestPrecalibrator)
                ((IHitTestPrecalibrator)m_test).Precalibrator.IsActive = m_hitTestViewModel.UsePrecalibration;

            if (m_test is IHitTestLevel)
                ((IHitTestLevel)m_test).Level = m_level;

            if (m_test is IHitTestFrequency)
                ((IHitTestFrequency)m_test).Frequency = m_frequency;
        }

        /// <summary>
        /// Presets test before it starts when batch test is running.
        /// </summary>
        protected virtual void PresetBatchTest()
        {
            // Test ids not listed keep the level from CreateCurveTypes. For example, HitMPO stays
            // at 90 dB in a batch.
            switch (TestId)
            {
                case TestId.Ospl90:
                    m_level = 90;
                    break;
                case TestId.FullOnGain:
                    m_level = 50;
                    break;
                case TestId.ReferenceTestGain:
                    break;
                case TestId.FrequencyResponse:
                    // In a batch, FrequencyResponse uses the configured auto-test level, and ReferenceTestGain keeps its
                    // earlier level.
                    m_level = HitTestSettings.AutoTestLevel;
                    break;
            }
        }

        protected override bool PrepareStart(bool autoStop)
        {
            // Calling again in the mode that is already running is refused. A running test may be
            // re-prepared only to switch between auto-stop and manual.
            if (IsRunning && autoStop == IsAutoStop)
                return false;

            if (!base.PrepareStart(autoStop))
                return false;

            // Batch levels are set before the level is copied into the live conditions and into
            // the test.
            if(m_hitTestViewModel.IsBatchRunning)
                PresetBatchTest();

            // Writes to the live data's conditions, guarded by the output curve that was built
            // over that data.
            if (m_liveOutputCurve != null)
                m_liveCurveData.Conditions.Level = m_level;

            // Curve setup and test presets happen only on a fresh start, not when a running test
            // switches mode.
            if (!IsRunning)
            {
                if(m_hitTestViewModel.IsBatchRunning && TestId == TestId.InductionCoil /*IC*/)
                {
                    //switch Telecoil in batch test.
                    var result = SuiteProps.MessageBox(Resources.Hit_SwicthHearingAidToTelecoil, EnumLocalizationConverter.Convert(TestId.InductionCoil, null), MessageBoxButton.OKCancel);
                    // Cancelling the telecoil prompt aborts the start before any curve or test is
                    // touched.
                    if (result != MessageBoxResult.OK)
                        return false;
                }

                if (m_liveInputCurve != null)
                    m_liveInputCurve.Color = null;

                if (m_liveOutputCurve != null)
                {
                    m_liveOutputCurve.Color = null;
                    // The output curve is added without a Contains check. Stop clears
                    // m_liveHitCurves, so each fresh start adds it once.
                    m_liveHitCurves.Add(m_liveOutputCurve);
                }

                UpdateInputCurve();

                // Runs last in this block, after batch levels are final, so the test receives the
                // level used for this run.
                PresetTest();
            }

            if (m_liveOutputCurve != null)
            {
                // A manual tone run shows raw points: smoothing 0, UpwardsAveraged interpolation
                // and, by default, a frequency bar. Example: with ShowFullToneCurve off and no
                // keys held, IsFrequencyBar is true. Holding Ctrl+Shift+T or turning the setting
                // on draws the full curve.
                if (!autoStop && m_hitTestViewModel.HitSignalType == HitSignalType.Tone)
                {
                    m_liveOutputCurve.SmoothIndex = m_liveInputCurve.SmoothIndex = 0;
                    m_liveOutputCurve.Interpolation = InterpolationMethod.UpwardsAveraged;
                    m_liveOutputCurve.IsFrequencyBar = !GeneralHitSettings.ShowFullToneCurve &&
                        !(KeyboardHelper.IsCtrlShiftDown && KeyboardHelper.IsKeyDown(Key.T));
                }
                else
                {
                    // Swept or auto-stop runs use the user's smoothing and interpolation and never
                    // a frequency bar.
                    m_liveOutputCurve.SmoothIndex = m_liveInputCurve.SmoothIndex = GeneralHitSettings.SmoothIndex;
                    m_liveOutputCurve.Interpolation = GeneralHitSettings.Interpolate;
                    m_liveOutputCurve.IsFrequencyBar = false;
                }
            }

            return true;
        }

        /// <summary>
        /// Start the test.
        /// </summary>
        public override bool Start(bool autoStop)
        {
            if (!base.Start(autoStop))
                return false;

            // Manual mode with an MSC-capable test starts only the MSC path, and m_test.Start is
            // not called. Tone-frequency editing is enabled for tone signals, or for frequency
            // tests that have no signal type.
            if (!autoStop && m_test is IHitTestMsc)
            {
                ((IHitTestMsc)m_test).StartMsc();

                var signalTest = m_test as IHitTestSignal;
                if ((signalTest != null && signalTest.SignalType == HitSignalType.Tone) ||
                    (!(m_test is IHitTestSignal) && (m_test is IHitTestFrequency)))
                    foreach (var graphViewModel in GraphViewModels)
                        if (graphViewModel is IHitFrequencyGraphViewModel)
                            ((IHitFrequencyGraphViewModel)graphViewModel).IsToneFrequencyEnabled = true;
            }
            else
            {
                // Tone-frequency editing is turned off for a regular run, since the test is
                // started with its own frequency sweep.
                foreach (var graphViewModel in GraphViewModels)
                    if (graphViewModel is IHitFrequencyGraphViewModel)
                        ((IHitFrequencyGraphViewModel)graphViewModel).IsToneFrequencyEnabled = false;

                m_test.Start();
            }

            return true;
        }

        public override void Stop()
        {
            // Stopping an idle test does nothing, so the warnings below cannot repeat.
            if (!IsRunning)
                return;
                
            // The hardware test is stopped before the base stop, so the TestState read below
            // reflects the ended run.
            m_test.Stop();

            base.Stop();

            // Clearing removes both live curves from display, and the input curve's own points are
            // cleared too. The next PrepareStart adds them back.
            m_liveHitCurves?.Clear();
            m_liveInputCurve?.Clear();
            // Set on the held graph directly, without the IHitFrequencyGraphViewModel check that
            // Start uses.
            m_graphViewModel.IsToneFrequencyEnabled = false;

            switch (TestState)
            {
                case HitTestState.CannotReachLevel:
                    SuiteProps.WarningMessageBox(Resources.CannotReachLevel);
                    break;
                case HitTestState.TooMuchNoise:
                    SuiteProps.WarningMessageBox(Resources.TooMuchNoise);
                    break;
            }
        }
        /// <summary>
        /// Sets measurement conditions.
        /// </summary>
        protected override void SetDataConditions(HitDataConditions conditions)
        {
            base.SetDataConditions(conditions);
            // Induction coil results store no level. For example, a FullOnGain result records
            // Level 50, while an InductionCoil result records null.
            conditions.Level = TestId != TestId.InductionCoil ? (double?)Level : null;
        }

        /// <summary>
        /// Saves measurement data.
        /// </summary>
        protected override void SaveTestResult()
        {
            // Tests matching neither interface save nothing. A frequency response keeps its
            // measured frequency range next to the points.
            if (HitTest is IFrequencyResponseTest)
            {
                int? minFrequency, maxFrequency;
                var result = ((IFrequencyResponseTest)HitTest).GetResult(out minFrequency, out maxFrequency);
                Save(new FrequencyResponseCurveData { Points = result, MinFrequency = minFrequency, MaxFrequency = maxFrequency } );
            }
            else if (HitTest is IHitTestProbePointsResult)
            {
                var result = ((IHitTestProbePointsResult)HitTest).ResultData;
                Save(new HitProbeCurveData(result));
            }
        }

        protected bool Save(HitProbeCurveData curveData)
        {
            // Conditions are filled from the current level, earside and test before the signal
            // type is added.
            SetDataConditions(curveData.Conditions);

            if (m_test is IHitTestSignal)
                curveData.Conditions.SignalType = ((IHitTestSignal)m_test).SignalType;

            // The data set is created on first save, so the first result of a session does not
            // need one beforehand.
            if (DataSet == null)
                CreateDataSet();

            DataSet.Add(curveData);
            // Returns true on every path shown here.
            return true;
        }

        #endregion Prepare & Import & Export

        public override bool IsRunning
        {
            get
            {
                return base.IsRunning;
            }
            set
            {
                if (base.IsRunning == value)
                    return;

                base.IsRunning = value;

                // Stored curves are faded while a test runs and restored when it stops. The early
                // return above keeps this from repeating on redundant sets.
                foreach (var visibleCurve in m_visibleHitCurves)
                    visibleCurve.IsFaded = base.IsRunning;
            }
        }

        /// <summary>
        /// Activates the test.
        /// </summary>
        public override void Activate(bool loadDefaults)
        {
            base.Activate(loadDefaults);

            // Goes through the CurveType setter so that curves, the global type and the reference
            // visibility are updated on each activation. The setter does nothing when the type is
            // unchanged.
            CurveType = UseGlobalCurveType && m_curveTypes.Contains(m_globalCurveType) ? m_globalCurveType : DefaultCurveType;

            // Refreshed after base activation, so curves built from now on carry the selected
            // hearing aid's HFA frequencies.
            m_hfaFrequencies = m_hitModuleViewModel.SelectedHearingAid?.HfaFrequencies;
        }

        /// <summary>
        /// Deactivates the test.
        /// </summary>
        public override void Deactivate(bool resetTest)
        {
            // Guards against a second deactivation reaching the base when the test is already
            // inactive.
            if (!IsActive)
                return;

            base.Deactivate(resetTest);
        }

        protected override FrameworkElement GenerateView()
        {
            return new FrequencyResponseView(this);
        }

        /// <summary>
        /// Static, so it is shared by every instance and derived test. It starts at Spl and is
        /// changed by the CurveType setter when UseGlobalCurveType is true.
        /// </summary>
        protected static HitCurveType m_globalCurveType = HitCurveType.Spl;

        protected bool m_showReference = false;
        protected HitCurveType m_curveType;
        protected IList<HitCurveType> m_curveTypes;
        /// <summary>
        /// Starts empty but may become null when a lookup finds no selected hearing aid. It is
        /// copied into curve view models at creation.
        /// </summary>
        protected IObservableCollection<int> m_hfaFrequencies = new ObservableCollection<int>();
    }
}
