using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows;
using Common.Config;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Microsoft.Win32;

namespace ConfigurationNS
{
    /// <summary>
    /// Identity, version and folders of one program of the suite. The program key names the program
    /// (registry key, licence file, single-instance id); the data key names its data folder, so
    /// programs that share a data key share settings, users and logs.
    /// Machine data lives under CompanyDataPath (the common application data folder by default),
    /// shipped read-only data under ProtectedDataPath (the program folder by default); both roots
    /// can be set, and every other folder follows them.
    /// </summary>
    public class Configuration : IConfiguration
    {
        public const string DefaultProgramKey = "Studio";

        private string m_companyDataPath;
        private string m_installPath;
        private string m_protectedDataPath;
        private ISettingsManager m_settingsManager;
        private Guid? m_machineGuid;

        public Configuration(string programKey = null, string dataKey = null)
        {
            ProgramKey = string.IsNullOrEmpty(programKey) ? DefaultProgramKey : programKey;
            DataKey = string.IsNullOrEmpty(dataKey) ? ProgramKey : dataKey;
        }

        public static Configuration CreateConfiguration(string programKey = null, string dataKey = null)
        {
            return new Configuration(programKey, dataKey);
        }

        // identity

        public virtual string CompanyName => "SelviTix";
        public virtual string ProgramName => CompanyName + " " + ProgramKey;
        public virtual string ProgramTitle => ProgramName;
        public string ProgramKey { get; }
        public string DataKey { get; }
        public string RegistryKey => $@"SOFTWARE\{CompanyName}\{ProgramKey}";
        public string GlobalUniqueId => $@"Global\{CompanyName}_{ProgramKey}_UID";

        public Guid MachineGuid
        {
            get
            {
                if (m_machineGuid == null)
                {
                    m_machineGuid = Guid.Empty;
                    try
                    {
                        using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", false))
                        {
                            if (Guid.TryParse(key?.GetValue("MachineGuid") as string, out var guid))
                            {
                                m_machineGuid = guid;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                return m_machineGuid.Value;
            }
        }

        // version

        private static Assembly ProgramAssembly => Assembly.GetEntryAssembly() ?? typeof(Configuration).Assembly;

        public virtual Version Version => ProgramAssembly.GetName().Version;
        public Guid BuildId => ProgramAssembly.ManifestModule.ModuleVersionId;
        public ReleaseChannel ReleaseChannel { get; set; }
        public string VersionText => Version.ToString(3);
        public string VersionTextFull => $"{Version} {ReleaseChannel}";

        public virtual string Copyright =>
            ProgramAssembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? $"© {CompanyName}";

        public string Culture
        {
            get => CultureProps.CultureCode;
            set => CultureProps.SetCulture(value);
        }

        // folders

        /// <summary>
        /// Machine-wide data of the company's programs: licences, device data, and one data folder
        /// per data key.
        /// </summary>
        public string CompanyDataPath
        {
            get => m_companyDataPath ?? (m_companyDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CompanyName));
            set => m_companyDataPath = value;
        }

        public string InstallPath
        {
            get => m_installPath ?? AppDomain.CurrentDomain.BaseDirectory;
            set => m_installPath = value;
        }

        /// <summary>
        /// Data shipped with the program and only read: hardware descriptors, templates, access
        /// control files.
        /// </summary>
        public string ProtectedDataPath
        {
            get => m_protectedDataPath ?? InstallPath;
            set => m_protectedDataPath = value;
        }

        public string HomePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CompanyName, DataKey);
        public string DataPath => Path.Combine(CompanyDataPath, DataKey);
        public string StoragePath => Path.Combine(DataPath, "Storage");
        public string CommonSettingsPath => Path.Combine(DataPath, "Settings");
        public string UserSettingsPath => Path.Combine(DataPath, "Users");
        public string DefaultSettingsPath => Path.Combine(DataPath, "DefaultSettings");
        public string OemDefaultSettingsPath => Path.Combine(DataPath, "OemDefaultSettings");
        public string ErrorLogPath => Path.Combine(DataPath, "Logs");
        public string AudioTracksPath => Path.Combine(DataPath, "AudioTracks");
        public string CachedAudioTracksPath => Path.Combine(AudioTracksPath, "Cache");
        public string ProtectedSettingsPath => Path.Combine(ProtectedDataPath, "Settings");

        /// <summary>
        /// Relative to the program folder.
        /// </summary>
        public string LanguagesPath => "Languages";

        // branding

        public virtual Icon ApplicationIcon => null;
        public virtual UIElement TitleBarIcon => null;
        public virtual UIElement LogoIcon => null;
        public virtual string ManufacturerUrl => null;
        public virtual string TechnicalSupportUrl => null;
        public virtual IList<ModuleId> ExcludedModules { get; } = new List<ModuleId>();
        public IList<TestId> ExcludedTests { get; } = new List<TestId>();

        // Noah

        public short NoahVendorId => 0;
        public short NoahModuleId => 0;
        public virtual string NoahModuleName => ProgramTitle;
        public virtual string NoahIconModulePath => ProgramAssembly.Location;

        // state

        /// <summary>
        /// Made on first use, reading and writing the settings below CommonSettingsPath and
        /// UserSettingsPath.
        /// </summary>
        public ISettingsManager SettingsManager => m_settingsManager ?? (m_settingsManager = new SettingsManager(this));

        /// <summary>
        /// Common settings files are encrypted with a key made from the data key, as a user's files
        /// are with one made from the user's id. Each use gets a transform of its own: one that has
        /// done a final block can't be used again.
        /// </summary>
        public ICryptoTransform EncryptorTransform => SuiteProps.CreateCryptoTransform(DataKey.ToUpperInvariant(), true);
        public ICryptoTransform DecryptorTransform => SuiteProps.CreateCryptoTransform(DataKey.ToUpperInvariant(), false);

        public bool ShowWindow { get; set; } = true;
        public bool IsUiHidden { get; set; }
        public bool IsLaunchedByNoah { get; set; }
        public bool IsLaunchedByOtoAccess { get; set; }
        public IntPtr MainWindowHandle { get; set; }
    }
}
