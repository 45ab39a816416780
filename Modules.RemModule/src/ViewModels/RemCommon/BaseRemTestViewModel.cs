/*
 * Backs a measurement screen for one real-ear test. The first Activate builds a left and a right
 * graph and a legend for each ear. It keeps the shown curves in a merging collection of four
 * slots: permanent and temporary curves for each ear. Separate lists hold live, audiogram, KEMAR
 * and MPO overlay curves. Changes to settings, the parent's sessions, the level regulator and the
 * overlay switches are pushed into those curves and graphs. Both the visible and the live curve
 * lists share one color pool. Subclasses fill the slots through CreateVisibleCurves and
 * UpdateVisibleCurves(earside), and supply the live curves and curve deletion through the empty
 * virtual hooks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Config.TestSettings.Rem.Fitting.Enum;
using Common.Data.Aud.Audiometry;
using Common.Data.Common;
using Common.Data.Helpers.Calc;
using Common.Data.Rem.Common;
using Common.Icons;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Targets;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.ViewModels.Common;
using Modules.BaseModule.ViewModels.RemHit;
using Modules.RemModule.ViewModels.Mpo;
using ITransducer = Common.Interfaces.Core.Aud.ITransducer;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// Abstract base for real-ear tests. Derived tests decide which curves exist, while this class
    /// handles colors, overlays, curve type, HL mode, coupler availability and the save-on-stop
    /// flow.
    /// </summary>
    public abstract class BaseRemTestViewModel : BaseRemCoreTestViewModel, IRemDataViewModel
    {
        #region Constants

        /// <summary>
        /// Graph StartY in SPL mode for curve types that are not gain-like. IsHlMode picks between
        /// this value, DefaultLevelStartGain and -10.
        /// </summary>
        public const int DefaultLevelStartSpl = 20;
        /// <summary>
        /// Graph StartY in SPL mode when CurveType.IsGain() is true.
        /// </summary>
        public const int DefaultLevelStartGain = -20;
        protected const int DefaultLevelRange = 120;

        #endregion

        #region Fields

        /// <summary>
        /// Parent view model. Sessions, target calculators, settings, the RECD check and the
        /// UseCoupler value are all read from it.
        /// </summary>
        protected readonly BaseRemViewModel m_remViewModel;

        /// <summary>
        /// Set by the first Construct call, so later Activate calls don't build the graphs and
        /// legends again.
        /// </summary>
        protected bool m_isConstructed;
        protected bool m_isHlMode;

        protected bool m_requireReur;
        /// <summary>
        /// Indexed by (int)Earside.Left and (int)Earside.Right. Both entries stay null until
        /// Construct runs, which is why the settings handlers check for null.
        /// </summary>
        protected readonly BaseRemGraphViewModel[] m_remGraphViewModel = new BaseRemGraphViewModel[2];

        /// <summary>
        /// Raised whenever TestId is set to a different value, for derived tests to act on.
        /// </summary>
        protected bool m_dataNeedsUpdate;

        /// <summary>
        /// Hands out curve colors and tracks which curve and which source collection holds each
        /// one. OnAllVisibleCurvesCollectionChanged uses it for both the visible and the live
        /// curves.
        /// </summary>
        protected readonly ColorPool m_colorPool = new ColorPool(1);

        protected RemCurveData[] m_reurCurve = new RemCurveData[2];

        /// <summary>
        /// Merges four slot collections. ClearVisibleCurves treats slots 0 and 1 as the left and
        /// right permanent curves, and slots 2 and 3 as the temporary ones (ear index + 2).
        /// </summary>
        protected MergingObservableCollection<IRemCurveViewModel> m_visibleRemCurves = new MergingObservableCollection<IRemCurveViewModel>(thread: false);
        /// <summary>
        /// Curves drawn while a measurement runs. ClearLiveCurves disposes and removes them when
        /// the test stops.
        /// </summary>
        protected readonly IObservableCollection<IRemCurveViewModel> m_liveRemCurves = new AsyncObservableCollection<IRemCurveViewModel>();
        /// <summary>
        /// Threshold and UCL overlay curves for either ear, rebuilt by UpdateAudiometryCurves.
        /// </summary>
        protected readonly IObservableCollection<AudiogramCurveViewModel> m_audiogramCurves = new ObservableCollection<AudiogramCurveViewModel>();
        /// <summary>
        /// Holds m_kemarCurve when the KEMAR overlay applies; otherwise it is empty.
        /// </summary>
        protected readonly IObservableCollection<ITargetCurveViewModel> m_kemarCurves = new ObservableCollection<ITargetCurveViewModel>();
        protected KemarCurveViewModel m_kemarCurve;
        protected bool m_canUseCoupler;
        /// <summary>
        /// MPO overlay curves taken from the ClosedEarMpo data sets. They are merged into the
        /// legends next to the visible curves.
        /// </summary>
        protected readonly IObservableCollection<IRemCurveViewModel> m_mpoCurves = new ObservableCollection<IRemCurveViewModel>();

        /// <summary>
        /// Starts as a fresh settings object, so CurveType can be read and written before
        /// TestSettings is assigned.
        /// </summary>
        protected RemTestSettings m_testSettings = new RemTestSettings();

        /// <summary>
        /// One legend list per ear, filled by CreateLegendViewModels and indexed like
        /// m_remGraphViewModel.
        /// </summary>
        protected readonly ConverterObservableCollection<IRemCurveViewModel, RemLegendViewModel>[] m_remLegendViewModels = new ConverterObservableCollection<IRemCurveViewModel, RemLegendViewModel>[2];

        #endregion

        #region Constructors

        public BaseRemTestViewModel(BaseRemViewModel remViewModel, TestId testId)
            : base(remViewModel, testId)
        {
            m_remViewModel = remViewModel;

            // This goes through the TestSettings getter, so it sets the curve type on whatever
            // object that property returns at this point.
            TestSettings.CurveType = RemCurveType.SplCanal;

            // When the selected client changes, OnDatabasePropertyChanged clears the open-fit
            // control.
            m_moduleController.Database.PropertyChanged += OnDatabasePropertyChanged;

            // Creates the four empty slots up front, so slot indexes 0 to 3 exist before any
            // GetCollection or SetCollection call.
            m_visibleRemCurves.Collections = new List<IObservableCollection<IRemCurveViewModel>> { null, null, null, null };
            // Visible and live curves report to the same handler, so both draw colors from the
            // same pool.
            m_visibleRemCurves.CollectionChanged += OnAllVisibleCurvesCollectionChanged;
            m_liveRemCurves.CollectionChanged += OnAllVisibleCurvesCollectionChanged;

            RemSettings = m_moduleController.SettingsManager.GetSetting<RemSettings>();

            FittingSettings = m_moduleController.SettingsManager.GetSetting<FittingSettings>();
            // The fitting settings are bound to the currently selected client only when no client
            // is set yet. An existing binding is kept.
            if (FittingSettings.GetClient() == null)
            {
                FittingSettings.SetClient(m_moduleController.Database.SelectedClient);
            }
            // Keeps the KEMAR curve's age in months in step with the client's fitting age.
            FittingSettings.FittingClientSettings.PropertyChanged += OnFittingClientSettingsPropertyChanged;

            // Only the two KEMAR match tests get a KEMAR curve up front, with its age in months
            // taken from the fitting client settings. UpdateKemarVisibility can create one later
            // for those same tests.
            if (testId == TestId.OpenEarKemarMatch || testId == TestId.ClosedEarKemarMatch)
            {
                m_kemarCurve = new KemarCurveViewModel
                {
                    Months = FittingSettings.FittingClientSettings.FittingAge.ToMonths()
                };
                m_kemarCurves.Add(m_kemarCurve);
            }

            // The same toggle also runs from the backslash key through CommandExecuter.
            ToggleCurveTypeCommand = new ManualCommand(ToggleCurveType);

            // Accepts either a curve view model or a legend item that wraps one, so a graph and a
            // legend can both use this command. Any other parameter does nothing.
            DeleteCurveCommand = new GenericManualCommand<object>(o =>
            {
                if (o is IRemCurveViewModel viewModel)
                {
                    DeleteCurve(viewModel);
                }
                else if (o is LegendItemViewModel legend
                    && legend.CurveViewModel is IRemCurveViewModel remCurve)
                {
                    DeleteCurve(remCurve);
                }
            }, null);

            // Smoothing, interpolation and reference-curve changes are pushed to existing curves
            // by OnGeneralRemSettingsPropertyChanged.
            GeneralRemSettings.PropertyChanged += OnGeneralRemSettingsPropertyChanged;
            // Only MaxFrequency is handled; it is copied to both graphs.
            MeasurementSettings.PropertyChanged += OnMeasurementSettingsPropertyChanged;

            // Adds a toolbar action that opens the data table dialog.
            Actions.Add(new BaseAction(null, new ManualCommand(ShowDataTable), new TableIcon(), null, null));
        }

        #endregion

        #region Methods

        #region Construct

        protected virtual void Construct()
        {
            // Activate calls this every time, so the flag turns the repeat calls into no-ops.
            if (m_isConstructed)
            {
                return;
            }

            m_isConstructed = true;

            // The graphs come before UpdateCurveType so that it can push the current curve type
            // into them. The legends come before the curves so they observe the merged curve lists
            // from the start.
            CreateGraphViewModels();
            CreateLegendViewModels();

            UpdateCurveType();
        }

        #endregion Construct

        #region Props

        public BaseRemTestViewModel RemTestViewModel => this;
        public BaseRemViewModel RemViewModel => m_remViewModel;
        public override ISignalsViewModel SignalsViewModel => RemSignalsViewModel;
        public virtual RemSignalsViewModel RemSignalsViewModel => m_remViewModel.RemSignalsViewModel;

        #endregion Props

        #region CreateGraphViewModels

        #region Graph

        /// <summary>
        /// Raises change notifications for both graph properties, because bindings read them as
        /// null before this runs.
        /// </summary>
        protected virtual void CreateGraphViewModels()
        {
            m_remGraphViewModel[(int)Earside.Left] = CreateRemGraphViewModel(Earside.Left);
            m_remGraphViewModel[(int)Earside.Right] = CreateRemGraphViewModel(Earside.Right);

            OnPropertyChanged(nameof(RemGraphViewModelLeft));
            OnPropertyChanged(nameof(RemGraphViewModelRight));
        }

        /// <summary>
        /// Default graph for one ear, configured with the current curve type and maximum frequency.
        /// Derived tests can return a different graph type.
        /// </summary>
        protected virtual BaseRemGraphViewModel CreateRemGraphViewModel(Earside earside)
        {
            var graphViewModel = new RemGraphViewModel(earside, this, EarsideController, null, m_remViewModel.RemSettings, m_remViewModel.AudSettings)
            {
                CurveTypeUnits = TestSettings.CurveType,
                MaxFrequency = MeasurementSettings.MaxFrequency
            };

            return graphViewModel;
        }

        #endregion Graph

        #region Legend

        /// <summary>
        /// Each legend merges VisibleRemCurves with MpoCurves, keeps the curves whose ear index
        /// equals the loop index, and wraps each one in a RemLegendViewModel. MPO curves therefore
        /// appear in the legend of their own ear.
        /// </summary>
        protected override void CreateLegendViewModels()
        {
            for (int i = 0; i < 2; i++)
            {
                int index = i; //Create a local variable for closure
                m_remLegendViewModels[i] = new ConverterObservableCollection<IRemCurveViewModel, RemLegendViewModel>(
                    new FilteredObservableCollection<IRemCurveViewModel>(new MergingObservableCollection<IRemCurveViewModel>(VisibleRemCurves, MpoCurves, false), n => n.Earside.Index() == index)
                    , curve => CreateLegendViewModel(curve));
            }
        }

        protected virtual RemLegendViewModel CreateLegendViewModel(IRemCurveViewModel curve)
        {
            // Each legend item gets DeleteCurveCommand, so a curve can be deleted from its legend
            // entry.
            return new RemLegendViewModel(curve, DeleteCurveCommand);
        }
        #endregion Legend

        #endregion CreateGraphViewModels

        #region Settings

        private void OnFittingClientSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only a fitting-age change matters here. An existing KEMAR curve gets the new age in
            // months; no curve is created here.
            if (args.PropertyName == nameof(FittingClientSettings.FittingAge))
            {
                if (m_kemarCurve != null)
                {
                    m_kemarCurve.Months = FittingSettings.FittingClientSettings.FittingAge.ToMonths();
                }
            }
        }

        protected virtual void ToggleCurveType()
        {
            // Steps to the next curve type and wraps around. With types [A, B, C] and C current:
            // IndexOf gives 2, plus 1 is 3, which is not below Count, so index 0 picks A. A
            // current type missing from the list gives -1 + 1 = 0, the first entry.
            if (RemCurveTypes != null)
            {
                int index = RemCurveTypes.IndexOf(CurveType) + 1;
                if (index >= RemCurveTypes.Count)
                {
                    index = 0;
                }

                CurveType = RemCurveTypes[index];
            }
        }

        protected InterpolationMethod InterpolationMethod
        {
            get
            {
                // With curve interpolation switched off, the result is Cubic. The configured
                // method is used only when interpolation is on.
                if (GeneralRemSettings.InterpolateCurves == false)
                {
                    return InterpolationMethod.Cubic;
                }

                return GeneralRemSettings.InterpolationMethod;
            }
        }

        private void OnGeneralRemSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Pushes smoothing or interpolation changes into every existing visible and live
            // curve, so curves already on screen follow the setting. The loops cast each item to
            // RemCurveViewModel.
            switch (args.PropertyName)
            {
                case nameof(GeneralRemSettings.SmoothIndex):
                    foreach (RemCurveViewModel curve in VisibleRemCurves)
                    {
                        curve.SmoothIndex = GeneralRemSettings.SmoothIndex;
                    }

                    foreach (RemCurveViewModel curve in LiveRemCurves)
                    {
                        curve.SmoothIndex = GeneralRemSettings.SmoothIndex;
                    }

                    break;

                case nameof(GeneralRemSettings.InterpolateCurves):
                case nameof(GeneralRemSettings.InterpolationMethod):
                    foreach (RemCurveViewModel curve in VisibleRemCurves)
                    {
                        curve.Interpolation = InterpolationMethod;
                    }

                    foreach (RemCurveViewModel curve in LiveRemCurves)
                    {
                        curve.Interpolation = InterpolationMethod;
                    }

                    break;

                // The reference curve setting only matters for live curves, so they are rebuilt
                // only while a test is running.
                case nameof(GeneralRemSettings.ShowReferenceCurve):
                    if (m_isRunning)
                    {
                        OnUpdateLiveCurves();
                    }

                    break;
            }
        }
        private void OnMeasurementSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(MeasurementSettings.MaxFrequency))
            {
                // Graphs are null before Construct, so each one is checked before use.
                foreach (BaseRemGraphViewModel graph in m_remGraphViewModel)
                {
                    if (graph != null)
                    {
                        graph.MaxFrequency = MeasurementSettings.MaxFrequency;
                    }
                }
            }
        }
        #endregion Settings

        #region Events

        private void OnDatabasePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // A new client makes the open-fit calibration state stale, so it is cleared.
                case nameof(IDatabase.SelectedClient):
                    OpenFitControl.ClearAll();
                    break;
            }
        }

        private void OnRemViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // This handler is attached only between Activate and Deactivate. A new session for an
            // ear first asks the derived test to update that ear in place. If UpdateVisibleCurves
            // returns false, the ear's slot is rebuilt through SetVisibleCurves. Ears that are not
            // available are skipped.
            switch (args.PropertyName)
            {
                case nameof(BaseRemViewModel.LeftSession):
                    if (AvailableEarside.Includes(Earside.Left)
                        && UpdateVisibleCurves(Earside.Left) == false)
                    {
                        SetVisibleCurves(Earside.Left);
                    }

                    break;

                case nameof(BaseRemViewModel.RightSession):
                    if (AvailableEarside.Includes(Earside.Right)
                        && UpdateVisibleCurves(Earside.Right) == false)
                    {
                        SetVisibleCurves(Earside.Right);
                    }

                    break;

                // Opening the setup view resets the test state and stops any running measurement,
                // calling Stop(false).
                case nameof(BaseRemViewModel.IsShowingSetup):
                    if (m_remViewModel.IsShowingSetup)
                    {
                        TestState = TestState.Undefined;
                        Stop(false);
                    }

                    break;
            }
        }

        private async void OpenFitCalibrated()
        {
            // Stops first. Task.Yield then lets the current property change notification finish
            // before the blocking message box opens.
            Stop(false);
            await Task.Yield();

            SuiteProps.MessageBox(Resources.Openfit_Level_found__turn_on_the_hearing_aid, Resources.Level_found, MessageBoxButton.OK);
        }

        private void OnOpenFitPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Only the change to calibrated opens the message; a change back to not calibrated
                // does nothing here.
                case nameof(IPrecalibrationControl.IsCalibrated):
                    if (OpenFitControl.IsCalibrated)
                    {
                        OpenFitCalibrated();
                    }

                    break;
            }
        }

        private void OnLevelRegulatorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Maps the level regulator's state and error state onto TestState. Regulator states
            // other than Calibrating and Running leave TestState unchanged.
            switch (args.PropertyName)
            {
                case nameof(ILevelRegulator.State):
                    switch (LevelRegulator.State)
                    {
                        case RegulationState.Calibrating:
                            TestState = TestState.CalibratingLevel;
                            break;

                        case RegulationState.Running:
                            TestState = TestState.Measuring;
                            // Once regulation runs with a file signal, or with open-fit active and
                            // calibrated, the level control is disabled for the rest of the run.
                            if (SignalType.IsFile() || (OpenFitControl.IsActive && OpenFitControl.IsCalibrated))
                            {
                                IsLevelEnabled = false;
                            }

                            break;

                    }
                    break;

                case nameof(ILevelRegulator.ErrorState):
                    switch (LevelRegulator.ErrorState)
                    {
                        case RegulationErrorState.TooMuchNoise:
                            TestState = TestState.TooMuchNoise;
                            break;
                        // Both "cannot reach level" and "not increasing" are shown to the user as
                        // the same CannotReachLevel state.
                        case RegulationErrorState.CannotReachLevel:
                        case RegulationErrorState.NotIncreasing:
                            TestState = TestState.CannotReachLevel;
                            break;
                        // A probe limit overload leaves the test state as it was.
                        case RegulationErrorState.ProbeLimitOverload:
                            break;
                    }
                    break;
            }
        }

        private void OnReferenceRmsAvailable(Earside earside, double rms)
        {
            UpdateRefRms(earside, rms);
        }

        #endregion Events

        #region Commands

        public override bool CommandExecuter(Commands command)
        {
            // The backslash key toggles the curve type and reports the command as handled. All
            // other commands go to the base class.
            switch (command)
            {
                case Commands.BackSlash:
                    ToggleCurveType();
                    return true;
            }

            return base.CommandExecuter(command);
        }
        #endregion Commands

        #region Activations

        public override void Activate(bool loadDefaults = true)
        {
            // Construct runs before base.Activate, so the graphs and legends exist when the base
            // class starts using them.
            Construct();

            base.Activate(loadDefaults);
            // Removing the handler before adding it keeps exactly one subscription when Activate
            // is called more than once without a Deactivate in between.
            m_remViewModel.PropertyChanged -= OnRemViewModelPropertyChanged;
            m_remViewModel.PropertyChanged += OnRemViewModelPropertyChanged;
        }

        public override void Deactivate(bool resetTest)
        {
            m_remViewModel.PropertyChanged -= OnRemViewModelPropertyChanged;
            base.Deactivate(resetTest);
        }

        #endregion Activations

        #region Settings

        #region SubscribeSettings

        protected override void SubscribeSettings(bool subscribe)
        {
            // Adds or removes OnOverlaySettingsChanged on each overlay settings object that
            // exists. The TestSettings setter calls this with false before replacing the settings
            // and with true afterwards.
            if (TestSettings == null)
            {
                return;
            }
            if (subscribe)
            {
                if (TestSettings.ThresholdOverlaySettings != null)
                {
                    m_testSettings.ThresholdOverlaySettings.PropertyChanged += OnOverlaySettingsChanged;
                }
                if (TestSettings.TargetOverlaySettings != null)
                {
                    m_testSettings.TargetOverlaySettings.PropertyChanged += OnOverlaySettingsChanged;
                }
                if (TestSettings.KemarOverlaySettings != null)
                {
                    m_testSettings.KemarOverlaySettings.PropertyChanged += OnOverlaySettingsChanged;
                }
                if (TestSettings.ReurOverlaySettings != null)
                {
                    m_testSettings.ReurOverlaySettings.PropertyChanged += OnOverlaySettingsChanged;
                }
                if (TestSettings.MpoOverlaySettings != null)
                {
                    m_testSettings.MpoOverlaySettings.PropertyChanged += OnOverlaySettingsChanged;
                }
                if (TestSettings.SpeechOGramOverlaySettings != null)
                {
                    m_testSettings.SpeechOGramOverlaySettings.PropertyChanged += OnOverlaySettingsChanged;
                }
                if (TestSettings.HLOverlaySettings != null)
                {
                    m_testSettings.HLOverlaySettings.PropertyChanged += OnOverlaySettingsChanged;
                }
            }
            else
            {
                if (TestSettings.ThresholdOverlaySettings != null)
                {
                    m_testSettings.ThresholdOverlaySettings.PropertyChanged -= OnOverlaySettingsChanged;
                }
                if (TestSettings.TargetOverlaySettings != null)
                {
                    m_testSettings.TargetOverlaySettings.PropertyChanged -= OnOverlaySettingsChanged;
                }
                if (TestSettings.KemarOverlaySettings != null)
                {
                    m_testSettings.KemarOverlaySettings.PropertyChanged -= OnOverlaySettingsChanged;
                }
                if (TestSettings.ReurOverlaySettings != null)
                {
                    m_testSettings.ReurOverlaySettings.PropertyChanged -= OnOverlaySettingsChanged;
                }
                if (TestSettings.MpoOverlaySettings != null)
                {
                    m_testSettings.MpoOverlaySettings.PropertyChanged -= OnOverlaySettingsChanged;
                }
                if (TestSettings.SpeechOGramOverlaySettings != null)
                {
                    m_testSettings.SpeechOGramOverlaySettings.PropertyChanged -= OnOverlaySettingsChanged;
                }
                if (TestSettings.HLOverlaySettings != null)
                {
                    m_testSettings.HLOverlaySettings.PropertyChanged -= OnOverlaySettingsChanged;
                }
            }
        }

        #endregion SubscribeSettings

        #endregion Settings

        #region Curves Handling

        private void UpdateCanUseCoupler()
        {
            // The two KEMAR-match tests and the two closed-ear REM model tests never offer the
            // coupler. For any other test, the coupler is offered only when at least one available
            // ear has RECD data on the parent. For example, only the left ear available and it has
            // RECD gives true; no ear with RECD gives false, and the CanUseCoupler setter then
            // switches UseCoupler off.
            bool has2Cc = !TestId.IsIn(TestId.OpenEarKemarMatch, TestId.ClosedEarKemarMatch, TestId.ClosedEarRemModel, TestId.ClosedEarRemModelSpeech);

            if (has2Cc)
            {
                has2Cc = false;
                for (int i = 0; i < 2; i++)
                {
                    if (AvailableEarside.Includes(i) && m_remViewModel.HaveRecd(i.ToEarside()))
                    {
                        has2Cc = true;
                        break;
                    }
                }
            }

            CanUseCoupler = has2Cc;
        }

        #region Audiograms

        private AudiometryCurveData GetAudiometryCurveData(Earside earside, ThresholdType thresholdType = ThresholdType.Threshold)
        {
            var targetCalc = m_remViewModel.GetTargetCalculator(earside.Index());

            if (!(targetCalc?.DataSet is AudiometryDataSet audiometryDataSet))
            {
                return null;
            }
            if (targetCalc.Transducer != null)
            {
                return audiometryDataSet.FirstOrDefault(n => n.ThresholdType == thresholdType && n.Earside == earside && n.TransducerData?.Transducer == targetCalc.Transducer);
            }
            else
            {
                return audiometryDataSet.FirstOrDefault(n => n.Earside == earside && n.ThresholdType == thresholdType && (n.TransducerData?.Transducer?.Type ?? TransducerType.Earphone) != TransducerType.DriveUnit);
            }
        }

        private AudiogramCurveViewModel CreateAudiometryCurve(ThresholdType thresholdType, Earside earside)
        {
            // Builds one threshold or UCL overlay curve for one ear. The branch order matters: HL
            // mode uses the HL audiogram unchanged. NAL-NL2 converts the HL audiogram to SPL. Any
            // other prescription uses the target calculator's SPL curve. In the last two branches
            // a missing UCL is predicted from the HL threshold; in HL mode it is not.
            AudiometryCurveData curveData = null;
            if (IsHlMode)
            {
                curveData = AudDataSet?.GetCommonAudiogram(earside, null, thresholdType, AudioMode.HL);
            }
            else if (FittingPrescriptionType == FittingPrescriptionType.NalNl2)
            {
                curveData = AudDataSet?.GetCommonAudiogram(earside, null, thresholdType, AudioMode.HL);
                if (curveData != null)
                {
                    curveData = HL2SPLCalculator.HL2SPL(curveData);
                }
                else if (thresholdType == ThresholdType.UCL)
                {
                    curveData = PredictedUCL.CalcPredictedUCL(AudDataSet?.GetCommonAudiogram(earside, null, ThresholdType.Threshold, AudioMode.HL));
                }
            }
            else
            {
                ITargetCalculator targetCalculator = m_remViewModel.GetTargetCalculator(earside.Index());
                // A threshold request maps to AcInSpl; every other threshold type maps to
                // UclInSpl.
                FittingCurveType fittingCurveType = thresholdType == ThresholdType.Threshold ? FittingCurveType.AcInSpl : FittingCurveType.UclInSpl;
                IList<FittingPoint> fittingPoints = targetCalculator?.CalculateTarget(fittingCurveType);
                if (fittingPoints != null && fittingPoints.Count != 0)
                {
                    curveData = new AudiometryCurveData
                    {
                        ThresholdType = thresholdType,
                        Earside = earside,
                        AudioMode = AudioMode.SPL
                    };
                    // Each fitting point becomes a Heard data point, with the point's Gain used as
                    // the level in SPL.
                    foreach (FittingPoint point in fittingPoints)
                    {
                        curveData.Add(new AudiometryDataPoint
                        {
                            Frequency = point.Frequency,
                            Level = point.Gain,
                            Status = AudStatus.Heard
                        });
                    }
                }
                else if (thresholdType == ThresholdType.UCL)
                {
                    curveData = PredictedUCL.CalcPredictedUCL(AudDataSet?.GetCommonAudiogram(earside, null, ThresholdType.Threshold, AudioMode.HL));
                }
            }

            // No audiogram data, and no way to predict it, means no overlay curve; the caller then
            // skips this ear.
            if(curveData==null)
            {
                return null;
            }
            return new AudiogramCurveViewModel(curveData, m_remViewModel.ModuleController.SettingsManager.GetSetting<AudSettings>(), null);
        }

        #endregion Audiograms

        public override TestId TestId
        {
            set
            {
                // Setting the same test again does nothing. A different test marks the data as
                // stale and empties all four visible curve slots, which also resets the color
                // pool.
                if (TestId == value)
                {
                    return;
                }

                base.TestId = value;

                m_dataNeedsUpdate = true;

                DestroyVisibleCurves();
            }
        }

        public virtual IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels => m_audiogramCurves;

        public virtual void Update(bool all = false)
        {
            // A full update also recomputes coupler availability and the audiogram and MPO
            // overlays. Every update rebuilds the visible curve slots and then lets the derived
            // test refresh them.
            if (all)
            {
                UpdateCanUseCoupler();
                UpdateAudiometryCurves();
                UpdateMpoCurves();
            }

            ReCreateVisibleCurves();

            UpdateVisibleCurves();
        }

        protected override void UpdateAllCurves()
        {
            Update(true);
        }

        protected void ReCreateVisibleCurves()
        {
            // DestroyVisibleCurves empties every slot, so the following InitVisibleCurves always
            // finds an empty slot and builds the collections again.
            DestroyVisibleCurves();
            InitVisibleCurves();
        }

        protected void InitVisibleCurves()
        {
            // Builds the collections only when the slot at the current Earside's index is still
            // empty. The color pool is reset first, so the new curves get colors from an empty
            // pool.
            if (MergingVisibleRemCurves.GetCollection(Earside.Index()) == null)
            {
                m_colorPool.Reset();
                SetVisibleCurves();
            }
        }

        protected void SetVisibleCurves(Earside earside = Earside.Both)
        {
            // A dual-side ear value is split into a left and a right call. A single ear gets a
            // collection only when it is available and the derived test returns one; a null result
            // leaves the slot as it was.
            if (earside.IsLikeDualSide())
            {
                SetVisibleCurves(Earside.Left);
                SetVisibleCurves(Earside.Right);
            }
            else
            {
                if (AvailableEarside.Includes(earside))
                {
                    IObservableCollection<IRemCurveViewModel> curves = CreateVisibleCurves(earside);
                    if (curves != null)
                    {
                        MergingVisibleRemCurves.SetCollection(earside.Index(), curves);
                    }
                }
            }
        }

        protected virtual IObservableCollection<IRemCurveViewModel> CreateVisibleCurves(Earside earside)
        {
            // Default: no permanent curves. Derived tests return the collection for the given ear.
            return null;
        }

        protected void DestroyVisibleCurves(bool temporary = false)
        {
            // A temporary clear empties only slots 2 and 3 and leaves the permanent curves in
            // slots 0 and 1. The color pool is reset in both cases.
            if (temporary)
            {
                MergingVisibleRemCurves.SetCollection(Earside.Left.Index() + 2, null);
                MergingVisibleRemCurves.SetCollection(Earside.Right.Index() + 2, null);
            }
            else
            {
                for (int i = 0; i < MergingVisibleRemCurves.CollectionCount; i++)
                {
                    MergingVisibleRemCurves.SetCollection(i, null);
                }
            }

            m_colorPool.Reset();
        }

        protected virtual bool UpdateVisibleCurves()
        {
            // Both ears are tried even when the left one already reported an update. The result is
            // true if either ear updated.
            bool updated = false;

            if (AvailableEarside.Includes(Earside.Left) && UpdateVisibleCurves(Earside.Left))
            {
                updated = true;
            }

            if (AvailableEarside.Includes(Earside.Right) && UpdateVisibleCurves(Earside.Right))
            {
                updated = true;
            }

            return updated;
        }

        protected virtual bool UpdateVisibleCurves(Earside earside)
        {
            // Default: nothing updated in place. OnRemViewModelPropertyChanged then rebuilds the
            // ear through SetVisibleCurves.
            return false;
        }

        protected virtual void AddVisibleCurve(Earside earside, IRemCurveViewModel curve, bool temporary = false)
        {
            // Temporary curves go two slots above the ear's permanent slot. With Right at index 1,
            // a temporary right curve goes to slot 3. The slot's collection is created on first
            // use.
            int index = earside.Index() + (temporary ? 2 : 0);
            if (MergingVisibleRemCurves.GetCollection(index) == null)
            {
                MergingVisibleRemCurves.SetCollection(index, new ObservableCollection<IRemCurveViewModel>());
            }

            MergingVisibleRemCurves.GetCollection(index).Add(curve);
        }

        protected virtual void RemoveVisibleCurve(Earside earside, IRemCurveViewModel curve, bool temporary = false)
        {
            int index = earside.Index() + (temporary ? 2 : 0);
            // A slot that was never created is skipped, so removing from an empty ear does
            // nothing.
            MergingVisibleRemCurves.GetCollection(index)?.Remove(curve);
        }

        protected virtual void ClearVisibleCurves(Earside earside, bool temporary = false)
        {
            // Both is handled by clearing each included ear in turn. A temporary clear of Left
            // empties slot 2 only.
            int baseIndex = temporary ? 2 : 0;
            if (earside.Includes(Earside.Left))
            {
                MergingVisibleRemCurves.GetCollection(baseIndex + 0)?.Clear();
            }

            if (earside.Includes(Earside.Right))
            {
                MergingVisibleRemCurves.GetCollection(baseIndex + 1)?.Clear();
            }
        }

        protected void UpdateLegend(Earside earside = Earside.Both)
        {
            // A dual-side value updates both legends; any other value updates only the legend at
            // that ear's index.
            if (earside.IsDualSide())
            {
                UpdateLegend(Earside.Left);
                UpdateLegend(Earside.Right);
            }
            else
            {
                m_remLegendViewModels[earside.Index()].Update();
            }
        }

        protected ISession GetSession(Earside earside)
        {
            // Session of the given ear on the parent. Callers use null-conditional access on the
            // result.
            return m_remViewModel.Session[earside.Index()];
        }

        /// <summary>
        /// Default does nothing. Derived tests call DeleteCurve&lt;TDataSet, TCurveData&gt; with
        /// their own data types.
        /// </summary>
        protected virtual void DeleteCurve(IRemCurveViewModel remCurveViewModel)
        {
        }

        /// <summary>
        /// Removes the curve's data from this test's data set in the session of the curve's ear.
        /// Unless confirmed, the user is asked first (see CanDeleteCurve).
        /// </summary>
        protected bool DeleteCurve<TDataSet, TCurveData>(IRemCurveViewModel remCurveViewModel, bool confirmed = false)
            where TDataSet : CollectionDataSet<TCurveData>
            where TCurveData : class, IData
        {
            // The user is asked only when the call is not marked as confirmed; declining returns
            // false.
            if (!confirmed && !CanDeleteCurve(remCurveViewModel))
            {
                return false;
            }

            // Looks in the ear's session for the data set of this test. The result is null when
            // there is no session, no matching data set, or the data set is not a TDataSet.
            var dataSet = GetSession(remCurveViewModel.Earside)?.FirstOrDefault(n => n.TestId == TestId) as TDataSet;
            // True only when the curve data has type TCurveData, the data set was found, and
            // Remove actually removed it.
            return remCurveViewModel.BaseRemCurveData is TCurveData curveData && dataSet != null && dataSet.Remove(curveData);
        }

        protected virtual bool CanDeleteCurve(IRemCurveViewModel remCurveViewModel)
        {
            // Holding Ctrl skips the question. The prompt shows the curve name and, when a signal
            // level is known, that level rounded to whole dB. Math.Round uses banker's rounding,
            // so 65.4 shows as 65 and 64.5 shows as 64.
            return KeyboardHelper.IsCtrlDown || SuiteProps.QuestionMessageBox(
                $"{Resources.DeleteCurve}: {remCurveViewModel.Name}" +
                $"{(remCurveViewModel.BaseRemCurveData.Conditions?.SignalLevel != null ? $" {Resources.Level_String}- {Math.Round(remCurveViewModel.BaseRemCurveData.Conditions.SignalLevel.Value, 0)}{Resources.dB}" : string.Empty)}" +
                $"\n\n{Resources.Continue_Question}");
        }

        protected override void OnStarted(bool autoStop)
        {
            // After the base start, the derived test first creates the curve data it will fill and
            // then builds the live curves on top of it.
            base.OnStarted(autoStop);
            OnCreateCurveData();
            OnUpdateLiveCurves();
        }

        protected override void OnStopped(bool saveData)
        {
            // Live curves are disposed before saving, so only the saved curves remain on screen.
            ClearLiveCurves();

            if (saveData)
            {
                // Each ear that is enabled and can be saved is saved. Only an ear that actually
                // saved has its visible curves updated, so the new measurement appears; the
                // update's result is not used.
                for (int i = 0; i < 2; i++)
                {
                    Earside earside = i.ToEarside();
                    if (IsEarsideEnabled(earside) && CanSave(earside) && Save(earside))
                    {
                        UpdateVisibleCurves(earside);
                    }
                }
            }

            //unhighlight visible curves
            foreach (var curve in VisibleRemCurves)
            {
                ((BaseRemCurveViewModel)curve).IsHighlighted = false;
            }
        }

        /// <summary>
        /// Measuring with the coupler is treated as single-ear even when the base class would allow
        /// both ears.
        /// </summary>
        protected override bool IsSingleEarside => base.IsSingleEarside || UseCoupler;

        protected virtual void OnCreateCurveData()
        {
        }

        protected virtual void OnUpdateLiveCurves()
        {
        }

        protected virtual void ClearLiveCurves()
        {
            foreach (var curve in LiveRemCurves)
            {
                // Each live curve is disposed before the list is cleared.
                curve.Dispose();
            }
            LiveRemCurves.Clear();
        }

        #endregion Curves Handling

        #endregion Methods

        #region Properties

        #region Curves

        /// <summary>
        /// Every slot operation goes through this property, so a derived test can supply its own
        /// merging collection. The color handler, the legends' default and the data table use the
        /// field or VisibleRemCurves.
        /// </summary>
        protected virtual MergingObservableCollection<IRemCurveViewModel> MergingVisibleRemCurves => m_visibleRemCurves;
        public virtual IObservableCollection<IRemCurveViewModel> VisibleRemCurves => m_visibleRemCurves;
        public virtual IObservableCollection<IRemCurveViewModel> LiveRemCurves => m_liveRemCurves;
        public virtual IObservableCollection<AudiogramCurveViewModel> Audiograms => m_audiogramCurves;
        /// <summary>
        /// No target curves by default; derived tests can supply them.
        /// </summary>
        public virtual IObservableCollection<ITargetCurveViewModel> Targets => null;
        public IObservableCollection<IRemCurveViewModel> MpoCurves => m_mpoCurves;

        /// <summary>
        /// Both graph properties return null until Construct has run.
        /// </summary>
        public BaseRemGraphViewModel RemGraphViewModelLeft => m_remGraphViewModel[(int)Earside.Left];
        public BaseRemGraphViewModel RemGraphViewModelRight => m_remGraphViewModel[(int)Earside.Right];

        public virtual IObservableCollection<RemLegendViewModel> RemLeftGraphLegendViewModels => m_remLegendViewModels[(int)Earside.Left];
        public virtual IObservableCollection<RemLegendViewModel> RemRightGraphLegendViewModels => m_remLegendViewModels[(int)Earside.Right];

        #endregion Curves

        #region Modules

        public AudiometryDataSet AudDataSet => m_remViewModel.AudDataSet;

        #endregion Modules

        #region Settings

        public virtual RemTestSettings TestSettings
        {
            get => m_testSettings;
            set
            {
                // Assigning the same object does nothing. Otherwise the overlay handlers move from
                // the old settings to the new ones, and listeners are told that the settings and
                // the curve type list changed. UpdateCurveType then applies the new settings'
                // curve type to the curves and graphs.
                if (m_testSettings == value)
                {
                    return;
                }
                if (m_testSettings != null)
                {
                    SubscribeSettings(false);
                }
                m_testSettings = value;
                if (m_testSettings != null)
                {
                    SubscribeSettings(true);
                }
                OnPropertyChanged();
                OnPropertyChanged(nameof(RemCurveTypes));
                UpdateCurveType();
            }
        }

        public RemSettings RemSettings { get; }
        public MeasurementSettings MeasurementSettings => RemSettings.MeasurementSettings;
        public FittingSettings FittingSettings { get; }

        #endregion Settings

        #region Base

        protected override void OnSignalChanged()
        {
            // A signal change can change what the level control shows, so the level status is
            // recomputed after the base handling.
            base.OnSignalChanged();
            UpdateLevelStatus();
        }

        #endregion Base

        #region TestState

        public override bool IsRunning
        {
            get => base.IsRunning;
            protected set
            {
                // Repeat assignments are ignored. Otherwise every visible curve is faded while the
                // test runs and shown normally again after it stops.
                if (value == base.IsRunning)
                {
                    return;
                }

                base.IsRunning = value;

                foreach (var curve in VisibleRemCurves)
                {
                    curve.IsFaded = base.IsRunning;
                }
            }
        }

        #endregion TestState

        protected override void OnLevelChanged(int level)
        {
            base.OnLevelChanged(level);
            // Percent-based levels are not passed on to the KEMAR curve.
            if (LevelStatus.IsPercent())
            {
                return;
            }
            if (m_kemarCurve != null)
            {
                // The KEMAR curve follows the stimulus level only for SplCanal; for any other
                // curve type it is drawn at level 0.
                m_kemarCurve.Level = CurveType == RemCurveType.SplCanal ? level : 0;
            }
        }

        #region General

        public virtual bool IsHlMode
        {
            get => m_isHlMode;

            set
            {
                // Switching HL mode updates each graph's flag, Y-axis unit label and start value.
                // For example: HL gives -10; SPL with a gain curve type gives -20; SPL otherwise
                // gives 20. Unlike the other graph loops, this one does not check for null graphs.
                if (value == m_isHlMode)
                {
                    return;
                }

                m_isHlMode = value;

                foreach (var graph in m_remGraphViewModel)
                {
                    graph.IsHlMode = m_isHlMode;
                    graph.UnitsY = Resources.dB + " " + (m_isHlMode ? EnumResources.Common_Interfaces_Enums_AudioMode_HL : EnumResources.Common_Interfaces_Enums_AudioMode_SPL);
                    graph.StartY = m_isHlMode ? -10 : (CurveType.IsGain() ? DefaultLevelStartGain : DefaultLevelStartSpl);
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null when there are no test settings; ToggleCurveType then does nothing.
        /// </summary>
        public virtual IList<RemCurveType> RemCurveTypes => TestSettings?.CurveTypes;

        public virtual RemCurveType CurveType
        {
            // The curve type is stored in the test settings, so replacing TestSettings also
            // changes the current curve type.
            get => TestSettings.CurveType;

            set
            {
                if (value == TestSettings.CurveType)
                {
                    return;
                }

                TestSettings.CurveType = value;

                UpdateCurveType();
            }
        }

        protected virtual void UpdateCurveType()
        {
            // Only RemCurveViewModel instances take the new curve type. Other visible curve types
            // are left as they are.
            foreach (var curve in VisibleRemCurves)
            {
                if (curve is RemCurveViewModel rcvm)
                {
                    rcvm.CurveType = CurveType;
                }
            }

            foreach (var graph in m_remGraphViewModel)
            {
                if (graph != null)
                {
                    graph.CurveTypeUnits = CurveType;
                }
            }

            // The KEMAR overlay depends on the curve type, so it is re-evaluated here.
            UpdateKemarVisibility();

            if (m_isRunning)
            {
                OnUpdateLiveCurves();
            }

            // Raised even when called from the TestSettings setter, so bindings pick up the new
            // settings' curve type.
            OnPropertyChanged(nameof(CurveType));
        }

        #endregion General
        #region Audiograms

        protected void UpdateAudiometryCurves(Earside earside = Earside.Both)
        {
            // The show flags come from the threshold overlay settings. A missing settings object
            // counts as hidden.
            UpdateAudiometryCurves(ThresholdType.Threshold, m_testSettings?.ThresholdOverlaySettings?.ShowThreshold ?? false, earside);
            UpdateAudiometryCurves(ThresholdType.UCL, m_testSettings?.ThresholdOverlaySettings?.ShowUcl ?? false, earside);
        }

        protected void UpdateAudiometryCurves(ThresholdType thresholdType, bool show, Earside earside = Earside.Both)
        {
            // Removes only this threshold type's curves for the ears requested, then recreates
            // them if shown. For example, UCL with Left removes the left UCL curve and keeps the
            // left threshold and all right curves.
            m_audiogramCurves.RemoveAll(c => c.AudiometryCurveData.ThresholdType == thresholdType
            && earside.Includes(c.AudiometryCurveData.Earside));

            if (show)
            {
                for (int i = 0; i < 2; i++)
                {
                    if (earside.Includes(i))
                    {
                        AudiogramCurveViewModel curve = CreateAudiometryCurve(thresholdType, i.ToEarside());
                        if (curve != null)
                        {
                            m_audiogramCurves.Add(curve);
                        }
                    }
                }
            }
        }

        #endregion Audiograms
        #region Mpo

        protected void UpdateMpoCurves()
        {
            // MPO overlays are shown only in the two hearing aid match tests with an SPL-like
            // curve type. In every other case the list is just emptied.
            if ((TestId == TestId.OpenEarHearingAidMatch || TestId == TestId.ClosedEarHearingAidMatch)
                && CurveType.IsLikeSpl())
            {
                m_mpoCurves.Clear();
                if (m_testSettings?.MpoOverlaySettings?.ShowMpo == true)
                {
                    for (int i = 0; i < 2; i++)
                    {
                        Earside earside = i.ToEarside();

                        // The ClosedEarMpo data set of the ear's session is enumerated, and each
                        // entry is cast to RemCurveData and turned into an MPO curve for that ear.
                        if (GetSession(earside)?.FirstOrDefault(n => n.TestId == TestId.ClosedEarMpo) is IEnumerable dataSets)
                        {
                            foreach (RemCurveData curve in dataSets)
                            {
                                m_mpoCurves.Add(MpoTestViewModel.CreateMpoCurveViewModel(curve, earside));
                            }
                        }
                    }
                }
            }
            else
            {
                m_mpoCurves.Clear();
            }
        }

        #endregion Mpo
        #region Kemar

        /// <summary>
        /// The list is always emptied, and the KEMAR curve is added back only in a KEMAR-match test
        /// with a gain-like or SplCanal curve type and the overlay shown.
        /// </summary>
        protected virtual void UpdateKemarVisibility()
        {
            // Emptying first means that turning the overlay off, or changing to a test or curve
            // type it doesn't apply to, removes the KEMAR curve.
            m_kemarCurves.Clear();

            if (m_testSettings?.KemarOverlaySettings?.ShowKemar == true)
            {
                if ((TestId == TestId.ClosedEarKemarMatch || TestId == TestId.OpenEarKemarMatch) && (CurveType.IsLikeGain() || CurveType == RemCurveType.SplCanal))
                {
                    // A test that started under another TestId has no KEMAR curve yet, so one is
                    // created here with the client's current age.
                    if (m_kemarCurve == null)
                    {
                        m_kemarCurve = new KemarCurveViewModel
                        {
                            Months = FittingSettings.FittingClientSettings.FittingAge.ToMonths()
                        };
                    }

                    // Uses the current stimulus level in SplCanal and 0 for gain-like curve types,
                    // the same rule as OnLevelChanged.
                    m_kemarCurve.Level = CurveType == RemCurveType.SplCanal ? m_level : 0;

                    m_kemarCurves.Add(m_kemarCurve);
                }
            }
        }

        #endregion Kemar

        #region Commands

        public virtual ICommand ToggleCurveTypeCommand { get; protected set; }
        public GenericManualCommand<object> DeleteCurveCommand { get; protected set; }

        #endregion Commands

        protected ColorPool ColorPool => m_colorPool;

        #region Events

        protected virtual void OnOverlaySettingsChanged(object sender, PropertyChangedEventArgs args)
        {
            // Each overlay switch refreshes only the overlay it controls. The threshold and UCL
            // cases read the new flag from the sender, and a REUR change runs a partial Update
            // that rebuilds the visible curves.
            switch (args.PropertyName)
            {
                case nameof(IRemThresholdOverlaySettings.ShowThreshold):
                    UpdateAudiometryCurves(ThresholdType.Threshold, (sender as IRemThresholdOverlaySettings).ShowThreshold);
                    break;

                case nameof(IRemThresholdOverlaySettings.ShowUcl):
                    UpdateAudiometryCurves(ThresholdType.UCL, (sender as IRemThresholdOverlaySettings).ShowUcl);
                    break;

                case nameof(IRemKemarOverlaySettings.ShowKemar):
                    UpdateKemarVisibility();
                    break;

                case nameof(IRemReurOverlaySettings.ShowReur):
                    Update();
                    break;

                case nameof(IRemMpoOverlaySettings.ShowMpo):
                    UpdateMpoCurves();
                    break;

                case nameof(IRemHLOverlaySettings.ShowHearingLoss):
                    // Only graphs of type RemGraphViewModel can show the hearing-loss overlay;
                    // other graphs are skipped.
                    foreach (BaseRemGraphViewModel graph in m_remGraphViewModel)
                    {
                        if (graph is RemGraphViewModel remGraph)
                        {
                            remGraph.ShowHearingLoss = TestSettings?.HLOverlaySettings?.ShowHearingLoss ?? false;
                        }
                    }
                    break;
            }
        }

        #endregion Events

        #region UseCoupler

        /// <summary>
        /// Gain CC or : clinician justification for Gain SPL, 
        /// or to pass REAR=0 to REM module, which will mean Gain CC
        /// Coupler = artificial ear/2CC/6CC
        /// Canal = real ear measurement
        /// </summary>
        public bool UseCoupler
        {
            // The value is stored on the parent view model, so the parent and this test see the
            // same setting.
            get => m_remViewModel.UseCoupler;
            // The new and current values are passed with a callback that writes the parent's
            // property.
            set => SetProperty(value, m_remViewModel.UseCoupler, () =>
            {
                m_remViewModel.UseCoupler = value;
            });
        }

        /// <summary>
        /// whether it's relevant to provide option to use coupler in settings 
        /// and calibrate coupler
        /// </summary>
        public bool CanUseCoupler
        {
            get => m_canUseCoupler;
            private set
            {
                if (SetProperty(value, ref m_canUseCoupler))
                {
                    // When the coupler stops being available, it is also switched off, so a test
                    // can't keep measuring with an unavailable coupler.
                    if (!m_canUseCoupler)
                    {
                        UseCoupler = false;
                    }
                }
            }
        }

        #endregion UseCoupler

        #region FittingFormula

        protected FittingPrescriptionType FittingPrescriptionType => m_remViewModel.FittingSidePanelViewModel.FittingPrescriptionType;

        #endregion

        /// <summary>
        /// Returning a color here overrides the pool for that curve. The default null lets the pool
        /// pick one.
        /// </summary>
        protected virtual Color? GetCurveColor(IRemCurveViewModel curveVm)
        {
            return null;
        }

        private void OnAllVisibleCurvesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // A curve that already has a color locks that color in the pool for this curve and
            // source collection. A curve without a color gets the color from GetCurveColor, or
            // else a pool color keyed by its data's creation time.
            void AddItems(IEnumerable newItems = null)
            {
                if (newItems == null)
                {
                    newItems = args.NewItems;
                }

                if (newItems == null)
                {
                    return;
                }

                foreach (object item in newItems)
                {
                    if (item is IRemCurveViewModel curveVm)
                    {
                        if (curveVm.Color != null)
                        {
                            //Make sure we don't get duplicate colors when deleting curves
                            m_colorPool.LockColor(curveVm.Color.Value, curveVm, sender);
                        }
                        else
                        {
                            curveVm.Color = GetCurveColor(curveVm) ??
                                m_colorPool.GetColor(curveVm.BaseRemCurveData.CreateTime, curveVm, sender);
                        }
                    }
                }
            }

            // With no old items, as on a Reset, every color held for the sender collection is
            // released. Otherwise each removed curve releases its own color.
            void RemoveItems()
            {
                if (args.OldItems == null)
                {
                    m_colorPool.ReleaseColor(null, sender);
                }
                else
                {
                    foreach (object item in args.OldItems)
                    {
                        if (item is IRemCurveViewModel curveVm)
                        {
                            m_colorPool.ReleaseColor(curveVm);
                        }
                    }
                }
            }

            // Replace releases the old items and adds the new ones. Reset releases everything from
            // the sender and then re-registers the sender's whole current contents. Move is not
            // handled, since colors don't change when curves move.
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddItems();
                    break;

                case NotifyCollectionChangedAction.Remove:
                    RemoveItems();
                    break;

                case NotifyCollectionChangedAction.Replace:
                    RemoveItems();
                    AddItems();
                    break;

                case NotifyCollectionChangedAction.Reset:
                    RemoveItems();
                    AddItems(sender as IEnumerable);
                    break;
            }
        }

        protected virtual RemDataTableViewModel CreateDataTableViewModel()
        {
            // The table shows the visible curves and the audiogram overlays of this test.
            return new RemDataTableViewModel(TestId, m_visibleRemCurves, null, m_audiogramCurves);
        }

        protected virtual void ShowDataTable()
        {
            // Opens the data table for the curves as they are when the action is used.
            RemDataTableViewModel.ShowDialog(CreateDataTableViewModel());
        }

        #endregion Properties
    }
}
