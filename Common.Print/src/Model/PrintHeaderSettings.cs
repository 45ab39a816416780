using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Common.Interfaces.Access;
using Common.Localization.Properties;
using Common.SuiteTools;
using Newtonsoft.Json;

namespace Common.Print.Model
{
    // Inside the namespace, so Resources names the suite strings, not the namespace Common.Print.Resources.
    using Resources = Common.Localization.Properties.Resources;

    /// <summary>
    /// Each user can have independently customized headers.
    /// This class handles persiting these header values so they do
    /// not need to be setup each time a user starts the software
    /// </summary>
    internal class PrintHeaderSettingsData
    {
        /// <summary>
        /// Leaves empty crop maps and the default journal label out of the saved file.
        /// </summary>
        public bool ShouldSerializeHeaderImageCrops()
        {
            return HeaderImageCrops.Any();
        }

        public bool ShouldSerializeJournalLabel()
        {
            return !Equals(JournalLabel, Resources.Journal);
        }

        public Dictionary<int, string> HeaderText { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> HeaderImage { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, Rect?> HeaderImageCrops { get; set; } = new Dictionary<int, Rect?>();
        public string JournalLabel { get; set; } = Resources.Journal;
    }

    public static class PrintHeaderSettings
    {
        private const string HeaderFileName = "HeaderSettings.dat";
        private static PrintHeaderSettingsData m_settings;
        private static string m_path;

        /// <summary>
        /// Dictionaries are keyed by an int; callers edit them in place, and Save writes the
        /// changes.
        /// </summary>
        public static Dictionary<int, string> HeaderText => m_settings.HeaderText;
        public static Dictionary<int, string> HeaderImage => m_settings.HeaderImage;
        public static Dictionary<int, Rect?> HeaderImageCrops => m_settings.HeaderImageCrops;

        public static string JournalLabel
        {
            get => m_settings.JournalLabel;
            set { m_settings.JournalLabel = value; }
        }

        static PrintHeaderSettings()
        {
            Load();
        }

        /// <summary>
        /// A per-user file is used only if it already exists; otherwise everyone shares the common
        /// file, and saving also goes there.
        /// </summary>
        private static string GetFilePath()
        {
            // First attempt to store on a per user basis.
            // If the storage per user has never been set then fall back
            // to the application data directory
            var userManager = SuiteProps.Resolve<IAccessManager>();
            var user = userManager?.CurrentUser;
            if (user != null)
            {
                var userPath = Path.Combine(SuiteProps.Configuration.DataPath, "PrintTemplates", user.Name, HeaderFileName);
                if (File.Exists(userPath))
                {
                    return userPath;
                }
            }

            return Path.Combine(SuiteProps.Configuration.DataPath, "PrintTemplates", HeaderFileName);
        }

        [JsonIgnore]
        private static string FilePath => m_path ?? (m_path = GetFilePath());

        private static void Load()
        {
            // Load runs only once; the static constructor calls it, and the file contents
            // overwrite the defaults.
            if (m_settings != null) { return;}

            m_settings = new PrintHeaderSettingsData();
            JsonTools.Load(m_settings, FilePath);
        }

        public static void Save()
        {
            if (m_settings == null) { return; }

            JsonTools.Save(m_settings, FilePath);
        }
    }
}
