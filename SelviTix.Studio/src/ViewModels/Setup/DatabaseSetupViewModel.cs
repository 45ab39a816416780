/*
 * Three setup-page view models for database, hardware and color settings, each built on
 * BaseSuiteSetupPageViewModel. The database page keeps two access levels, one for the database
 * section and one for the Noah section, writes them back into DatabaseSettings and gives the base
 * page the minimum of the two. Whenever the chosen database or the current access level changes,
 * it re-raises its computed visibility flags. The hardware page builds its settings view once, on
 * first request, and includes only the modules and drives that are present. The color page shows a
 * restart notice when the theme name changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.Config.Suite;
using Common.Icons;
using Common.Interfaces.Access;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Common.SettingsUi.ViewModels;
using Common.SuiteTools;
using Seldavex.MvvmTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Services;
using Seldavex.MvvmTools.Services.Interfaces;
using SelviTix.Studio.Services;
using SelviTix.Studio.Views.Setup;
using Microsoft.Win32;

namespace SelviTix.Studio.ViewModels.Setup
{
    using CommonResources = Common.Localization.Properties.Resources;
    /// <summary>
    /// Drives visibility from two access levels read under the keys "SuiteDatabaseDB" and
    /// "SuiteDatabaseNoah"; the page-level value given to the base is always the Min of the two.
    /// </summary>
    internal class DatabaseSetupViewModel : BaseSuiteSetupPageViewModel
    {
        private readonly Common.Interfaces.Configuration.IConfiguration m_configuration;
        private readonly MainViewModel m_mainViewModel;
        private AccessLevel m_dbAccessLevel;
        private bool m_isDbShown;
        private AccessLevel m_noahAccessLevel;
        private bool m_isNoahShown;
        private readonly bool m_isNoahInstalled;
        private readonly bool m_isOtoAccessInstalled;
        private readonly bool m_isSQLExpressConnected;
        private HBIDatabaseSetupViewModel m_hbiDatabaseSetupViewModel;
        public DatabaseSetupViewModel(DatabaseSettings databaseSettings, MainViewModel mainViewModel)
            : base(databaseSettings)
        {
            // Subscribed first so later changes to the current access level refresh both section
            // flags and the derived visibility properties.
            AccessManager.PropertyChanged += OnAccessManagerPropertyChanged;
            DatabaseSettings = databaseSettings;
            m_configuration = mainViewModel.Configuration;
            m_mainViewModel = mainViewModel;
            m_dbAccessLevel = DatabaseSettings.GetAccessLevel("SuiteDatabaseDB");
            m_noahAccessLevel = DatabaseSettings.GetAccessLevel("SuiteDatabaseNoah");
            // Both levels must be read before this line and before the two visibility checks
            // below, because all of them compare against these fields.
            base.AccessLevel = m_dbAccessLevel.Min(m_noahAccessLevel);
            IsDbShown = AccessManager.CurrentAccessLevel >= m_dbAccessLevel;
            IsNoahShown = AccessManager.CurrentAccessLevel >= m_noahAccessLevel;
            m_isNoahInstalled = NoahControl.IsNoahAvailable;
            m_isOtoAccessInstalled = OtoAccessControl.IsOtoAccessAvailable;
            // The SQL Express connection is checked once here; IsSqlSettingsShown and
            // IsSQLExpressConnected keep this result for the life of the view model.
            m_isSQLExpressConnected = SQLExpressControl.CheckConnection(m_configuration);
            BrowseDbFileCommand = new Command(BrowseDbFile);
            // Raises the computed flags so bindings pick up values that reflect the access checks
            // just made.
            DatabaseUpdated();
        }

        public DatabaseSettings DatabaseSettings { get; }

        private void OnAccessManagerPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Changes to any other access-manager property are ignored.
            if (args.PropertyName != nameof(IAccessManager.CurrentAccessLevel))
            {
                return;
            }

            IsDbShown = AccessManager.CurrentAccessLevel >= m_dbAccessLevel;
            IsNoahShown = AccessManager.CurrentAccessLevel >= m_noahAccessLevel;
            // The page is marked shown when either section passes, matching the constructor's
            // gate at the lower of the two levels.
            IsShown = IsDbShown || IsNoahShown;

            // The computed flags and ShowPrivateSettings have no setters, so their change
            // notifications must be raised by hand after the access level moves.
            DatabaseUpdated();
            OnPropertyChanged(nameof(ShowPrivateSettings));
        }

        public bool ShowPrivateSettings => AccessManager.CurrentAccessLevel >= AccessLevel.Supervisor;

        /// <summary>
        /// Changes no state; it only notifies the three flags that depend on DatabaseToUse, the
        /// section flags and the current access level.
        /// </summary>
        private void DatabaseUpdated()
        {
            OnPropertyChanged(nameof(IsDbSettingsShown));
            OnPropertyChanged(nameof(IsNoahSettingsShown));
            OnPropertyChanged(nameof(IsSqlSettingsShown));
        }

        public DatabaseType DatabaseToUse
        {
            get => DatabaseSettings.DatabaseToUse;
            set
            {
                // Setting the same value again writes nothing and raises no notifications.
                if (value == DatabaseSettings.DatabaseToUse)
                {
                    return;
                }

                DatabaseSettings.DatabaseToUse = value;
                OnPropertyChanged(nameof(DatabaseToUse));
                DatabaseUpdated();
            }
        }

        /// <summary>
        /// The getter returns only the database section's level, while the base class holds the Min
        /// of both levels; the setter stores the new level under "SuiteDatabaseDB".
        /// </summary>
        public override AccessLevel AccessLevel
        {
            get => m_dbAccessLevel;
            set
            {
                if (value == m_dbAccessLevel)
                {
                    return;
                }

                m_dbAccessLevel = value;
                base.AccessLevel = m_dbAccessLevel.Min(m_noahAccessLevel);
                DatabaseSettings.SetAccessLevel("SuiteDatabaseDB", m_dbAccessLevel);
                OnPropertyChanged(nameof(AccessLevel));
            }
        }

        public bool IsDbShown
        {
            get => m_isDbShown;
            set => SetProperty(value, ref m_isDbShown, nameof(IsDbShown));
        }

        /// <summary>
        /// SQLite file settings need all three: SQLite selected, the database section shown, and a
        /// current level of at least Technician.
        /// </summary>
        public bool IsDbSettingsShown => DatabaseToUse == DatabaseType.SQLite && IsDbShown && AccessManager.CurrentAccessLevel >= AccessLevel.Technician;

        /// <summary>
        /// Mirrors AccessLevel for the Noah section: it recomputes the base Min and stores the
        /// level under "SuiteDatabaseNoah".
        /// </summary>
        public AccessLevel NOAHAccessLevel
        {
            get => m_noahAccessLevel;
            set
            {
                if (value == m_noahAccessLevel)
                {
                    return;
                }

                m_noahAccessLevel = value;
                base.AccessLevel = m_dbAccessLevel.Min(m_noahAccessLevel);
                DatabaseSettings.SetAccessLevel("SuiteDatabaseNoah", m_noahAccessLevel);
                OnPropertyChanged(nameof(NOAHAccessLevel));
            }
        }

        public bool IsNoahShown
        {
            get => m_isNoahShown;
            set => SetProperty(value, ref m_isNoahShown, nameof(IsNoahShown));
        }

        /// <summary>
        /// Unlike the SQLite and SQL Express flags, this one has no Technician check beyond the
        /// Noah section gate.
        /// </summary>
        public bool IsNoahSettingsShown => DatabaseToUse == DatabaseType.Noah && IsNoahShown;

        public bool IsNoahInstalled => m_isNoahInstalled;

        public bool IsOtoAccessInstalled => m_isOtoAccessInstalled;

        /// <summary>
        /// False whenever the connection check in the constructor failed, even if SQL Express is
        /// the selected database.
        /// </summary>
        public bool IsSqlSettingsShown => m_isSQLExpressConnected && DatabaseToUse == DatabaseType.SQLExpress && AccessManager.CurrentAccessLevel >= AccessLevel.Technician;

        public bool IsSQLExpressConnected => m_isSQLExpressConnected;

        public override string AccessLevelName => "SuiteDatabase";

        public override string ToString() => Resources.Database_String;

        /// <summary>
        /// Starts in the Database folder under the configured data path when no file is set;
        /// otherwise it starts in the folder of the current file, so "C:\\data\\x.sqlite" opens in
        /// "C:\\data". CheckFileExists is false, so a new file name can be typed. Cancelling leaves
        /// DbFilePath unchanged.
        /// </summary>
        private void BrowseDbFile()
        {
            var openFileDlg = new OpenFileDialog
            {
                InitialDirectory = string.IsNullOrEmpty(DatabaseSettings.DbFilePath) ? Path.Combine(m_configuration.DataPath, "Database") : Path.GetDirectoryName(DatabaseSettings.DbFilePath),
                Filter = "SQLite Files (*.sqlite)|*.sqlite",
                CheckFileExists = false,
                RestoreDirectory = true
            };

            if (openFileDlg.ShowDialog() == true)
            {
                DatabaseSettings.DbFilePath = openFileDlg.FileName;
            }
        }

        /// <summary>
        /// Created on first access and cached, so later reads return the same instance that shares
        /// this page's DatabaseSettings.
        /// </summary>
        public HBIDatabaseSetupViewModel HBIDatabaseSetupViewModel => m_hbiDatabaseSetupViewModel ?? (m_hbiDatabaseSetupViewModel = new HBIDatabaseSetupViewModel(DatabaseSettings, m_mainViewModel));

        public ICommand BrowseDbFileCommand { get; }

        /// <summary>
        /// Passes this view model to the view, which binds to it.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected override FrameworkElement GenerateView() => new DatabaseSetupView(this);
    }

    /// <summary>
    /// Reads its access level from HardwareSettings and decides IsShown once in the constructor;
    /// the settings view is built lazily by View.
    /// </summary>
    internal class HardwareSetupViewModel : BaseSuiteSetupPageViewModel
    {
        private readonly IModuleController m_moduleController;
        private readonly Common.Interfaces.Hardware.IHardwareManager m_hardwareManager;
        private readonly HardwareSettings m_hardwareSettings;

        public HardwareSetupViewModel(IModuleController moduleController)
        {
            m_moduleController = moduleController;
            m_hardwareManager = moduleController.HardwareManager;
            m_hardwareSettings = moduleController.SettingsManager.GetSetting<HardwareSettings>();
            SoundControlPanelCommand = new Command(ShowSoundControlPanel);
            DeviceManagerCommand = new Command(ShowDeviceManager);
            // AccessLevelName is overridden with a constant, so calling it here reads
            // "SuiteHardware".
            AccessLevel = m_hardwareSettings.GetAccessLevel(AccessLevelName);
            IsShown = AccessManager.CurrentAccessLevel >= AccessLevel;
        }

        /// <summary>
        /// A module counts as available when the controller returns a non-null instance for its id.
        /// </summary>
        private bool IsModuleAvailable(Common.Interfaces.Enums.ModuleId moduleId)
        {
            return m_moduleController.GetModuleIfAvailable(moduleId) != null;
        }

        /// <summary>
        /// The view is built once and cached in m_view. Entries appear in a fixed order: Aud, Rem
        /// and Hit default-hardware choices, then the CD drive, then ShowEarsideOnLed, which is
        /// always added.
        /// </summary>
        public override FrameworkElement View
        {
            get
            {
                if (m_view != null)
                {
                    return m_view;
                }

                var settingsViewModels = new List<ISettingViewModel>();

                if (IsModuleAvailable(Common.Interfaces.Enums.ModuleId.Aud))
                {
                    // The choices offered are only the devices whose SupportedModules contain this
                    // module.
                    settingsViewModels.Add(new StaticSettingViewModel<Common.Interfaces.Hardware.IHardware>(
                        "DefaultAudHardware", m_hardwareSettings, true, SettingsViewModelFactory.Resources,
                        m_hardwareManager.Devices.Where(hardware => hardware.SupportedModules.Contains(Common.Interfaces.Enums.ModuleId.Aud))));
                }

                if (IsModuleAvailable(Common.Interfaces.Enums.ModuleId.Rem))
                {
                    settingsViewModels.Add(new StaticSettingViewModel<Common.Interfaces.Hardware.IHardware>(
                        "DefaultRemHardware", m_hardwareSettings, true, SettingsViewModelFactory.Resources,
                        m_hardwareManager.Devices.Where(hardware => hardware.SupportedModules.Contains(Common.Interfaces.Enums.ModuleId.Rem))));
                }

                if (IsModuleAvailable(Common.Interfaces.Enums.ModuleId.Hit))
                {
                    settingsViewModels.Add(new StaticSettingViewModel<Common.Interfaces.Hardware.IHardware>(
                        "DefaultHitHardware", m_hardwareSettings, true, SettingsViewModelFactory.Resources,
                        m_hardwareManager.Devices.Where(hardware => hardware.SupportedModules.Contains(Common.Interfaces.Enums.ModuleId.Hit))));
                }

                // ToList runs the drive scan once, so the count check and the setting use the same
                // letters.
                var cdDriveLetters = CdDriveLeters().ToList();
                // The CD setting needs both the hardware manager's CD flag and at least one CD-ROM
                // drive letter.
                if (m_hardwareManager.IsCdRomAvailable && cdDriveLetters is { Count: > 0 })
                {
                    settingsViewModels.Add(new StaticSettingViewModel<string>(
                        "CdDriveName", m_hardwareSettings, true, SettingsViewModelFactory.Resources, cdDriveLetters));
                }

                settingsViewModels.Add(new StaticSettingViewModel<bool>(
                    "ShowEarsideOnLed", m_hardwareSettings, true, SettingsViewModelFactory.Resources));

                // Wraps the collected settings in a generic tab; HardwareExSetupView is attached
                // as the extra view, taking this view model.
                var view = new GenericSetupTabViewModel(
                    SettingsResources.Hardware_Group, "Hardware", new GlobalSettingsIcon(),
                    new List<ISettings> { m_hardwareSettings },
                    settingsViewModels, true)
                {
                    ExtraView = new HardwareExSetupView(this)
                }.View;
                m_view = (FrameworkElement)view;
                return m_view;
            }
        }

        /// <summary>
        /// Starts the busy cursor, then opens the sound settings; any exception raised by the
        /// launch is shown as a warning message.
        /// </summary>
        private void ShowSoundControlPanel()
        {
            try
            {
                SeldavexServiceProvider.Resolve<IBusyCursorService>().StartBusy();
                // A major version of 10 or higher opens the ms-settings sound page; lower versions
                // open the mmsys.cpl Control Panel applet through rundll32.
                if ((Environment.OSVersion.Version.Major) >= 10)
                {
                    System.Diagnostics.Process.Start("ms-settings:sound");
                }
                else
                {
                    System.Diagnostics.Process.Start("rundll32.exe", "shell32.dll,Control_RunDLL mmsys.cpl,,0");
                }
            }
            catch (Exception ex)
            {
                SuiteProps.WarningMessageBox(ex.Message);
            }
        }

        /// <summary>
        /// Starts the busy cursor, then launches devmgmt.msc.
        /// </summary>
        private void ShowDeviceManager()
        {
            // As with the sound panel, a failed launch is reported to the user.
            try
            {
                SeldavexServiceProvider.Resolve<IBusyCursorService>().StartBusy();
                System.Diagnostics.Process.Start("devmgmt.msc");
            }
            catch (Exception ex)
            {
                SuiteProps.WarningMessageBox(ex.Message);
            }
        }

        private IEnumerable<string> CdDriveLeters()
        {
            // Keeps the first two characters of each CD-ROM drive name, so "D:\\" becomes "D:".
            return from n in DriveInfo.GetDrives() where n.DriveType == DriveType.CDRom select n.Name.Substring(0, 2);
        }

        public override string AccessLevelName => "SuiteHardware";

        public override string ToString() => CommonResources.Hardware;

        public ICommand SoundControlPanelCommand { get; }

        public ICommand DeviceManagerCommand { get; }
    }

    /// <summary>
    /// Uses the base settings handling and adds a restart notice when the theme changes.
    /// </summary>
    internal class ColorSetupViewModel : BaseSuiteSetupPageViewModel
    {
        private readonly ColorSettings m_colorSettings;

        public ColorSetupViewModel(ColorSettings settings)
            : base(settings)
        {
            m_colorSettings = settings;
            // The handler reacts to every ThemeName change notification raised by these settings.
            m_colorSettings.PropertyChanged += OnSettingsPropertyChanged;
        }

        private void OnSettingsPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Only the theme name needs a restart; other color property changes show nothing.
            if (args.PropertyName == "ThemeName")
            {
                SuiteProps.InfoMessageBox(CommonResources.RestartToSeeChanges);
            }
        }

        public ColorSettings ColorSettings => m_colorSettings;

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected override FrameworkElement GenerateView() => new ColorSetupView(this);

        /// <summary>
        /// Key under which this page's access level is looked up.
        /// </summary>
        public override string AccessLevelName => "SuiteThemes";

        public override string ToString() => CommonResources.Color;
    }
}
