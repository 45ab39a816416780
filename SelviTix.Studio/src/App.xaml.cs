/*
 * Starts the studio application: Main loads the configuration, runs one-shot command-line actions
 * that can end the process with an exit code, checks for running instances of this program and its
 * sibling programs, then builds the WPF App, merges theme resources and runs it. Static fields
 * hold the state shared across steps. ProcessCommandLine and ProcessRegistry fill the default
 * module and the auto-load and auto-save settings. InitializeNoah sets the hidden-UI flag.
 * OnStartup reads these and either shuts down, shows a splash window that triggers Initialize once
 * rendered, or calls Initialize directly. Initialize creates the main view model and selects the
 * requested module.
 */
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.Helpers;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;
using Seldavex.MvvmTools.Services.Interfaces;
using SelviTix.Studio.Services;
using SelviTix.Studio.ViewModels;
using SelviTix.Studio.Views;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using Common.SuiteTools;
using Common.Localization.Properties;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;
using Common.Config.Suite;
using HearingBI;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Core.Common;
using Common.Telemetry;
using Common.Interfaces.Data;
using SelviTix.Studio.Views;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using Configuration = ConfigurationNS.Configuration;

namespace SelviTix.Studio
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
        /// <summary>
        /// Created first in Main and read by nearly every other method, so nothing here may run
        /// before Main assigns it.
        /// </summary>
        static Configuration m_configuration;
        /// <summary>
        /// Set by the "exit" command; OnStartup then shuts the app down with this code after the
        /// other command-line options have already been applied.
        /// </summary>
        static int? m_exitCode;
        /// <summary>
        /// Module to open after startup, set by the "module", "test", "activeaud" and "calibrate"
        /// commands and used once in Initialize.
        /// </summary>
        static ModuleId m_defaultModuleId;
        /// <summary>
        /// Extra argument for the default module: a TestId or a "calibrate" command string; cleared
        /// after Initialize uses it.
        /// </summary>
        static object m_moduleParameters;
        static TelemetryControl m_telemetryControl;

        /// <summary>
        /// True when any argument contains "-IMCLOCAL"; it hides the UI and blocks a second
        /// instance.
        /// </summary>
        public static bool IsLocalImc { get; private set; }
        /// <summary>
        /// Filled by each "autosave" command, or by the AutoSave registry value when no command
        /// gave one.
        /// </summary>
        public static List<string> AutoSavePath { get; private set; }
        public static string AutoLoadPath { get; private set; }
        public static IList<ModuleId> AutoSaveModuleIds { get; private set; }
        public static bool AutoSaveForce { get; private set; }

        static MainViewModel m_mainViewModel;

        [STAThread]
        public static int Main()
        {
            // The configuration must exist and be registered before any other step, because every
            // helper below reads it through the static field or SuiteProps.
            m_configuration = OemConfiguration.CreateConfiguration(null, "Studio");
            SuiteProps.Configuration = m_configuration;
            SuiteProps.Register<IConfiguration>(m_configuration);
            m_configuration.ReleaseChannel = ReleaseChannel.Release;
            try
            {
                StoreExecutablePath();

                // A non-null result is the process exit code for a one-shot action such as encrypt
                // or registernoah. That action runs even when another instance is open, and the UI
                // never starts. Null lets startup continue.
                int? exitCode = ProcessCommandLine();
                if (exitCode.HasValue) { return exitCode.Value; }

                // Creating a named mutex and disposing it at once only probes whether another
                // process already holds that name: createdNew is false when it exists.
                bool _CheckMutex(string name)
                {
                    bool createdNew; new Mutex(true, name, out createdNew).Dispose(); return !createdNew;
                }
                // Short-circuits, so the remaining names are not probed once one sibling is found.
                bool siblingRunning = _CheckMutex("Global\\Mutex_SelviTix_AvantAUDX") || _CheckMutex("Global\\Mutex_SelviTix_AvantREMX") || _CheckMutex("Global\\Mutex_SelviTix_AvantHITX");
                // Keyed on the configuration's unique id. When this process is not the first
                // instance, it forwards its arguments to the first one further down.
                var single = new Seldavex.MvvmTools.Services.SingleInstance(m_configuration.GlobalUniqueId);
                SeldavexServiceProvider.Register<ISingleAplicationArgumentProvider>(single);

                // process registry entries on a separate thread before we start, so that registry lookups don't cause a delay.
                Task.Run(ProcessRegistry);

                StartTelemetry();
                // Noah and OtoAccess setup must come before the instance check below, which reads
                // NoahControl.IsUsingImc and IsLocalImc.
                InitializeNoah();
                InitializeOtoAccess();

                // A sibling program, or a second copy in IMC mode, gets a warning and exit code
                // -1. A plain second copy hands its arguments to the first copy and exits with 0.
                if ((!single.IsFirstInstance) || siblingRunning)
                {
                    if (siblingRunning || NoahControl.IsUsingImc || IsLocalImc)
                    {
                        MessageBox.Show(Common.Localization.Properties.Resources.SoftwareAlreadyRunning, Common.Localization.Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return unchecked((int)0xffffffff);
                    }

                    single.PassArgumentsToFirstInstance(Environment.GetCommandLineArgs());
                    return 0;
                }

                // The license check runs in the background and its result is not awaited here.
                _ = Task.Run(() => { LicenseKey.CheckLicense(null, Path.Combine(m_configuration.CompanyDataPath, m_configuration.CompanyName + m_configuration.ProgramKey + ".lic")); });
                App app = new App();
                // The log window is created before resources and InitializeComponent, so it is
                // registered before any UI code resolves ILogWindow.
                CreateLogWindow();                
                LoadResources(app);

                app.Startup += OnStartup;
                app.InitializeComponent();
                // With explicit shutdown, closing the splash or any other window does not end Run;
                // the app ends only when Shutdown is called.
                app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                ListViewKeyboardFixer.Fix();
                // Optional app.config overrides: a PriorityClass value that parses as
                // ProcessPriorityClass changes the process priority. A true
                // DisableHardwareAcceleration switches all rendering to software.
                if (Enum.TryParse(ConfigurationManager.AppSettings.Get("PriorityClass"), out ProcessPriorityClass processPriority))
                { Process.GetCurrentProcess().PriorityClass = processPriority; }
                if (Convert.ToBoolean(ConfigurationManager.AppSettings.Get("DisableHardwareAcceleration")))
                { RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly; }

                return app.Run();
            }
            catch (Exception ex)
            {
                ErrorLogger.LogWithTime("Error", ex);
                var s = ex.ToString();
                // The exception text is cut to at most 4200 characters and "\n..." is appended
                // before showing it; the exception is then rethrown.
                SuiteProps.ErrorMessageBox(s.Substring(0, Math.Min(s.Length, 4200)) + "\n...");
                throw;
            }
        }

        private static void CreateLogWindow()
        {
            string regPath = $"SOFTWARE\\{m_configuration.CompanyName}\\{m_configuration.ProgramKey}";
            // Enabled by a "-showlog" or "-log" argument substring, or by a nonzero DWORD under
            // HKLM SOFTWARE\Company\ProgramKey. Showing the log also enables it.
            bool logShown = Environment.GetCommandLineArgs().Any(n => n.Contains("-showlog")) ||
                (Registry.LocalMachine.OpenSubKey(regPath, false)?.GetValue("ShowLog", 0) is int showLog && showLog != 0);
            bool enableLog = logShown || Environment.GetCommandLineArgs().Any(n => n.Contains("-log")) ||
                (Registry.LocalMachine.OpenSubKey(regPath, false)?.GetValue("EnableLog", 0) is int enableLogVal && enableLogVal != 0);

            if (enableLog)
            {
                // The file name comes from the current time with '/', ':' and ' ' replaced by '-',
                // '.' and '_', so it is a valid file name.
                var log = new LogWindow(Path.Combine(m_configuration.ErrorLogPath, "Log_" + DateTime.Now.ToString().Replace('/', '-').Replace(':', '.').Replace(' ', '_') + ".log"));
                SeldavexServiceProvider.Register<ILogWindow>(log);
                if (logShown)
                {
                    // Restores the saved window position before the window is made visible.
                    WindowsPositionHelper.RecallPosition(m_configuration.SettingsManager.GetSetting<Common.Config.Suite.WindowsPositionSettings>().LogWindowPosition, log);
                    SeldavexServiceProvider.Resolve<ILogWindow>().IsShown = true;
                }                
            }
        }

        /// <summary>
        /// Merges the color dictionary first: the user's theme file, or the built-in default colors
        /// when there is no theme or it fails to load. The shared brush, style and icon
        /// dictionaries follow. When disableCustom is true only the defaults are used.
        /// </summary>
        private static void LoadResources(App app, bool disableCustom = false)
        {
            var resourceDictionaries = app.Resources.MergedDictionaries;
            var colorSettings = m_configuration.SettingsManager.GetSetting<ColorSettings>();
            ResourceDictionary themeResourceDict = null;
            if (!disableCustom && colorSettings != null)
            {
                // Applies the OEM default theme only once: setting IsOEM stops it from being
                // applied again if ThemeName is later empty.
                if (string.IsNullOrEmpty(colorSettings.ThemeName) && !colorSettings.IsOEM && m_configuration is OemConfiguration oemConfig && 
                    !string.IsNullOrEmpty(oemConfig.DefaultTheme))
                {
                    colorSettings.ThemeName = oemConfig.DefaultTheme;
                    colorSettings.IsOEM = true;
                }

                if (!string.IsNullOrEmpty(colorSettings.ThemeName))
                {
                    try
                    {
                        XmlReader reader = XmlReader.Create(colorSettings.FilePath);
                        // The theme file is parsed as XAML; any read or parse error is logged and
                        // falls back to the default colors below.
                        resourceDictionaries.Add(themeResourceDict = (ResourceDictionary)XamlReader.Load(reader));
                    }
                    catch (Exception ex)
                    {
                        ErrorLogger.LogWithTime("Error", ex.ToString());
                        themeResourceDict = null;
                    }
                }
            }
            if (themeResourceDict == null)
            {
                resourceDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/SelviTixStyle;component/ColorsDefault.xaml") });
            }
            try
            {
                resourceDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/SelviTixStyle;component/Brushes.xaml") });
                resourceDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/ElvaNia;component/Style/SelviTixStyle.xaml") });
                resourceDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/ElvaNia;component/Style/SelviTixRuntimeStyle.xaml") });
                resourceDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/Icons;component/Icons.xaml") });
            }
            catch (Exception ex)
            {
                // A failure after a custom theme was merged clears every dictionary and retries
                // with themes disabled. In that retry themeResourceDict stays null, so a second
                // failure is rethrown and the recursion ends.
                if (themeResourceDict != null)
                {
                    ErrorLogger.LogWithTime("Error", ex.ToString());
                    // Try again with the themes disabled.
                    resourceDictionaries.Clear();
                    LoadResources(app, true);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs when app.Run starts.
        /// </summary>
        private static void OnStartup(object sender, StartupEventArgs startupEventArgs)
        {
            if (m_exitCode.HasValue)
            {
                // The "exit" command skips the UI entirely and ends the app with exit code 0.
                Current.Shutdown(m_exitCode.Value);
            }
            else if (!m_configuration.IsUiHidden)
            {
                SplashWindow splashWindow = new SplashWindow(m_configuration, BitmapHelper.IconToImageSource(m_configuration.ApplicationIcon));
                splashWindow.Show();
                // Initialize waits until the splash has rendered, so the splash is visible while
                // the main view model is built.
                splashWindow.ContentRendered += OnSplashWindowContentRendered;
            }
            else
            {
                Initialize();
            }
        }

        static void Initialize()
        {
            var settingsManager = m_configuration.SettingsManager;
            var suiteSetting = settingsManager.GetSetting<SuiteSettings>();
            m_configuration.Culture = suiteSetting.LocalizationSettings.Language;
            DatabaseType databaseType = DatabaseType.Undefined;
            if (m_configuration.IsLaunchedByNoah)
            { databaseType = DatabaseType.Noah; }
            if (m_configuration.IsLaunchedByOtoAccess)
            { databaseType = DatabaseType.OtoAccess; }
            m_mainViewModel = new MainViewModel(m_configuration, databaseType);
            Current.MainWindow = (MainWindow)m_mainViewModel.View;
            // Without a database, the window is neither shown nor activated, and no module is
            // selected.
            if (m_mainViewModel.Database == null)
            {
                return;
            }
            if (!m_configuration.IsUiHidden)
            {
                if (CultureProps.IsRightToLeft)
                { m_mainViewModel.View.FlowDirection = FlowDirection.RightToLeft; }
                ((Window)m_mainViewModel.View).Show();
            }
            else
            {
                // In hidden mode a log window is still registered, reusing one from
                // CreateLogWindow if it exists.
                var logWindow = SuiteProps.LogWindow ?? SuiteProps.Register<ILogWindow>(new LogWindow());
                var h = m_configuration.MainWindowHandle;
            }
            m_mainViewModel.Activate();

            // The requested module is opened only if activation did not already select one; its
            // parameters are used once and then cleared.
            if (m_defaultModuleId != ModuleId.Undefined && m_mainViewModel.SelectedModule == null)
            { m_mainViewModel.SelectModule(m_mainViewModel.Modules.FirstOrDefault(n => n.ModuleId == m_defaultModuleId), m_moduleParameters); }
            m_moduleParameters = null;
        }

        private static void OnSplashWindowContentRendered(object sender, EventArgs args)
        {
            var splashWindow = sender as SplashWindow;
            // Unsubscribing first makes sure a later re-render cannot run Initialize a second
            // time. The main window is shown before the splash closes.
            splashWindow.ContentRendered -= OnSplashWindowContentRendered;
            Initialize();
            splashWindow.Close();
        }

        static void InitializeNoah()
        {
            NoahControl.Configuration = m_configuration;
            var args = Environment.GetCommandLineArgs();
            // Matching is a case-insensitive substring test on each argument.
            bool isLaunchedByNoah = args.Any(s => s.IndexOf("-NoahModuleAPI", StringComparison.OrdinalIgnoreCase) >= 0);
            // The Noah flag is set only when a Noah helper is available. The IMC check on the next
            // line relies on this, because the short-circuit keeps NoahHelper from being read when
            // it is null.
            m_configuration.IsLaunchedByNoah = isLaunchedByNoah && NoahControl.NoahHelper != null;
            IsLocalImc = args.Any(s => s.IndexOf("-IMCLOCAL", StringComparison.OrdinalIgnoreCase) >= 0);
            // Hides the UI when Noah launched the program with IMC, or when -IMCLOCAL is given.
            m_configuration.IsUiHidden = (m_configuration.IsLaunchedByNoah && NoahControl.NoahHelper.IsLauchedWithImc) || IsLocalImc;
        }

        static void InitializeOtoAccess()
        {
            OtoAccessControl.Configuration = m_configuration;

            // Without an OtoAccess helper the launch flag is left as it was.
            if (OtoAccessControl.OtoAccessHelper != null)
            {
                var args = Environment.GetCommandLineArgs();
                m_configuration.IsLaunchedByOtoAccess = args.Any(s => s.IndexOf("-OtoAccess", StringComparison.OrdinalIgnoreCase) >= 0);
            }
        }

        private static int? ProcessCommandLine()
        {
            var cmdHelper = new Seldavex.MvvmTools.Helpers.Implementations.CommandLineHelper();
            // The callback returns an exit code to end the program after a one-shot action, or
            // null to keep going. Option values such as "in", "out", "password" and "client" are
            // read through cmdHelper's indexer.
            return new Seldavex.MvvmTools.Helpers.Implementations.CommandLineHelper().Parse((cmd, param) =>
            {
                switch (cmd.ToLower())
                {
                    case "registernoah":
                        NoahControl.Configuration = m_configuration;
                        // The register commands map success to exit code 0 and failure to 1.
                        return NoahControl.Register(true) ? 0 : 1;
                    case "dregisternoah":
                        NoahControl.Configuration = m_configuration;
                        return NoahControl.Register(true, null, true) ? 0 : 1;
                    case "unregisternoah":
                        NoahControl.Configuration = m_configuration;
                        return NoahControl.Register(false) ? 0 : 1;
                    case "decrypt":
                        // An explicit parameter takes precedence over the "in" option as the input
                        // file.
                        return DecryptFile(param ?? cmdHelper["in"], cmdHelper["out"], cmdHelper["password"]) ? 0 : 1;
                    case "encrypt":
                        return EncryptFile(param ?? cmdHelper["in"], cmdHelper["out"], cmdHelper["password"]) ? 0 : 1;
                    case "module":
                        // When parsing fails, the module id becomes the enum's default value.
                        Enum.TryParse(param, true, out m_defaultModuleId);
                        break;
                    case "testid":
                    case "test":
                        // A test id also selects the module that runs it, and the test id is
                        // passed on as the module parameter.
                        if (Enum.TryParse(param, true, out TestId testId) && testId != TestId.Undefined)
                        {
                            m_defaultModuleId = testId.ToModuleId();
                            m_moduleParameters = testId;
                        }
                        break;
                    case "activeaud":
                        if (cmdHelper["client"]?.IndexOf("activeaudtest", StringComparison.OrdinalIgnoreCase) >= 0)
                        { m_defaultModuleId = ModuleId.HearingInSitu; }
                        break;
                    case "calibrate":
                        // "calibrate" with no parameter keeps the current module id. A parameter
                        // that is not a module name selects Rem.
                        if (param != null && !Enum.TryParse(param, true, out m_defaultModuleId))
                        { m_defaultModuleId = ModuleId.Rem; }
                        // Keeps the command's own casing: "calibrate" alone gives "calibrate", and
                        // "calibrate x" gives "calibrate x".
                        m_moduleParameters = cmd + (param != null ? " " + param : string.Empty);
                        break;
                    case "machineinfo":
                        // The keys are joined one per line and shown in Notepad. The message box
                        // is used only when Notepad cannot show them. The process then exits with
                        // code 0.
                        var keys = LicenseKey.CreateKeys()?.ToArray();
                        string s = keys != null ? string.Join("\n", keys.ToArray()) : "Invalid machine descriptor!";
                        if (!NotepadHelper.Show(s))
                        { SuiteProps.WinMessageBox(s, "Machine Information", MessageBoxButton.OK, MessageBoxImage.Information); }
                        return 0;
                    case "autosave":
                        if (AutoSavePath == null) { AutoSavePath = new List<string>(); }
                        // Repeated autosave commands add to one list, and environment variables
                        // are expanded, so "%TEMP%\out" becomes the full temp path.
                        AutoSavePath.Add(Environment.ExpandEnvironmentVariables(param));
                        break;
                    case "autoload":
                        AutoLoadPath = Environment.ExpandEnvironmentVariables(param);
                        break;
                    case "autosaveforce":
                        AutoSaveForce = true;
                        break;
                    case "autosavemodules":
                        try { AutoSaveModuleIds = ModuleIdExtensions.ParseModules(param); } catch (Exception ex) { SuiteProps.ErrorMessageBox(cmd + "\n" + ex.Message); }
                        break;
                    case "importsettings":
                        m_configuration.SettingsManager.Import(Environment.ExpandEnvironmentVariables(param));
                        break;
                    case "eprom":
                        // Non-supervisor callers get exit code -1; otherwise the writer's result
                        // becomes the exit code.
                        return IsSupervisor ? EpromWriter.WriteEPROM(param, m_configuration) : -1;
                    case "exit":
                        m_exitCode = 0;
                        break;
                    case "synchearingbi":
                        SyncHearingBI();
                        return 0;
                    default:
                        break;
                }
                return null;
            });
        }

        /// <summary>
        /// Supervisor rights come either from the hardware product info or from a license check on
        /// StudioSupervisor.key. The encrypt, decrypt and eprom commands require them.
        /// </summary>
        static bool IsSupervisor => (Hardware.CommonHardware.ProductInfo.HaveSupervisorAccess) || LicenseKey.CheckLicense("<SUPERVISOR_LICENSE_KEY>", "StudioSupervisor.key");
        /// <summary>
        /// Runs without UI: any error, including a missing supervisor right or input file, is
        /// written to an attached console and returns false, which gives exit code 1.
        /// </summary>
        static bool EncryptFile(string inFile, string outFile, string password)
        {
            try
            {
                if (!IsSupervisor)
                { throw new NotSupportedException(); }

                if (string.IsNullOrEmpty(inFile)) 
                { throw new FileNotFoundException(); }

                if (string.IsNullOrEmpty(outFile)) 
                { 
                    var ext = Path.GetExtension(inFile).Replace(".", "");
                    // The default output name inserts "c" before the extension, so "data.xml"
                    // becomes "data.cxml".
                    outFile = Path.Combine(Path.GetDirectoryName(inFile), Path.GetFileNameWithoutExtension(inFile) + ".c" + ext);
                }
                // A non-empty password builds a new transform; otherwise the configuration's
                // built-in encryptor is used.
                var transform = !string.IsNullOrEmpty(password) ? SuiteProps.CreateCryptoTransform(password, true) : m_configuration.EncryptorTransform;
                using (var inStream = new FileStream(inFile, FileMode.Open, FileAccess.Read))
                using (var outStream = new CryptoStream(new FileStream(outFile, FileMode.Create, FileAccess.Write), transform, CryptoStreamMode.Write))
                {
                    // The buffer holds 64 input blocks of the transform, for example 1024 bytes
                    // for a 16-byte block.
                    byte[] block = new byte[transform.InputBlockSize * 64];
                    int bytes;
                    while ((bytes = inStream.Read(block, 0, block.Length)) > 0)
                    {
                        outStream.Write(block, 0, bytes);
                    }
                    inStream.Close();
                    outStream.Flush();
                    outStream.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                Seldavex.MvvmTools.Helpers.Implementations.ConsoleHelper.Attach();
                Console.WriteLine("\n" + ex.Message + "\n");
            }
            return false;
        }

        static bool DecryptFile(string inFile, string outFile, string password)
        {
            try
            {
                if (!IsSupervisor)
                { throw new NotSupportedException(); }

                if (string.IsNullOrEmpty(inFile)) 
                { throw new FileNotFoundException(); }

                if (string.IsNullOrEmpty(outFile)) 
                { 
                    // The inverse of EncryptFile's naming: for "data.cxml" the extension ".cxml"
                    // becomes "xml", giving "data.xml".
                    var ext = Path.GetExtension(inFile).Replace(".c", "");
                    outFile = Path.Combine(Path.GetDirectoryName(inFile), Path.GetFileNameWithoutExtension(inFile) + "." + ext);
                }

                // Unlike EncryptFile, only a null password falls back to the configuration's
                // transform; an empty password builds a new one.
                var transform = password != null ?  SuiteProps.CreateCryptoTransform(password, false) : m_configuration.DecryptorTransform;
                using (var outStream = new FileStream(outFile, FileMode.Create, FileAccess.Write))
                using (var inStream = new CryptoStream(new FileStream(inFile, FileMode.Open, FileAccess.Read), transform, CryptoStreamMode.Read))
                {
                    byte[] block = new byte[transform.InputBlockSize * 64];
                    int bytes;
                    while ((bytes = inStream.Read(block, 0, block.Length)) > 0)
                    {
                        outStream.Write(block, 0, bytes);
                    }
                    inStream.Close();
                    outStream.Flush();
                    outStream.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                Seldavex.MvvmTools.Helpers.Implementations.ConsoleHelper.Attach();
                Console.WriteLine("\n" + ex.Message + "\n");
            }
            return false;
        }

        static void SyncHearingBI()
        {
            // Automatic offline sync is turned off, so syncing happens only through the explicit
            // call below.
            var hbi = new StudioHBIControl(m_configuration.SettingsManager.GetSetting<DatabaseSettings>().HearingBISettings) { AutoSyncOfflineData = false };
            if (!((BaseHBIControl)hbi).Open())
            { return; }
            // Blocks on the login result, then waits up to ten minutes for the sync. Main returns
            // 0 even if the sync has not finished by then.
            if (hbi.Login().Result)
            { hbi.SyncOfflineData().Wait(TimeSpan.FromMinutes(10)); }
        }

        /// <summary>
        /// Runs on a worker thread after ProcessCommandLine, and fills only values the command line
        /// left unset, so command-line options override the registry.
        /// </summary>
        static void ProcessRegistry()
        {
            string regPath = $"SOFTWARE\\{m_configuration.CompanyName}\\{m_configuration.ProgramKey}";
            using (var key = Registry.LocalMachine.OpenSubKey(regPath, false))
            {
                if (key == null) { return; }
                
                if (AutoLoadPath == null)
                {
                    var v = key.GetValue("AutoLoad", string.Empty) as string;
                    if (v != null && !string.IsNullOrEmpty(v))
                    { AutoLoadPath = Environment.ExpandEnvironmentVariables(v); }
                }
                if (AutoSavePath == null)
                {
                    var v = key.GetValue("AutoSave", string.Empty) as string;
                    if (v != null && !string.IsNullOrEmpty(v))
                    {
                        AutoSavePath = new List<string>();
                        AutoSavePath.Add(Environment.ExpandEnvironmentVariables(v));
                        // AutoSaveModules is read only together with AutoSave. A missing value
                        // reads as an empty string, not null, so it is still parsed.
                        var idList = key.GetValue("AutoSaveModules", string.Empty) as string;
                        if (idList != null)
                        { 
                            try { AutoSaveModuleIds = ModuleIdExtensions.ParseModules(idList); }
                            catch (Exception ex) { MessageBox.Show("Invalid AutoSaveModules registry entry.\n" + ex.Message); }
                        }
                    }
                }
            }
        }

        static void StoreExecutablePath()
        {
            var path = Assembly.GetEntryAssembly().Location;
            m_configuration.InstallPath = Path.GetDirectoryName(path);
            // The values are written only if HKCU SOFTWARE\Company already exists. Each one,
            // whether keyed by program or by the fixed product names, stores this executable's
            // path.
            using (var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\" + m_configuration.CompanyName, true))
            {
                if (key != null)
                {
                    key.SetValue("Active" + m_configuration.ProgramKey + "Path", path);
                    key.SetValue("ActiveAudiometerPath", path);
                    key.SetValue("ActiveREMPath", path);
                    key.SetValue("ActiveTympPath", path);
                    key.SetValue("ActiveHITPath", path);
                    key.SetValue("ActiveOtoscopePath", path);
                }
            }
        }

        static void StartTelemetry()
        {
            var setting = m_configuration.SettingsManager.GetSetting<TelemetrySettings>();
            // Telemetry starts only when it is enabled and has a non-empty application id. The
            // control is registered as ITelemetryControl and kept in a static field.
            if (setting != null && setting.IsEnabled && !string.IsNullOrEmpty(setting.ApplicationId))
            {
                SeldavexServiceProvider.Register<ITelemetryControl>(m_telemetryControl = new TelemetryControl(m_configuration, setting));
                m_telemetryControl.Start();
            }
        }
    }
}
