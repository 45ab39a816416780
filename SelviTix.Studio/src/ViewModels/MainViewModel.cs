/*
 * Acts as the main window's view model and as the IModuleController that modules receive. It finds
 * installed module assemblies, creates modules by reflection, tracks which of them are shown, and
 * switches the selected module together with the hardware device that module needs. The
 * constructor registers services and builds the window. It then opens the database, chosen from
 * settings, start mode and held keys, and may sign in the last user. Activate later logs in, loads
 * per-user settings, shown modules and hardware, and starts update, Imc and HearingBI work.
 * Keyboard input passes through the preview and key handlers to an open dialog, then the selected
 * module, then the key map. Database, session, journal and hardware events keep commands, title
 * and status text current and feed the recovery backup, auto-save and local report copies.
 * OnClosing runs a staged shutdown that can still be cancelled until the database disconnects.
 */
using Cores.Core.Aud;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;
using Seldavex.MvvmTools.Services.Interfaces;
using Common.Access;
using Common.Config.Suite;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Impedance;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Icons;
using Common.Interfaces.Access;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Interfaces.Symbol;
using Help;
using HearingBI;
using Common.Localization.Properties;
using SelviTix.Studio.Services;
using SelviTix.Studio.Views;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.Print.ViewModels;
using Common.SettingsUi.ViewModels;
using Cores.Core.Common;
using Common.Symbol;
using Common.SuiteTools;
using Common.SuiteTools.UpdateManager;
using SelviTix.Studio.ViewModels.Setup;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Win32;
using Type = System.Type;

namespace SelviTix.Studio.ViewModels
{
    /// <summary>
    /// Implements both the module host contract and the window contract: the constructor registers
    /// this one instance as IModuleController, and it also drives MainWindow.
    /// </summary>
    internal class MainViewModel : BaseViewModel, IModuleController, IWindowViewModel
    {
        #region Members
        /// <summary>
        /// Replaced only by CreateAccessManager; changes to its CurrentUser reload per-user
        /// settings through OnAccessManagerPropertyChanged.
        /// </summary>
        private AccessManager m_accessManager;
        /// <summary>
        /// Module ids whose '{id}Module.dll' exists in the install path; null until
        /// DetectPresentModules fills it once.
        /// </summary>
        IList<ModuleId> m_moduleIds;
        /// <summary>
        /// Every created module instance, kept sorted by ModuleId; lookups by ModuleId rely on at
        /// most one instance per id, which LoadModule keeps by checking before it adds.
        /// </summary>
        readonly IObservableCollection<IModule> m_modules;
        /// <summary>
        /// Sorted view over m_shownModules, returned by both ShownModules and ShownModuleIds.
        /// </summary>
        SortedObservableCollection<IModule> m_sortedShownModules;
        /// <summary>
        /// m_modules filtered to modules listed in the user's shown module ids that also report
        /// IsAvailable; Update must be called when that list changes for a module that already
        /// exists.
        /// </summary>
        FilteredObservableCollection<IModule> m_shownModules;
        /// <summary>
        /// Per-user list of module ids the user chose to show; null until InitializeUI first runs
        /// with the UI enabled.
        /// </summary>
        ShownModuleSettings m_shownModuleSettings;
        private IHardwareManager m_hardwareManager;
        /// <summary>
        /// Created in ActivateUi, so EarsideController is null until a visible UI has been
        /// activated.
        /// </summary>
        private EarsideController m_earsideController;
        bool m_isShowingJournalEditor;
        string m_moduleTitle;
        DatabaseType m_databaseType;
        IModule m_selectedModule;
        string m_title;
        string m_statusText;
        readonly IConfiguration m_configuration;
        /// <summary>
        /// Hardware used by the selected module; while it is set and not simulated,
        /// OnHardwareDeviceError is subscribed to its DeviceError event, and SelectModule
        /// unsubscribes before switching.
        /// </summary>
        IHardware m_selectedHardware;
        readonly ISettingsManager m_settingsManager;

        readonly SuiteSettings m_suiteSettings;
        readonly DatabaseSettings m_databaseSettings;
        readonly WindowsPositionSettings m_windowsPositionSettings;
        GeneralSettingViewModel m_generalSettingViewModel;
        private ImpSettings m_impSettings;
        bool m_isShowingSetup;
        private BackupHelper m_backupHelper;
        /// <summary>
        /// Set at the end of the first InitializeUI(true); every key handler ignores input until
        /// then.
        /// </summary>
        private bool m_isUiInitialized;
        private readonly JournalEditorViewModel m_journalEditorViewModel;
        private PrintingViewModel m_printingViewModel;
        private PrintSetupViewModel m_printSetupViewModel;

        private HardwareSelectionViewModel m_hardwareSelectionViewModel;
        private BaseDialogOwner m_dialogOwner;

        /// <summary>
        /// Key-to-command map for keys that neither a dialog nor the selected module consumed;
        /// stays null unless InitializeUI preloads modules and created the map.
        /// </summary>
        private KeyMap m_keyMap;
        private readonly KeyboardModifierSource m_keyboardModifierSource;
        private UpdateManager m_updateManager;
        /// <summary>
        /// Present only after ActivateHearingBI found a server path and an API key, so each use
        /// checks for null.
        /// </summary>
        private StudioHBIControl m_hbiControl;
        /// <summary>
        /// Started in the constructor and stopped in OnClosing.
        /// </summary>
        private StudioDataApi.StudioDataServer m_studioDataServer;

        #endregion

        #region Properties

        #region IModuleController
        public IConfiguration Configuration { get => m_configuration; }

        public IAccessManager AccessManager { get => m_accessManager; }

        public IList<ModuleId> ModuleIds { get => m_moduleIds; }

        public IObservableCollection<IModule> Modules { get => m_modules; }

        /// <summary>
        /// Both ShownModules and ShownModuleIds return the sorted shown module instances, not ids.
        /// </summary>
        public IObservableCollection<IModule> ShownModules { get => m_sortedShownModules; }

        public IObservableCollection<IModule> ShownModuleIds { get => m_sortedShownModules; }

        public ISettingsManager SettingsManager { get => m_settingsManager; }

        /// <summary>
        /// Created on first access from the configuration and reused afterwards;
        /// HardwareSelectionViewModel is built on this instance.
        /// </summary>
        public IHardwareManager HardwareManager { get => m_hardwareManager ?? (m_hardwareManager = new global::Hardware.HardwareManager.HardwareManager(Configuration)); }

        public IList<IHardware> SelectedHardware { get => HardwareSelectionViewModel.SelectedHardware; }

        public IDialogHelper DialogHelper { get => SuiteProps.Dialog; }

        public IEarsideController EarsideController { get => m_earsideController; }

        public IKeyboardOverrider KeyboardOverrider { get; }

        public IUser User
        {
            get => m_accessManager.CurrentUser;
        }

        public IDatabase Database
        {
            get => DatabaseManager.Database;
        }

        public IObservableCollection<ISession> Sessions
        {
            get => DatabaseManager.Sessions;
        }

        public IObservableCollection<IJournal> Journals
        {
            get => DatabaseManager.ClientJournals;
        }

        /// <summary>
        /// Returns an already loaded, available module if there is one. Otherwise, when the id is
        /// installed, it returns a fresh instance that is not added to m_modules. For example, an
        /// installed id with no loaded instance yields a newly created module on each such call,
        /// while one whose IsAvailable is false yields null.
        /// </summary>
        public IModule GetModuleIfAvailable(ModuleId moduleId)
        {
            IModule module = m_modules.FirstOrDefault(m => m.ModuleId == moduleId && m.IsAvailable);
            if (module != null)
                return module;
            // Ids that DetectPresentModules did not find count as unavailable, and no assembly
            // load is tried for them.
            if (m_moduleIds.All(m => m != moduleId))
                return null;  //Module not available
            module = CreateModule(moduleId);
            if (module == null)
                return null;
            return !module.IsAvailable ? null : module;
        }

        public IModule SelectedModule
        {
            get => m_selectedModule;
            set => SelectModule(value);
        }

        /// <summary>
        /// Switches modules in a fixed order: deactivate the old module, detach and close its
        /// hardware when the new module uses other hardware, open the new hardware, check its
        /// license, then activate the new module with optional parameters. Selecting the current
        /// module again does nothing, and null deselects and closes the hardware.
        /// </summary>
        internal void SelectModule(IModule module, object moduleParams = null)
        {
            if (m_selectedModule == module)
                return;

            SuiteProps.StartWaitCursor();
            // The old module is deactivated before any hardware change and stays deactivated even
            // if a later step fails.
            m_selectedModule?.Deactivate();
            // Clearing the module's own title makes UpdateTitle fall back to the new module's
            // short localized name.
            m_moduleTitle = null;
            try
            {
                IHardware newHardware = null;
                // The error handler is removed from the old device first and re-added below only
                // for real new hardware, so keeping the same hardware does not subscribe the
                // handler twice.
                if (m_selectedHardware != null)
                    m_selectedHardware.Device.DeviceError -= OnHardwareDeviceError;
                if (module != null)
                {
                    // A module may supply its own hardware; otherwise the shared slot for the
                    // module's hardware kind is used.
                    newHardware = module.TryGetHardware() ?? GetHardware(module.ModuleId);
                }

                if (m_selectedHardware != null)
                {
                    // The device stays open when the new module uses the same hardware, so
                    // switching between modules on one device does not reopen it.
                    if (m_selectedHardware != newHardware)
                        m_selectedHardware.Device.Close();
                }

                if (newHardware != null)
                {
                    // m_selectedHardware is replaced even if the open below fails, so a later
                    // switch still unsubscribes and closes this device.
                    m_selectedHardware = newHardware;
                    if (!newHardware.Device.IsSimulated)
                        newHardware.Device.DeviceError += OnHardwareDeviceError;
                    if (!newHardware.Device.IsOpen)
                        newHardware.Device.Open();
                    // When the device is still not open, the selection for this hardware kind
                    // falls back to simulated hardware and the user is told it is disconnected;
                    // the module is still selected below.
                    if (!newHardware.Device.IsOpen)
                    {
                        newHardware.Device.DeviceError -= OnHardwareDeviceError;
                        HardwareSelectionViewModel.SetHardware(module.ModuleId.HardwareNeeded(),
                            HardwareSelectionViewModel.SimulatedHardware);
                        SuiteProps.ErrorMessageBox(Resources.HardwareDisconnected, Resources.Hardware);
                    }
                    else
                    {
                        if (m_hbiControl != null)
                        {
                            // Caching the hardware for HearingBI is queued at idle priority
                            // instead of running during the switch.
                            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                                (Action)(() => m_hbiControl.CacheHardware(module.ModuleId.HardwareNeeded(), newHardware)));
                        }

                        IFeatureControl control = newHardware?.Device?.GetInterface<IFeatureControl>();
                        // If the device's feature control denies this module id, the hardware
                        // selection reverts to simulated. Returning here leaves m_selectedModule
                        // unchanged and raises no SelectedModule notification.
                        if (control != null && control.IsDenied((object)module.ModuleId))
                        {
                            SuiteProps.WarningMessageBox(Resources.ObtainLicense);

                            newHardware = HardwareSelectionViewModel.SimulatedHardware;
                            HardwareSelectionViewModel.SetHardware(module.ModuleId.HardwareNeeded(),
                                HardwareSelectionViewModel.SimulatedHardware);
                            return;
                        }
                    }
                }
                
                m_selectedModule = module;
                if (m_selectedModule != null)
                {
                    // BackgroundLoadModules holds this same lock while preloading, so activation
                    // waits for a running Preload of the same module.
                    lock (m_selectedModule)
                    {
                        // Parameters are set before Activate so the module can read them while
                        // activating; with null, the module keeps its current Parameters.
                        if (moduleParams != null)
                            m_selectedModule.Parameters = moduleParams;
                        m_selectedModule.Activate();
                    }
                }
                OnPropertyChanged("SelectedModule");
                UpdateTitle();
            }
            catch (Exception ex)
            {
                // Any failure leaves no module selected, and the current hardware is detached,
                // closed and forgotten before the error is logged and shown.
                m_selectedModule = null;
                if (m_selectedHardware != null)
                {
                    m_selectedHardware.Device.DeviceError -= OnHardwareDeviceError;
                    m_selectedHardware.Device.Close();
                    m_selectedHardware = null;
                }

                ErrorLogger.LogWithTime("Error", ex);
                SuiteProps.ErrorMessageBox(ex.Message);
            }

            // A full garbage collection runs after every switch that reaches this point, failed
            // ones included.
            GC.Collect();
        }

        /// <summary>
        /// Maps a module id to the shared hardware slot of the hardware kind it needs. For example,
        /// ModuleId.Rem7 returns RemHardware because Rem and Rem7 share that slot. Ids needing any
        /// kind other than Aud, Rem, Rem7 or Hit return null.
        /// </summary>
        public IHardware GetHardware(ModuleId moduleId)
        {
            switch (moduleId.HardwareNeeded())
            {
                case ModuleId.Aud:
                    return HardwareSelectionViewModel.AudHardware;
                case ModuleId.Rem:
                case ModuleId.Rem7:
                    return HardwareSelectionViewModel.RemHardware;
                case ModuleId.Hit:
                    return HardwareSelectionViewModel.HitHardware;
            }

            return null;
        }

        public void NewSession()
        {
            DatabaseManager.NewSession();
        }

        public bool SaveSessions(bool asNew = false)
        {
            return DatabaseManager.Save();
        }

        public void SaveSession(ISession session, bool asNew = false)
        {
            DatabaseManager.SaveSession(session, asNew);
            // The save command is refreshed because saving changes whether anything is left to
            // save.
            SaveSessionCommand?.Update();
        }

        public void UpdateSession(ISession session)
        {
            DatabaseManager.SetSession(session);
        }

        /// <summary>
        /// Leaving setup takes priority; only when setup is not shown does Back deselect the
        /// module, which also closes its hardware.
        /// </summary>
        public void Back()
        {
            if (m_isShowingSetup)
            {
                IsShowingSetup = false;
            }
            else
            {
                SelectedModule = null;
            }
        }

        /// <summary>
        /// Returns true at once when dispatcher shutdown has begun. Returns false while a modal
        /// dialog loop runs on the UI thread. Otherwise it runs OnClosing and returns true. Calls
        /// from other threads are repeated synchronously on the window's dispatcher.
        /// </summary>
        public bool CloseApplication()
        {
            if (View.Dispatcher.HasShutdownStarted)
                return true;
            if (!View.Dispatcher.CheckAccess())
                return View.Dispatcher.Invoke<bool>(CloseApplication);
            if (ComponentDispatcher.IsThreadModal)
                return false;

            OnClosing();
            return true;
        }

        /// <summary>
        /// Lets a module show its own title text; only an actual change rebuilds the window title.
        /// </summary>
        public string ModuleTitle
        {
            get => m_moduleTitle;
            set
            {
                if (SetProperty(value, ref m_moduleTitle))
                    UpdateTitle();
            }
        }

        /// <summary>
        /// Builds the window title as '&lt;module&gt;, &lt;client&gt;'. For example, a module short
        /// name S and a client with no birth date give 'S, ' followed by the client's full name.
        /// With no selected client, 'S, ' is followed by the localized no-client text. A birth date
        /// equal to the default DateTime counts as missing.
        /// </summary>
        void UpdateTitle()
        {
            string moduleTitle = m_moduleTitle;
            if (string.IsNullOrEmpty(moduleTitle) && SelectedModule != null)
                moduleTitle = EnumLocalizationConverter.Convert(SelectedModule.ModuleId, "short");

            IClient client = Database?.SelectedClient;
            string setTitle = !string.IsNullOrEmpty(moduleTitle) ? moduleTitle + ", " : string.Empty;
            setTitle += client != null ? client.GetFullName() + (client.DateOfBirth.HasValue && client.DateOfBirth.Value != default ? " - " + (client.DateOfBirth.Value).ToShortDateString() : "") : Resources.NoClientSelected;

            // The title is assigned through the calling thread's dispatcher queue rather than set
            // directly.
            _ = Dispatcher.CurrentDispatcher.BeginInvoke((Func<string>)(() => Title = setTitle));
        }

        /// <summary>
        /// With no explicit target, help follows the current screen: the setup view model's own
        /// help while setup is shown, otherwise the 'MainScreen' topic.
        /// </summary>
        void ShowHelp()
        {
            if (IsShowingSetup)
            {
                GeneralSettingViewModel.ShowHelp();
                return;
            }
            ShowHelp("MainScreen");
        }

        public void ShowHelp(string target)
        {
            HelpManager.ShowHelp(target);
        }

        public ICommand ShowHelpCommand
        {
            get;
            private set;
        }

        public bool IsShowingJournalEditor
        {
            get => m_isShowingJournalEditor;
            set
            {
                // Without a journal editor, which exists only when journals are supported, the
                // property stays false.
                if (m_journalEditorViewModel == null)
                    value = false;
                if (value == m_isShowingJournalEditor)
                    return;
                m_isShowingJournalEditor = value;
                if (m_isShowingJournalEditor)
                {
                    // ShowWindow calls back with isOpen true when the window opens and false when
                    // it closes, so a window closed by the user takes the same path as one closed
                    // here.
                    DialogHelper.ShowWindow(m_journalEditorViewModel, (window, isOpen) =>
                    {
                        if (isOpen)
                        {
                            // A default position means none was stored yet, so the window keeps
                            // its default placement.
                            if (m_windowsPositionSettings.JournalWindowPosition.Position != default)
                                WindowsPositionHelper.RecallPosition(m_windowsPositionSettings.JournalWindowPosition.Position, window);
                            m_journalEditorViewModel.Activate();
                        }
                        else
                        {
                            // Closing stores the position and resets the property; when the close
                            // came from this setter, the flag is already false and the nested set
                            // returns at once.
                            m_windowsPositionSettings.JournalWindowPosition.Position = WindowsPositionHelper.StorePosition(window);
                            IsShowingJournalEditor = false;
                            m_journalEditorViewModel.Deactivate();
                        }
                    });
                }
                else
                {
                    DialogHelper.CloseWindow(m_journalEditorViewModel);
                }

                OnPropertyChanged("IsShowingJournalEditor");
            }
        }

        /// <summary>
        /// A direct print, or Shift held, prints at once with the module's default template or the
        /// global default. Otherwise the print dialog opens with that template preselected. If
        /// neither default exists, the dialog opens with no template selected.
        /// </summary>
        public void Print(bool direct)
        {
            SuiteProps.StartWaitCursor();
            PrintingViewModel.Load();
            DatabaseManager.EnsureConnected();

            string GetPrintTemplate()
            {
                // A module-specific default wins over the global one; for example, with the Aud
                // module selected and an Aud entry in ModuleDefaultPrintTemplates, that entry's
                // path is used.
                if (SelectedModule != null && PrintingViewModel.PrintSettings.ModuleDefaultPrintTemplates.TryGetValue(SelectedModule.ModuleId, out string template))
                    return template;
                return PrintingViewModel.PrintSettings.GlobalDefaultPrintTemplate;
            }

            string path = (direct || KeyboardHelper.IsShiftDown ? GetPrintTemplate() : null);
            if (path != null)
            {
                PrintingViewModel.SelectedPath = path;
                PrintingViewModel.Print(true);
            }
            else
            {
                PrintingViewModel.SelectedPath = GetPrintTemplate();
                SuiteProps.Dialog.ShowDialog(PrintingViewModel);
            }

            GC.Collect();
        }

        /// <summary>
        /// A missing application dispatcher is treated as already being on the right thread.
        /// </summary>
        public bool CheckAccess()
        {
            return Dispatcher?.CheckAccess() ?? true;
        }
        public Dispatcher Dispatcher
        {
            get => Application.Current?.Dispatcher;
        }

        /// <summary>
        /// Resolved on every access, so it is null until a telemetry service is registered.
        /// </summary>
        public ITelemetryControl TelemetryControl { get => SeldavexServiceProvider.ResolveOrDefault<ITelemetryControl>(); }

        /// <summary>
        /// Switches the UI between shown and hidden. Asking for the current state returns true
        /// without any change. False is returned only when showing fails because no user could be
        /// logged in.
        /// </summary>
        public bool ShowUI(bool doShow)
        {
            if (doShow == !m_configuration.IsUiHidden)
                return true;

            m_configuration.IsUiHidden = !doShow;
            // The flag is read before InitializeUI sets it, so the block below runs only on the
            // first show of a UI that started hidden.
            bool isInitialized = m_isUiInitialized;
            InitializeUI(doShow);

            // A hidden Imc start limited the database to Aud and Rem sessions. On the first show,
            // the installed module list plus Aud and Tinnitus is used, and all data is reloaded
            // for the selected client.
            if (!isInitialized && doShow && IsRemImc)
            {
                DatabaseManager.ModuleIds = ModuleIds;
                if (!DatabaseManager.ModuleIds.Contains(ModuleId.Aud))
                    DatabaseManager.ModuleIds.Add(ModuleId.Aud);
                // The Aud module's tinnitus test keeps its results in tinnitus sessions.
                DatabaseManager.ModuleIds = new List<ModuleId>(DatabaseManager.ModuleIds) { ModuleId.Tinnitus };
                DatabaseManager.LoadDataPolicy = DatabaseManager.LoadDataPolicyType.LoadAll;
                Database.SelectedClient?.Load();
                DatabaseManager.LoadSessions();
            }

            Window window = (View as Window);
            if (doShow)
            {
                // If no user could be logged in, the configuration is marked hidden again and the
                // window hidden, so the app keeps running without UI.
                if (!ActivateUi())
                {
                    m_configuration.IsUiHidden = true;
                    window.Hide();
                    return false;
                }

                window.Show();
            }
            else
            {
                // Hiding also leaves setup and deselects the module, which closes that module's
                // hardware.
                window.Hide();
                if (m_isShowingSetup)
                    IsShowingSetup = false;
                SelectModule(null);
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Each get wraps the private handler in a new delegate; the returned bool tells whether
        /// the key was handled.
        /// </summary>
        public Func<Key, bool, bool> KeyPreviewDownFunction => new((key, repeat) => KeyPreviewDownHandler(key, repeat));
        public Func<Key, bool> KeyPreviewUpFunction => new(KeyPreviewUpHandler);
        public GenericManualCommand<Guid> SelectModuleCommand { get; private set; }
        public ManualCommand SaveSessionCommand { get; private set; }
        public ManualCommand SaveToFileCommand { get; private set; }
        public ManualCommand OpenFromFileCommand { get; private set; }
        public ManualCommand ClearSessionsCommand { get; private set; }
        public ManualCommand ShowJournalEditorCommand { get; private set; }
        public ManualCommand ShowSetupCommand { get; private set; }

        public ICommand PrintCommand { get; private set; }
        public ICommand BackCommand { get; private set; }
        public ManualCommand SelectNewPatientCommand { get; private set; }
        public ICommand OpenSupportPageCommand { get; private set; }
        public ICommand AboutCommand { get; private set; }

        public Func<Key, bool, bool> KeyDownFunction => new((key, repeat) => KeyDownHandler(key, repeat));

        public Func<Key, bool> KeyUpFunction => new(KeyUpHandler);

        public string Title
        {
            get => m_title;
            private set => SetProperty(value, ref m_title);
        }
        /// <summary>
        /// Exposes OnClosing, whose false result means closing was cancelled.
        /// </summary>
        public Func<bool> Closing => OnClosing;

        /// <summary>
        /// Created on first use; IsShowingSetup activates and deactivates it.
        /// </summary>
        public GeneralSettingViewModel GeneralSettingViewModel => m_generalSettingViewModel
            ?? (m_generalSettingViewModel = new GeneralSettingViewModel(this));

        /// <summary>
        /// Created on first use with the PrintSettings from the settings manager;
        /// PrintSetupViewModel is built on top of this instance.
        /// </summary>
        public PrintingViewModel PrintingViewModel => m_printingViewModel
            ?? (m_printingViewModel = new PrintingViewModel(m_settingsManager.GetSetting<PrintSettings>(), this));

        public PrintSetupViewModel PrintSetupViewModel => m_printSetupViewModel
            ?? (m_printSetupViewModel = new PrintSetupViewModel(PrintingViewModel, SettingsManager.GetSetting<PrintSettings>(), this));

        /// <summary>
        /// Lists real hardware used by shown modules as 'name: device' pairs joined by ', '. For
        /// example, one shown module S on non-simulated device D gives 'S: D'. The Imp device from
        /// ImpSettings is added when the Imp module is installed and shown. The result is null
        /// before InitializeUI built m_shownModules, and empty when nothing qualifies.
        /// </summary>
        public string HardwareDescription
        {
            get
            {
                if (m_shownModules == null)
                    return null;
                List<string> hardwares = new List<string>();
                foreach (ModuleId moduleId in HardwareSelectionViewModel.SupportedByHardwareModuleIds)
                {
                    // Missing or simulated hardware, and module ids that are not installed, are
                    // left out.
                    if (HardwareSelectionViewModel.GetHardware(moduleId) == null ||
                        HardwareSelectionViewModel.GetHardware(moduleId).Device.IsSimulated || !ModuleIds.Contains(moduleId))
                        continue;
                    // Hardware counts when any shown module needs the same hardware kind, not only
                    // the module with this exact id.
                    if (m_shownModules.Any(m => m.ModuleId.HardwareNeeded() ==
                        moduleId.HardwareNeeded())) //Is of concern
                        hardwares.Add(EnumLocalizationConverter.Convert(moduleId, "short") + ": " + HardwareSelectionViewModel.GetHardware(moduleId).Name);
                }

                if (!string.IsNullOrEmpty(m_impSettings?.Device) && ModuleIds.Contains(ModuleId.Imp) && m_shownModules.Any(m => m.ModuleId == ModuleId.Imp))
                    hardwares.Add(EnumLocalizationConverter.Convert(ModuleId.Imp, "short") + ": " + m_impSettings.Device);
                return string.Join(", ", hardwares);
            }
        }

        public Type WindowsType { get => typeof(MainWindow); }

        /// <summary>
        /// Created on first use; building it also creates the HardwareManager.
        /// </summary>
        public HardwareSelectionViewModel HardwareSelectionViewModel => m_hardwareSelectionViewModel
            ?? (m_hardwareSelectionViewModel = new HardwareSelectionViewModel(HardwareManager, m_settingsManager));

        #endregion

        #region HearingBI


        /// <summary>
        /// Returns null when HearingBI is not set up or cannot accept data, so callers skip
        /// sending.
        /// </summary>
        private IList<HBIControl.BinaryPacket> MakeHearingBIPackets()
        {
            if (m_hbiControl == null || !m_hbiControl.CanAcceptData)
                return null;
            return m_hbiControl.CreateDataPackets();
        }

        /// <summary>
        /// Returns true when there is nothing to send; otherwise it blocks until SendData, run on a
        /// thread-pool thread, returns its result.
        /// </summary>
        private bool SendToHearingBI()
        {
            IList<HBIControl.BinaryPacket> packets = MakeHearingBIPackets();
            if (packets == null)
                return true;
            return Task.Run(() => m_hbiControl.SendData(packets)).Result;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The order matters. Services and settings come first, then the window and its handle,
        /// module detection and UI setup, then the database module list, the database and the user.
        /// An early return after a failed database open skips the journal editor, auto-login and
        /// the argument listener.
        /// </summary>
        public MainViewModel(IConfiguration configuration, DatabaseType databaseType = DatabaseType.Undefined)
        {
            // Modules are ordered by the int difference of their ModuleId values, so a lower enum
            // value sorts first; for underlying values 2 and 5, the comparer returns -3.
            m_modules = new SortedObservableCollection<IModule>(
                new AsyncObservableCollection<IModule>(),
                (module, otherModule) => module.ModuleId - otherModule.ModuleId);
            SeldavexServiceProvider.Register<IIdleTaskMangerService>(new IdleTaskManagerService());
            SeldavexServiceProvider.Register<IKeyboardOverrider>(KeyboardOverrider = new KeyboardOverrider());
            SeldavexServiceProvider.Register<IKeyboardModifierSource>(m_keyboardModifierSource = new KeyboardModifierSource());
            m_configuration = configuration;
            m_databaseType = databaseType;
            EnumLocalizationConverter.BaseResourceManager = EnumResources.ResourceManager;
            EnumLocalizationConverter.UndefinedValueResource = nameof(EnumResources.Enum_Undefined);
            SettingsViewModelFactory.Resources = new List<System.Resources.ResourceManager>
                {SettingsResources.ResourceManager, global::Common.Localization.Properties.Resources.ResourceManager};

            m_settingsManager = Configuration.SettingsManager;
            // A hidden start keeps settings read-only so nothing is written back; ActivateUi makes
            // them writable again.
            if (m_configuration.IsUiHidden)
                m_settingsManager.IsReadOnly = true;
            m_suiteSettings = m_settingsManager.GetSetting<SuiteSettings>();
            m_databaseSettings = m_settingsManager.GetSetting<DatabaseSettings>();
            m_windowsPositionSettings = m_settingsManager.GetSetting<WindowsPositionSettings>();


            SeldavexServiceProvider.Register<IModuleController>(this);
            (m_studioDataServer = new StudioDataApi.StudioDataServer()).Start();
            SeldavexServiceProvider.Register<IFileExportImport>(new FileExportImport());
            // Hardware change notifications are forwarded to HearingBI through OnHardwareChanged.
            SuiteProps.Register<INotifyHardwareChanged>(new NotifyHardwareChanged()).HardwareChanged += OnHardwareChanged;
            // Commands are created before the window exists, so CreateCommands raises no property
            // notifications this time.
            CreateCommands();

            m_view = new MainWindow(this, BitmapHelper.IconToImageSource(m_configuration.ApplicationIcon));
            WindowsPositionHelper.RecallPosition(m_windowsPositionSettings.MainWindowPosition, (Window)m_view);
            WindowInteropHelper interopHelper = new WindowInteropHelper((Window)m_view);
            // EnsureHandle creates the native window handle without showing the window, so the
            // handle is available through the configuration even while the UI is hidden.
            m_configuration.MainWindowHandle = interopHelper.EnsureHandle();
            // Installed module ids are detected before the UI is initialized and before ModuleIds
            // is handed to the DatabaseManager below.
            DetectPresentModules();
            // Preloading of modules is requested only from here; ShowUI calls InitializeUI without
            // it.
            InitializeUI(!m_configuration.IsUiHidden, true);


            // An Imc start limits the database to Aud and Rem sessions; ShowUI widens this list on
            // the first show.
            if (IsRemImc)
            {
                DatabaseManager.ModuleIds = new List<ModuleId>(2) { ModuleId.Aud, ModuleId.Rem };
            }
            else
            {
                DatabaseManager.ModuleIds = ModuleIds;
                if (!DatabaseManager.ModuleIds.Contains(ModuleId.Aud))
                    DatabaseManager.ModuleIds.Add(ModuleId.Aud);
                // The Aud module's tinnitus test keeps its results in tinnitus sessions.
                DatabaseManager.ModuleIds = new List<ModuleId>(DatabaseManager.ModuleIds) { ModuleId.Tinnitus };
            }
            // DatabaseManager events are subscribed before the database opens, so changes made
            // while opening already update commands and status.
            DatabaseManager.DatabaseManagerPropertyChanged += OnDatabaseManagerPropertyChanged;
            DatabaseManager.SessionPropertyChanged += OnSessionPropertyChanged;
            DatabaseManager.JournalPropertyChanged += OnJournalPropertyChanged;
            AudCore.Register();
            // The Aud device's transducers, read by more than the Aud module (IMC, HBI, converters): read
            // now and kept, as when the Aud module closes, which reads them anew from its open device.
            AudCore.Current.TransducerManager.Hardware = GetHardware(ModuleId.Aud);
            AudCore.Current.TransducerManager.Hardware = null;

            // The access manager must exist before OpenDatabase, because connecting to NoahControl
            // or OtoAccessControl switches users through it.
            CreateAccessManager();
            // When the database could not be opened and shutdown was requested, the rest of
            // start-up is skipped.
            if (!OpenDatabase())
                return;

            if (!string.IsNullOrEmpty(App.AutoLoadPath))
                try
                {
                    // Sessions loaded from the auto-load path are marked as neither modified nor
                    // holding new data.
                    SuiteProps.Resolve<IFileExportImport>()?.Load(App.AutoLoadPath, Sessions);
                    foreach (ISession session in Sessions)
                        session.IsModified = session.HasNewData = false;
                }
                catch (Exception ex)
                {
                    if (!m_configuration.IsUiHidden)
                        SuiteProps.ErrorMessageBox(ex.Message);
                }

            if (DatabaseManager.IsJournalSupported)
            {
                m_journalEditorViewModel = new JournalEditorViewModel();
                SeldavexServiceProvider.Register<IJournalEditor>(m_journalEditorViewModel);
            }

            // Auto-login happens here only with a visible UI; ActivateUi tries again when no user
            // is set.
            if (!m_configuration.IsUiHidden && m_accessManager.CurrentUser == null
                && m_accessManager.AccessSettings.AutoLogin)
                m_accessManager.LoginLastUser();
            UpdateTitle();
            
            // Arguments passed on by later starts of the app are handled in
            // OnSingleAplicationArgumentProviderArgumentsReceived.
            SeldavexServiceProvider.Resolve<ISingleAplicationArgumentProvider>().ArgumentsReceived += OnSingleAplicationArgumentProviderArgumentsReceived;
            SeldavexServiceProvider.Resolve<ISingleAplicationArgumentProvider>().ListenForArgumentsFromSuccessiveInstances();
            // A system suspend deselects the module and leaves setup through
            // OnSystemEventsPowerModeChanged.
            SystemEvents.PowerModeChanged += OnSystemEventsPowerModeChanged;
        }
        #endregion

        #region HandlerMethods

        /// <summary>
        /// Runs only once. For each ModuleId except Undefined and the configured exclusions, the id
        /// is recorded when '{id}Module.dll' exists in the install path; for example, ModuleId.Aud
        /// is recorded when AudModule.dll is present.
        /// </summary>
        void DetectPresentModules()
        {
            if (m_moduleIds != null)
                return;
            m_moduleIds = new List<ModuleId>();

            IEnumerable<ModuleId> moduleIdsToCheck = Enum.GetValues(typeof(ModuleId)).Cast<ModuleId>()
                .Where(m => m != ModuleId.Undefined);
            if (Configuration.ExcludedModules != null)
                moduleIdsToCheck = moduleIdsToCheck.Except(Configuration.ExcludedModules);
            foreach (ModuleId moduleId in moduleIdsToCheck)
            {
                if (System.IO.File.Exists(System.IO.Path.Combine(m_configuration.InstallPath,
                    $"{moduleId}Module.dll")))
                    m_moduleIds.Add(moduleId);
            }
        }
        
        /// <summary>
        /// A null list loads every installed module; otherwise only installed ids that appear in
        /// the list are loaded.
        /// </summary>
        void LoadModules(IList<ModuleId> shownModuleIds)
        {
            if (m_moduleIds == null)
                DetectPresentModules();
            
            foreach (ModuleId moduleId in m_moduleIds)
            {
                if (shownModuleIds == null || shownModuleIds.Contains(moduleId))
                    LoadModule(moduleId);
            }                
        }
        /// <summary>
        /// Creates a module after the modules it depends on and skips any id already loaded;
        /// dependencies are created directly, without following their own DependsOn lists.
        /// </summary>
        void LoadModule(ModuleId moduleId)
        {
            List<ModuleId> dependsOn = moduleId.DependsOn();
            if (dependsOn != null)
            {
                //Load dependencies first
                foreach (ModuleId id in dependsOn)
                {
                    if (!m_modules.Any(n => n.ModuleId == id))
                    {
                        IModule dependency = CreateModule(id);
                        if (dependency != null)
                            m_modules.Add(dependency);
                    }
                }
            }

            if (m_modules.All(n => n.ModuleId != moduleId))
            {
                IModule module = CreateModule(moduleId);
                if (module != null)
                    m_modules.Add(module);
            }
        }
        /// <summary>
        /// Loads the assembly '{id}Module' and instantiates 'Modules.{id}Module.{id}Module' with
        /// this controller as the constructor argument. Any load or construction error is logged
        /// under 'ModuleLoad-{id}' and yields null, as does a missing type.
        /// </summary>
        IModule CreateModule(ModuleId moduleId)
        {
            try
            {
                if (moduleId == ModuleId.Undefined)
                    return null;
                
                Type moduleType = null;

                Assembly assembly = Assembly.Load($"{moduleId}Module");
                moduleType = assembly.GetType($"Modules.{moduleId}Module.{moduleId}Module");
                if (moduleType != null)
                    return (IModule) Activator.CreateInstance(moduleType, this);
            }
            catch (Exception ex)
            {
                ErrorLogger.Log($"ModuleLoad-{moduleId}", ex.ToString());
                
            }

            return null;
        }


        #region Properties
        /// <summary>
        /// When connected, the text gains ', HearingBI' if the HearingBI control is registered,
        /// plus a thin space and a square mark when its sync is switched off; otherwise the
        /// disconnected text is returned.
        /// </summary>
        public string DatabaseStatusText
        {
            get
            {
                if (DatabaseManager.IsConnected)
                {
                    string databaseText = Resources.ConnectedString;
                    if (m_hbiControl?.IsRegistered == true)
                    {
                        databaseText += ", HearingBI";
                        if (!m_hbiControl.HBISettings.SyncActive)
                            databaseText += "\u2009◼";
                    }
                    return databaseText;
                }
                return Resources.DisconnectedString;
            }
        }

        public bool IsDatabaseConnected
        {
            get => DatabaseManager.IsConnected;
        }

        public bool IsJournalSupported
        {
            get => DatabaseManager.IsJournalSupported;
        }

        IJournal Journal
        {
            get => DatabaseManager.Journal;
        }
        #endregion
        /// <summary>
        /// Raises the AccessManager change so bindings pick up the new instance.
        /// </summary>
        void CreateAccessManager()
        {
            m_accessManager = new AccessManager(Configuration);
            m_accessManager.PropertyChanged += OnAccessManagerPropertyChanged;
            OnPropertyChanged("AccessManager");
        }

        /// <summary>
        /// Open database behind the scenes
        /// </summary>
        /// <returns>true on success</returns>
        bool OpenDatabase()
        {
            // The type is resolved in order. A local Imc start forces Imc. An undefined type falls
            // back to the setting. None tries NoahControl, then OtoAccessControl, and stores the
            // type it finds. Ctrl+Shift+D forces None. An unavailable Noah or OtoAccess falls back
            // to Local or None. For example, setting None with only OtoAccess available yields
            // OtoAccess, which is saved as the new setting.
            if (App.IsLocalImc)
                m_databaseType = DatabaseType.Imc;

            if (m_databaseType == DatabaseType.Undefined) // The start named no database: use the setting
                m_databaseType = m_databaseSettings.DatabaseToUse;

            if (m_databaseType == DatabaseType.None)
            {
                if (NoahControl.IsNoahAvailable)
                {
                    m_databaseType = DatabaseType.Noah;
                    m_databaseSettings.DatabaseToUse = DatabaseType.Noah;
                }
                else if (OtoAccessControl.IsOtoAccessAvailable)
                {
                    m_databaseType = DatabaseType.OtoAccess;
                    m_databaseSettings.DatabaseToUse = DatabaseType.OtoAccess;
                }
            }

            // The key check runs after automatic detection, so holding the keys at start overrides
            // the saved or detected type.
            if (KeyboardHelper.IsCtrlShiftDown && KeyboardHelper.IsKeyDown(Key.D))
                m_databaseType = DatabaseType.None; // do not connect to any database

            // Local is chosen only when the local database is enabled in settings.
            if (m_databaseType == DatabaseType.Noah && !NoahControl.IsNoahAvailable)
                m_databaseType = m_databaseSettings.IsDatabaseEnabled
                    ? DatabaseType.Local
                    : DatabaseType.None;
            if (m_databaseType == DatabaseType.OtoAccess && !OtoAccessControl.IsOtoAccessAvailable)
                m_databaseType = m_databaseSettings.IsDatabaseEnabled
                    ? DatabaseType.Local
                    : DatabaseType.None;

            IDatabase database = null;
            switch (m_databaseType)
            {
                // None and Imc use a database object constructed with true, which is also set as
                // DatabaseManager.Database.
                case DatabaseType.None:
                case DatabaseType.Imc:
                    database = DatabaseManager.Database = new Common.Data.Common.Database(true);
                    break;
                case DatabaseType.Local:
                    // Local db with ui
                    database = new Common.Data.Common.Database(m_databaseSettings.DbFilePath, false);
                    database.Connect();
                    break;
                case DatabaseType.SQLExpress:
                    database = SQLExpressControl.Connect();
                    // A failed connection asks whether to continue without a database; No shuts
                    // the application down and returns false so the constructor stops.
                    if (database == null)
                    {
                        if (SuiteProps.QuestionMessageBox("CannotConnectToSQLEXPRESS".ResourceStringOrDefault(),
                            SuiteProps.ResourceStringOrDefault("Common_Interfaces_Enums_DatabaseType_SQLExpress", EnumResources.ResourceManager), MessageBoxButton.YesNo) == true)
                        {
                            // Go on without db
                            database = DatabaseManager.Database = new Common.Data.Common.Database(true);
                        }
                        else
                        {
                            App.Current.Shutdown();
                            return false;
                        }
                    }
                    break;
                case DatabaseType.Noah:
                    // NOAH
                    database = ConnectToNoah();
                    if (database == null)
                    {
                        if (SuiteProps.QuestionMessageBox("CannotConnectToNOAH_Question".ResourceStringOrDefault(),
                                                          "NoahString".ResourceStringOrDefault(), MessageBoxButton.YesNo) == true)
                        {
                            database = DatabaseManager.Database = new Common.Data.Common.Database(true);
                            // Continuing without a database also disconnects NoahControl.
                            NoahControl.DisconnectFromNoah();
                        }
                        else
                        {
                            App.Current.Shutdown();
                            return false;
                        }
                    }
                    break;
                case DatabaseType.OtoAccess:
                    // OtoAccess
                    database = ConnectToOtoAccess();
                    if (database == null)
                    {
                        if (SuiteProps.QuestionMessageBox("CannotConnectToOtoAccess_Question".ResourceStringOrDefault(),
                                                          SuiteProps.ResourceStringOrDefault("Common_Interfaces_Enums_DatabaseType_OtoAccess", EnumResources.ResourceManager), MessageBoxButton.YesNo) == true)
                        {
                            database = DatabaseManager.Database = new Common.Data.Common.Database(true);
                        }
                        else
                        {
                            App.Current.Shutdown();
                            return false;
                        }
                    }
                    break;
                default:
                    // Database types not listed above are rejected.
                    throw new ArgumentOutOfRangeException();
            }

            if (database != null) //Never should end here - database would be set to unconnected DB
            {
                // Local databases ask for a new client through the client selector dialog.
                if (database is ILocalDatabase localDatabase)
                    localDatabase.SelectClientAction = OnSelectNewPatientAction;
                SeldavexServiceProvider.Register(database);
                database.PropertyChanged += OnDatabasePropertyChanged;
            }
            // Each saved session is cached for HearingBI, auto-saved and copied as a report
            // through OnDatabaseSessionSaving.
            DatabaseManager.SessionSaving += OnDatabaseSessionSaving;
            // The new-patient command depends on the database and its read-only flag, so it is
            // refreshed now.
            SelectNewPatientCommand?.Update();
            OnPropertyChanged("IsJournalSupported");
            return true;
        }

        /// <summary>
        /// Creates all commands once: AboutCommand is created last and serves as the marker that
        /// creation already happened. Property notifications are raised only when the window
        /// exists.
        /// </summary>
        void CreateCommands()
        {
            if (m_isUiInitialized || AboutCommand != null)
                return;

            bool notify = m_view != null;
            void _Notify(string propName)
            {
                if (notify)
                    OnPropertyChanged(propName);
            }

            // An open journal editor is brought to the front instead of being opened again.
            ShowJournalEditorCommand = new ManualCommand(() =>
            {
                if (IsShowingJournalEditor)
                    DialogHelper.BringToFront(m_journalEditorViewModel);
                else
                    IsShowingJournalEditor = true;
            });
            _Notify(nameof(ShowJournalEditorCommand));

            OpenSupportPageCommand = new ManualCommand(() =>
                {
                    // The configured manufacturer URL wins over the built-in resource.
                    System.Diagnostics.Process.Start(Configuration.ManufacturerUrl ?? Properties.Resources.ManufacturerURL);
                });
            _Notify(nameof(OpenSupportPageCommand));

            SelectModuleCommand = new GenericManualCommand<Guid>(SelectModule);
            _Notify(nameof(SelectModuleCommand));

            ShowSetupCommand = new ManualCommand(() => { IsShowingSetup = !IsShowingSetup; });
            _Notify(nameof(ShowSetupCommand));

            // Enabled only with a writable database.
            SelectNewPatientCommand = new ManualCommand(SelectNewPatient,
                () => Database != null && !Database.IsReadOnly);
            _Notify(nameof(SelectNewPatientCommand));

            SaveSessionCommand = new ManualCommand(() => SaveSessions(), () => DatabaseManager.CanSave);
            _Notify(nameof(SaveSessionCommand));

            SaveToFileCommand = new ManualCommand(SaveToFile, () => DatabaseManager.HasData);
            _Notify(nameof(SaveToFileCommand));

            OpenFromFileCommand = new ManualCommand(OpenFromFile);
            _Notify(nameof(OpenFromFileCommand));

            ClearSessionsCommand = new ManualCommand(ClearSessions, () => DatabaseManager.HasData);
            _Notify(nameof(ClearSessionsCommand));

            // A null parameter shows help for the current screen.
            ShowHelpCommand = new GenericManualCommand<string>(target => { if (target == null) ShowHelp(); else ShowHelp(target); });
            _Notify(nameof(ShowHelpCommand));

            PrintCommand = new GenericManualCommand<bool>(Print);
            _Notify(nameof(PrintCommand));

            BackCommand = new ManualCommand(Back);
            _Notify(nameof(BackCommand));

            AboutCommand = new Command(ShowAbout);
            _Notify(nameof(AboutCommand));
        }
        /// <summary>
        /// Resolves the local user for the NoahControl user: first by its GUID, then by a GUID
        /// stored as text in its user data, then by a GUID derived from the user name. When no id
        /// matches a user, a new user is created with the first available id. Its GUID is written
        /// back to the user data, and that user becomes current and is saved.
        /// </summary>
        IDatabase ConnectToNoah()
        {
            IDatabase database = NoahControl.ConnectToNoah(m_databaseSettings);
            if (database == null) //Do not handle
                return null;
            Guid? noahUserGuid = NoahControl.NoahHelper.GetUserGUID();
            Guid? noahUserId = null;
            // An empty GUID counts as no GUID.
            if (noahUserGuid == Guid.Empty)
                noahUserGuid = null;
            // Always even with SolutionType==StandAlone
            byte[] noahUserData = NoahControl.NoahHelper.GetUserData();
            if (noahUserData != null && noahUserData.Length != 0)
            {
                try
                {
                    // User data holds the GUID as UTF-8 text in 'D' format, the form written
                    // below; data that does not parse is ignored.
                    noahUserId = new Guid(System.Text.Encoding.UTF8.GetString(noahUserData));
                }
                catch
                {
                    // Ignore
                }

                if (noahUserId == Guid.Empty)
                    noahUserId = null;
            }
            // Without a stored id, a GUID is derived from the user name with GuidHelper.FromSHA1.
            if (!noahUserId.HasValue) //Create own Guid from username
            {
                try
                {
                    noahUserId = GuidHelper.FromSHA1(NoahControl.NoahHelper.GetUserName());
                }
                catch //Will probably not occur - only if NOAH has other account schema
                {
                    // Ignore
                }
            }


            // A match by either id keeps that user and only refreshes its name.
            if (((noahUserGuid.HasValue && AccessManager.ChangeUser(noahUserGuid.Value)) ||
                 (noahUserId.HasValue && AccessManager.ChangeUser(noahUserId.Value))))
            {
                AccessManager.CurrentUser.Name = NoahControl.NoahHelper.GetUserName();
            }
            else
            {
                IUser noahUser = m_accessManager.CreateNoahUser(NoahControl.NoahHelper.GetUserName(),
                    noahUserGuid ?? noahUserId);
                // The GUID is stored as UTF-8 'D' text so the parse above finds this user on the
                // next connect.
                byte[] guid = System.Text.Encoding.UTF8.GetBytes(noahUser.Guid.ToString("D"));
                NoahControl.NoahHelper.SetUserData(guid);
                AccessManager.ChangeUser(noahUser.Guid);
                AccessManager.Save();
            }
            return database;
        }

        /// <summary>
        /// Resolves the user for OtoAccessControl in order: the examiner GUID; then, only when that
        /// GUID is default, a GUID derived from the examiner name; otherwise a new user with the
        /// examiner name. It also gives the helper CreateXpsReport as its report function.
        /// </summary>
        IDatabase ConnectToOtoAccess()
        {
            SuiteProps.StartWaitCursor();
            IDatabase database = OtoAccessControl.ConnectToOtoAccess(m_databaseSettings);
            if (database == null) //Do not handle
                return null;
            bool success = false;
            Guid userGuid = OtoAccessControl.OtoAccessHelper.GetExaminerGuid();
            success = AccessManager.ChangeUser(userGuid);
            if (success)
            {
                AccessManager.CurrentUser.Name = OtoAccessControl.OtoAccessHelper.GetExaminerName();
            }
            else
            {
                if (userGuid == default)
                {
                    // Check Otoaccess GUID set before SHA1 experiment
                    userGuid = GuidHelper.FromSHA1(OtoAccessControl.OtoAccessHelper.GetExaminerName());
                    success = AccessManager.ChangeUser(userGuid);
                }
                if (!success)
                {
                    IUser otoAccessUser = m_accessManager.CreateOtoAccessUser(OtoAccessControl.OtoAccessHelper.GetExaminerName(), userGuid);
                    AccessManager.ChangeUser(otoAccessUser.Guid);
                    AccessManager.Save();
                }

            }
            // Set the function Studio will use to request a Preview/Print Report
            OtoAccessControl.OtoAccessHelper.CreateReport = CreateXpsReport;
            return database;
        }

        /// <summary>
        /// Builds an XPS report for the sessions on the UI thread and returns
        /// PrintingViewModel.CreateXPSReport's result. The template is the module default for the
        /// given or first session's module, else the global default. It must be one of PrintPaths,
        /// or an exception with the no-template text is thrown.
        /// </summary>
        string CreateXpsReport(IList<ISession> sessions, ModuleId templateModuleId = ModuleId.Undefined)
        {
            // Calls from other threads are repeated synchronously on the UI thread.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                return Application.Current.Dispatcher.Invoke(() => CreateXpsReport(sessions, templateModuleId));
            }
            SuiteProps.StartWaitCursor();
            // Ensure Print Settings are Loaded - otherwise only templates defined for the CurrentUser
            PrintingViewModel.Load();
            // Attempt to retrieve the template from ModuleDefaultPrintTemplates
            if (templateModuleId == ModuleId.Undefined)
                templateModuleId = sessions?.FirstOrDefault()?.ModuleId ?? default;
            if (templateModuleId != ModuleId.Undefined) // Check for known Session types
                templateModuleId = GuessModuleId(sessions?.FirstOrDefault(s => s.ModuleId == templateModuleId), templateModuleId); // Converts ModuleId.Rem + Has IRMTest to ModuleId.Rem7
            string path = null;
            // With no module entry, for example no Rem7 entry after a Rem session with an Irm test
            // was converted above, the global default template is used.
            if (templateModuleId == default ||
                !PrintingViewModel.PrintSettings.ModuleDefaultPrintTemplates.TryGetValue(templateModuleId, out path))
            {
                path = PrintingViewModel.PrintSettings.GlobalDefaultPrintTemplate;
            }
            // If path is still null no template for that Session/Module type
            if (path != null && PrintingViewModel.PrintPaths.Contains(path))
            {
                PrintingViewModel.SelectedPath = path;
                return PrintingViewModel.CreateXPSReport(true, sessions);
            }
            // Throw and let App handle the "ShowStudio" case
            throw new Exception(Resources.NoTemplateFound);
        }

        /// <summary>
        /// Uses the same template choice as CreateXpsReport, without the PrintPaths check.
        /// SaveLocalReportCopy decodes the returned string as Base64 PDF bytes, and HearingBI is
        /// given this method as its report function.
        /// </summary>
        string CreatePdfReport(IList<ISession> sessions, ModuleId templateModuleId = ModuleId.Undefined)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                return Application.Current.Dispatcher.Invoke(() => CreatePdfReport(sessions));
            }
            SuiteProps.StartWaitCursor();
            // Ensure Print Settings are Loaded - otherwise only templates defined for the CurrentUser
            PrintingViewModel.Load();
            // Attempt to retrieve the template from ModuleDefaultPrintTemplates
            if (templateModuleId == ModuleId.Undefined)
                templateModuleId = sessions?.FirstOrDefault()?.ModuleId ?? default;
            if (templateModuleId != ModuleId.Undefined)// Check for known Session types
                templateModuleId = GuessModuleId(sessions?.FirstOrDefault(s => s.ModuleId == templateModuleId), templateModuleId); // Converts ModuleId.Rem + Has IRMTest to ModuleId.Rem7
            string path = null;
            if (templateModuleId == default || 
                !PrintingViewModel.PrintSettings.ModuleDefaultPrintTemplates.TryGetValue(templateModuleId, out path))
            {
                path = PrintingViewModel.PrintSettings.GlobalDefaultPrintTemplate;
            }
            // If path is still null no template for that Session/Module type
            if (path != null)
            {
                PrintingViewModel.SelectedPath = path;
                return PrintingViewModel.CreatePDFReport(true, sessions);
            }
            // Throw and let App handle the "ShowStudio" case
            throw new Exception(Resources.NoTemplateFound);
        }

        /// <summary>
        /// On suspend with a visible UI, the module is deselected, which closes its hardware, and
        /// setup is left.
        /// </summary>
        private void OnSystemEventsPowerModeChanged(object sender, PowerModeChangedEventArgs args)
        {
            if (args.Mode == PowerModes.Suspend && !m_configuration.IsUiHidden)
            {
                SelectedModule = null;
                IsShowingSetup = false;
            }
        }

        /// <summary>
        /// Serves as the local database's client-selection action; succeeds only if the dialog was
        /// not cancelled and a client ended up selected.
        /// </summary>
        private bool OnSelectNewPatientAction()
        {
            ClientSelectorViewModel viewModel = new ClientSelectorViewModel(Database, this);
            ButtonType result = SuiteProps.Dialog.ShowDialog(viewModel);
            return Database.SelectedClient != null && !result.IsCancel();
        }

        /// <summary>
        /// A new current user reloads that user's settings before bindings on User are notified.
        /// </summary>
        void OnAccessManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "CurrentUser")
            {
                m_settingsManager.Load(m_accessManager.CurrentUser);
                OnPropertyChanged("User");
            }
        }

        /// <summary>
        /// Handles changes to the user's shown module ids. For an added id that is already loaded,
        /// the filter is re-evaluated; a new id is created and added to m_modules. Only the first
        /// added id is handled. A removal re-evaluates the filter, and every change refreshes
        /// HardwareDescription.
        /// </summary>
        void OnShownModulesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    ModuleId moduleId = (ModuleId)args.NewItems[0];
                    if (m_modules.Any(n => n.ModuleId == moduleId))
                    {
                        m_shownModules.Update();
                    }
                    else
                    {
                        IModule module = CreateModule(moduleId);
                        if (module != null)
                            m_modules.Add(module);
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    m_shownModules.Update();
                    break;
            }
            OnPropertyChanged("HardwareDescription");
        }

        /// <summary>
        /// Keeps the help window's topmost flag in step with the general setting.
        /// </summary>
        void OnGeneralSettingsPropertryChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "HelpTopmost")
                HelpManager.TopmostWindow = m_settingsManager.GetSetting<Common.Config.TestSettings.GeneralSettings>().HelpTopmost;
        }

        void OnImpSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Device")
                OnPropertyChanged("HardwareDescription");
        }

        /// <summary>
        /// When a NoahControl database reconnects, the current user is resolved again as in
        /// ConnectToNoah, but without the name-derived GUID and with the user-data id tried first
        /// when creating a new user. A change of selected client rebuilds the title.
        /// </summary>
        void OnDatabasePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "IsConnected":
                    SelectNewPatientCommand?.Update();

                    if (Database.DatabaseType == DatabaseType.Noah && Database.IsConnected)
                    {
                        byte[] noahUserData = NoahControl.NoahHelper.GetUserData();
                        Guid? noahUserGuid = NoahControl.NoahHelper.GetUserGUID();
                        Guid? noahUserId = null;
                        if (noahUserData != null && noahUserData.Length != 0)
                        {
                            try
                            {
                                noahUserId = new Guid(System.Text.Encoding.UTF8.GetString(noahUserData));
                            }
                            catch
                            {
                                // Ignore
                            }
                        }

                        if ((noahUserGuid.HasValue && AccessManager.ChangeUser(noahUserGuid.Value)) ||
                            (noahUserId.HasValue && AccessManager.ChangeUser(noahUserId.Value))) return;
                        IUser noahUser = m_accessManager.CreateNoahUser(NoahControl.NoahHelper.GetUserName(),
                            noahUserId ?? noahUserGuid);
                        byte[] guid = System.Text.Encoding.UTF8.GetBytes(noahUser.Guid.ToString("D"));
                        NoahControl.NoahHelper.SetUserData(guid);
                        AccessManager.ChangeUser(noahUser.Guid);
                        AccessManager.Save();
                    }

                    break;
                case "SelectedClient":
                    UpdateTitle();
                    break;
            }
        }

        // Database events pass through to UI
        void OnDatabaseManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // The journal editor always edits the DatabaseManager's current journal.
                case "Journal":
                    if (m_journalEditorViewModel != null)
                        m_journalEditorViewModel.CurrentJournal = Journal;
                    break;
                // Any change in save state or data re-evaluates whether save, save-to-file and
                // clear can execute.
                case "CanSave":
                case "HasData":
                case "Sessions":
                case "HasNewData":
                    SaveSessionCommand?.Update();
                    SaveToFileCommand?.Update();
                    ClearSessionsCommand?.Update();

                    break;
                
                case "IsConnected":
                    OnPropertyChanged("IsDatabaseConnected");
                    OnPropertyChanged("DatabaseStatusText");

                    break;
                case "IsJournalSupported":
                    OnPropertyChanged("IsJournalSupported");
                    break;
            }
        }

        void OnSessionPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// New journal data refreshes the editor's save command and points the backup at the
        /// current journal.
        /// </summary>
        void OnJournalPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "HasNewData":
                    m_journalEditorViewModel?.SaveCommand?.Update();
                    if (m_backupHelper != null)
                        m_backupHelper.Journal = Journal;
                    break;
            }
        }

        /// <summary>
        /// Handles command-line arguments passed on by a later start of the app. The call is
        /// marshalled to the UI thread and ignored while the UI is hidden; then the referenced
        /// session or journal is loaded. A session selects the loaded module with the same
        /// ModuleId, and a journal opens or raises the journal editor.
        /// </summary>
        private void OnSingleAplicationArgumentProviderArgumentsReceived(string[] commandArgs)
        {
            if (!m_view.Dispatcher.CheckAccess())
            {
                m_view.Dispatcher.Invoke(() => OnSingleAplicationArgumentProviderArgumentsReceived(commandArgs));
                return;
            }

            if (m_configuration.IsUiHidden)
                return; // Ignore

            DialogHelper.BringToFront(this);

            object dataObject = DatabaseManager.LoadSessionOrJournal(commandArgs);
            if (dataObject == null)
                return;
            if (dataObject is ISession launchSession)
            {
                DialogHelper.BringToFront(this);
                IModule module = m_modules.FirstOrDefault(n => n.ModuleId == launchSession.ModuleId);
                if (module != null)
                    SelectedModule = module;
            }
            else if (dataObject is IJournal)
            {
                DialogHelper.BringToFront(this);
                if (IsShowingJournalEditor)
                    DialogHelper.BringToFront(m_journalEditorViewModel);
                else
                    IsShowingJournalEditor = true;
            }

            SaveSessionCommand?.Update();
            SaveToFileCommand?.Update();
        }

        /// <summary>
        /// Sets up the periodic recovery backup once per run for a user with a non-empty GUID, in
        /// '&lt;user settings&gt;/&lt;user GUID&gt;/Recovery'. A zero or negative
        /// RecoveryBackupTimeSeconds disables it; otherwise the interval is converted to
        /// milliseconds, so 30 gives 30000. An existing backup prompts the user: Yes restores it,
        /// No discards it, Cancel shuts the app down.
        /// </summary>
        private async void InitRecoveryBackup()
        {
            if (m_backupHelper != null)
                return;
            if (m_accessManager.CurrentUser == null || m_accessManager.CurrentUser.Guid == Guid.Empty)
                return;
            if (m_suiteSettings.AdvancedSettings.RecoveryBackupTimeSeconds <= 0)
                return;
            m_backupHelper = new BackupHelper(Sessions, Journal,
                m_suiteSettings.AdvancedSettings.RecoveryBackupTimeSeconds * 1000);
            SeldavexServiceProvider.Register(m_backupHelper);
            m_backupHelper.Initialize("Backup", System.IO.Path.Combine(m_configuration.UserSettingsPath,
                m_accessManager.CurrentUser.Guid.ToString(), "Recovery"), false);
            if (m_backupHelper.HasBackup)
            {
                // The rest of this async void method runs later, so ActivateUi finishes before the
                // recovery question appears.
                await Task.Yield();

                MessageBoxResult result = SuiteProps.MessageBox(Resources.RecoverData_DialogText,
                    Resources.RecoverData_DialogTitle, MessageBoxButton.YesNoCancel);
                TelemetryControl?.Event("DataRecovery",
                    new List<(string Key, object Value)>(1) { (Key: "Action", Value: result) });
                try
                {
                    switch (result)
                    {
                        case MessageBoxResult.Yes:
                            IList<ISession> sessions;
                            // The sessions are copied under the DatabaseManager lock so the backup
                            // is restored into a fixed list.
                            lock (DatabaseManager.SyncObject)
                            {
                                sessions = Sessions.ToList();
                            }

                            // Restored sessions are handed back to the DatabaseManager one by one;
                            // null entries are skipped.
                            if (m_backupHelper.LoadBackup(sessions))
                            {
                                foreach (ISession session in sessions)
                                {
                                    if (session != null)
                                        UpdateSession(session);
                                }
                            }

                            if (DatabaseManager.IsJournalSupported)
                            {
                                lock (DatabaseManager.SyncObject)
                                    m_backupHelper.LoadBackup(Journal);
                            }

                            break;
                        case MessageBoxResult.No:
                            m_backupHelper.ClearBackup();
                            break;
                        case MessageBoxResult.Cancel:
                            // Cancel drops the backup helper and returns before auto backup is
                            // switched on.
                            m_backupHelper = null;
                            Application.Current.Shutdown();
                            return;
                    }
                }
                catch (Exception ex)
                {
                    // A failed restore is only logged; auto backup is still switched on below.
                    ErrorLogger.LogWithTime("Recovery", ex);
                }
            }

            m_backupHelper.AutoBackup = true;
        }

        /// <summary>
        /// Selects a module from the UI by its Guid. When settings require a client and the
        /// writable database has none, the user must pick one first or the switch is abandoned.
        /// Guid.Empty, or a Guid that matches no loaded module, deselects.
        /// </summary>
        void SelectModule(Guid guid)
        {
            if (m_databaseSettings.RequireClientToEnterModule &&
                Database != null && !Database.IsReadOnly && Database.SelectedClient == null)
            {
                SuiteProps.StartWaitCursor();
                if (!Database.SelectClient())
                {
                    SuiteProps.MessageBox(
                        Resources.NoClientSelectedText,
                        Resources.NoClientSelected,
                        MessageBoxButton.OK);
                    return;
                }
            }

            SelectedModule = guid == Guid.Empty ? null : m_modules.FirstOrDefault(n => n.Guid == guid);
        }
        #region KeyboardInput

        /// <summary>
        /// Any Key.System is handled as F10, since WPF reports F10, like Alt combinations, as
        /// Key.System; the current modifier keys are attached.
        /// </summary>
        KeyEvent GetKeyEvent(Key key)
        {
            if (key == Key.System)
                key = Key.F10;
            return new KeyEvent {Key = key, ModifierKeys = KeyboardHelper.ModifierKeys};
        }

        /// <summary>
        /// Modifier tracking runs before the dialog check, so modifier state stays correct while
        /// dialogs are open. With no dialog helper or an open dialog, the key is left unhandled;
        /// otherwise only the selected module may consume it.
        /// </summary>
        bool KeyPreviewDownHandler(Key key, bool repeat)
        {
            if (!m_isUiInitialized)
                return false;

            m_keyboardModifierSource.ProcessKey(key, true);

            if (DialogHelper?.IsDialogOrMessageBoxShown != false)
                return false;

            KeyEvent keyEvent = GetKeyEvent(key);
            if (SelectedModule?.KeyboardHandler != null)
            {
                if (SelectedModule.KeyboardHandler.HandlePreviewKeyDown(keyEvent, repeat))
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Key down goes first to an open dialog, then to the selected module, then to the general
        /// key map's down commands.
        /// </summary>
        bool KeyDownHandler(Key key, bool repeat)
        {
            if (!m_isUiInitialized)
                return false;

            if (DialogHelper.IsDialogOrMessageBoxShown)
                return DialogHelper.HandleKeyDown(key, repeat);

            KeyEvent keyEvent = GetKeyEvent(key);
            if (SelectedModule?.KeyboardHandler != null)
            {
                if (SelectedModule.KeyboardHandler.HandleKeyDown(keyEvent, repeat))
                    return true;
            }

            if (m_keyMap?.DownMap?.TryGetValue(keyEvent, out Commands command) == true)
            {
                if (CommandExecuter(command, repeat))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Key release follows the same order as the preview down handler, including modifier
        /// tracking before the dialog check.
        /// </summary>
        bool KeyPreviewUpHandler(Key key)
        {
            if (!m_isUiInitialized)
                return false;

            m_keyboardModifierSource.ProcessKey(key, false);

            if (DialogHelper.IsDialogOrMessageBoxShown)
                return false;

            KeyEvent keyEvent = GetKeyEvent(key);
            if (SelectedModule?.KeyboardHandler != null)
            {
                if (SelectedModule.KeyboardHandler.HandlePreviewKeyUp(keyEvent))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Key up goes to an open dialog, then the selected module, then the key map's up commands,
        /// which run as non-repeating.
        /// </summary>
        bool KeyUpHandler(Key key)
        {
            if (!m_isUiInitialized)
                return false;

            if (DialogHelper.IsDialogOrMessageBoxShown)
                return DialogHelper.HandleKeyUp(key);

            KeyEvent keyEvent = GetKeyEvent(key);
            if (SelectedModule?.KeyboardHandler != null)
            {
                if (SelectedModule.KeyboardHandler.HandleKeyUp(keyEvent))
                    return true;
            }

            if (m_keyMap?.UpMap?.TryGetValue(keyEvent, out Commands command) == true)
            {
                if (CommandExecuter(command, false))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Runs a mapped command once. Repeated key events never execute, and commands that return
        /// false let the key continue to normal handling.
        /// </summary>
        bool CommandExecuter(Commands command, bool repeat)
        {
            if (repeat)
                return false;
            
            switch (command)
            {
                case Commands.ShowHelp:
                    ShowHelp();
                    return true;
                case Commands.Back:
                case Commands.Close:
                    // Back and Close are consumed only while setup is shown.
                    if (IsShowingSetup)
                    {
                        Back();
                        return true;
                    }
                    break;
                case Commands.ClearData:

                    // Clear data clears only the selected test when there is one; otherwise it
                    // asks to clear all sessions.
                    if (SelectedModule?.SelectedTest != null)
                        SelectedModule.SelectedTest.ClearData();
                    else
                        ClearSessions();
                    return true;
                case Commands.Print:
                    Print(false);
                    return true;
                case Commands.PrintDirect:
                    Print(true);
                    return true;
                case Commands.SaveFile:
                    SaveToFile();
                    return true;
                case Commands.OpenFile:
                    OpenFromFile();
                    return true;
                case Commands.ShowJournal:
                    // The journal command runs but the key is still reported as unhandled.
                    ShowJournalEditorCommand?.Execute(null);
                    break;
            }
            return false;
        }
        #endregion


        /// <summary>
        /// Times the whole client selection for telemetry and sends data to HearingBI after a
        /// successful selection.
        /// </summary>
        void SelectNewPatient()
        {
            using (new TelemetryTimedEvent(TelemetryControl, "SelectPatientTimed"))
            {
                SuiteProps.StartWaitCursor();
                if (DatabaseManager.SelectClient())
                {
                    SendToHearingBI();
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then clears every session; errors are shown instead of thrown.
        /// </summary>
        public void ClearSessions()
        {
            try
            {
                if (SuiteProps.QuestionMessageBox("Clear_Data_Question".ResourceStringOrDefault(), null, MessageBoxButton.YesNo) == true)
                {
                    foreach (ISession session in Sessions)
                    {
                        session.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                SuiteProps.ErrorMessageBox(ex.Message);
            }
        }

        /// <summary>
        /// Exports only sessions that have data, together with the current journal.
        /// </summary>
        public void SaveToFile()
        {
            try
            {
                SuiteProps.Resolve<IFileExportImport>()?.Save(Sessions.Where(s=>s.HasData).ToList(), Journal);
            }
            catch (Exception ex)
            {
                SuiteProps.ErrorMessageBox(ex.Message);
            }
        }

        /// <summary>
        /// Imports into the current session collection; errors are shown instead of thrown.
        /// </summary>
        public void OpenFromFile()
        {
            try
            {
                SuiteProps.Resolve<IFileExportImport>()?.Load(Sessions);
            }
            catch (Exception ex)
            {
                SuiteProps.ErrorMessageBox(ex.Message);
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Only a real change activates or deactivates the settings view model.
        /// </summary>
        public bool IsShowingSetup
        {
            get => m_isShowingSetup;
            set
            {
                if (SetProperty(value, ref m_isShowingSetup))
                {
                    if (m_isShowingSetup)
                        GeneralSettingViewModel.Activate();
                    else
                        GeneralSettingViewModel.Deactivate();
                }
            }
        }
        #endregion

        #region IModuleContainer

        /// <summary>
        /// Device errors may arrive on any thread and are re-posted asynchronously to the UI
        /// thread. Each one is logged. With a visible UI, Back leaves setup or the module and a
        /// message is shown: code 0 adds the general failure text, code 316 shows only the device
        /// message, and other codes show the text, the message and the code in brackets.
        /// </summary>
        void OnHardwareDeviceError(uint code, string message)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => OnHardwareDeviceError(code, message)));
                return;
            }
            ErrorLogger.LogWithTime("Hardware", string.Format("Device communication failed, code: {0} {1}", code, message ?? ""));
            if (m_configuration.IsUiHidden)
                return;
            Back();
            switch (code)
            {
                case 0:
                    SuiteProps.ErrorMessageBox(Resources.HardwareFailure + "\n" + message, Resources.Hardware);
                    break;
                case 316:
                    SuiteProps.ErrorMessageBox(message ?? "", Resources.Hardware);
                    break;
                default:
                    SuiteProps.ErrorMessageBox(string.Format("{0}\n{1}\n[{2}]", Resources.HardwareFailure, message ?? "", code),
                        Resources.Hardware);
                    break;
            }
        }


        #endregion

        #region Activation

        /// <summary>
        /// Closing order: pause the auto backup, save the sessions, build the cloud packets,
        /// disconnect the database, then release resources. Any false return before the disconnect
        /// succeeds cancels the close. When the close is cancelled, the auto backup is switched back
        /// on so the backup keeps running while the app stays open.
        /// </summary>
        bool OnClosing()
        {
            // Auto backup is paused for the whole close and switched back on along each cancelling
            // path, only when it was on before.
            bool restoreAutoBackup = false;
            if (m_backupHelper != null)
            {
                restoreAutoBackup = m_backupHelper.AutoBackup;
                m_backupHelper.AutoBackup = false;
            }

            // The connection state is read before saving and disconnecting, so auto-save below
            // runs only when no database was connected at the start of closing.
            bool wasConnected = Database != null && DatabaseManager.IsConnected;
            // A Save(true) that returns false cancels closing.
            if (Database != null && !DatabaseManager.Save(true))
            {
                if (restoreAutoBackup)
                    m_backupHelper.AutoBackup = true;
                return false;
            }

            IList<HBIControl.BinaryPacket> hbiPackets = null;
            if (Database != null)
            {
                try
                {
                    // HearingBI packets are built before disconnecting. On failure a visible UI
                    // asks whether to continue, and No cancels closing.
                    hbiPackets = MakeHearingBIPackets();
                }
                catch (Exception ex)
                {
                    ErrorLogger.LogWithTime("Error", ex);
                    if (!m_configuration.IsUiHidden &&
                        !SuiteProps.QuestionMessageBox(ex.Message + "\n\n" + Resources.ContinueAnyway_Question, null, MessageBoxButton.YesNo))
                    {
                        if (restoreAutoBackup)
                            m_backupHelper.AutoBackup = true;
                        return false;
                    }
                }
            }

            // A failed disconnect is the last point that can cancel closing; from here on
            // resources are released.
            if (!DatabaseManager.Disconnect())
            {
                if (restoreAutoBackup)
                    m_backupHelper.AutoBackup = true;
                return false;
            }

            NoahControl.DisconnectFromNoah();
            m_selectedModule?.Deactivate();
            SaveWindowPositions();
            m_settingsManager.Save();
            if (!wasConnected)
                AutoSaveSessions();

            // Every device known to the hardware manager is disposed, not only the selected one.
            foreach (IHardware hardware in HardwareSelectionViewModel.HardwareManager.Devices)
                ((IDisposable)hardware).Dispose();
            ((IDisposable)SeldavexServiceProvider.UnRegister<ISingleAplicationArgumentProvider>())?.Dispose();
            m_studioDataServer?.Stop();

            // ShutdownAsync must start on the UI thread; from other threads it is invoked there.
            if (Application.Current.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
                ShutdownAsync(hbiPackets);
            else
                Application.Current.Dispatcher.Invoke(() => ShutdownAsync(hbiPackets));
            return true;
        }

        /// <summary>
        /// Finishes closing asynchronously. The window is hidden first and telemetry stops. The
        /// backup is then closed on a thread-pool thread, and HearingBI packets are saved offline
        /// and synced if that save succeeded. Only after that is the application shut down.
        /// </summary>
        async void ShutdownAsync(IList<HBIControl.BinaryPacket> hbiPackets)
        {
            Application.Current.MainWindow.Hide();
            TelemetryControl?.Stop();
            if (m_backupHelper != null)
                await Task.Run(() => m_backupHelper.Close(true));
            if (hbiPackets != null && await m_hbiControl.SaveDataOffline(hbiPackets))
                await m_hbiControl.SyncOfflineData();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Shows the login dialog. Cancelling shuts the app down unless it runs for Imc, and the
        /// method returns false either way.
        /// </summary>
        bool LoginUser()
        {
            UserLoginViewModel loginViewModel = new UserLoginViewModel(AccessManager);
            SuiteProps.Dialog.ShowDialog(loginViewModel);
            if (loginViewModel.IsLoggedIn)
                return true;
            if (!IsRemImc)
                Application.Current.Shutdown();
            return false;
        }

        /// <summary>
        /// The main window position is stored only with a visible UI, and the log window's only
        /// while that window is shown.
        /// </summary>
        void SaveWindowPositions()
        {
            if (!m_configuration.IsUiHidden)
                WindowsPositionHelper.StorePosition(m_windowsPositionSettings.MainWindowPosition, (Window)m_view);
            ILogWindow logWindow = SuiteProps.LogWindow;
            if (logWindow != null && logWindow.IsShown)
                WindowsPositionHelper.StorePosition(m_windowsPositionSettings.LogWindowPosition, (Window)logWindow);
        }

        /// <summary>
        /// With a visible UI and no shown modules chosen yet, the user is asked to pick them.
        /// </summary>
        void InitShownModules()
        {
            if (m_configuration.IsUiHidden)
                return;
            if (m_shownModuleSettings.ModuleIds == null || m_shownModuleSettings.ModuleIds.Count == 0)
                SuiteProps.Dialog.ShowDialog(new InitShownModulesViewModel(this));
        }

        /// <summary>
        /// True when NoahControl uses Imc or the app was started for local Imc.
        /// </summary>
        bool IsRemImc => NoahControl.IsUsingImc || App.IsLocalImc;

        /// <summary>
        /// Brings up a visible UI for a user in this order: login, recovery backup, that user's
        /// writable settings, shown modules, earside controller, Imp settings, shown-module choice
        /// and hardware selection. Returns false only when no user could be logged in.
        /// </summary>
        bool ActivateUi()
        {
            if (AccessManager.CurrentUser == null)
            {
                if (!m_accessManager.AccessSettings.AutoLogin || !m_accessManager.LoginLastUser())
                {
                    if (!LoginUser())
                        return false;
                }
            }

            InitRecoveryBackup();
            m_settingsManager.Load(m_accessManager.CurrentUser);
            m_settingsManager.IsReadOnly = false;
            // Only the user's shown modules are created here; ids chosen later in InitShownModules
            // are created through OnShownModulesCollectionChanged.
            if (m_shownModuleSettings.ModuleIds != null)
                LoadModules(m_shownModuleSettings.ModuleIds);

            Common.Config.TestSettings.GeneralSettings generalSettings = m_settingsManager.GetSetting<Common.Config.TestSettings.GeneralSettings>();
            generalSettings.PropertyChanged += OnGeneralSettingsPropertryChanged;
            m_earsideController = new EarsideController(generalSettings, Earside.None);
            SeldavexServiceProvider.Register<IEarsideController>(m_earsideController);

            m_impSettings = m_settingsManager.GetSetting<ImpSettings>();
            m_impSettings.PropertyChanged += OnImpSettingsPropertyChanged;

            InitShownModules();
            SelectHardware();
            OnPropertyChanged("ShownModules");
            OnPropertyChanged("HardwareDescription");
            return true;
        }

        /// <summary>
        /// Maps a session to the module that should display it. Without a given id, the session's
        /// data module is used, and Rem becomes Rem7 when the session has an Irm test. For example,
        /// a Rem session with one Irm data item gives Rem7, and a null session returns the given
        /// id.
        /// </summary>
        ModuleId GuessModuleId(ISession session, ModuleId moduleId = ModuleId.Undefined)
        {
            if (session == null)
                return moduleId;
            if (moduleId == ModuleId.Undefined)
                moduleId = session.ModuleId.DataToModule();
            if (moduleId == ModuleId.Rem && session.Any(d => d != null && d.TestId == TestId.Irm))
                moduleId = ModuleId.Rem7;
            return moduleId;
        }

        /// <summary>
        /// Prefers the loaded module for the guessed id and falls back to the session's plain data
        /// module, so a Rem7 guess opens Rem when only Rem is loaded.
        /// </summary>
        IModule GuessStartupModule(ISession session)
        {
            if (session == null)
                return null;
            ModuleId moduleId = GuessModuleId(session);
            if (moduleId == ModuleId.Undefined)
                return null;
            return m_modules.FirstOrDefault(m => m.ModuleId == moduleId)
                ?? m_modules.FirstOrDefault(m => m.ModuleId == session.ModuleId.DataToModule());
        }

        /// <summary>
        /// Runs after construction. With a visible UI, ActivateUi must succeed or nothing else
        /// happens; a hidden Imc start instead uses read-only settings. Telemetry is then sent in
        /// the background, and a launch session picks the startup module. Imc, the update manager,
        /// launch printing and HearingBI login follow.
        /// </summary>
        public void Activate()
        {
            if (!m_configuration.IsUiHidden)
            {
                if (!ActivateUi())
                    return;
            }
            else if (IsRemImc)
            {
                // A hidden Imc start without a user loads settings for a fixed, hidden,
                // unencrypted user.
                if (m_settingsManager.User == null)
                {
                    m_settingsManager.Load(new User
                    {
                        Name = "IMC",
                        Guid = new Guid("{FC95CEA0-F756-494E-89DD-E6702CC2FEFB}"),
                        Hidden = true,
                        NoEncryption = true
                    });
                }
                m_settingsManager.IsReadOnly = true;
            }

            Task.Run(() => SendAppTelemetry());

            IModule startupModule = GuessStartupModule(DatabaseManager.LaunchSession);
            if (startupModule != null)
                SelectedModule = startupModule;

            if (IsRemImc)
                ActivateImc();

            if (!m_configuration.IsUiHidden && m_updateManager != null)
                m_updateManager.Start();

            if (DatabaseManager.LaunchSession != null)
                PrintNoahSession();

            ActivateHearingBI(true);
        }

        /// <summary>
        /// Collects start-up telemetry on a thread-pool thread and sends it as one
        /// '&lt;ProgramKey&gt;Started' event. It covers hardware ids and serials, database type and
        /// class, launch source, build, shown modules, hashed user name, access levels, OS and
        /// languages, computer model, processor, RAM and disk size, and display size and DPI.
        /// </summary>
        void SendAppTelemetry()
        {
            // Converts bytes to binary gigabytes; for example, 17179869184 bytes gives 16.0.
            double ToGB(ulong bytes) => bytes / (1024.0 * 1024.0 * 1024.0);

            if (TelemetryControl == null || Application.Current == null)
                return;

            Dictionary<string, object> properties = new Dictionary<string, object>();
            if (IsRemImc)
            {
                IHardware remHardware = HardwareSelectionViewModel?.RemHardware;
                if (remHardware?.Device != null)
                    properties["Hardware"] = (remHardware.Id, remHardware.Device.Serial ?? string.Empty);
            }
            else
            {
                // Outside Imc, every available non-simulated device is reported by id with its
                // serial, or an empty string when there is none.
                properties["Hardware"] = HardwareManager.AvailableDevices
                    .Where(h => h.Device != null && !h.Device.IsSimulated)
                    .ToDictionary(h => h.Id, h => h.Device.Serial ?? string.Empty);
            }

            if (Database != null)
            {
                Dictionary<string, string> databaseInfo = new Dictionary<string, string>
                {
                    { m_databaseType.ToString(), Database.GetType().Name }
                };
                if (Database.IsConnected && m_databaseType == DatabaseType.Noah && NoahControl.NoahHelper != null)
                {
                    databaseInfo["NoahVersion"] = NoahControl.NoahHelper.Version.ToString();
                    // The user name is sent only as its hash code, formatted as an unsigned
                    // number.
                    databaseInfo["NoahUserHash"] = ((uint)NoahControl.NoahHelper.GetUserName().GetHashCode()).ToString();
                }
                properties["Database"] = databaseInfo;
            }

            if (m_configuration.IsLaunchedByNoah || m_configuration.IsLaunchedByOtoAccess)
                properties["LaunchedBy"] = m_configuration.IsLaunchedByNoah ? "NOAH" : "OtoAccess";
            if (IsRemImc)
                properties["IsRemImc"] = App.IsLocalImc ? "Local" : "NOAH";
            properties["BuildId"] = m_configuration.BuildId;
            if (m_shownModuleSettings?.ModuleIds != null)
                properties["ShownModules"] = string.Join(",", m_shownModuleSettings.ModuleIds.Select(m => m.ToString()));
            if (User != null)
            {
                properties["User"] = TelemetryControl.ToDictionary(((uint)User.Name.GetHashCode()).ToString(),
                    $"{AccessManager.CurrentAccessLevel}/{AccessManager.HighestAccessLevel}", null, false);
            }
            properties["WindowsVersion"] = ErrorLogger.WindowsVersion;
            properties["SystemLanguage"] = System.Globalization.CultureInfo.InstalledUICulture.Name;
            properties["AppLanguage"] = SuiteProps.GetSetting<SuiteSettings>().LocalizationSettings.Language;

            Dictionary<string, string> computer = new Dictionary<string, string>
            {
                { "Model", WmiManagement.SystemModel },
                { "Processor", WmiManagement.ProcessorName },
                { "RAM", $"{ToGB(WmiManagement.PhysicalMemory):N1} GB" }
            };
            string entryLocation = Assembly.GetEntryAssembly()?.Location;
            if (entryLocation != null)
            {
                try
                {
                    string root = System.IO.Path.GetPathRoot(entryLocation);
                    // Disk size is read only for local roots; UNC and network paths are skipped,
                    // and any failure leaves HDD out.
                    if (!root.StartsWith(@"\\") && !NativeWindowsHelper.PathIsNetworkPath(root))
                    {
                        System.IO.DriveInfo drive = new System.IO.DriveInfo(root);
                        // For example, 512 GB total and 100 GB free give '512/100 GB'.
                        computer["HDD"] = $"{ToGB((ulong)drive.TotalSize):N0}/{ToGB((ulong)drive.TotalFreeSpace):N0} GB";
                    }
                }
                catch
                {
                    // Ignore
                }
            }
            properties.Add("Computer", computer);

            try
            {
                // 2 = nearest monitor
                IntPtr monitor = WindowsScreenHelper.MonitorFromWindow(m_configuration.MainWindowHandle, 2u);
                Rect bounds = WindowsScreenHelper.GetMonitorBounds(monitor, false);
                WindowsScreenHelper.GetDpiForMonitor(monitor, WindowsScreenHelper.MONITOR_DPI_TYPE.MDT_EFFECTIVE_DPI, out uint dpiX, out uint _);
                properties["Display"] = TelemetryControl.ToDictionary($"{bounds.Width}:{bounds.Height}", dpiX.ToString(), null, false);
            }
            catch
            {
                // Ignore
            }

            TelemetryControl.Event(m_configuration.ProgramKey + "Started", properties);
        }

        /// <summary>
        /// Prepares Imc: picks the first real Rem hardware when none is selected, opens it, then
        /// creates the Imc server wrapper. Returns false outside Imc mode or when creating the
        /// wrapper throws.
        /// </summary>
        bool ActivateImc()
        {
            if (!IsRemImc)
                return false;
            if (HardwareSelectionViewModel.RemHardware == null)
            {
                IHardware realHardware = HardwareSelectionViewModel.AvailableRemHardwares.FirstOrDefault(n => !n.Device.IsSimulated);
                if (realHardware != null)
                    HardwareSelectionViewModel.RemHardware = realHardware;
            }
            // Opens RemHardware when it is set, either already or by the fallback above. When no real
            // REM hardware is found, it keeps whatever was there before.
            if (HardwareSelectionViewModel.RemHardware?.Device.IsOpen == false)
                HardwareSelectionViewModel.RemHardware.Device.Open(false);
            try
            {
                return NoahControl.CreateImcServerWrapper(this, App.IsLocalImc);
            }
            catch (Exception)
            {
                // Ignore
            }
            return false;
        }

        /// <summary>
        /// Prints a launch session only when the database's ExecutePrint accepts the command line.
        /// It then follows the NoahPrintMethod setting: print and close, print and stay open, open
        /// the template selector, or print directly and show the preview.
        /// </summary>
        void PrintNoahSession()
        {
            if (DatabaseManager.LaunchSession == null)
                return;
            if (!Database.ExecutePrint(Environment.GetCommandLineArgs()))
                return;

            PrintSetupViewModel.UpdateDefaults();
            switch (m_databaseSettings.NoahPrintMethod)
            {
                case NoahPrintMethod.PrintAndClose:
                    Print(true);
                    CloseApplication();
                    break;
                case NoahPrintMethod.PrintAndKeepOpen:
                    Print(true);
                    break;
                case NoahPrintMethod.OpenTemplateSelector:
                    Print(false);
                    break;
                case NoahPrintMethod.OpenPrintPreview:
                    Print(true);
                    PrintingViewModel.ShowPreviewCommand?.Execute(null);
                    break;
            }
        }

        /// <summary>
        /// Shows the hardware selection dialog when settings always ask for it or the stored
        /// selection fails CheckHardware; Imc skips this entirely.
        /// </summary>
        void SelectHardware()
        {
            if (IsRemImc)
                return;
            if (HardwareSelectionViewModel.HardwareSettings.AlwaysShowHardwareSelector || !HardwareSelectionViewModel.CheckHardware())
            {
                SuiteProps.Dialog.ShowDialog(HardwareSelectionViewModel);
                OnPropertyChanged("HardwareDescription");
            }
            HardwareSelectionViewModel.SelectedHardwareChanged += () => OnPropertyChanged("HardwareDescription");
        }

        #endregion

        public UpdateManager UpdateManager
        {
            get => m_updateManager;
            private set => SetProperty(value, ref m_updateManager);
        }

        public string StatusText
        {
            get => m_statusText;
            set => SetProperty(value, ref m_statusText);
        }

        /// <summary>
        /// Preloads the modules present when it starts, one per idle slot, holding each module's
        /// lock so SelectModule cannot activate it during Preload.
        /// </summary>
        private async void BackgroundLoadModules()
        {
            var modules = m_modules.ToList();
            foreach (IModule module in modules)
            {
                //Lock module for foreground UI
                lock (module)
                {
                    module.Preload();
                }
                // Yielding at ApplicationIdle lets pending UI work run between preloads.
                await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// With init true, it installs the real dialog helper and, on the first call only, sets up
        /// the busy cursor, symbols, key map, shown-module views, commands and update manager, then
        /// shows the window. With init false, it installs a dialog stub, makes settings read-only
        /// and hides the window.
        /// </summary>
        void InitializeUI(bool init = true, bool preloadModules = false)
        {
            if (init)
            {
                if (m_dialogOwner == null)
                    m_dialogOwner = new DialogOwner();
                // A new dialog helper is registered on each init; closing the main window through
                // it also closes the journal editor.
                DialogHelper helper = new DialogHelper(this, m_dialogOwner, false);
                ((IDialogHelper)helper).WindowShown += (vm, isShown) =>
                {
                    if (!isShown && vm == this)
                        DialogHelper.CloseWindow(m_journalEditorViewModel);
                };
                SeldavexServiceProvider.Register<IDialogHelper>(helper);

                if (!m_isUiInitialized)
                {
                    SeldavexServiceProvider.Register<IBusyCursorService>(new BusyCursorService(m_view));

                    // Key map and symbols load in parallel with the setup below and are awaited
                    // before the symbol manager is registered.
                    Task<KeyMapSettings> keyMapTask = m_keyMap == null ? KeyMapSettings.CreateAsync() : null;
                
                    Task<SymbolManager> symbolTask = SymbolManager.LoadAsync(m_suiteSettings.LocalizationSettings);

                    if (m_shownModuleSettings == null)
                    {
                        m_shownModuleSettings = m_settingsManager.GetSetting<ShownModuleSettings>();
                        m_shownModules =
                            new FilteredObservableCollection<IModule>(m_modules,
                                m => m != null && m_shownModuleSettings.ModuleIds.Contains(m.ModuleId) &&
                                                   m.IsAvailable);
                        m_sortedShownModules =
                            new SortedObservableCollection<IModule>(m_shownModules,
                                (module, otherModule) => module.ModuleId - otherModule.ModuleId);
                        m_shownModuleSettings.ModuleIds.CollectionChanged += OnShownModulesCollectionChanged;
                    }

                    CreateCommands();
                    m_shownModuleSettings = m_settingsManager.GetSetting<ShownModuleSettings>();
                    m_shownModules =
                        new FilteredObservableCollection<IModule>(m_modules,
                            m => m != null && m_shownModuleSettings.ModuleIds.Contains(m.ModuleId) &&
                                               m.IsAvailable);
                    m_sortedShownModules =
                        new SortedObservableCollection<IModule>(m_shownModules,
                            (module, otherModule) => module.ModuleId - otherModule.ModuleId);
                    m_shownModuleSettings.ModuleIds.CollectionChanged += OnShownModulesCollectionChanged;

                    if (m_updateManager == null)
                        UpdateManager = new UpdateManager(m_configuration, false, m_suiteSettings.AdvancedSettings.CheckForUpdates);

                    if (keyMapTask != null)
                        Task.WaitAll(symbolTask, keyMapTask);
                    else
                        symbolTask.Wait();
                    SeldavexServiceProvider.Register<ISymbolManager>(symbolTask.Result);
                    // Modules are preloaded only when asked and no module is selected; the key map
                    // is registered only in this branch.
                    if (preloadModules && m_selectedModule == null)
                    {
                        if (keyMapTask != null)
                        {
                            var keyMaps = keyMapTask.Result;
                            SeldavexServiceProvider.Register(keyMaps);
                            m_keyMap = keyMaps.GeneralKeyMap;
                        }
                        SeldavexServiceProvider.Resolve<IIdleTaskMangerService>().AddTask(new Task(BackgroundLoadModules));
                    }
                    m_isUiInitialized = true;

                }
            }
            else
            {
                // UI off
                DialogHelperStub helper = new DialogHelperStub();
                m_settingsManager.IsReadOnly = true;
                SeldavexServiceProvider.Register<IDialogHelper>(helper);
            }

            if (init)
                (View as Window).Show();
            else
                (View as Window).Hide();
        }

        /// <summary>
        /// A configured icon or logo replaces the built-in one.
        /// </summary>
        public UIElement TitleBarIcon
            => Configuration.TitleBarIcon ?? (UIElement)new SelviTixLogo();

        public UIElement LogoIcon
            => Configuration.LogoIcon ?? (UIElement)new SelviTixStudioLogo();

        /// <summary>
        /// Shows machine identifiers read through WMI; reached by opening About with Ctrl+Shift
        /// held.
        /// </summary>
        private void ShowSystemInfo()
        {
            SuiteProps.StartWaitCursor();
            SuiteProps.InfoMessageBox($"System UUID: {WmiManagement.SystemUUID}\nProcessor ID: {WmiManagement.ProcessorId}\nBIOS Serial: {WmiManagement.BIOSSerialNumber}\nBaseboard Serial: {WmiManagement.BaseboardSerialNumber}\nHDD Serials: {string.Join(", ", WmiManagement.DiskDriveSerialNumbers.ToArray())}\nSystem Volume Serial: {WmiManagement.SystemVolumeSerialNumber}\nMACs: {string.Join(", ", WmiManagement.MacAddresses.ToArray())}\n");
        }
        private void ShowAbout()
        {
            if (KeyboardHelper.IsCtrlShiftDown)
            {
                ShowSystemInfo();
                return;
            }
            SuiteProps.Dialog.ShowDialog(new AboutViewModel(this, UpdateManager));
        }

      
        #region HearingBI

        /// <summary>
        /// Only the SyncActive setting affects the status text.
        /// </summary>
        private void OnHearingBISettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SyncActive")
                OnPropertyChanged(nameof(DatabaseStatusText));
        }
        /// <summary>
        /// Sets up HearingBI only when both the server path and the API key are set. The control is
        /// created and registered once and reports through CreatePdfReport. It follows settings
        /// changes only while registered. With login true, the login is queued as an idle task.
        /// </summary>
        internal void ActivateHearingBI(bool login = false)
        {
            if (!string.IsNullOrEmpty(m_databaseSettings.HearingBISettings.ServerPath)
                && !string.IsNullOrEmpty(m_databaseSettings.HearingBISettings.APIKey))
            {
                if (m_hbiControl == null)
                {
                    m_hbiControl = new StudioHBIControl(m_databaseSettings.HearingBISettings);
                    m_hbiControl.Open();
                    SuiteProps.Register<HBIControl>(m_hbiControl);
                    m_hbiControl.CreateReport = CreatePdfReport;
                    m_hbiControl.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == "IsRegistered")
                        {
                            if (m_hbiControl.IsRegistered)
                            {
                                m_databaseSettings.HearingBISettings.PropertyChanged += OnHearingBISettingsPropertyChanged;
                            }
                            else
                            {
                                m_databaseSettings.HearingBISettings.PropertyChanged -= OnHearingBISettingsPropertyChanged;
                            }
                            OnPropertyChanged(nameof(DatabaseStatusText));
                        }
                    };
                }

                if (login)
                {
                    SuiteProps.Resolve<IIdleTaskMangerService>().AddAsyncTask(new Task(() => { m_hbiControl.Login(); }));
                }
            }
        }
        #endregion

        #region EventHandlers

        /// <summary>
        /// Each saved session is cached for HearingBI, auto-saved to the configured paths and
        /// copied as a PDF report when configured.
        /// </summary>
        void OnDatabaseSessionSaving(ISession session, bool asNew)
        {
            m_hbiControl?.CacheSession(session, asNew);
            AutoSaveSessions();
            SaveLocalReportCopy(session);
        }

        /// <summary>
        /// Hardware events carry either a hardware object or its separate details; both forms are
        /// cached for HearingBI.
        /// </summary>
        void OnHardwareChanged(object sender, HardwareChangedEventArgs args)
        {
            if (args.Hardware != null)
            {
                m_hbiControl?.CacheHardware(args.ModuleId, args.Hardware, args.Data, true);
                return;
            }
            m_hbiControl?.CacheHardware(args.ModuleId, args.Id, args.Name, args.Serial, args.CalibrationTime, args.Data);
        }

        /// <summary>
        /// Writes sessions to each non-empty auto-save path. Sessions are limited to
        /// AutoSaveModuleIds when set and must have data. They must also have new data unless
        /// AutoSaveForce or force is set. A path is skipped when no data item holds data. For
        /// example, with both flags false and two sessions with data, of which one has new data,
        /// only that one is saved. Errors become warnings when the UI is visible.
        /// </summary>
        void AutoSaveSessions(bool force = false)
        {
            if (App.AutoSavePath == null)
                return;

            foreach (string path in App.AutoSavePath)
            {
                if (string.IsNullOrEmpty(path))
                    continue;

                IList<ISession> sessions = Sessions?
                    .Where(s => App.AutoSaveModuleIds == null || App.AutoSaveModuleIds.Contains(s.ModuleId))
                    .Where(s => s.HasData && ((s.HasNewData || App.AutoSaveForce) | force))
                    .ToList();
                if (sessions == null || sessions.Count == 0)
                    continue;
                if (!sessions.Any(s => s.Any(d => d.HasData)))
                    continue;

                try
                {
                    SeldavexServiceProvider.Resolve<IFileExportImport>().Save(path, sessions, Journal);
                }
                catch (Exception ex)
                {
                    if (!m_configuration.IsUiHidden)
                        SuiteProps.WarningMessageBox(ex.Message);
                }
            }
        }

        /// <summary>
        /// Saves a PDF copy of a saved session when report settings give a folder and a name format
        /// and include the session's module. Placeholders are replaced case-insensitively. For
        /// example, '&lt;last&gt;_&lt;module&gt;_&lt;number&gt;' for an Aud session of a client
        /// with last name L, in a folder holding 4 files, gives 'L_Aud_4', which becomes
        /// 'L_Aud_4.pdf' after GetSafeFileName. Failures are only logged.
        /// </summary>
        void SaveLocalReportCopy(ISession session)
        {
            ReportSettings reportSettings = PrintingViewModel.PrintSettings?.ReportSettings;
            if (reportSettings == null || string.IsNullOrWhiteSpace(reportSettings.Path) ||
                string.IsNullOrWhiteSpace(reportSettings.NameFormat) ||
                !reportSettings.SelectedReports.Contains(session.ModuleId))
                return;

            string folder = reportSettings.Path;
            string fileName = string.Empty;
            try
            {
                fileName = reportSettings.NameFormat
                    .Replace("<date>", session.CreationDate.ToString("yyyyMMdd"), StringComparison.OrdinalIgnoreCase)
                    .Replace("<first>", session.Client.FirstName, StringComparison.OrdinalIgnoreCase)
                    .Replace("<last>", session.Client.LastName, StringComparison.OrdinalIgnoreCase)
                    .Replace("<module>", session.ModuleId.ToString(), StringComparison.OrdinalIgnoreCase)
                    .Replace("<number>", System.IO.Directory.GetFiles(folder).Length.ToString(), StringComparison.OrdinalIgnoreCase)
                    .Replace("<time>", session.CreationDate.ToString("HHmmss"), StringComparison.OrdinalIgnoreCase);
                fileName = System.IO.Path.ChangeExtension(FileHelper.GetSafeFileName(fileName, false), ".pdf");
                string filePath = System.IO.Path.Combine(folder, fileName);
                byte[] pdf = Convert.FromBase64String(CreatePdfReport(new List<ISession>(1) { session }));
                System.IO.File.WriteAllBytes(filePath, pdf);
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Report", ex, folder, fileName);
            }
        }
        #endregion


       
    }
}
