using System.Collections.Generic;
using System.IO;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SuiteTools;

namespace Common.Config.Suite
{
    /// <summary>
    /// Which client database the suite uses and how it reaches it.
    /// </summary>
    [SettingFlags(SettingFlags.Program)]
    public class DatabaseSettings : RootSettings
    {
        private DatabaseType m_databaseToUse = DatabaseType.None;
        private bool m_isDatabaseEnabled = true;
        private string m_dbFilePath;
        private bool m_requireClientToEnterModule;
        private NoahDataFormat m_noahDataFormat;
        private IDictionary<ModuleId, short> m_noahDataFormats;
        private IDictionary<ModuleId, short> m_noahLegacyFormats;
        private NoahPrintMethod m_noahPrintMethod;
        private string m_sqlCatalog;
        private string m_sqlConnectAddress;
        private string m_sqlUserName;
        private string m_sqlPassword;
        private string m_sqlProvider;

        /// <summary>
        /// None lets the suite pick Noah or OtoAccess when one of them is installed.
        /// </summary>
        [DoNotShow]
        public DatabaseType DatabaseToUse { get => m_databaseToUse; set => SetProperty(value, ref m_databaseToUse); }

        /// <summary>
        /// Whether the local database stands in when the chosen one is not there.
        /// </summary>
        [DoNotShow]
        public bool IsDatabaseEnabled { get => m_isDatabaseEnabled; set => SetProperty(value, ref m_isDatabaseEnabled); }

        /// <summary>
        /// The local (SQLite) database file, in the Database folder of the data path unless set.
        /// </summary>
        [DoNotShow]
        public string DbFilePath { get => m_dbFilePath ?? Path.Combine(SuiteProps.Configuration.DataPath, "Database", "Clients.sqlite"); set => SetProperty(value, ref m_dbFilePath); }

        [Label("RequireClientToEnterModule")]
        public bool RequireClientToEnterModule { get => m_requireClientToEnterModule; set => SetProperty(value, ref m_requireClientToEnterModule); }

        [Group("Noah")]
        [Label("NoahDataFormat")]
        public NoahDataFormat NoahDataFormat { get => m_noahDataFormat; set => SetProperty(value, ref m_noahDataFormat); }

        /// <summary>
        /// The Noah data format each module saves in, when set.
        /// </summary>
        [DoNotShow]
        public IDictionary<ModuleId, short> NoahDataFormats { get => m_noahDataFormats; set => SetProperty(value, ref m_noahDataFormats); }

        [DoNotShow]
        public IDictionary<ModuleId, short> NoahLegacyFormats { get => m_noahLegacyFormats; set => SetProperty(value, ref m_noahLegacyFormats); }

        [Group("Noah")]
        [Label("NoahPrintMethod")]
        public NoahPrintMethod NoahPrintMethod { get => m_noahPrintMethod; set => SetProperty(value, ref m_noahPrintMethod); }

        [DoNotShow]
        public HearingBISettings HearingBISettings { get; set; } = new HearingBISettings();

        [DoNotShow]
        public string SqlCatalog { get => m_sqlCatalog; set => SetProperty(value, ref m_sqlCatalog); }

        [DoNotShow]
        public string SqlConnectAddress { get => m_sqlConnectAddress; set => SetProperty(value, ref m_sqlConnectAddress); }

        [DoNotShow]
        public string SqlUserName { get => m_sqlUserName; set => SetProperty(value, ref m_sqlUserName); }

        [DoNotShow]
        public string SqlPassword { get => m_sqlPassword; set => SetProperty(value, ref m_sqlPassword); }

        [DoNotShow]
        public string SqlProvider { get => m_sqlProvider; set => SetProperty(value, ref m_sqlProvider); }
    }
}
