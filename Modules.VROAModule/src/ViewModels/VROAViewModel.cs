/*
 * Runs the VRA module screen: the constructor loads the common and VRA settings and registers the
 * VROA and traditional VRA tests, and AddActionButtons builds the toolbar actions. Activate starts
 * the remote control server and IP broadcaster unless presentation is local, then keeps listening
 * to the common settings so that presentation, port or broadcast changes restart those services.
 * Deactivate undoes this in reverse order. The class also owns the live-video window and the
 * calibration flow, which pauses the selected test while the transducer dialog is open.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Common.Config.TestSettings.Common;
using Common.Interfaces;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SettingsUi.ViewModels;
using Common.SuiteTools;
using Cores.AudCalibration.ViewModels;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.AudBaseModule.ViewModels;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels.Common;
using Modules.VROAModule.Base;
using Modules.VROAModule.Base.Remote;
using Modules.VROAModule.ViewModels.Setup;
using Modules.VROAModule.Views;

#pragma warning disable 1591 // ignore missing comments warnings

namespace Modules.VROAModule.ViewModels
{
    public class VROAViewModel : BaseAudViewModel
    {
        /// <summary>
        /// Created once in the constructor and added to Tests, so it can be selected as the current
        /// test.
        /// </summary>
        private readonly VROATestViewModel m_vraTestViewModel;
        /// <summary>
        /// Besides being a test, this one is watched for IsLoggingEnabled changes, which drive the
        /// log-data action.
        /// </summary>
        private readonly TraditionalVRATestViewModel m_traditionalVRATestViewModel;

        /// <summary>
        /// The VRAs video window view model, or <c>null</c> when the window is closed
        /// </summary>
        protected VRAVideoViewModel m_vraVideoViewModel;

        private readonly VRAPlaylistManager m_vraPlaylistManager;
        /// <summary>
        /// Null whenever no server runs; Start/StopRemoteServer and the settings handler create and
        /// clear it.
        /// </summary>
        private VRARemoteServer m_remoteServer;
        /// <summary>
        /// Null whenever no broadcast runs; it always broadcasts on ControlPortNumber, the same
        /// port the remote server listens on.
        /// </summary>
        private IPBroadcaster m_ipBroadcaster;
        /// <summary>
        /// Stays null until GenerateGeneralSetup first creates it, so ShowSetup reaches it with a
        /// null check.
        /// </summary>
        private VROASetupViewModel m_setupViewModel;
        private ManualCommand m_calibrateCommand;

        public VROAViewModel(Modules.BaseModule.Module module)
            : base(module)
        {
            // Both settings objects are fetched here once; VRACommonSettings and VROASettings are
            // get-only and never replaced afterwards.
            VRACommonSettings = m_moduleController.SettingsManager.GetSetting<VRACommonSettings>();
            VROASettings = m_moduleController.SettingsManager.GetSetting<VROASettings>();
            SettingsViewModelFactory.Resources.Add(Common.Localization.Properties.VRAResources.ResourceManager);

            m_vraPlaylistManager = new VRAPlaylistManager(false);

            /* Tests */
            m_vraTestViewModel = new VROATestViewModel(m_moduleController, this);
            m_traditionalVRATestViewModel = new TraditionalVRATestViewModel(m_moduleController, this);

            // Lets IsTraditionalVraLoggingEnabled raise a change when the traditional test turns
            // logging on or off.
            m_traditionalVRATestViewModel.PropertyChanged += OnTraditionalVRATestViewModelPropertyChanged;

            ShownTestSettings = VROASettings.ShownTestSettings;
            // Tests are added in this order, VROA first and traditional VRA second.
            Tests.Add(m_vraTestViewModel);
            Tests.Add(m_traditionalVRATestViewModel);
        }

        protected override string PlaylistManagerKey
        {
            get { return "VROA"; }
        }

        public bool IsTraditionalVraLoggingEnabled
        {
            // True only while the traditional test is selected and its logging is on;
            // OnTestSelected and the traditional-test handler raise the change for each of the two
            // inputs.
            get { return this.IsTraditionalVRA && m_traditionalVRATestViewModel.IsLoggingEnabled; }
        }

        public override SpeechMaterialSettings SpeechMaterialSettings
        {
            // The common settings create this object on first read, so this getter does not return
            // null.
            get { return this.VRACommonSettings.SpeechMaterialSettings; }
        }

        protected override void AddActionButtons()
        {
            // The base buttons are only offered for a real device; a simulated device gets just
            // the VRA-specific actions below.
            if (!m_hardware.Device.IsSimulated)
            {
                base.AddActionButtons();
            }

            m_actions.Add(new BaseAction(
                Common.Localization.Properties.Resources.MonitorVideo_WindowTitle,
                new ManualCommand(ShowLiveVideo),
                new Common.Icons.VoVideoIcon()));

            // The log-data action gets a binding to IsTraditionalVraLoggingEnabled, so it follows
            // that property's change notifications.
            m_actions.Add(new BaseAction(
                Common.Localization.Properties.VRAResources.VROALogData,
                new ManualCommand(m_traditionalVRATestViewModel.ShowLoggingView),
                new Common.Icons.LogIcon(),
                null, new System.Windows.Data.Binding("IsTraditionalVraLoggingEnabled") { Source = this }));

            // The extra action's command can only execute on a real device, matching the early
            // return in Calibrate.
            m_calibrateCommand = new ManualCommand(Calibrate, () => !m_hardware.Device.IsSimulated );
            m_extraActions.Add(new BaseAction(Common.Localization.Properties.Resources.OpenCalibration, m_calibrateCommand, new Common.Icons.CalibrationIcon()));

            m_tools = new ToolbarView(this);
        }

        #region IHardwareHost Implementation
        public override IHardware Hardware
        {
            get { return this.m_hardware; }

            protected set
            {
                // Assigning the same instance returns early, so no duplicate base work and no
                // second Hardware notification happen.
                if (value == this.m_hardware)
                {
                    return;
                }

                base.Hardware = value;
                this.OnPropertyChanged("Hardware");
            }
        }

        /// <summary>
        /// After base activation, outputs come from the transducer settings if none exist yet, and
        /// the output matching DefaultOutputType is selected; for example, with a default of FF and
        /// outputs [AC, FF], FF is chosen, while with [AC] only, AC is the fallback, and with no
        /// outputs the selection becomes null.
        /// </summary>
        protected override void ActivateHardware(bool suspended)
        {
            base.ActivateHardware(suspended);
            // The first activation makes the outputs here, before BaseAudViewModel.Activate would.
            if (this.m_outputsViewModel == null)
                this.m_outputsViewModel = new OutputsViewModel(m_audSettings.GeneralAudSettings.TransducerSettings, this);

            // select the output that matches the default out of the available options
            this.m_outputsViewModel.SelectedOutputViewModel = this.m_outputsViewModel.AvailableOutputs.FirstOrDefault(n => n.OutputType == this.VRACommonSettings.DefaultOutputType) ??
                this.m_outputsViewModel.AvailableOutputs.FirstOrDefault();
        }
        #endregion

        protected override void OnTestSelected(ITest oldTest, ITest newTest)
        {
            // Both properties depend on SelectedTest, so bindings must be told to re-read them
            // after every test switch.
            this.OnPropertyChanged("IsTraditionalVRA");
            this.OnPropertyChanged("IsTraditionalVraLoggingEnabled");
        }

        /// <summary>
        /// Reference comparison against the one traditional test instance created in the
        /// constructor.
        /// </summary>
        public bool IsTraditionalVRA => this.SelectedTest == m_traditionalVRATestViewModel;

        /// <summary>
        /// Each part only starts if it is not already running, so repeated calls leave a running
        /// server and broadcaster untouched; with local presentation nothing starts at all.
        /// </summary>
        private void StartRemoteServer()
        {
            if (this.VRACommonSettings.IsLocalPresentation)
            {
                return;
            }

            if (this.RemoteServer == null)
            {
                this.RemoteServer = new VRARemoteServer();
                // The server listens on ControlPortNumber under ControlHostName; both are read
                // only at start, so later changes need a restart.
                this.RemoteServer.StartServer(this.VRACommonSettings.ControlPortNumber, this.VRACommonSettings.ControlHostName);
            }

            if (this.VRACommonSettings.EnableIPBroadcast && this.m_ipBroadcaster == null)
            {
                this.m_ipBroadcaster = new IPBroadcaster("$VRA");
                this.m_ipBroadcaster.StartServer(this.VRACommonSettings.ControlPortNumber);
            }
        }

        /// <summary>
        /// Null-conditional calls let this run when nothing was started; clearing through
        /// RemoteServer raises its change notification.
        /// </summary>
        private void StopRemoteServer()
        {
            this.RemoteServer?.StopServer();
            this.RemoteServer = null;
            this.m_ipBroadcaster?.Stop();
            this.m_ipBroadcaster = null;
        }

        /// <summary>
        /// Returns if already active; the server is started and the settings subscription added
        /// before base.Activate runs.
        /// </summary>
        public override void Activate()
        {
            if (this.IsActive)
            {
                return;
            }

            this.StartRemoteServer();
            this.VRACommonSettings.PropertyChanged += this.OnCommonSettingsPropertyChanged;

            base.Activate();

            if (this.VRACommonSettings.ScreenSettings.KeepScreenOn)
            {
                // ES_CONTINUOUS keeps these execution-state flags in effect after the call, so the
                // system and display stay awake while the module runs.
                NativeWindowsHelper.SetThreadExecutionState(NativeWindowsHelper.EXECUTION_STATE.ES_SYSTEM_REQUIRED | NativeWindowsHelper.EXECUTION_STATE.ES_DISPLAY_REQUIRED | NativeWindowsHelper.EXECUTION_STATE.ES_AWAYMODE_REQUIRED | NativeWindowsHelper.EXECUTION_STATE.ES_CONTINUOUS);
            }
        }

        /// <summary>
        /// Unsubscribes first so that settings changed while inactive cannot restart the server,
        /// then stops the services and closes any open video window before base deactivation.
        /// </summary>
        public override void Deactivate()
        {
            if (!this.IsActive)
            {
                return;
            }

            this.VRACommonSettings.PropertyChanged -= this.OnCommonSettingsPropertyChanged;
            this.StopRemoteServer();

            if (this.m_vraVideoViewModel != null)
            {
                SuiteProps.Dialog.CloseWindow(this.m_vraVideoViewModel);
            }

            base.Deactivate();
        }

        private void OnTraditionalVRATestViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only logging state is relayed; other property changes of the traditional test are
            // ignored here.
            if (args.PropertyName != nameof(TraditionalVRATestViewModel.IsLoggingEnabled))
            {
                return;
            }

            this.OnPropertyChanged(nameof(this.IsTraditionalVraLoggingEnabled));
        }

        /// <summary>
        /// Only three settings are handled; the services are stopped and rebuilt from the current
        /// setting values rather than patched in place.
        /// </summary>
        private void OnCommonSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(this.VRACommonSettings.IsLocalPresentation):
                    {
                        // do not allow remote clients when the LocalPresentation is true
                        if (this.VRACommonSettings.IsLocalPresentation)
                        {
                            // Stops both services directly so remote clients drop as soon as local
                            // presentation is turned on.
                            this.m_remoteServer?.StopServer();
                            this.m_remoteServer = null;
                            this.m_ipBroadcaster?.Stop();
                            this.m_ipBroadcaster = null;
                        }
                        else
                        {
                            // Turning local presentation off starts whatever is missing, including
                            // the broadcaster only if EnableIPBroadcast is set.
                            this.StartRemoteServer();
                        }

                        break;
                    }

                case nameof(this.VRACommonSettings.ControlPortNumber):
                {
                    // Both services are bound to the old port, so they are stopped and rebuilt;
                    // for example, a change from 39060 to 39070 rebinds both to 39070, while with
                    // local presentation StartRemoteServer returns and nothing runs.
                    this.StopRemoteServer();
                    this.StartRemoteServer();
                    break;
                }

                case nameof(this.VRACommonSettings.EnableIPBroadcast):
                {
                    // The broadcaster is always dropped first, then rebuilt only if broadcasting
                    // is enabled and presentation is remote; the server itself is not touched.
                    this.m_ipBroadcaster?.Stop();
                    this.m_ipBroadcaster = null;

                    if (this.VRACommonSettings.EnableIPBroadcast && !this.VRACommonSettings.IsLocalPresentation)
                    {
                        this.m_ipBroadcaster = new IPBroadcaster("$VRA");
                        this.m_ipBroadcaster.StartServer(this.VRACommonSettings.ControlPortNumber);
                    }

                    break;
                }
            }
        }

        #region default_settings

        public VRAPlaylistManager VraPlaylistManager
        {
            get { return this.m_vraPlaylistManager; }
        }

        /// <summary>
        /// Gets the VRAs test settings.
        /// </summary>
        /// <value>
        /// The VRAs test settings.
        /// </value>
        public VROASettings VROASettings
        {
            // Assigned once in the constructor.
            get;
        }

        /// <summary>
        /// Gets the common VRA settings.
        /// </summary>
        /// <value>
        /// The common VRA settings.
        /// </value>
        public VRACommonSettings VRACommonSettings
        {
            get;
        }
        #endregion default_settings

        /// <summary>
        /// Gets or sets the VRA remote server. Used by VRA and VROA for controlling from the patient room.
        /// </summary>
        /// <value>
        /// The remote server
        /// </value>
        public VRARemoteServer RemoteServer
        {
            get
            {
                return this.m_remoteServer;
            }

            set
            {
                // Passes the handler that relays the server's ClientCount changes as
                // IsRemoteClientConnected changes.
                this.SetProperty(value, ref this.m_remoteServer, this.OnVRARemoteServerPropertyChanged);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is remote client connected].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is remote client connected]; otherwise, <c>false</c>.
        /// </value>
        public bool IsRemoteClientConnected => this.m_remoteServer != null && this.m_remoteServer.ClientCount > 0;

        private void OnVRARemoteServerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IsRemoteClientConnected is derived from ClientCount, so only that property needs
            // forwarding.
            if (e.PropertyName == nameof(VRARemoteServer.ClientCount))
            {
                this.OnPropertyChanged(nameof(this.IsRemoteClientConnected));
            }
        }

        private void ShowLiveVideo()
        {
            // One video view model is created on first use and reused for later openings until the
            // module is deactivated.
            if (this.m_vraVideoViewModel == null)
            {
                this.m_vraVideoViewModel = new VRAVideoViewModel(this);
            }

            SuiteProps.Dialog.ShowWindow(this.m_vraVideoViewModel, (window, isOpen) =>
            {
                if (isOpen)
                {
                    // A default Rect means no position was saved yet, so the window keeps the
                    // dialog service's placement.
                    if (this.m_windowsPositionSettings.MonitorVideoWindowPosition.Position != default(Rect))
                    {
                        SuiteProps.Dialog.SetPosition(window, this.m_windowsPositionSettings.MonitorVideoWindowPosition.Position, true);
                    }
                    this.m_vraVideoViewModel.Activate();
                }
                else
                {
                    // On close the position is stored for the next opening before the video view
                    // model is deactivated.
                    this.m_windowsPositionSettings.MonitorVideoWindowPosition.Position = SuiteProps.Dialog.GetPosition(window);
                    this.m_vraVideoViewModel.Deactivate();
                }
            });
        }

        protected override void ShowSetup(bool show, ISetup selectedSetup = null)
        {
            if (show)
            {
                // Refreshes the setup filter before the base shows setups; skipped if no setup
                // view model exists yet.
                this.m_setupViewModel?.FilterSetups();
            }

            base.ShowSetup(show, selectedSetup);
        }

        protected override void OnTestsToShowCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            base.OnTestsToShowCollectionChanged(sender, args);
        }

        protected override bool CanCalibrate
        {
            get
            {
                // At or below Restricted access, calibration is refused whatever the device can do.
                if (this.m_accessManager.CurrentAccessLevel <= AccessLevel.Restricted)
                {
                    return false; // no calibration at patient access level
                }

                // If m_hardware is null the whole chain yields null, and calibration is refused.
                IAudiometerCalibrationStorage cal = this.m_hardware?.Device.GetInterface<IAudiometerCalibrationStorage>();
                return (cal != null)
                    && (!cal.IsReadOnly);
            }
        }

        internal void Calibrate()
        {
            // Simulated devices have nothing to calibrate, so neither the dialog nor the info view
            // is shown.
            if (this.m_hardware.Device.IsSimulated)
            {
                return;
            }

            if (this.CanCalibrate)
            {
                SuiteProps.StartWaitCursor();
                // The selected test is deactivated around the dialog and reactivated afterwards,
                // whatever the dialog result.
                this.SelectedTest.Deactivate(false);

                IList<OutputType> outputTypes = null;
                // When the base class's rule refuses calibration, the dialog is limited to the Sub
                // and AC2 outputs; otherwise null is passed and no list is given.
                if (!base.CanCalibrate)
                {
                    outputTypes = new List<OutputType>(2) { OutputType.Sub, OutputType.AC2 };
                }
                bool result = SuiteProps.Dialog.ShowDialog(
                    new TransducerSelectViewModel(this.m_hardware, m_moduleController.SettingsManager, this.OutputsViewModel?.Transducer, outputTypes)).IsOK();

                this.SelectedTest.Activate(false);
                // Records whether the dialog ended with OK.
                this.IsRecalibrated = result;
            }
            else
            {
                // Show Calibration Details
                SuiteProps.Dialog.ShowDialog(new CalibrationInfoViewModel(m_calibrationSettings));
            }
        }

        /// <summary>
        /// Generates the general setup.
        /// </summary>
        /// <returns></returns>
        protected override Common.Interfaces.Setup.ISetup GenerateGeneralSetup()
        {
            // Created on first request and reused, so ShowSetup filters the same instance that the
            // base class shows.
            return this.m_setupViewModel ?? (this.m_setupViewModel = new VROASetupViewModel(this));
        }
    }
}
