/*
 * Runs a binaural test in which one external audio stream from ActControl is played to both ears,
 * with Channel1 routed left and Channel2 routed right, and patient presses arrive through an
 * ActResponseControl. Activate builds the controls, subscribes the handlers and configures both
 * channels. Deactivate stops the test and removes those subscriptions, so the two calls are meant
 * to alternate. Changes on the response control decide IsTestActionEnabled, which gates
 * stimulation and the contrast-level commands. A new ActScore on ActControl enables the
 * psychometric-function action. UpdateDataSet binds the view model to the session's ACT data set
 * and its first curve.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.Data;
using Common.Data.Aud.ACT;
using Common.Data.Helpers;
using Common.Icons;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Aud.ACT;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.AudBaseModule.ViewModels;
using Modules.AudModule.ACT.Models;
using Modules.AudModule.ACT.Views;
using Modules.AudModule.ACT.Views.SidePanels;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.AudModule.ACT.ViewModels
{
    public class ActTestViewModel : BaseAudiometryTestViewModel, IActDataViewModel
    {
        /// <summary>
        /// Help page keys that ModuleController.ShowHelp receives from NCLHelpCommand and
        /// DemoInformationCommand in the constructor.
        /// </summary>
        private const string NclHelpPage = "Aud.ACT.Guidance";
        private const string DemoInfoHelpPage = "Aud.ACT.Instructions";

        /// <summary>
        /// Created lazily by the ActGraphViewModel getter; the ActControl setter hands each new
        /// control to it once it exists.
        /// </summary>
        private ActGraphViewModel m_actGraphViewModel;

        private ActControl m_actControl;
        private ActResponseControl m_responseControl;

        private ActDataSet m_actDataSet;
        private ActCurveData m_actCurveData;

        /// <summary>
        /// Current demo playback; SetDemoMode is its only writer, and the three IsDemo properties
        /// compare against it.
        /// </summary>
        private DemoMode m_demoMode;
        /// <summary>
        /// Backing field for IsTestActionEnabled, which gates stimulation and the contrast
        /// commands.
        /// </summary>
        private bool m_isStimulateEnabled;

        /// <summary>
        /// Null until IsFeatureAllowed is first read; after that it holds the base answer from that
        /// first read.
        /// </summary>
        private bool? m_isFeatureAvailable;
        /// <summary>
        /// Kept in a field so UpdateCommands can call Update on it; it can execute only while
        /// HaveActScore is true.
        /// </summary>
        private readonly Command m_psychoCommand;

        public ActTestViewModel(IModuleController moduleController, BaseAudViewModel audViewModel) : base(Common.Interfaces.Enums.TestId.ACT, moduleController, audViewModel)
        {
            m_isLevelBinaural = true;

            // Adds the psychometric-function action to the base action list, backed by
            // ShowPsychoFunction and gated by HaveActScore.
            m_actions.Add(new Modules.BaseModule.ViewModels.Common.BaseAction(Resources.PsychometricFunction, m_psychoCommand=new Command(ShowPsychoFunction, () => HaveActScore), new SCurveIcon()));

            StopCommand = new Command(Stop);
            // Each contrast command moves the level by exactly one step and is enabled only while
            // IsTestActionEnabled holds.
            ContrastLevelUpCommand = new Command(() => MoveContrastLevel(1), () => IsTestActionEnabled);
            ContrastLevelDownCommand = new Command(() => MoveContrastLevel(-1), () => IsTestActionEnabled);

            NCLHelpCommand = new Command(() => ModuleController.ShowHelp(NclHelpPage));
            DemoInformationCommand = new Command(() => ModuleController.ShowHelp(DemoInfoHelpPage));
        }

        public override bool IsFeatureAllowed
        {
            get
            {
                // Once cached, the base property is not asked again, so later changes to the base
                // answer are not seen while this instance lives.
                if (m_isFeatureAvailable.HasValue)
                {
                    return m_isFeatureAvailable.Value;
                }

                var isAllowed = base.IsFeatureAllowed;

                m_isFeatureAvailable = isAllowed;

                return isAllowed;
            }
        }

        private void MoveContrastLevel(int dir)
        {
            // Accepts only levels from -4 to 16 inclusive. For example, at 16 a step of +1 gives
            // 17, which is out of range, so the level stays at 16. At -4 a step of -1 gives -5 and
            // is ignored the same way.
            var newLevel = ActControl.ContrastLevel + dir;
            if (newLevel >= -4 && newLevel <= 16)
            {
                ActControl.ContrastLevel = newLevel;
            }
        }

        /// <summary>
        /// The base class sees the same ACT data set that the DataSet property exposes.
        /// </summary>
        protected override IDataSet IDataSet => m_actDataSet;

        public ActDataSet DataSet
        {
            get => m_actDataSet;
            set => SetProperty(value, ref m_actDataSet);
        }

        public override bool IsMaskingSupported => false;

        public override bool IsLevel2Supported => true;

        public override bool ShowLevel2 => false;

        public override Earside Earside => Earside.Both;

        public ActControl ActControl
        {
            get => m_actControl;

            // Moves the PropertyChanged subscription from the old control to the new one, so a
            // replaced control no longer reports ActScore changes here.
            set
            {
                if (m_actControl == value)
                {
                    return;
                }

                if (m_actControl != null)
                {
                    m_actControl.PropertyChanged -= OnActControlPropertyChanged;
                }

                m_actControl = value;

                if (m_actControl != null)
                {
                    m_actControl.PropertyChanged += OnActControlPropertyChanged;
                }

                if (m_actGraphViewModel != null)
                {
                    m_actGraphViewModel.ActTestViewModel = m_actControl;
                }

                OnPropertyChanged(nameof(ActControl));
            }
        }

        public override void Activate(bool loadDefault = true)
        {
            if (IsActive)
            {
                return;
            }

            m_audViewModel.EarsideController.Earside = Earside.Both;
            AudioMode = AudioMode.HL;

            // The audiometer interface is fetched again only on first use or after the hardware
            // changes. Clearing m_responseControl forces it to be rebuilt below against the new
            // PatientResponse.
            if (m_audiometer == null || m_audiometer.Hardware != m_audViewModel.Hardware)
            {
                m_audiometer = m_audViewModel.Hardware.Device.GetInterface<IAudiometer>();

                if (m_audiometer != null)
                {
                    PatientResponse = m_audiometer.PatientResponse;
                }

                m_responseControl = null;

                Level2DownCommand.Update();
                Level2UpCommand.Update();
            }

            // The ActControl is built once and kept across activations, and the response control is
            // rebuilt whenever the hardware changes; the response handler is attached on every
            // activation because Deactivate detaches it each time.
            if (m_actControl == null)
            {
                ActControl = new ActControl(this);
            }
            if (m_responseControl == null)
            {
                m_responseControl   = new ActResponseControl(ActControl, PatientResponse);
            }
            m_responseControl.PropertyChanged += OnResponseControlPropertyChanged;

            if (m_outputsViewModel == null)
            {
                SetOutputsViewModel();
            }

            using (new SuspendUpdate(m_audiometer))
            {
                m_audiometer.AudioMode = AudioMode;

                // With loadDefault false, the signal type and levels from the previous activation
                // are kept.
                if (loadDefault)
                {
                    SignalType = AudiometryGeneralSettings.SignalSettings.DefaultSignal;
                    SetDefaultLevels();
                }

                // Both channels share ActControl.ExternalSignal, continuous pulse, the ACT
                // equalizer and a fixed level of 62.5. They differ only in output ear and input
                // index, 0 or 1. Presentation stays off until Start or a demo mode turns it on.
                Channel1.IsSignalPresented   = false;
                Channel1.OutputChannel       = m_outputsViewModel.CreateOutputChannel(Earside.Left);
                Channel1.PulseType           = PulseType.ContPulse;
                Channel1.SignalType          = SignalType.External;
                Channel1.ExternalAudioStream = ActControl.ExternalSignal;
                Channel1.EqualizerType       = SpeechEqType.ACT;
                Channel1.InputChannel        = 0;
                Channel1.Level               = 62.5;

                Channel2.IsSignalPresented   = false;
                Channel2.OutputChannel       = m_outputsViewModel.CreateOutputChannel(Earside.Right);
                Channel2.PulseType           = PulseType.ContPulse;
                Channel2.SignalType          = SignalType.External;
                Channel2.ExternalAudioStream = ActControl.ExternalSignal;
                Channel2.EqualizerType       = SpeechEqType.ACT;
                Channel2.InputChannel        = 1;
                Channel2.Level               = 62.5;
            }

            // Patient response input is enabled while the test is active; Deactivate disables it
            // again.
            if (m_patientResponse != null)
            {
                m_patientResponse.IsEnabled = true;
            }

            base.Activate(loadDefault);

            // Paired with the unsubscribe at the end of Deactivate.
            AudiometryGeneralSettings.PropertyChanged += OnAudiometryGeneralSettingsPropertyChanged;

            CreateDelayedTestTimer();

            ActControl.Activate();

            // Raised because StartStopActionEnabled depends on ActControl.IsValid, and the control
            // may have just been created.
            OnPropertyChanged(nameof(StartStopActionEnabled));

            UpdateCommands();
        }

        public override void Deactivate(bool resetTest)
        {
            // Stop runs first so that both channels are silenced and the response control is
            // stopped before the base teardown.
            Stop();

            base.Deactivate(resetTest);

            if (m_audiometer != null)
            {
                // The equalizer is cleared only when an audiometer exists, because Activate set it
                // only in that case.
                Channel1.EqualizerType = null;
                Channel2.EqualizerType = null;
            }

            if (m_responseControl != null)
            {
                m_responseControl.PropertyChanged -= OnResponseControlPropertyChanged;
                m_responseControl.Stop();
            }

            if (m_patientResponse != null)
            {
                m_patientResponse.IsEnabled = false;
            }

            // Silent keys are switched off when leaving the test, but only if the auto-deactivate
            // setting asks for it.
            if (AudiometryGeneralSettings.AutoDeactivateSilentKeys)
            {
                AudiometryGeneralSettings.UseSilentKeys = false;
            }

            // A resetting deactivation detaches the output view model from every summary entry.
            if (resetTest)
            {
                foreach (var summaryViewModel in m_audViewModel.AudSummary)
                {
                    summaryViewModel.OutputViewModel = null;
                }
            }

            // Null-conditional because Deactivate can run before any Activate has created the
            // control.
            ActControl?.Deactivate();

            AudiometryGeneralSettings.PropertyChanged -= OnAudiometryGeneralSettingsPropertyChanged;
        }

        protected override void SetOutputsViewModel()
        {
            // Offers only AC1 and FF outputs. The selection is the configured default output type
            // if it is available, otherwise the first available output, otherwise null.
            if (OutputsViewModel == null)
            {
                var outputTypes = new ObservableCollection<OutputType>();
                outputTypes.Add(OutputType.AC1);
                outputTypes.Add(OutputType.FF);

                OutputsViewModel = new OutputsViewModel(outputTypes, m_audViewModel, m_audSettings.GeneralAudSettings.TransducerSettings);

                OutputsViewModel.SelectedOutputViewModel = OutputsViewModel.AvailableOutputs.FirstOrDefault(n => n.OutputType == AudiometryGeneralSettings.DefaultOutputType) ??
                                                           OutputsViewModel.AvailableOutputs.FirstOrDefault();
            }
        }

        protected override void SetDefaultLevels()
        {
            Level = AudiometryGeneralSettings.DefaultLevel;
        }

        protected override int RoundLevel(double dbValue, double min, double max, int? units = null)
        {
            // Ignores the caller's units and always rounds with a unit of 1.
            return base.RoundLevel(dbValue, min, max, 1);
        }

        private void OnActControlPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only ActScore causes any reaction here; the IsStarted and IsStimulating cases fall
            // through without doing anything.
            switch (args.PropertyName)
            {
                case nameof(ActControl.IsStarted):
                    break;

                case nameof(ActControl.IsStimulating):
                    break;

                case nameof(ActControl.ActScore):
                    OnPropertyChanged(nameof(HaveActScore));
                    UpdateCommands();
                    break;
            }
        }

        private void OnResponseControlPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(ActResponseControl.IsWaitingForResponse):
                case nameof(ActResponseControl.PatientResponseState):
                    var oldState = IsTestActionEnabled;
                    // Test actions are allowed only while the test is running, no response is
                    // awaited, and PatientResponseState is false. For example, running with
                    // waiting false and state false gives true, while a held press that sets the
                    // state to true gives false. Commands are updated only when the value actually
                    // flips.
                    IsTestActionEnabled = IsRunning && !m_responseControl.IsWaitingForResponse && !m_responseControl.PatientResponseState;
                    if (oldState != IsTestActionEnabled)
                    {
                        UpdateCommands();
                    }

                    break;
            }
        }

        /// <summary>
        /// Created on first read with whatever m_actControl holds at that moment; a control
        /// assigned later reaches it through the ActControl setter.
        /// </summary>
        public ActGraphViewModel ActGraphViewModel => m_actGraphViewModel ?? (m_actGraphViewModel = new ActGraphViewModel(this, m_actControl));

        public override void ClearData()
        {
            // Clears the data set and the curve only when data is present; setting ActCurveData to
            // null adds nothing back.
            if (DataSet?.HasData == true)
            {
                DataSet.Clear();
                ActCurveData = null;
            }
        }

        protected override void CreateSidePanels()
        {
            // Side panels are built once, and the first one becomes the active panel.
            if (m_sidePanels.Count == 0)
            {
                m_sidePanels.Add(new Modules.BaseModule.ViewModels.Common.BaseSidePanel(new ControlsIcon(), new Controls(this)));
                ActiveSidePanel = m_sidePanels[0];
            }
        }

        private void OnAudiometryGeneralSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Only TestAudioMode is tracked; it is converted for the current output type.
                case nameof(AudiometryGeneralSettings.TestAudioMode) :
                    AudioMode = AudiometryGeneralSettings.TestAudioMode.ToAudioMode(OutputType);
                    break;
            }
        }

        /// <summary>
        /// Audio mode changes trigger no extra work in this test.
        /// </summary>
        protected override void OnAudioModeChanged()
        {

        }

        protected override void UpdateOutputType(OutputType outputType)
        {
            // Changing the output stops the test first. The channels are then rerouted, the audio
            // mode is recomputed for the new output, the ActControl filters are updated,
            // Transducer is raised and the levels are reset.
            Stop();

            using (new SuspendUpdate(m_audiometer))
            {
                Channel1.OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside.Left);
                Channel2.OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside.Right);

                AudioMode              = AudiometryGeneralSettings.TestAudioMode.ToAudioMode(outputType);
                ActControl.UpdateFilters();

                OnPropertyChanged("Transducer");

                SetDefaultLevels();
            }
        }

        public ICommand StopCommand { get; }

        /// <summary>
        /// Each IsDemo setter ignores the assigned value and selects its own mode; SetDemoMode
        /// raises change notifications for all three, so bound controls stay exclusive.
        /// </summary>
        public bool IsDemoNoise
        {
            get => m_demoMode == DemoMode.Noise;
            set => SetDemoMode(DemoMode.Noise);
        }

        public bool IsDemoSignal
        {
            get => m_demoMode == DemoMode.Signal;
            set => SetDemoMode(DemoMode.Signal);
        }

        public bool IsDemoCombined
        {
            get => m_demoMode == DemoMode.Combined;
            set => SetDemoMode(DemoMode.Combined);
        }

        public ICommand EditLegendItemCommentsCommand { get; }

        private void SetDemoMode(DemoMode demoMode)
        {
            // Reselecting the current mode does nothing, so the stimulus is not restarted.
            if (demoMode == m_demoMode)
            {
                return;
            }

            m_demoMode = demoMode;

            OnPropertyChanged(nameof(IsDemoNoise));
            OnPropertyChanged(nameof(IsDemoSignal));
            OnPropertyChanged(nameof(IsDemoCombined));

            switch (demoMode)
            {
                case DemoMode.Noise:
                    ActControl.Stimulate(false, false);
                    break;

                // Signal and Combined pass 16 and 9 to ActControl.Stimulate; Noise and Stop use
                // the two-flag overload.
                case DemoMode.Signal:
                    ActControl.Stimulate(true, 16, true);
                    break;

                case DemoMode.Combined:
                    ActControl.Stimulate(true, 9, true);
                    break;

                // Stop silences the control, turns presentation off and returns early, so the two
                // lines after the switch turn the channels on only for the three playing modes.
                case DemoMode.Stop:
                    ActControl.Stimulate(false, false);
                    Channel1.IsSignalPresented = false;
                    Channel2.IsSignalPresented = false;
                    return;
            }

            Channel1.IsSignalPresented = true;
            Channel2.IsSignalPresented = true;
        }

        public bool IsTestActionEnabled
        {
            get => m_isStimulateEnabled;
            set => SetProperty(value, ref m_isStimulateEnabled);
        }

        /// <summary>
        /// Only start presses act, and only while the test runs and test actions are enabled. The
        /// press disables test actions until the response control's next state change recomputes
        /// them.
        /// </summary>
        protected override void Test(bool start)
        {
            if (!IsRunning)
            {
                return;
            }

            if (start)
            {
                if (!IsTestActionEnabled)
                {
                    return;
                }

                IsTestActionEnabled = false;
                UpdateCommands();
                ActControl.Stimulate(true, false);
            }
        }

        private void Start()
        {
            if (IsRunning)
            {
                return;
            }

            // Set first so that a repeated Start call returns at the guard above.
            IsRunning = true;

            // Clears the previous curve, starts ActControl, turns both channels on, enables test
            // actions and then starts response tracking.
            ActCurveData?.Clear();

            ActControl.StartTest();

            Channel1.IsSignalPresented = true;
            Channel2.IsSignalPresented = true;

            IsTestActionEnabled = true;
            m_responseControl.Start();

            IsRunning = true;
        }

        public void StopTest()
        {
            Stop();
        }

        protected override void Stop()
        {
            // Even when no test is running, the demo is still put into Stop, so a playing demo is
            // silenced.
            if (!IsRunning)
            {
                SetDemoMode(DemoMode.Stop);
                return;
            }

            Channel1.IsSignalPresented = false;
            Channel2.IsSignalPresented = false;

            IsRunning = false;
            IsTestActionEnabled = false;
            ActControl.StopTest();
            m_responseControl.Stop();

            SetDemoMode(DemoMode.Stop);
        }

        /// <summary>
        /// Reads ActControl directly, so it relies on Activate having created the control.
        /// </summary>
        public override bool StartStopActionEnabled => base.StartStopActionEnabled && ActControl.IsValid;

        protected override void StartStop(bool test)
        {
            // Only the test flag toggles between Start and Stop; a false flag does nothing.
            if (test)
            {
                if (IsRunning)
                {
                    Stop();
                }
                else
                {
                    Start();
                }
            }
        }

        public override void UpdateDataSet(ISession session)
        {
            // Falls back to the first Aud session, returning if there is none. The device name and
            // serial are recorded on the session. An existing ACT data set is reused, or a new one
            // is created and added. The first curve is bound, or null if the set is empty.
            session = session ?? m_moduleController.Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
            if (session == null)
            {
                return;
            }

            session.DeviceName = Hardware.Name;
            session.DeviceSerial = Hardware.Device?.GetInterface<IProductInfo>()?.Serial;

            DataSet = session.FirstOrDefault(d => d.TestId == TestId.ACT) as ActDataSet;
            if (DataSet == null)
            {
                DataSet = new ActDataSet();
                session.Add(DataSet);
            }

            ActCurveData = DataSet.FirstOrDefault();
        }

        public ActCurveData ActCurveData
        {
            get => m_actCurveData;

            set
            {
                // A curve not yet in DataSet is appended when assigned, while null or an unchanged
                // value adds nothing. Assigning a non-null curve therefore needs DataSet to be set
                // already.
                if (SetProperty(value, ref m_actCurveData) && m_actCurveData != null && !DataSet.Contains(m_actCurveData))
                {
                    DataSet.Add(m_actCurveData);
                }
            }
        }

        public override bool CommandExecuter(Commands command)
        {
            // Space starts an idle test or stimulates a running one when actions are enabled.
            // HF_Silent stops the test. UP_SAVE and US_GUIDE step the contrast up or down when
            // actions are enabled. C1_I and C1_O are consumed without doing anything. Any other
            // command goes to the base class.
            switch (command)
            {
                case Commands.SPACE:
                    if (IsRunning)
                    {
                        if (IsTestActionEnabled)
                        {
                            Test(true);
                        }
                    }
                    else
                    {
                        Start();
                    }

                    return true;

                case Commands.HF_Silent:
                    Stop();
                    return true;

                case Commands.UP_SAVE:
                    if (IsTestActionEnabled)
                    {
                        ContrastLevelUpCommand?.Execute(null);
                    }

                    return true;

                case Commands.US_GUIDE:
                    if (IsTestActionEnabled)
                    {
                        ContrastLevelDownCommand?.Execute(null);
                    }

                    return true;

                case Commands.C1_I:
                    return true;

                case Commands.C1_O:
                    return true;
            }

            return base.CommandExecuter(command);
        }

        public bool HaveActScore => ActControl?.ActScore != null;

        private void ShowPsychoFunction()
        {
            // The guard repeats the command's can-execute check because the method can be reached
            // after the score was cleared.
            if (!HaveActScore)
            {
                return;
            }

            // Builds the graph from the control's S-curve, the score value and the recorded
            // responses, then shows it in a modal suite dialog.
            var actPsychoGraphViewModel = new ActPsychoGraphViewModel(ActControl.GetSCurve(), ActControl.ActScore.Value, ActControl.GetResponses());

            var dialog = new BaseDialogViewModel(actPsychoGraphViewModel, new PsychometricView(actPsychoGraphViewModel));
            dialog.Title = "Psychometric Function";
            SuiteProps.ShowDialog(dialog);
        }

        /// <summary>
        /// Called after anything that changes HaveActScore or IsTestActionEnabled, so the gated
        /// commands are updated together.
        /// </summary>
        private void UpdateCommands()
        {
            m_psychoCommand.Update();
            ContrastLevelUpCommand?.Update();
            ContrastLevelDownCommand?.Update();
        }

        public Command ContrastLevelUpCommand { get; }
        public Command ContrastLevelDownCommand { get; }

        public Command NCLHelpCommand { get; }
        public Command DemoInformationCommand { get; }

        protected override FrameworkElement GenerateView()
        {
            return new ActTestView(this);
        }

        protected override ISetup GenerateSetup()
        {
            return new ActSetupViewModel(this.m_moduleController.SettingsManager);
        }
    }
}
