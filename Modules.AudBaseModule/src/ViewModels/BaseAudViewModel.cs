/*
 * Provides the shared view model for audiometry test modules: it binds an audiometer device to the
 * session, along with its players, monitors, outputs and patient response. The constructor
 * registers the aud core, loads the settings, builds the playlist and speech material managers,
 * and creates one summary per ear. Assigning Hardware clears the cached device interfaces and runs
 * Construct, which detects screener mode and builds the monitor and player view models. The setter
 * then points the players, CD drive and talk-forward at the new audiometer. Activate connects the
 * device with updates suspended, picks an output, notifies tests, wraps the patient response and
 * resumes updates; Deactivate reverses this. Calibration checks, keyboard overriding while the
 * monitor dialog is open, and keyboard command routing complete the class.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Modules.AudBaseModule.Helpers;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Common;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Common.Config.Suite;
using Common.Config.Suite.Aud;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.Common;
using Common.Config.TestSettings.Common;
using Common.Icons;
using Common.Interfaces;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Playlists;
using Common.Playlists;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Common.Interfaces.Hardware.Aud;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Interfaces;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Helpers;
#pragma warning disable CS1998

namespace Modules.AudBaseModule.ViewModels
{
    /// <summary>
    /// Base for test sessions using old audiometry
    /// </summary>
    public class BaseAudViewModel : BaseModuleViewModel
    {
        /// <summary>
        /// Set through the Hardware setter, which also clears the two cached interfaces below so
        /// they are fetched again from the new device.
        /// </summary>
        protected IHardware m_hardware;
        protected IAudCore m_audCore;
        /// <summary>
        /// Cache filled lazily by the Audiometer getter; null until first read and whenever
        /// hardware changes.
        /// </summary>
        protected IAudiometer m_audiometer;
        protected readonly AudSettings m_audSettings;
        protected readonly GeneralSettings m_generalSettings;
        protected readonly CalibrationSettings m_calibrationSettings;
        protected MaintenanceSettings m_maintenanceSettings;
        protected readonly InputCalibrationSettings m_inputCalibrationSettings;
        protected OutputsViewModel m_outputsViewModel;
        protected MonitorsViewModel m_monitorsViewModel;
        protected TalkForwardViewModel m_talkForwardViewModel;
        protected readonly IPlaylistManager m_playlistManager;
        protected MediaPlayerViewModel m_filePlayerViewModel;
        protected MediaPlayerViewModel m_cdPlayerViewModel;
        protected readonly SpeechMaterialManager m_speechMaterialManager;
        protected SpeechMaterialViewModel m_speechMaterialViewModel;
        protected WordPlayerViewModel m_wordPlayerViewModel;
        protected readonly WindowsPositionSettings m_windowsPositionSettings;
        protected IAudHeadsetStateMonitor m_audHeadsetStateMonitor;

        /// <summary>
        /// One summary per ear; the constructor maps index 0 and 1 to an earside through ToEarside.
        /// </summary>
        private readonly AudSummary[] m_audSummary = new AudSummary[2];
        private bool m_isRecalibrated;
        /// <summary>
        /// Once the key chord in CanCalibrate sets this, nothing in the class resets it, so it
        /// stays true for the life of the instance.
        /// </summary>
        private bool m_forceCanCalibrate;
        private bool m_isScreener;
        /// <summary>
        /// Backing field of PatientResponse.
        /// </summary>
        private IPatientResponse cu;
        /// <summary>
        /// Keyboard overrider state saved while the monitor dialog is shown; null otherwise, which
        /// also stops it from being restored twice.
        /// </summary>
        private object m_kbdOverriderState;

        public BaseAudViewModel(Module module) : base(module)
        {
            m_audCore = Cores.Core.Aud.AudCore.Register();
            m_audSettings = ModuleController.SettingsManager.GetSetting<AudSettings>();
            m_generalSettings = ModuleController.SettingsManager.GetSetting<GeneralSettings>();
            m_calibrationSettings = ModuleController.SettingsManager.GetSetting<CalibrationSettings>();
            m_windowsPositionSettings = ModuleController.SettingsManager.GetSetting<WindowsPositionSettings>();
            m_inputCalibrationSettings = InputCalibrationSettings.Current;
            EarsideController.MakeDefaultEarside();
            m_playlistManager = new PlaylistManager(PlaylistManagerKey);
            // Shares m_playlistManager, so the file player and the PlaylistManager property work
            // on the same playlists as the speech material manager.
            m_speechMaterialManager = new SpeechMaterialManager(m_playlistManager, true);
            // Index 0 and 1 give the two ear summaries, each holding a reference back to this view
            // model.
            for (int index = 0; index < 2; index++)
                m_audSummary[index] = new AudSummary(index.ToEarside(), this);
            // Read once here; this class does not push later changes of the limit to the
            // converter.
            LevelWarningConverter.WarningLevel = m_audSettings.GeneralAudSettings.HighLevelWarningLimit;
        }

        /// <summary>
        /// Called from the constructor while it runs, so a derived override executes before the
        /// derived constructor body and must not rely on derived fields.
        /// </summary>
        protected virtual string PlaylistManagerKey { get { return "Audiometry"; } }

        /// <summary>
        /// Sets up the module for the audiometer of the newly assigned hardware
        /// </summary>
        protected virtual void Construct(IAudiometer audiometer)
        {
            // Relies on m_hardware already being set, which holds when the Hardware setter calls
            // this method.
            var featureControl = Hardware.Device.GetInterface<IFeatureControl>();
            // Example: a one-channel audiometer is always a screener; a two-channel one is a
            // screener only if the feature control allows Screener or denies TwoChannels. A
            // screener reports IsMaskingSupported as false.
            m_isScreener = (audiometer.Channels.Count == 1) ||
                           (featureControl != null && (featureControl.IsAllowed(AudFeature.Screener) || featureControl.IsDenied(AudFeature.TwoChannels)));
            // Keeps the core standard in step with later changes of the Standard setting.
            AudSettings.GeneralAudSettings.PropertyChanged += OnGeneralAudSettingsPropertyChanged;
            AudSettings.GeneralAudSettings.MonitorSettings.SetHardware(Hardware, null);
            // The chained assignment gives the audiometer and the core the same standard taken
            // from the settings.
            audiometer.Standard = m_audCore.Standard = AudSettings.GeneralAudSettings.Standard;
            // The monitors view model is created only once per instance, so a later hardware
            // change keeps the existing one.
            if ((audiometer?.Monitor != null) && (m_monitorsViewModel == null))
            {
                m_monitorsViewModel = new MonitorsViewModel(AudSettings.GeneralAudSettings.MonitorSettings, audiometer.Monitor);
                m_monitorsViewModel.PropertyChanged += OnMonitorsViewModelPropertyChanged;
            }
            // Both players are recreated on every call, replacing any earlier ones; the Hardware
            // setter assigns their MediaPlayer afterwards.
            m_filePlayerViewModel = new MediaPlayerViewModel(ModuleController.DialogHelper, m_speechMaterialManager.PlaylistManager, SpeechMaterialSettings, PlaylistType.Media) { ShowChannelSide = true };
            m_cdPlayerViewModel = new MediaPlayerViewModel(PlaylistType.Cd) { ShowChannelSide = true };
            // Runs after the monitors view model exists, because the monitor button depends on it.
            AddActionButtons();
        }

        protected virtual void AddActionButtons()
        {
            // Buttons are added only for features the device offers.
            if (Audiometer.TalkForward != null)
                m_actions.Add(new BaseAction(Resources.StartTalkForward, new ManualCommand(ShowTalkForward), new TalkForwardIcon(), null, null));
            if (m_monitorsViewModel != null)
                m_actions.Add(new BaseAction(Resources.ShowMonitorSettings, new ManualCommand(ShowMonitors), new TransducerIcon(), null, null));
        }

        public InputCalibrationSettings InputCalibrationSettings { get { return m_inputCalibrationSettings; } }

        /// <summary>
        /// Null when no hardware is assigned; otherwise fetched from the device once and cached
        /// until Hardware changes.
        /// </summary>
        public IAudiometer Audiometer { get { return m_audiometer ?? (m_audiometer = m_hardware?.Device.GetInterface<IAudiometer>()); } }

        public IAudHeadsetStateMonitor AudHeadsetStateMonitor { get { return m_audHeadsetStateMonitor ?? (m_audHeadsetStateMonitor = m_hardware?.Device.GetInterface<IAudHeadsetStateMonitor>()); } }

        public IPatientResponse PatientResponse
        {
            get { return cu; }
            set { SetProperty<IPatientResponse>(value, ref cu, nameof(PatientResponse)); }
        }

        public override IHardware Hardware
        {
            get { return m_hardware; }
            // Changing hardware clears the cached audiometer and headset monitor so that they are
            // fetched again from the new device. Construct must run before the players and talk-forward are
            // rewired, because it recreates the media player view models.
            protected set
            {
                // Reassigning the same hardware neither reruns Construct nor raises
                // PropertyChanged.
                if (value == m_hardware)
                    return;

                m_hardware = value;
                m_audiometer = null;
                m_audHeadsetStateMonitor = null;
                // When hardware is set to null, only the caches are cleared and the change is
                // notified; the players keep their previous MediaPlayer.
                if (m_hardware != null)
                {
                    Construct(Audiometer);
                    // Register with the media players:
                    if (m_filePlayerViewModel != null)
                        m_filePlayerViewModel.MediaPlayer = Audiometer.WavePlayer;
                    if (m_cdPlayerViewModel != null)
                        m_cdPlayerViewModel.MediaPlayer = Audiometer.CdPlayer;
                    // The CD drive path comes from HardwareSettings.CdDriveName.
                    if (Audiometer.CdPlayer != null)
                        Audiometer.CdPlayer.Path = m_moduleController.SettingsManager.GetSetting<HardwareSettings>().CdDriveName;
                    if (m_talkForwardViewModel != null)
                        m_talkForwardViewModel.Audiometer = Audiometer;
                    // Gives the audiometer the core's custom signal manager.
                    Audiometer.CustomSignalManager = m_audCore.CustomSignalManager;
                }
                OnPropertyChanged(nameof(Hardware));
            }
        }

        public IAudCore AudCore { get { return m_audCore; } }
        public AudStandard AudStandard { get { return m_audCore.Standard; } }

        public bool IsScreener { get { return m_isScreener; } }
        public bool IsMaskingSupported { get { return !m_isScreener; } }

        public bool IsTone { get { return (SelectedTest != null) && (SelectedTest.TestId == TestId.ToneAudiometry); } }

        /// <summary>
        /// Moves the subscription from the old test to the new one so only the selected test
        /// triggers notifications, then re-raises both dependent properties.
        /// </summary>
        protected override void OnTestSelected(ITest oldTest, ITest newTest)
        {
            if (oldTest != null)
                oldTest.PropertyChanged -= OnSelectedTestPropertyChanged;
            if (newTest != null)
                newTest.PropertyChanged += OnSelectedTestPropertyChanged;

            OnPropertyChanged(nameof(IsTone));
            OnPropertyChanged(nameof(CurrentAudioMode));
        }

        /// <summary>
        /// Falls back to HL when no test is selected or the test is not a
        /// BaseAudiometryTestViewModel.
        /// </summary>
        public AudioMode CurrentAudioMode { get { return (SelectedTest as BaseAudiometryTestViewModel)?.AudioMode ?? AudioMode.HL; } }

        /// <summary>
        /// Every property change of the selected test re-raises IsTone; an AudioMode change also
        /// raises CurrentAudioMode.
        /// </summary>
        void OnSelectedTestPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch(args.PropertyName)
            {
                case nameof(BaseAudiometryTestViewModel.AudioMode):
                    OnPropertyChanged(nameof(CurrentAudioMode));
                    break;
            }
            OnPropertyChanged(nameof(IsTone));
        }

        public IPlaylistManager PlaylistManager { get { var temp = m_speechMaterialManager.SpeechMaterials; return m_playlistManager; } }
        public virtual SpeechMaterialSettings SpeechMaterialSettings { get { return this.m_audSettings.GeneralSpeechSettings.SpeechMaterialSettings; } }
        /// <summary>
        /// Lazy fallback for access before Construct or Activate has created the player;
        /// MediaPlayer is null when there is no audiometer.
        /// </summary>
        public MediaPlayerViewModel FilePlayerViewModel { get { return m_filePlayerViewModel ?? (m_filePlayerViewModel = new MediaPlayerViewModel(m_moduleController.DialogHelper, PlaylistManager, SpeechMaterialSettings, PlaylistType.Media) { ShowChannelSide = true, MediaPlayer = Audiometer?.WavePlayer }); } }
        public MediaPlayerViewModel CdPlayerViewModel { get { return m_cdPlayerViewModel ?? (m_cdPlayerViewModel = new MediaPlayerViewModel(PlaylistType.Cd) { ShowChannelSide = true, MediaPlayer = Audiometer?.CdPlayer }); } }
        public SpeechMaterialViewModel SpeechMaterialViewModel { get { return m_speechMaterialViewModel ?? (m_speechMaterialViewModel = new SpeechMaterialViewModel(m_speechMaterialManager, SpeechMaterialSettings)); } }
        /// <summary>
        /// Creating the word player also forces creation of SpeechMaterialViewModel; the audiometer
        /// is captured at first access only.
        /// </summary>
        public WordPlayerViewModel WordPlayerViewModel { get { return m_wordPlayerViewModel ?? (m_wordPlayerViewModel = new WordPlayerViewModel(SpeechMaterialViewModel) { Audiometer = Audiometer }); } }
        
        public AudSummary[] AudSummary { get {return m_audSummary;} }
        public AudSettings AudSettings { get { return m_audSettings; } }
        public CalibrationSettings CalibrationSettings { get { return m_calibrationSettings; } }
        /// <summary>
        /// Settings are fetched on first access and cached.
        /// </summary>
        public MaintenanceSettings MaintenanceSettings { get { return m_maintenanceSettings ?? (m_maintenanceSettings = m_moduleController.SettingsManager.GetSetting<MaintenanceSettings>()); } } 

        /// <summary>
        /// Opens a dialog so the operator can talk to the patient via headset microphone
        /// </summary>
        public virtual void ShowTalkForward()
        {
            // Created on first use only if the device has talk-forward, then reused for later
            // calls.
            if ((m_talkForwardViewModel == null) && (Audiometer.TalkForward != null))
            {
                m_talkForwardViewModel = new TalkForwardViewModel(m_monitorsViewModel, AudSettings.GeneralAudSettings.MonitorSettings, this) {Audiometer = m_hardware.Device.GetInterface<IAudiometer>()};
            }
            if (m_talkForwardViewModel == null)
                return;
            // Acts as a toggle: opens the dialog when hidden and hides it by clearing IsShown when
            // shown.
            if (!m_talkForwardViewModel.IsShown)
            {
                SuiteProps.Dialog.ShowDialog(m_talkForwardViewModel);
            }
            else
            {
                m_talkForwardViewModel.IsShown = false;
            }
        }

        /// <summary>
        /// Ties the audiometer driver with the hardware that was just assigned by the 
        ///  ModuleController
        /// </summary>
        protected virtual void ActivateHardware(bool suspended)
        {
            // The setter runs Construct outside the try block, so its exceptions are not handled
            // here.
            Hardware = m_moduleController.GetHardware(ModuleId.Aud);
            IAudiometer audiometer = null;
            try
            {
                if (m_hardware != null)
                {
                    // The core gets the hardware before activation; the catch block sets it back
                    // to null on failure.
                    m_audCore.Hardware = m_hardware;
                    audiometer = this.Audiometer;
                    // We de-activate the equalization, so it won't run for it's first second,
                    //  and we can load the equalization without needing it to re-start later
                    //  (that will improve load time)
                    foreach (var channel in audiometer.Channels)
                        channel.SetEqualization(null, 0, false);
                    // Activate passes true and later calls ResumeUpdate, so state is applied once
                    // after all setup.
                    if (suspended)
                        audiometer.SuspendUpdate();
                    audiometer.Activate();

                    if (AudHeadsetStateMonitor != null)
                        AudHeadsetStateMonitor.IsActive = true;
                }
            }
            catch (Exception ex)
            {
                // Cleanup deactivates the audiometer and the headset monitor, ignoring their
                // errors, then resets the core hardware, logs the exception and queues the
                // message.
                try
                {
                    // Still null if the failure happened before the audiometer was read.
                    if (audiometer != null)
                        audiometer.Deactivate();
                }
                catch{} // Don't care about errors, as this is just so we don't let zombies lie about
                if (AudHeadsetStateMonitor != null)
                {
                    try
                    {
                        AudHeadsetStateMonitor.IsActive = false;
                    }
                    catch { } // Don't care about errors, as this is just so we don't let zombies lie about
                }
                m_audCore.Hardware = null;
                ErrorLogger.LogWithTime(nameof(Audiometer), ex);
                // BeginInvoke queues the message box on the current thread's dispatcher so it runs
                // after the current activation work.
                Dispatcher.CurrentDispatcher.BeginInvoke(
                    new Action(() => SuiteProps.ErrorMessageBox(Resources.CannotActivateAudiometer + "\n\n(" + ex.Message + ")"))
                );
            }
        }

        /// <summary>
        /// This method should undo what the overridable ActivateHardware does - i.e. disconnect the
        ///  audiometer driver from hardware
        /// </summary>
        protected virtual void DeactivateHardware()
        {
            // m_hardware is not cleared, so a later ActivateHardware assigns the same device and
            // the setter returns early without reconstructing.
            if (m_hardware != null)
            {
                Audiometer.Deactivate();
                if (AudHeadsetStateMonitor != null)
                    AudHeadsetStateMonitor.IsActive = false;
                m_audCore.Hardware = null;
            }
        }

        /// <summary>
        /// Called by the base when this module is about to open as the currently
        ///  active module in the test session window.
        /// </summary>
        public override void Activate()
        {
            ActivateHardware(true);

            // An output is chosen on first activation, when no outputs view model exists yet, and
            // on every activation when ResetOutputOnActivate is set.
            bool doDefaultOutput = (this.m_outputsViewModel == null) || m_audSettings.AudiometryGeneralSettings.ResetOutputOnActivate;

            if (m_outputsViewModel == null)
                m_outputsViewModel = new OutputsViewModel(m_audSettings.GeneralAudSettings.TransducerSettings, this);
            // If DefaultOutputType is not among the available outputs, the first output is chosen;
            // an empty list selects null.
            if (doDefaultOutput)
                m_outputsViewModel.SelectedOutputViewModel = m_outputsViewModel.AvailableOutputs.FirstOrDefault((OutputViewModel n) => n.OutputType == m_audSettings.AudiometryGeneralSettings.DefaultOutputType) ?? m_outputsViewModel.AvailableOutputs.FirstOrDefault();
            
            // Audiometry tests are told about activation before base.Activate runs.
            if (VisibleTests != null)
                foreach (var test in VisibleTests)
                    if (test is BaseAudiometryTestViewModel aud)
                        aud.OnModuleActivation(true);

            // Wraps the device patient response, or null when there is no audiometer; Deactivate
            // disposes the wrapper.
            PatientResponse = new SoftPatientResponse(Audiometer?.PatientResponse);
            
            base.Activate();

            // Only created here if still null, for example when no hardware was assigned and
            // Construct never ran.
            if (m_filePlayerViewModel == null)
                m_filePlayerViewModel = new MediaPlayerViewModel(m_moduleController.DialogHelper, PlaylistManager, SpeechMaterialSettings, PlaylistType.Media) { ShowChannelSide = true };
            if (m_cdPlayerViewModel == null)
                m_cdPlayerViewModel = new MediaPlayerViewModel(PlaylistType.Cd) { ShowChannelSide = true };

            Audiometer?.ResumeUpdate(doUpdate: true);                  // Resumes a suspended update state, if needed and updates current state
        }

        /// <summary>
        /// Called by the base when this module is being replaced by another module
        ///  in the test session window
        /// </summary>
        public override void Deactivate()
        {
            // Hardware is disconnected first, then the base deactivates, the patient response is
            // disposed and the tests are notified last.
            DeactivateHardware();

            base.Deactivate();

            // Only a SoftPatientResponse is disposed; setting the property to null raises
            // PropertyChanged.
            if (PatientResponse != null)
            {
                (PatientResponse as SoftPatientResponse)?.Dispose();
                PatientResponse = null;
            }

            if (VisibleTests != null)
                foreach (var test in VisibleTests)
                    if (test is BaseAudiometryTestViewModel aud)
                        aud.OnModuleActivation(false);

        }

        /// <summary>
        /// Returns status of calibration for a transducer
        /// Does not consider if calibration has expired
        /// </summary>
        /// <param name="transducer"></param>
        /// <returns>true if transducer in good status</returns>
        public bool IsCalibrated(ITransducer transducer)
        {
            // A null transducer or a null Calibration counts as not calibrated.
            if (!(transducer?.Calibration?.IsCalibrated() ?? false))
                return false;
            // With DenyExpired off, any calibrated transducer passes; otherwise the calibration
            // must be valid within CalibrationPeriod plus DenyExpiredGracePeriod.
            return !m_calibrationSettings.DenyExpired ||
                   transducer.Calibration.IsCalibrationValid(m_calibrationSettings.CalibrationPeriod, m_calibrationSettings.DenyExpiredGracePeriod);
        }
        /// <summary>
        /// Checks in order for uncalibrated, expired and soon-expiring calibrations, and shows at
        /// most one warning per call.
        /// </summary>
        public void CheckCalibration(ITransducer transducer)
        {
            // Simulated devices never warn; m_hardware must be non-null here.
            if (m_hardware.Device.IsSimulated)
                return;
            var calibration = transducer.Calibration;

            // Skipped when already warned in this session; HasBeenWarned is set only if the dialog
            // had a non-empty message and was actually shown.
            void _ShowWarning()
            {
                if (calibration.HasBeenWarnedInSession)
                    return;
                var vm = new CalibrationMessageDialogViewModel(m_calibrationSettings) { Transducer = transducer };
                if (!string.IsNullOrEmpty(vm.Message))
                {
                    SuiteProps.Dialog.ShowDialog(vm);
                    calibration.HasBeenWarned = true;
                }
            }

            if (!calibration.IsCalibrated())
            {
                _ShowWarning();
                return;
            }

            // Example: with CalibrationPeriod 12 the calibration expires twelve months after its
            // recorded time.
            var expirationDate =
                transducer.Calibration.GetTime().AddMonths(m_calibrationSettings.CalibrationPeriod);
            // Expired means the expiration date is strictly before today.
            if (expirationDate.CompareTo(DateTime.Now.Date) < 0)
            {
                _ShowWarning();
                return;
            }

            // The reminder, unlike the two warnings above, is suppressed after an earlier warning
            // or when the last warning was today.
            if (calibration.HasBeenWarned)
                return;
            if (calibration.LastWarningTime != null)
            {
                if (calibration.LastWarningTime.Value.Date == DateTime.Today)
                    return;
            }
            // Example: with CalibrationWarningPeriod 30 a reminder is shown if the expiration
            // falls before today plus 30 days.
            var remindDate = DateTime.Now.Date.AddDays(m_calibrationSettings.CalibrationWarningPeriod);
            if (expirationDate.CompareTo(remindDate) < 0)
            {
                _ShowWarning();
                return;
            }
        }
        public OutputsViewModel OutputsViewModel {get {return m_outputsViewModel;}}
        public bool HaveMonitors { get { return m_monitorsViewModel?.Monitor != null; } }
        public MonitorsViewModel MonitorsViewModel { get { return m_monitorsViewModel; } }

        public void ShowMonitors()
        {
            if (HaveMonitors)
                m_moduleController.DialogHelper.ShowDialog(m_monitorsViewModel);
        }
        
        /// <summary>
        /// Requires calibration rights or the forced chord, plus calibration storage that exists
        /// and is writable.
        /// </summary>
        protected virtual bool CanCalibrate
        {
            get
            {
                var canCalibrate = m_accessManager.HighestAccessLevel.CanCalibrate();
                if(!canCalibrate && !m_forceCanCalibrate )
                {
                    // The keyboard is checked only while rights are missing and the flag is not
                    // yet set; raising PropertyChanged makes bindings read the property again.
                    m_forceCanCalibrate = KeyboardHelper.IsCtrlShiftTabDown && KeyboardHelper.IsKeyDown(Key.C);
                    if (m_forceCanCalibrate)
                        OnPropertyChanged(nameof(CanCalibrate));
                }
                var storage = m_hardware?.Device.GetInterface<IAudiometerCalibrationStorage>();
                return (canCalibrate || m_forceCanCalibrate) && storage != null && !storage.IsReadOnly;
            }
        }

        public bool IsRecalibrated {
            get { return m_isRecalibrated; }
            // Raises PropertyChanged on every set, even when the value is unchanged.
            set
            {
                m_isRecalibrated = value;
                OnPropertyChanged(nameof(IsRecalibrated));
            }
        }

        /// <summary>
        /// Only the Standard property is handled; the core standard is updated before the change is
        /// raised.
        /// </summary>
        void OnGeneralAudSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch(args.PropertyName)
            {
            case nameof(GeneralAudSettings.Standard):
                m_audCore.Standard = AudSettings.GeneralAudSettings.Standard;
                OnPropertyChanged(nameof(AudStandard));
                break;
            }
        }
        void OnMonitorsViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch(args.PropertyName)
            {
            case nameof(MonitorsViewModel.IsShown):
            {
                var keyboardOverrider = m_moduleController.KeyboardOverrider;
                if (m_monitorsViewModel.IsShown)
                {
                    // Takes over the keyboard while the monitor dialog is shown; both handlers
                    // return false for every key.
                    m_kbdOverriderState = keyboardOverrider.SaveState();
                    keyboardOverrider.OverrideKeyUp = (_) => false;
                    keyboardOverrider.OverrideKeyDown = (key, repeat) =>
                    {
                        // Only a non-repeated Escape closes the dialog, which raises IsShown again
                        // and restores the saved state.
                        if (!repeat && key.Key == Key.Escape)
                        {
                            m_monitorsViewModel.IsShown = false;
                        }
                        return false;
                    };
                    keyboardOverrider.PreviewMode = false;
                }
                else
                {
                    // The null check restores the state only once and only if one was saved.
                    if (m_kbdOverriderState != null)
                    {
                        keyboardOverrider.RestoreState(m_kbdOverriderState);
                        m_kbdOverriderState = null;
                    }
                }
                break;
            }
            }
        }

        protected override bool CommandExecuter(Commands command)
        {
            // While setup is shown, every command goes straight to the base.
            if (!IsShowingSetup)
            {
                switch (command)
                {
                        case Commands.ShowMonitor:
                            ShowMonitors();
                            return true;
                        case Commands.ShowTalkForward:
                            ShowTalkForward();
                            return true;
                        case Commands.UseSinglePlot:
                            AudSettings.AudiometryViewSettings.UseDualPlot = false;
                            return true;
                        case Commands.UseDualPlot:
                            AudSettings.AudiometryViewSettings.UseDualPlot = true;
                            return true;
                        case Commands.ToggleSingleDualPlot:
                            AudSettings.AudiometryViewSettings.UseDualPlot = !AudSettings.AudiometryViewSettings.UseDualPlot;
                            return true;
                        case Commands.ToggleAdditionalSpeechInformation:
                            AudSettings.AudiometryViewSettings.ShowSpeechPhonemes = !AudSettings.AudiometryViewSettings.ShowSpeechPhonemes;
                            return true;
                        default:
                            // Output0 to Output5 map to indexes 0 to 5; for example Output2 with
                            // two outputs gives index 2, which is not below the count, so it is
                            // ignored. The command still reaches the base.
                            if (command >= Commands.Output0 && command <= Commands.Output5)
                            {
                                var index = command - Commands.Output0;
                                if (m_outputsViewModel != null && index < m_outputsViewModel.AvailableOutputs.Count)
                                    m_outputsViewModel.SelectedOutputViewModel = m_outputsViewModel.AvailableOutputs[index];
                            }
                            break;
                        // Pushed sets IsPushed and Released clears it on a SoftPatientResponse;
                        // both commands then also reach the base.
                        case Commands.LanguageInstructionsPushed:
                            if (PatientResponse is SoftPatientResponse pushedResponse)
                                pushedResponse.IsPushed = true;
                            break;
                        case Commands.LanguageInstructionsReleased:
                            if (PatientResponse is SoftPatientResponse releasedResponse)
                                releasedResponse.IsPushed = false;
                            break;
                        case Commands.ToggleShowBananaCurve:
                            AudSettings.AudiometryViewSettings.ShowSpeechBanana = !AudSettings.AudiometryViewSettings.ShowSpeechBanana;
                            return true;
                        case Commands.ToggleShowHearingLossLevel:
                            AudSettings.AudiometryViewSettings.ShowHearingLoss = !AudSettings.AudiometryViewSettings.ShowHearingLoss;
                            return true;
                }
            }
            return base.CommandExecuter(command);
        }

        internal void MaintenanceTesting()
        {
            // Reading MaintenanceSettings loads the settings lazily; nothing is opened when the
            // check is disabled.
            if (! MaintenanceSettings.EnableMaintenanceCheck)
                return;
            MaintenanceViewModel.Open(Audiometer,this, false);
        }
    }
}
