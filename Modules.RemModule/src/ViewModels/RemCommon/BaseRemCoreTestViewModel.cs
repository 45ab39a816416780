/*
 * Runs one real-ear measurement test screen on top of a shared REM view model, from which it
 * reaches the measurement core, the core's test signal, its level regulator and its OpenFit
 * control. Activate attaches handlers to those objects' change events and Deactivate detaches
 * them, so the handlers react only while the test is shown. Start sets calibration bypass and
 * regulator mode, applies the level and starts the core. Stop undoes this when the core reports it
 * stopped, or when the signal, earside or setup view changes. Regulator and core events become
 * TestState values, which drive the status and information texts, and derived tests hook in
 * through the empty virtual methods.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Threading.Tasks;
using Seldavex.MvvmTools.Commands;
using Common.Localization.Properties;
using Common.SuiteTools;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Playlists;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Hardware;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Rem.Common;
using Common.Data.Rem.Common;
using Common.ElvaNia.Module.ViewModels.Rem;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.RemHit;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.RemModule.ViewModels.RemCommon
{
    public class BaseRemCoreTestViewModel : BaseTestViewModel
    {
        /// <summary>
        /// Starting value for m_levelPercent, the level used while the level is expressed as a
        /// percentage.
        /// </summary>
        protected const int DefaultLevelPercent = 50;
        /// <summary>
        /// The owning view model; earside, settings, hardware and the measurement core are all read
        /// through it rather than stored here.
        /// </summary>
        protected readonly IRemViewModel m_iRemViewModel;
        protected readonly GeneralSettings m_generalSettings;
        protected bool m_isRunning;
        /// <summary>
        /// Level reads and writes m_level or m_levelPercent depending on LevelStatus, so dB and
        /// percent values are kept apart and switching units does not overwrite the other one.
        /// </summary>
        protected int m_level;
        protected bool m_isSignalCalibrationBypassed;
        protected int m_levelPercent = DefaultLevelPercent;
        protected TestState m_testState;
        protected string m_curveName;
        /// <summary>
        /// Index 0 holds the left reference level and index 1 the right; LeftRefLevel,
        /// RightRefLevel and GetRefLevel all index into this array.
        /// </summary>
        protected double[] m_refLevel = { 0d, 0d };
        /// <summary>
        /// Records whether the current run was started with auto-stop; Start compares it with a new
        /// request to decide whether a running manual run is switched to auto-stop.
        /// </summary>
        protected bool m_autoStop;
        protected bool m_isLevelEnabled = true;
        protected int? m_autoTestLevel;
        private string m_informationText;

        public BaseRemCoreTestViewModel(IRemViewModel remViewModel, TestId testId)
            : base(remViewModel.ModuleController, testId)
        {
            m_iRemViewModel = remViewModel;

            // Flips Right to Left and anything else, including Both, to Right; it can only run
            // while no test is running.
            ToggleEarsideCommand =
                new ManualCommand(() => { m_iRemViewModel.Earside = m_iRemViewModel.Earside == Earside.Right ? Earside.Left : Earside.Right; },
                    () => !IsRunning);

            // Stays executable during a run that is not auto-stopping, so pressing Start again
            // during a StartMsc run switches that run to auto-stop (see Start(Earside, bool)).
            StartCommand = new ManualCommand(() =>
            {
                if (CanStart)
                    Start(true);
            }, () => CanStart && (!IsRunning || !IsAutoStop));

            // Starts a run without auto-stop, and only from idle.
            StartMscCommand = new ManualCommand(() =>
            {
                if (CanStart)
                    Start(false);
            }, () => CanStart && !IsRunning);

            StopCommand = new ManualCommand(() => Stop(false), () => IsRunning);

            // Marks OpenFit active, sets the recalibration flag and starts with auto-stop; it is
            // enabled only while OpenFit is already active.
            StartOpenFitCalibrationCommand = new ManualCommand(() =>
            {
                if (CanStart)
                    StartOpenFitCalibration();
            }, () => CanStart && OpenFitControl.IsActive);

            // With no command parameter the step is 1 while Ctrl is held and 5 otherwise. The
            // can-execute check only tests Level < MaxLevel, and ChangeLevel drops steps that
            // would overshoot: at 88 dB a step of 5 would give 93, which is above 90, so the level
            // stays at 88 instead of being clamped.
            LevelUpCommand = new GenericManualCommand<int>(
                step => ChangeLevel(step),
                step => IsLevelEnabled && Level < MaxLevel)
            {
                Converter = o => o != null ? Convert.ToInt32(o) : KeyboardHelper.IsCtrlDown ? 1 : 5
            };

            // Mirrors LevelUpCommand; ChangeLevel receives the negated step, so 5 at level 3 would
            // give -2 and is ignored.
            LevelDownCommand = new GenericManualCommand<int>(
                step => ChangeLevel(-step),
                step => IsLevelEnabled && Level > MinLevel)
            {
                Converter = o => o != null ? Convert.ToInt32(o) : KeyboardHelper.IsCtrlDown ? 1 : 5
            };

            // Called from the constructor, so a derived override runs before the derived
            // constructor body and before m_generalSettings and m_level are set below.
            CreateLegendViewModels();

            m_generalSettings = m_moduleController.SettingsManager.GetSetting<GeneralSettings>();
            // The initial dB level comes from the free-field speaker settings, while
            // m_levelPercent keeps its default of 50.
            m_level = GeneralRemSettings.FFSpeakerSettings.DefaultLevel;
        }

        public virtual ISignalsViewModel SignalsViewModel
        {
            get { return m_iRemViewModel.SignalsViewModel; }
        }

        protected IPlaylistManager PlaylistManager
        {
            get { return m_iRemViewModel.PlaylistManager; }
        }

        protected virtual void CreateLegendViewModels()
        {
        }

        /// <summary>
        /// Reacts to dual-plot toggles made anywhere in the shared settings, but only while this
        /// test is the active one.
        /// </summary>
        private void OnGeneralRemSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "UseDualPlot":
                    if (IsActive)
                    {
                        UpdateDualPlot();
                    }
                    break;
            }
        }

        /// <summary>
        /// Relays core state into this view model's notifications and commands.
        /// </summary>
        private void OnRemCorePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "CanStart":
                    OnPropertyChanged("CanStart");
                    UpdateCommands();
                    break;

                case "IsResultReady":
                    break;

                // When the core stops on its own, Stop runs with saveData set to IsResultReady, so
                // a finished result reaches OnStopped. If this view model already stopped itself,
                // Stop returns at its first check.
                case "IsRunning":
                    if (!RemCore.IsRunning)
                    {
                        Stop(RemCore.IsResultReady);
                    }
                    break;

                case "TestProgress":
                    OnPropertyChanged("TestProgress");
                    break;
            }
        }

        /// <summary>
        /// Keeps the signal selector in step when the signal type is changed on the core's test
        /// signal.
        /// </summary>
        private void OnTestSignalPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "SignalType":
                    SignalsViewModel.SignalType = TestSignal.SignalType;
                    break;
            }
        }

        /// <summary>
        /// Choosing a signal in the selector stops any running test before the new type is pushed
        /// to the test signal and the dependent properties are refreshed.
        /// </summary>
        private void OnSignalsViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "SignalType":
                    Stop();
                    if (RemCore != null)
                    {
                        TestSignal.SignalType = SignalsViewModel.SignalType;
                    }
                    OnSignalChanged();
                    break;
            }
        }

        /// <summary>
        /// In single-earside mode an earside change stops the run and redraws the curves for the
        /// new side. In dual-plot mode only the graph visibility and the core's active side are
        /// refreshed.
        /// </summary>
        private void OnRemViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "Earside":
                    if (IsSingleEarside)
                    {
                        Stop();
                        Earside = m_iRemViewModel.Earside;
                        UpdateAllCurves();
                    }

                    OnPropertyChanged("Earside");
                    OnPropertyChanged("ShowLeftGraph");
                    OnPropertyChanged("ShowRightGraph");

                    // Runs in both modes; the base version passes the side on to the core's
                    // ActiveEarside.
                    EarsideChanged(Earside);

                    if (IsSingleEarside)
                    {
                        OnPropertyChanged("CanStart");
                        UpdateCommands();
                    }
                    break;

                // Opening the setup view clears the status and stops any running measurement.
                case "IsShowingSetup":
                    if (m_iRemViewModel.IsShowingSetup)
                    {
                        TestState = TestState.Undefined;
                        Stop();
                    }
                    break;
            }
        }

        /// <summary>
        /// Started without awaiting from the IsCalibrated handler. Task.Yield hands control back,
        /// so that change notification finishes before the modal message box blocks; the rest
        /// continues on the captured synchronization context.
        /// </summary>
        private async void OpenFitCalibrated()
        {
            Stop();
            await Task.Yield();
            SuiteProps.MessageBox(Resources.Openfit_Level_found__turn_on_the_hearing_aid,
                Resources.Level_found, MessageBoxButton.OK, null);
        }

        /// <summary>
        /// Calibration completing stops the test and prompts the user; toggling IsActive refreshes
        /// the OpenFit command and UseOpenFit binding.
        /// </summary>
        private void OnOpenFitPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "IsCalibrated":
                    if (OpenFitControl.IsCalibrated)
                    {
                        OpenFitCalibrated();
                    }
                    break;

                case "IsActive":
                    OnPropertyChanged("UseOpenFit");
                    StartOpenFitCalibrationCommand.Update();
                    break;
            }
        }

        /// <summary>
        /// Translates regulator progress and errors into TestState; the two error states also fill
        /// InformationText through the TestState setter.
        /// </summary>
        private void OnLevelRegulatorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "State":
                    switch (LevelRegulator.State)
                    {
                        case RegulationState.Regulating:
                            TestState = TestState.CalibratingLevel;
                            break;

                        case RegulationState.LevelReached:
                            TestState = TestState.Measuring;
                            // Since && binds tighter than ||, the condition reads as (not
                            // bypassed, a file signal and calibratable) or (OpenFit active and
                            // calibrated).
                            if (!IsSignalCalibrationBypassed && SignalType.IsFile() && TestSignal.CanCalibrate ||
                                OpenFitControl.IsActive && OpenFitControl.IsCalibrated)
                            {
                                // Disable gain while testing a calibrated file signal.
                                // Or disable gain for OpenFit to avoid accidental change.
                                IsLevelEnabled = false;
                            }
                            break;
                    }
                    break;

                case "ErrorState":
                    switch (LevelRegulator.ErrorState)
                    {
                        case RegulationErrorState.TooMuchNoise:
                            TestState = TestState.TooMuchNoise;
                            break;

                        case RegulationErrorState.CannotReachLevel:
                        case RegulationErrorState.NotIncreasing:
                            TestState = TestState.CannotReachLevel;
                            break;
                    }
                    break;
            }
        }

        private void OnReferenceRmsAvailable(Earside earside, double rms)
        {
            UpdateRefRms(earside, rms);
        }

        /// <summary>
        /// Keyboard-driven commands use the same step rule as the command converters. StartMsc is
        /// skipped while running, yet it still reports the command as handled.
        /// </summary>
        public override bool CommandExecuter(Commands command)
        {
            switch (command)
            {
                case Commands.LevelUp:
                    LevelUpCommand.Execute(KeyboardHelper.IsCtrlDown ? 1 : 5);
                    return true;

                case Commands.LevelDown:
                    LevelDownCommand.Execute(KeyboardHelper.IsCtrlDown ? 1 : 5);
                    return true;

                case Commands.Start:
                    StartCommand.Execute(null);
                    return true;

                case Commands.StartMsc:
                    if (!IsRunning)
                    {
                        StartMscCommand.Execute(null);
                    }
                    return true;

                case Commands.Stop:
                    StopCommand.Execute(null);
                    return true;
            }
            return base.CommandExecuter(command);
        }

        /// <summary>
        /// Each -= before += removes an earlier subscription of the same handler, so calling
        /// Activate again does not attach it twice; removing a handler that was never attached does
        /// nothing.
        /// </summary>
        public override void Activate(bool loadDefaults = true)
        {
            RemCore.AveragingMode = AveragingMode.Hold;
            RemCore.OnReferenceRms -= OnReferenceRmsAvailable;
            RemCore.OnReferenceRms += OnReferenceRmsAvailable;
            RemCore.PropertyChanged -= OnRemCorePropertyChanged;
            RemCore.PropertyChanged += OnRemCorePropertyChanged;
            TestSignal.PropertyChanged -= OnTestSignalPropertyChanged;
            TestSignal.PropertyChanged += OnTestSignalPropertyChanged;
            RemCore.ActiveEarside = Earside;
            RemCore.RmsWeightingType = GeneralRemSettings.RmsWeighting;
            RemCore.ProbeGainHint = TestId.ToGainHint();
            // The selector is given the core's test signal before its change handler is attached
            // and before the signal type is pushed at the end of setup.
            SignalsViewModel.TestSignal = RemCore.TestSignal;
            SignalsViewModel.PropertyChanged -= OnSignalsViewModelPropertyChanged;
            SignalsViewModel.PropertyChanged += OnSignalsViewModelPropertyChanged;
            SubscribeDataEvents();
            SubscribeSettings(true);

            // Subscribe the general events
            m_iRemViewModel.PropertyChanged += OnRemViewModelPropertyChanged;
            GeneralRemSettings.PropertyChanged -= OnGeneralRemSettingsPropertyChanged;
            GeneralRemSettings.PropertyChanged += OnGeneralRemSettingsPropertyChanged;
            LevelRegulator.PropertyChanged -= OnLevelRegulatorPropertyChanged;
            LevelRegulator.PropertyChanged += OnLevelRegulatorPropertyChanged;
            OpenFitControl.PropertyChanged -= OnOpenFitPropertyChanged;
            OpenFitControl.PropertyChanged += OnOpenFitPropertyChanged;

            // Pushes the selector's current signal type into the core's test signal, so both agree
            // before the first start.
            TestSignal.SignalType = SignalType;
            SignalsViewModel.IsActive = true;
            CreateSidePanels();
            Reset();
            UpdateAllCurves();
            UpdateLevelStatus();
            OnPropertyChanged("LevelStatus");
            OnPropertyChanged("CanUseOpenFit");
            StartOpenFitCalibrationCommand?.Update();
            OnPropertyChanged("UseOpenFit");
            UpdateCommands();

            // Base activation runs last, after the core, handlers and UI state are in place.
            base.Activate(loadDefaults);
        }

        /// <summary>
        /// The status is cleared and any run is stopped while the handlers are still attached.
        /// After that, every subscription made in Activate is removed and the core state is reset.
        /// </summary>
        public override void Deactivate(bool resetTest)
        {
            TestState = TestState.Undefined;
            InformationText = null;

            Stop();

            // Unsubscribe all events
            LevelRegulator.PropertyChanged -= OnLevelRegulatorPropertyChanged;
            OpenFitControl.PropertyChanged -= OnOpenFitPropertyChanged;
            RemCore.OnReferenceRms -= OnReferenceRmsAvailable;
            RemCore.PropertyChanged -= OnRemCorePropertyChanged;
            TestSignal.PropertyChanged -= OnTestSignalPropertyChanged;
            SignalsViewModel.PropertyChanged -= OnSignalsViewModelPropertyChanged;
            UnsubscribeDataEvents();
            SubscribeSettings(false);
            m_iRemViewModel.PropertyChanged -= OnRemViewModelPropertyChanged;
            GeneralRemSettings.PropertyChanged -= OnGeneralRemSettingsPropertyChanged;
            SignalsViewModel.IsActive = false;

            RemCore.ResetState();
            Reset();

            base.Deactivate(resetTest);
        }

        protected virtual void SubscribeDataEvents()
        {
        }

        protected virtual void UnsubscribeDataEvents()
        {
        }

        protected virtual void SubscribeSettings(bool subscribe)
        {
        }

        protected virtual void UpdateAllCurves()
        {
        }

        protected virtual bool IsAutoStop
        {
            get { return m_autoStop; }
        }

        /// <summary>
        /// Hook for derived tests; returning false aborts Start before any calibration, regulator
        /// or signal state is changed.
        /// </summary>
        protected virtual bool PreStart(Earside earside)
        {
            return true;
        }

        /// <summary>
        /// Returns true when a run is started or already running, and false when PreStart refuses,
        /// the OpenFit prompt is cancelled or setup throws. While running, it only switches a
        /// manual run to auto-stop: after StartMsc, Start(true) sets m_autoStop and restarts the
        /// core with auto-stop, whereas Start(false) during an auto-stop run changes nothing.
        /// </summary>
        public virtual bool Start(Earside earside, bool autoStop = true)
        {
            StartCommand.Update();
            InformationText = null;

            if (IsRunning)
            {
                if (!m_autoStop & autoStop)
                {
                    m_autoStop = true;
                    RemCore.Start(true, earside);
                }
                return true;
            }

            // This check is done here instead of CanStart so can see earside
            if (!PreStart(earside))
                return false;

            m_autoStop = autoStop;

            try
            {
                // TeleLoop output bypasses signal calibration and level regulation, and it takes
                // the level straight from the core.
                if (TestSignal.OutputType.IsTeleLoop())
                {
                    // TeleLoop requires the driver to bypass all signal calibrations 
                    RemCore.BypassSignalCalibration = true;
                    LevelRegulator.Mode = LevelRegulatorMode.Bypass;
                }
                else
                {
                    // Null rather than false leaves the bypass choice to the core when the user
                    // has not forced it. A calibrated signal lets the regulator drive to the
                    // target; otherwise the regulator works in Auto mode.
                    RemCore.BypassSignalCalibration = IsSignalCalibrationBypassed ? true : (bool?) null;
                    LevelRegulator.Mode = IsSignalCalibrated ? LevelRegulatorMode.Calibrated : LevelRegulatorMode.Auto;
                }

                // OpenFit needs a calibration made with the hearing aid off: if recalibration is
                // requested or none exists, the user must confirm. Cancelling returns false before
                // IsRunning is set, and confirming clears the old calibration first.
                if (OpenFitControl.IsActive)
                {
                    if (OpenFitControl.Recalibrate || !OpenFitControl.IsCalibrated)
                    {
                        var result = SuiteProps.MessageBox(Resources.Openfit_Turn_off_the_hearing_aid,
                           Resources.OpenFit_Calibration, MessageBoxButton.OKCancel, null);
                        if (result != MessageBoxResult.OK)
                            return false;
                        OpenFitControl.ClearCalibration();
                    }
                }

                // IsRunning is set before the core starts so commands update at once; if anything
                // below throws, the catch block sets it back to false.
                IsRunning = true;
                TestSignal.SignalType = SignalType;
                TestSignal.Reset();

                // Picks the level source: TeleLoop copies the core level, a calibrated signal
                // gives the regulator its target, and otherwise GetActualLevel turns the UI level
                // into a signal level.
                if (TestSignal.OutputType.IsTeleLoop())
                {
                    TestSignal.Level = RemCore.Level;
                }
                else if (IsSignalCalibrated)
                {
                    LevelRegulator.TargetLevel = Level;
                }
                else
                {
                    TestSignal.Level = GetActualLevel(Level);
                }

                // With a calibrated OpenFit the level controls stay disabled for the run; without
                // OpenFit they are re-enabled.
                if (OpenFitControl.IsActive)
                {
                    if (OpenFitControl.IsCalibrated)
                    {
                        // Disable and gain controlling while using OpenFit
                        IsLevelEnabled = false;
                    }
                }
                else
                {
                    IsLevelEnabled = true;
                }

                // Uses IsAutoStop rather than the parameter, so a derived override of IsAutoStop
                // decides what the core and OnStarted receive.
                RemCore.Start(IsAutoStop, earside);
                OnStarted(IsAutoStop);
                if (TestSignal.OutputType.IsTeleLoop())
                {
                    TestSignal.IsPlaying = true;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any failure during setup is shown as a warning, and the run is marked as not
                // running, which also re-enables level control.
                SuiteProps.WarningMessageBox(ex.Message);
                IsRunning = false;
            }
            return false;
        }

        public virtual void Start(bool autoStop = true)
        {
            // Starts on both sides in dual-plot mode and on the current earside otherwise.
            Start(AvailableEarside, autoStop);
        }

        /// <summary>
        /// IsRunning is cleared first, so when RemCore.Stop raises the core's IsRunning change, the
        /// handler's call back into Stop returns at the first check instead of stopping twice. A
        /// second call to Stop does nothing.
        /// </summary>
        public virtual void Stop(bool saveData = false)
        {
            if (!m_isRunning)
                return;
            IsRunning = false;
            TestState = TestState.Undefined;
            RemCore.Stop(Earside.Both);
            TestSignal.IsPlaying = false;
            OnStopped(saveData);

            // This must be last to release the level regulator to prevent it from restarting in the test
            LevelRegulator.Mode = LevelRegulatorMode.Inactive;

            // These are UI settings and no longer used, clear on stop
            LeftRefLevel = 0d;
            RightRefLevel = 0d;

            // Collect garbage while stopped, not while testing for accurate timing measurements
            GC.Collect();
        }

        protected virtual void OnStarted(bool autoStop)
        {
        }

        protected virtual void OnStopped(bool saveData)
        {
        }

        protected virtual void EarsideChanged(Earside earside)
        {
            // Keeps the core's active side equal to the side shown.
            RemCore.ActiveEarside = earside;
        }

        /// <summary>
        /// The recalibration flag lives only for the duration of Start, which reads it to force the
        /// calibration prompt. Clearing it afterwards lets later starts reuse the new calibration.
        /// </summary>
        public virtual void StartOpenFitCalibration()
        {
            OpenFitControl.IsActive = true;
            OpenFitControl.Recalibrate = true;
            Start(true);
            OpenFitControl.Recalibrate = false;
        }

        public virtual void Reset(bool softReset = false)
        {
            // Clears the core's data and refreshes the progress binding; softReset is not used by
            // the base version.
            RemCore.Reset();
            UpdateProgress();
        }

        protected virtual bool CanSave(Earside earside)
        {
            // True only when the core holds a result for that side with at least one point.
            var result = RemCore.GetResult(earside);
            var points = result?.Points;
            return points != null && points.Length > 0;
        }

        protected virtual bool Save(Earside earside, ProbePoint[] points)
        {
            return false;
        }

        /// <summary>
        /// Passes the core's points for the side, or null when there is no result, to the
        /// point-based overload, which derived tests override to store them.
        /// </summary>
        protected virtual bool Save(Earside earside)
        {
            return Save(earside, RemCore.GetResult(earside)?.Points);
        }

        protected virtual bool Save(Earside earside, RemCurveData curveData)
        {
            return false;
        }

        /// <summary>
        /// Switching plot layout stops any run, because CanStart and the started earside depend on
        /// whether one or both sides are shown.
        /// </summary>
        protected void UpdateDualPlot()
        {
            Stop();

            OnPropertyChanged("ShowLeftGraph");
            OnPropertyChanged("ShowRightGraph");
            UpdateAllCurves();
            OnPropertyChanged("UseDualPlot");
            OnPropertyChanged("CanStart");
            UpdateCommands();
        }

        public virtual bool UseDualPlot
        {
            get { return GeneralRemSettings.UseDualPlot; }

            set
            {
                // Equal values return early, so the shared setting and the plot refresh are
                // touched only on a real change.
                if (value == UseDualPlot)
                    return;
                
                GeneralRemSettings.UseDualPlot = value;
                UpdateDualPlot();
            }
        }

        protected bool IsDualPlot
        {
            get { return UseDualPlot; }
        }

        /// <summary>
        /// Derived tests can override this to change how earsides are handled; IsDualEarside,
        /// IsEarsideEnabled and CanStart all follow it.
        /// </summary>
        protected virtual bool IsSingleEarside
        {
            get { return !IsDualPlot; }
        }

        protected bool IsDualEarside
        {
            get { return !IsSingleEarside; }
        }

        protected Earside AvailableEarside
        {
            get
            {
                return IsDualPlot ? Earside.Both : Earside;
            }
        }

        protected virtual bool IsEarsideEnabled(Earside earside)
        {
            // In dual mode every side is enabled; in single mode only the current earside is.
            return IsDualEarside || Earside == earside;
        }

        protected bool IsEarsideEnabled(int side)
        {
            // Converts a numeric side with ToEarside before the check.
            return IsEarsideEnabled(side.ToEarside());
        }

        /// <summary>
        /// Stores the signal and output conditions on a curve. Microphone signals keep no signal
        /// level, because nothing is played. Calibration details are filled in only when the
        /// hardware exposes an IRemHitCalibration that is valid for both sides, reusing any
        /// existing conditions object; otherwise they are cleared.
        /// </summary>
        protected virtual void SetCurveDataConditions(BaseRemCurveData curveData, Earside earside)
        {
            curveData.Conditions.SignalType = SignalType;
            curveData.Conditions.OutputType = SignalType.IsMicrophone() ? RemOutputType.Microphone : RemOutputType.Speakers;
            if (!SignalType.IsMicrophone())
            {
                curveData.Conditions.SignalLevel = Level;
            }
            var hwCalibration = RemCore.Hardware.Device.GetInterface<IRemHitCalibration>();
            if (hwCalibration != null && hwCalibration.IsValid(Earside.Both))
            {
                var conditions = curveData.CalConditions ?? new RemCalibrationConditions();
                conditions.DeviceName = m_iRemViewModel.Hardware.Name;
                conditions.DeviceSerial = hwCalibration.GetDeviceSerial(earside);
                conditions.MicrophoneSerial = hwCalibration.GetSerial(earside, RemHitCalibrationType.Probe);
                conditions.CalibrationTime = hwCalibration.GetCalibrationTime(earside, RemHitCalibrationType.Probe);
                curveData.CalConditions = conditions;
            }
            else
            {
                curveData.CalConditions = null;
            }
        }

        /// <summary>
        /// The earside is held by the owning view model, so every test sharing it sees the same
        /// side.
        /// </summary>
        public override Earside Earside
        {
            get { return m_iRemViewModel.Earside; }
            set { m_iRemViewModel.Earside = value; }
        }

        public override IEarsideController EarsideController
        {
            get { return m_iRemViewModel.EarsideController; }
        }

        public bool ShowLeftGraph
        {
            // Both graphs show in dual-plot mode; otherwise only the graph for the current side.
            get { return UseDualPlot || Earside == Earside.Left; }
        }

        public bool ShowRightGraph
        {
            get { return UseDualPlot || Earside == Earside.Right; }
        }

        public GeneralSettings GeneralSettings
        {
            get { return m_generalSettings; }
        }

        public GeneralRemSettings GeneralRemSettings
        {
            get { return m_iRemViewModel.GeneralRemSettings; }
        }

        public IRemHitCore RemCore
        {
            get { return m_iRemViewModel.RemHitCore; }
        }

        protected ILevelRegulator LevelRegulator
        {
            get { return RemCore.LevelRegulator; }
        }

        protected ITestSignal TestSignal
        {
            get { return RemCore.TestSignal; }
        }

        protected IOpenFitControl OpenFitControl
        {
            get { return RemCore.OpenFitControl; }
        }

        /// <summary>
        /// Turns OpenFit off when the new signal cannot use it, then refreshes the properties that
        /// depend on the signal.
        /// </summary>
        protected virtual void OnSignalChanged()
        {
            OnPropertyChanged("SignalType");

            // Reset OpenFit when cannot use it
            if (!CanUseOpenFit)
            {
                UseOpenFit = false;
            }

            OnPropertyChanged("CanUseOpenFit");
            OnPropertyChanged("IsSignalCalibrated");
            OnPropertyChanged("LevelStatus");
        }

        public virtual SignalType SignalType
        {
            // ReSharper disable once PossibleNullReferenceException
            get { return SignalsViewModel?.SignalType ?? default(SignalType); }

            // Changing the signal stops any run first; the test signal is updated only when a core
            // exists.
            set
            {
                if (value == SignalType)
                {
                    return;
                }

                Stop();
                // ReSharper disable once PossibleNullReferenceException
                SignalsViewModel.SignalType = value;
                if (RemCore != null)
                {
                    TestSignal.SignalType = SignalType;
                }

                OnSignalChanged();
            }
        }

        public virtual bool CanBypassSignalCalibration
        {
            get { return false; }
        }

        /// <summary>
        /// Toggling the bypass stops the run and recomputes the level units. Switching the bypass
        /// on also turns OpenFit off, because CanUseOpenFit needs the bypass off.
        /// </summary>
        public virtual bool IsSignalCalibrationBypassed
        {
            get { return m_isSignalCalibrationBypassed; }
            set
            {
                if (!SetProperty(value, ref m_isSignalCalibrationBypassed))
                    return;

                Stop();
                UpdateLevelStatus();
                if (m_isSignalCalibrationBypassed)
                {
                    UseOpenFit = false;
                }
                OnPropertyChanged("LevelStatus");
                OnPropertyChanged("CanUseOpenFit");
            }
        }

        protected virtual bool IsSignalCalibrated
        {
            get
            {
                // Generated signals count as calibrated, and file signals only when the test
                // signal can calibrate them; any bypass makes this false. A calibratable file
                // without bypass gives true, so Start uses the Calibrated regulator mode; a
                // non-calibratable file gives Auto mode and a level from GetActualLevel.
                return !IsSignalCalibrationBypassed &&
                    (SignalType.IsGenerated() || SignalType.IsFile() && TestSignal.CanCalibrate);
            }
        }

        /// <summary>
        /// Refreshes every command's can-execute state and the status text, which depends on
        /// CanStart.
        /// </summary>
        protected virtual void UpdateCommands()
        {
            StartCommand.Update();
            ToggleEarsideCommand.Update();
            StopCommand.Update();
            StartMscCommand.Update();
            StartOpenFitCalibrationCommand.Update();
            OnPropertyChanged("TestStatusText");
        }

        public virtual bool CanStart
        {
            // Single-earside mode asks whether the core is ready for the current side, and dual
            // mode whether it is ready for both.
            get { return RemCore.IsReady(IsSingleEarside ? Earside : Earside.Both); }
        }

        /// <summary>
        /// Leaving the running state always re-enables level control, so a lock set for OpenFit or
        /// a calibrated file lasts only for one run.
        /// </summary>
        public virtual bool IsRunning
        {
            get { return m_isRunning; }
            protected set
            {
                if (value == m_isRunning)
                    return;
                m_isRunning = value;
                if (!m_isRunning)
                {
                    IsLevelEnabled = true;
                }
                UpdateCommands();
                OnPropertyChanged("IsRunning");
            }
        }

        public int MinLevel
        {
            get { return 0; }
        }

        public int MaxLevel
        {
            // 100 for percentage units and 90 for dB units; MinLevel is 0 in both.
            get { return LevelStatus.IsPercent() ? 100 : 90; }
        }

        private int GetActualLevel(int level)
        {
            // Percent levels are scaled onto the width of the test signal's range: 50% with a
            // range of 0 to 80 gives (int)(50 * 80 / 100.0) = 40, truncated toward zero. dB levels
            // pass through unchanged.
            return LevelStatus.IsPercent() ? (int)(level * (TestSignal.MaxLevel - TestSignal.MinLevel) / 100.0) : level;
        }

        /// <summary>
        /// Writes go to the store matching the current units; the change is announced and then
        /// passed to OnLevelChanged. No range check happens here, unlike in ChangeLevel.
        /// </summary>
        public virtual int Level
        {
            get { return LevelStatus.IsPercent() ? m_levelPercent : m_level; }
            set
            {
                if (LevelStatus.IsPercent())
                    m_levelPercent = value;
                else
                    m_level = value;
                OnPropertyChanged("Level");
                OnLevelChanged(value);
            }
        }

        protected virtual void OnLevelChanged(int level)
        {
        }

        public virtual LevelStatus LevelStatus
        {
            // The base class always reports dB and ignores writes, so UpdateLevelStatus only has
            // an effect where a derived class overrides this property.
            get { return LevelStatus.DB; }
            // ReSharper disable once ValueParameterNotUsed
            set { }
        }

        protected virtual void UpdateLevelStatus()
        {
            // Speech and tones use plain dB, and custom signals use percent. Pink noise and any
            // other signal use DBS when calibrated and DBSPL otherwise.
            switch (SignalType)
            {
                case SignalType.Speech:
                    LevelStatus = LevelStatus.DB;
                    break;

                case SignalType.PinkNoise:
                    LevelStatus = IsSignalCalibrated ? LevelStatus.DBS : LevelStatus.DBSPL;
                    break;

                case SignalType.Tones:
                    LevelStatus = LevelStatus.DB;
                    break;

                case SignalType.CustomSignal:
                    LevelStatus = LevelStatus.Percentage;
                    break;

                default:
                    LevelStatus = IsSignalCalibrated ? LevelStatus.DBS : LevelStatus.DBSPL;
                    break;
            }
        }

        protected virtual void UpdateRefRms(Earside earside, double rms)
        {
            // Updates that arrive while the test is inactive are dropped.
            if (!IsActive)
            {
                return;
            }
            // A Both report sets both sides to the same value. RefLevel is announced only when the
            // report covers the side currently shown.
            if (earside.Includes(Earside.Left))
            {
                LeftRefLevel = rms;
            }
            if (earside.Includes(Earside.Right))
            {
                RightRefLevel = rms;
            }
            if (earside.Includes(Earside))
            {
                // Notify only active earside
                OnPropertyChanged("RefLevel");
            }
        }

        public virtual double GetRefLevel(Earside earside)
        {
            // Index() maps the side onto the 0 or 1 slot of the array.
            return m_refLevel[earside.Index()];
        }

        public double RefLevel
        {
            get { return GetRefLevel(Earside); }
        }

        public double LeftRefLevel
        {
            get { return m_refLevel[0]; }
            set { SetProperty(value, ref m_refLevel[0]); }
        }

        public double RightRefLevel
        {
            get { return m_refLevel[1]; }
            set { SetProperty(value, ref m_refLevel[1]); }
        }

        public TestState TestState
        {
            get { return m_testState; }
            set
            {
                // Only a real change continues. The two error states write their message into
                // InformationText; other states leave it alone, and it is cleared by Start and
                // Deactivate.
                if (!SetProperty(value, ref m_testState)) 
                    return;
                OnPropertyChanged("TestStatusText");

                switch (m_testState)
                {
                    case TestState.CannotReachLevel:
                        InformationText = Resources.CannotReachLevel;
                        break;

                    case TestState.TooMuchNoise:
                        InformationText = Resources.TooMuchNoise;
                        break;
                }
            }
        }

        public string TestStatusText
        {
            get
            {
                // Undefined and Ready show ready or disconnected depending on CanStart.
                // TooMuchNoise and any state not listed give an empty string, though TooMuchNoise
                // still shows its message through InformationText.
                switch (m_testState)
                {
                    case TestState.Undefined:
                    case TestState.Ready:
                        return CanStart ?
                            Resources.ReadyToTest :
                            Resources.DisconnectedString;

                    case TestState.CalibratingLevel:
                        return Resources.AdjustingLevel;

                    case TestState.Measuring:
                        return Resources.Measuring;

                    case TestState.WaitingForUser:
                        return Resources.WaitingForUser;

                    case TestState.CannotReachLevel:
                        return Resources.CannotReachLevel;
                }
                return String.Empty;
            }
        }

        public string InformationText
        {
            get { return m_informationText; }
            set { SetProperty(value, ref m_informationText); }
        }

        public IManualCommand ToggleEarsideCommand { get; }

        public IManualCommand StartCommand { get; }

        public IManualCommand StopCommand { get; }

        public IManualCommand StartMscCommand { get; }

        public IManualCommand LevelUpCommand { get; }

        public IManualCommand LevelDownCommand { get; }

        public IManualCommand StartOpenFitCalibrationCommand { get; }

        public bool CanUseOpenFit
        {
            // OpenFit needs a played signal, so microphone input and bypassed calibration rule it
            // out.
            get { return !SignalType.IsMicrophone() && !IsSignalCalibrationBypassed; }
        }

        public bool UseOpenFit
        {
            get
            {
                return OpenFitControl.IsActive;
            }
            set
            {
                // The state lives on the core's OpenFit control; equal values return early, so the
                // command refresh and notification run only on a real change.
                if (value == OpenFitControl.IsActive)
                    return;

                OpenFitControl.IsActive = value;
                StartOpenFitCalibrationCommand.Update();
                OnPropertyChanged("UseOpenFit");
            }
        }

        public virtual string CurveName
        {
            get { return m_curveName; }
            set { SetProperty(value, ref m_curveName); }
        }

        public virtual double TestProgress
        {
            get { return RemCore.TestProgress; }
        }

        protected void UpdateProgress()
        {
            OnPropertyChanged("TestProgress");
        }

        public bool HaveOpenFitCalibration
        {
            get { return OpenFitControl.IsCalibrated; }
        }

        public virtual bool IsLevelEnabled
        {
            get
            {
                return m_isLevelEnabled;
            }
            set
            {
                SetProperty(value, ref m_isLevelEnabled);
            }
        }

        public ProbeStateMonitorViewModels ProbeStateMonitorViewModels
        {
            // Null when the owning view model is not a BaseRemViewModel.
            get { return (m_iRemViewModel as BaseRemViewModel)?.ProbeStateMonitorViewModels; }
        }

        /// <summary>
        /// Steps are ignored while level control is disabled, and also when they would leave the
        /// MinLevel to MaxLevel range; nothing is clamped.
        /// </summary>
        private void ChangeLevel(int step)
        {
            if (!IsLevelEnabled)
                return;
            var newLevel = Level + step;
            if (newLevel < MinLevel || newLevel > MaxLevel) 
                return;
            Level = newLevel;
        }
    }
}
