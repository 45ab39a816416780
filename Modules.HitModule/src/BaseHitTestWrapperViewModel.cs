using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Cores.Hit;
using Common.Config.TestSettings.Hit;
using Common.Data.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Modules.BaseModule.ViewModels;
using Modules.HitModule.ViewModels.Common;
using Common.Interfaces.Setup;
using Common.Interfaces.Core;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Hit;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using ManualCommand = Seldavex.MvvmTools.Commands.ManualCommand;

namespace Modules.HitModule.ViewModels
{
    /// <summary>
    /// Wraps one or more hit tests behind a single view model: it forwards start, stop, level and
    /// earside actions to the currently selected test, and it adds precalibration handling and the
    /// signal selection around them.
    /// </summary>
    internal class BaseHitTestWrapperViewModel : BaseTestViewModel, IHitTestViewModel
    {
        protected readonly HitModuleViewModel m_hitModuleViewModel;
        protected readonly IList<BaseHitTestViewModel> m_tests;
        protected BaseHitTestViewModel m_selectedTestViewModel;
        protected readonly HitSettings m_hitSettings;
        protected readonly HitSignalSettings m_hitSignalSettings;
        protected HitSignalsViewModel m_hitSignalsViewModel;
        protected IHitCore m_hitCore;
        protected bool m_autoStop;
        /// <summary>
        /// Default level and frequency; PresetTestParameters overwrites both from each newly
        /// selected test.
        /// </summary>
        protected int m_level = 70;
        protected int m_frequency = 1000;
        protected bool m_isLevelEnabled = true;
        protected double m_refMicRms;
        /// <summary>
        /// Backing value for IsBatchRunning; while true, IsLevelEnabled and IsSignalEnabled report
        /// false.
        /// </summary>
        protected bool m_isBatchRunning;
        /// <summary>
        /// Guards Construct so that the defaults, commands and event subscriptions are set up once,
        /// on the first Activate, even though Activate runs many times.
        /// </summary>
        private bool m_constructed = false;

        /// <summary>
        /// The localized short module name is passed as the title only for TestId.Hit; every other
        /// test id passes null to the base. A null test list becomes an empty list, so m_tests
        /// itself is never null.
        /// </summary>
        public BaseHitTestWrapperViewModel(TestId testId, HitModuleViewModel hitModuleViewModel, IList<BaseHitTestViewModel> tests = null) : 
            base(hitModuleViewModel.ModuleController, testId, testId == TestId.Hit
                ? EnumLocalizationConverter.Convert(ModuleId.Hit, "short")
                : null)
        {
            m_hitModuleViewModel = hitModuleViewModel;
            m_hitSettings = hitModuleViewModel.ModuleController.SettingsManager.GetSetting<HitSettings>();
            m_hitSignalSettings = m_hitSettings.HitSignalSettings;
            m_tests = tests ?? new List<BaseHitTestViewModel>();
        }

        public BaseHitTestWrapperViewModel(HitModuleViewModel hitModuleViewModel, IList<BaseHitTestViewModel> tests = null) : this(TestId.Hit, hitModuleViewModel, tests)
        {
        }

        /// <summary>
        /// Convenience overload that wraps a single test in a one-element list.
        /// </summary>
        public BaseHitTestWrapperViewModel(TestId testId, HitModuleViewModel hitModuleViewModel,
            BaseHitTestViewModel test) : this(testId, hitModuleViewModel, new List<BaseHitTestViewModel>(){test})
        {
        }

        private void Construct()
        {
            if (m_constructed)
                return;
            m_constructed = true;
            

            // When no signals are configured, RandomHit and RefMic are written into the shared
            // settings object, so the change is visible to anything else holding
            // HitSignalSettings.
            if (m_hitSignalSettings.Signals.Count <= 0)
            {
                m_hitSignalSettings.Signals.Add(SignalType.RandomHit);
                m_hitSignalSettings.Signals.Add(SignalType.RefMic);
            }

            // This goes through the HitSignalType setter, which calls Stop and pushes the value
            // into HitSignalsViewModel only when it differs from the current signal.
            HitSignalType = (HitSignalType)m_hitSignalSettings.DefaultSignal;


            m_hitModuleViewModel.PropertyChanged += OnHitModuleViewModelPropertyChanged;

            SwitchEarsideCommand = new ManualCommand(ToggleEarside);
            StartCommand = new ManualCommand(() => Start(true), () => CanStart(true));
            StartMscCommand = new ManualCommand(() => Start(false), () => CanStart(false));
            StopCommand = new ManualCommand(Stop, () => SelectedTest?.IsRunning ?? false);
            StartPrecalibrationCommand = new ManualCommand(StartPrecalibration, () => CanStartPrecalibration);
            LevelUpCommand = new ManualCommand(() => StepLevel(1), () => Level < MaxLevel);
            LevelDownCommand = new ManualCommand(() => StepLevel(-1), () => Level > MinLevel);
            // At this point m_selectedTestViewModel is still null, so the setter runs
            // PresetTestParameters. It activates the test only if IsActive is already true.
            SelectedTest = m_tests?.FirstOrDefault();

            DatabaseManager.DatabaseManagerPropertyChanged += OnDataPropertyChanged;
        }


        protected IHardware Hardware => m_hitModuleViewModel?.Hardware;

        protected HitControl HitControl => m_hitModuleViewModel.HitControl;

        protected virtual HitSignalsViewModel CreateSignalsViewModel()
        {
            return new HitSignalsViewModel(TestId.Hit, m_hitSettings.HitSignalSettings,
                new Command(() => m_hitModuleViewModel.ShowSetup(HitSignalSettings)));
        }

        public virtual HitSignalsViewModel HitSignalsViewModel
        {
            get
            {
                // Created lazily on first access and subscribed once, so every later access
                // returns the same instance with a single handler attached.
                if (m_hitSignalsViewModel == null)
                {
                    m_hitSignalsViewModel = CreateSignalsViewModel();
                    m_hitSignalsViewModel.PropertyChanged += OnSignalViewModelPropertyChanged;
                }

                return m_hitSignalsViewModel;
            }
        }

        private void OnSignalViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // A signal change while a test runs stops the test first, then re-raises HitSignalType
            // so that bindings read the new value through the getter.
            if (args.PropertyName == nameof(HitSignalsViewModel.SignalType))
            {
                Stop();
                OnPropertyChanged(nameof(HitSignalType));
            }
        }

        public override void Activate(bool loadDefaults = true)
        {
            // Construct must run before base.Activate, because the commands and SelectedTest it
            // sets up are used by the rest of this method and by UpdateCommands.
            Construct();
            base.Activate(loadDefaults);

            // The core is cached from the module on the first activation only; later activations
            // keep the cached instance.
            if (m_hitCore == null)
                m_hitCore = m_hitModuleViewModel.HitCore;

           HitSignalsViewModel.TestSignal = m_hitCore?.TestSignal;

            if (m_selectedTestViewModel == null)
            {
                // With no prior selection this picks the first test; an empty test list makes
                // First throw here. The setter does not call Activate on the old branch, so the
                // else path activates an existing selection explicitly.
                SelectedTest = m_tests.First();
            }
            else
            {
                m_selectedTestViewModel.Activate(loadDefaults);
            }
            
            // Presets
            Level = m_selectedTestViewModel.Level;

            // SubscribeEvents(true) unsubscribes first, so calling it on every Activate does not
            // stack duplicate handlers.
            SubscribeEvents(true);
        }

        public override void Deactivate(bool resetTest)
        {
            // The selected test is deactivated before the base class, and precalibration is turned
            // off on the way out.
            m_selectedTestViewModel?.Deactivate(resetTest);
            // Precalibration is switched off on every deactivation.
            UsePrecalibration = false;
            base.Deactivate(resetTest);
        }


        protected virtual bool CanStart(bool autoStop)
        {
            if (Hardware?.Device.IsSimulated ?? false)
                return false;

            if (m_selectedTestViewModel == null)
                return false;

            if (!m_selectedTestViewModel.CanStart)
                return false;

            // Auto-stop start (StartCommand) is still allowed while a test runs, as long as that
            // run was not itself started in auto-stop mode. The MSC start (autoStop false) is
            // allowed only when nothing is running.
            if (autoStop)
            {
                if (m_selectedTestViewModel.IsRunning && m_autoStop)
                    return false;
            }
            else
            {
                if (m_selectedTestViewModel.IsRunning)
                    return false;
            }

            return true;
        }

        public bool UsePrecalibration
        {
            // Without a precalibration control the property always reads false, and the setter
            // only raises the change notification.
            get { return Precalibrator?.IsActive ?? false; }
            set
            {
                if (Precalibrator != null)
                    Precalibrator.IsActive = value;
                OnPropertyChanged(nameof(UsePrecalibration));
            }
        }

        protected bool CanStartPrecalibration => 
            !(Hardware?.Device.IsSimulated ?? false) && m_selectedTestViewModel?.IsRunning == false;


        protected void StartPrecalibration()
        {
            // Recalibrate is true only for the duration of the synchronous Start call. Start sees
            // it, asks for confirmation and clears the old calibration; it is reset right after,
            // whatever Start returned.
            Precalibrator.IsActive = true;
            Precalibrator.Recalibrate = true;
            Start(true);
            Precalibrator.Recalibrate = false;
        }

        public override IEarsideController EarsideController => m_hitModuleViewModel.EarsideController;

        public bool IsSignalEnabled
        {
            // IsSignalEnabled and IsLevelEnabled share m_isLevelEnabled and the same conditions,
            // so setting either one changes both values. Each setter raises only its own property
            // name.
            get => m_isLevelEnabled && !IsBatchRunning && !(m_selectedTestViewModel?.IsLevelFixed ?? false);
            set => SetProperty(value, ref m_isLevelEnabled, nameof(IsSignalEnabled));
        }

        public bool IsLevelEnabled
        {
            get => m_isLevelEnabled && !IsBatchRunning && !(m_selectedTestViewModel?.IsLevelFixed ?? false);
            set => SetProperty(value, ref m_isLevelEnabled, nameof(IsLevelEnabled));
        }

        public bool IsPrecalibrationSupported => m_selectedTestViewModel != null && m_selectedTestViewModel.IsPrecalibrationSupported;

        protected bool Start(bool autoStop)
        {
            if (!CanStart(autoStop))
                return false;

            // A fresh calibration is needed when recalibration was requested or no calibration
            // exists yet. If the user does not confirm with OK, nothing is started and the method
            // returns false.
            if (Precalibrator != null && Precalibrator.IsActive)
            {
                if (Precalibrator.Recalibrate || !Precalibrator.IsCalibrated)
                {
                    if (SuiteProps.MessageBox(Resources.HitTestViewModel_StartPrecalibration_Make_sure_the_hearing_aid_is_turned_off,
                            Resources.HitTestViewModel_StartPrecalibration_Precalibration, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                        return false;

                    Precalibrator.ClearCalibration();
                }
            }

            if (Precalibrator?.IsActive ?? false)
            {
                // With a calibration kept from before, the level stays locked for the whole run;
                // OnTestPropertyChanged unlocks it when the test stops.
                if (!(Precalibrator.Recalibrate) && Precalibrator.IsCalibrated)
                    IsLevelEnabled = false;
            }
            else
                IsLevelEnabled = true;

            
            // Records the mode of the current run for CanStart; OnTestPropertyChanged resets it to
            // false when the test stops.
            m_autoStop = autoStop;


            
            return m_selectedTestViewModel.Start(autoStop);
        }

        public void Stop()
        {
            // Clearing the batch flag first re-enables the level and signal controls, then the
            // selected test, if any, is stopped.
            IsBatchRunning = false;

            m_selectedTestViewModel?.Stop();
        }

        public bool IsBatchRunning
        {
            get => m_isBatchRunning;
            set => SetProperty(value, ref m_isBatchRunning, nameof(IsBatchRunning));
        }

        /// <summary>
        /// Runs when the precalibrator reports a calibration. The test is stopped, then Task.Yield
        /// lets the current event handler return before the modal message box blocks.
        /// </summary>
        private async void PrecalibrationCalibrated()
        {
            Stop();
            await Task.Yield();
            
            SuiteProps.MessageBox(Resources.Openfit_Level_found__turn_on_the_hearing_aid, Resources.Level_found, MessageBoxButton.OK);
        }

        private void OnPrecalibratorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only the transition to calibrated triggers the follow-up; a change to not calibrated
            // is ignored.
            if (args.PropertyName == nameof(Precalibrator.IsCalibrated))
            {
                if (Precalibrator.IsCalibrated)
                {
                    PrecalibrationCalibrated();
                }
            }
        }

        /// <summary>
        /// Null whenever the core is not yet cached or has no precalibration control, which is why
        /// every use here is null-checked except inside StartPrecalibration and the calibrated
        /// callback.
        /// </summary>
        private IPrecalibrationControl Precalibrator => m_hitCore?.OpenFitControl;
        

        /// <summary>
        /// Receives reference microphone RMS values from the core's level regulator and publishes
        /// them through RefMicRms.
        /// </summary>
        private void OnNewRefRmsAvailable(double d)
        {
            RefMicRms = d;
        }

        private void OnHitModuleViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var name = args.PropertyName;
            if (name == nameof(HitModuleViewModel.Earside))
            {
                OnPropertyChanged(nameof(Earside));
                UpdateCommands();
            }
            else if (name == nameof(HitModuleViewModel.HitCore))
            {
                // Hit Core must be initialized first after construction
                
                m_hitModuleViewModel.HitCore.LevelRegulator.NewRms -= OnNewRefRmsAvailable;
                m_hitModuleViewModel.HitCore.LevelRegulator.NewRms += OnNewRefRmsAvailable;
            }
        }
        
        public override Earside Earside
        {
            get => m_hitModuleViewModel.Earside;
            set => m_hitModuleViewModel.Earside = value;
        }

        private void ToggleEarside()
        {
            // Any value other than Right switches to Right; Right switches to Left. The setter
            // writes through to the module, whose change notification then refreshes Earside and
            // the commands here.
            Earside = Earside == Earside.Right ? Earside.Left : Earside.Right;
        }

        public HitModuleViewModel HitModuleViewModel => m_hitModuleViewModel;

        public BaseHitTestViewModel SelectedTest
        {
            get => m_selectedTestViewModel;
            set
            {
                if (value == m_selectedTestViewModel)
                    return;

                // The outgoing test is stopped and fully reset before its handlers are removed, so
                // none of its final property changes reach this wrapper.
                if (m_selectedTestViewModel != null)
                {
                    m_selectedTestViewModel.Stop();
                    m_selectedTestViewModel.Deactivate(true);

                    SubscribeEvents(false);
                }

                m_selectedTestViewModel = value;

                if (m_selectedTestViewModel != null)
                {
                    // A new selection is activated and subscribed only while the wrapper is
                    // active; otherwise Activate handles both later.
                    if (IsActive)
                    {
                        m_selectedTestViewModel?.Activate(false);
                        SubscribeEvents(true);
                    }
                }

                if (m_selectedTestViewModel != null)
                    PresetTestParameters();

                // Level enablement, precalibration support, command states and clear-data
                // availability all depend on the selected test, so they are refreshed after every
                // change.
                OnPropertyChanged(nameof(IsLevelEnabled));
                this.OnPropertyChanged(nameof(IsPrecalibrationSupported));
                UpdateCommands();
                this.OnPropertyChanged(nameof(SelectedTest));
                this.OnPropertyChanged(nameof(CanClearData));
            }
        }

        protected virtual void PresetTestParameters()
        { 
            Frequency = m_selectedTestViewModel.Frequency;
            Level = m_selectedTestViewModel.Level;
        }

        /// <summary>
        /// Precondition: m_selectedTestViewModel is not null in either branch. The precalibrator
        /// handler is attached only if the core already exists at that moment.
        /// </summary>
        protected virtual void SubscribeEvents(bool subscribe)
        {
            if (subscribe)
            {
                SubscribeEvents(false);
                // ReSharper disable once PossibleNullReferenceException
                m_selectedTestViewModel.PropertyChanged += OnTestPropertyChanged;

                if (Precalibrator != null)
                    Precalibrator.PropertyChanged += OnPrecalibratorPropertyChanged;
            }
            else
            {
                // ReSharper disable once PossibleNullReferenceException
                m_selectedTestViewModel.PropertyChanged -= OnTestPropertyChanged;

                if (Precalibrator != null)
                    Precalibrator.PropertyChanged -= OnPrecalibratorPropertyChanged;
            }
        }

        protected virtual void UpdateCommands()
        {
            // Re-evaluates every command's can-execute predicate; it requires Construct to have
            // run, because the commands are created there.
            StartCommand.Update();
            StartMscCommand.Update();
            StopCommand.Update();
            StartPrecalibrationCommand.Update();
            LevelUpCommand.Update();
            LevelDownCommand.Update();
        }

        protected virtual void OnIsRunningChanged(bool isRunning)
        {
        }


        private void OnTestPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var name = args.PropertyName;
            // When the test stops, auto-stop mode is cleared and the level is unlocked again,
            // which undoes the lock set in Start. Subclasses are then told the new running state
            // through OnIsRunningChanged.
            if (name == nameof(m_selectedTestViewModel.IsRunning))
            {
                UpdateCommands();
                if (!m_selectedTestViewModel.IsRunning)
                {
                    m_autoStop = false;

                    // Stopping the test unlocks the level again.
                    IsLevelEnabled = true;
                }
                OnIsRunningChanged(m_selectedTestViewModel.IsRunning);
            }
            else if (name == nameof(m_selectedTestViewModel.IsAutoStop))
            {
                UpdateCommands();
            }
        }

        public IList<BaseHitTestViewModel> Tests => m_tests;

        public HitSettings HitSettings => m_hitSettings;


        public HitSignalSettings HitSignalSettings => m_hitSignalSettings;

        public HitSignalType HitSignalType
        {
            get => (HitSignalType)HitSignalsViewModel.SignalType;
            set
            {
                // Changing the signal stops the running test before updating the signal view
                // model. That view model's change event then reaches
                // OnSignalViewModelPropertyChanged, which calls Stop again and raises
                // HitSignalType.
                if ((SignalType)value != HitSignalsViewModel.SignalType)
                {
                    Stop();
                    HitSignalsViewModel.SignalType = (SignalType)value;
                }
            }
        }

        /// <summary>
        /// The curve type of the selected test.
        /// </summary>
        public HitCurveType CurveType => (m_selectedTestViewModel as IHitDataViewModel)?.CurveType ?? default;

        /// <summary>
        /// Without a selected test, the level range falls back to 0 through 90.
        /// </summary>
        public virtual int MinLevel => m_selectedTestViewModel?.MinLevel ?? 0;

        public virtual int MaxLevel => m_selectedTestViewModel?.MaxLevel ?? 90;

        public int Level
        {
            get => m_level;
            set
            {
                // The step commands are re-evaluated only when the value actually changes, because
                // their predicates compare Level with MinLevel and MaxLevel.
                if (SetProperty(value, ref m_level, nameof(Level)))
                {
                    LevelUpCommand.Update();
                    LevelDownCommand.Update();
                }
            }
        }

        public int Frequency
        {
            get => m_frequency;
            set => SetProperty(value, ref m_frequency, nameof(Frequency));
        }

        private void StepLevel(int dir)
        {
            // Only the sign of dir is used: the step is 1 with Ctrl held, otherwise 5. Example:
            // Level 88, MaxLevel 90, LevelUp without Ctrl gives 93, which is clamped to 90.
            var step = Math.Sign(dir) * (KeyboardHelper.IsCtrlDown ? 1 : 5);
            var level = Level + step;
            if (level > MaxLevel)
                level = MaxLevel;
            else if (level < MinLevel)
                level = MinLevel;
            Level = level;
        }

        public double RefMicRms
        {
            get => m_refMicRms;
            private set => SetProperty(value, ref m_refMicRms, nameof(RefMicRms));
        }

        /// <summary>
        /// True if any wrapped test has data, not only the selected one; ClearData likewise clears
        /// every test.
        /// </summary>
        public override bool CanClearData => m_tests.Any(t => t.CanClearData);
        
        public override void ClearData()
        {
            foreach (var test in m_tests)
                test.ClearData();
        }

        private void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Refreshes CanClearData whenever the database manager reports a change to HasData.
            if(e.PropertyName == "HasData")
                OnPropertyChanged(nameof(CanClearData));
        }

        public IKeyboardOverrider KeyboardOverrider => ModuleController.KeyboardOverrider;

        public ICommand SwitchEarsideCommand { get; set; }

        public ManualCommand StartPrecalibrationCommand { get; set; }

        public ManualCommand LevelUpCommand { get; set; }

        public ManualCommand LevelDownCommand { get; set; }

        public ManualCommand StartCommand { get; private set; }

        public ManualCommand StartMscCommand { get; private set; }

        public ManualCommand StopCommand { get; set; }

        /// <summary>
        /// Manual frequency stepping needs a running core, the RefMic signal and a selected test
        /// whose hit test is in MSC mode.
        /// </summary>
        private bool CanMoveFrequency =>
            (m_hitCore?.IsRunning ?? false) && HitSignalType == HitSignalType.RefMic &&
            m_selectedTestViewModel?.HitTest is IHitTestMsc hitTestMsc && hitTestMsc.IsMsc;

        public override bool CommandExecuter(Commands command)
        {
            // The selected test gets the first chance at each command; the wrapper handles it only
            // when the test does not report it as handled.
            if(SelectedTest?.CommandExecuter(command) == true)
                return true;

            switch (command)
            {
                case Commands.LevelUp:
                    // StepLevel uses only the sign of its argument, so passing 1 or 5 here gives
                    // the same result as LevelUpCommand.
                    StepLevel(KeyboardHelper.IsCtrlDown ? 1 : 5);
                    return true;
                case Commands.LevelDown:
                    StepLevel(KeyboardHelper.IsCtrlDown ? -1 : -5);
                    return true;

                case Commands.FrequencyDown:
                    // The frequency moves in steps of 1 Hz between 125 and the core's
                    // MaxFrequency. Outside that range, or when CanMoveFrequency is false, the
                    // command falls through to the base handler.
                    if (CanMoveFrequency && Frequency > 125)
                    {
                        Frequency--;
                        return true;
                    }
                    break;

                case Commands.FrequencyUp:
                    if (CanMoveFrequency && Frequency < m_hitCore.MaxFrequency)
                    {
                        Frequency++;
                        return true;
                    }
                    break;


                case Commands.Start:
                    StartCommand.Execute(null);
                    return true;

                case Commands.StartMsc:
                    // During a run the MSC start is skipped, but the command is still reported as
                    // handled so it does not reach the base.
                    if (!SelectedTest.IsRunning)
                        StartMscCommand.Execute(null);
                    return true;

                case Commands.Stop:
                    StopCommand.Execute(null);
                    return true;


                case Commands.ToggleCurveTypes:
                    SelectedTest?.ToggleCurveType();
                    return true;

                default:
                    return base.CommandExecuter(command);
            }

            return base.CommandExecuter(command);
        }

        protected override ISetup GenerateSetup()
        {
            // The setup view model edits the hit test settings for this wrapper's test id.
            return new HitTestSetupViewModel(m_hitModuleViewModel, m_hitSettings.HitTestSettings, TestId);
        }
    }
}
