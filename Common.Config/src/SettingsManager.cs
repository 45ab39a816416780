/*
 * Keeps one loaded instance per settings type, reads each from JSON files that may be encrypted,
 * and writes them back. Loading layers defaults: an OEM default file wins outright, otherwise a
 * base default is merged with a culture- or region-specific one, and that result is merged under
 * the stored file. Types marked UserSpecific live in a per-user folder named by the user's Guid
 * and use that user's crypto transforms; others use the common folder and the configuration's
 * transforms. A default file is applied only when its last write time differs from the one
 * recorded in a DefaultSettingsDates file.
 */
using Common.Config.Attributes;
using Common.Config.Helpers;
using Common.Config.TestSettings;
using Common.Interfaces.Access;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace Common.Config
{
    public class SettingsManager : ISettingsManager
    {
        /// <summary>
        /// Cache keyed by the exact runtime type; loading, saving and lookup all lock on this
        /// dictionary.
        /// </summary>
        private readonly Dictionary<Type, IRootSettings> m_settings = new Dictionary<Type, IRootSettings>();
        private readonly IConfiguration m_configuration;
        private readonly SettingsAccessLevelManager m_settingsAccessLevelManager;
        /// <summary>
        /// Recorded default-file write times for common and for current-user defaults; each is null
        /// until first needed, and the user map is dropped whenever Load switches users.
        /// </summary>
        private DefaultSettingsDates m_defaultSettingsDates;
        private DefaultSettingsDates m_userDefaultSettingsDates;
        private const string DefaultSettingsDatesFile = "DefaultSettingsDates.cjson";
        private IContractResolver m_settingsJsonContractResolver;
        /// <summary>
        /// Base converters copied into every serializer; StringEnumConverter writes enum values as
        /// names.
        /// </summary>
        private readonly List<JsonConverter> m_converters = new List<JsonConverter>
        {
            new StringEnumConverter(),
        };

        /// <summary>
        /// Registration happens before TryExpandDefaults runs, so Settings.SettingsManager and
        /// GetAccessLevel resolve this manager and its access-level manager from the service
        /// provider.
        /// </summary>
        public SettingsManager(IConfiguration configuration)
        {
            SeldavexServiceProvider.Register<ISettingsManager>(this);

            m_configuration = configuration;
            m_settingsAccessLevelManager = new SettingsAccessLevelManager(Path.Combine(m_configuration.CommonSettingsPath, "AccessLevel.cjson"));
            SeldavexServiceProvider.Register<ISettingsAccessLevelManager>(m_settingsAccessLevelManager);

            SettingsExportImport.TryExpandDefaults(this);
        }

        private DefaultSettingsDates GetDefaultSettingsDates(IUser user = null)
        {
            // The ref local points at whichever cache field applies, so the single assignment at
            // the end fills the common or the user field.
            ref DefaultSettingsDates defaultSettings = ref m_defaultSettingsDates;
            if (user != null)
            {
                defaultSettings = ref m_userDefaultSettingsDates;
            }
            if (defaultSettings != null)
            {
                return defaultSettings;
            }

            string defaultSettingsDatesFile;
            if (user == null)
            {
                defaultSettingsDatesFile = Path.Combine(m_configuration.CommonSettingsPath, DefaultSettingsDatesFile);
            }
            else
            {
                // A user with an empty Guid has no folder; nothing is cached and null is returned,
                // so defaults are never applied to that user's user-specific types.
                if (user.Guid == Guid.Empty)
                {
                    return null;
                }
                defaultSettingsDatesFile = Path.Combine(m_configuration.UserSettingsPath, user.Guid.ToString().ToUpperInvariant(), DefaultSettingsDatesFile);
            }

            // Keys are file paths, compared without case.
            var defaultSettingsDates = new Dictionary<string, DateTime>(StringComparer.InvariantCultureIgnoreCase);
            if (File.Exists(defaultSettingsDatesFile))
            {
                // A user without a decryptor has a plain dates file. Otherwise LoadJson uses the
                // user's decryptor, or the configuration's one when no user is given.
                if (user != null && user.DecryptorTransform == null)
                {
                    using (StreamReader r = CryptoFileHelper.CreateStreamReader(defaultSettingsDatesFile, null))
                    {
                        LoadJsonFromText(r.ReadToEnd(), defaultSettingsDates);
                    }
                }
                else
                {
                    LoadJson(defaultSettingsDatesFile, defaultSettingsDates, user?.DecryptorTransform);
                }
            }

            // Starts unchanged because it matches what is on disk.
            defaultSettings = new DefaultSettingsDates()
            {
                Dates = defaultSettingsDates,
                Changed = false,
            };
            return defaultSettings;
        }

        /// <summary>
        /// Maps each default file path to the last write time applied; Changed marks that the map
        /// must be written on the next save.
        /// </summary>
        class DefaultSettingsDates
        {
            public Dictionary<string, DateTime> Dates;
            public bool Changed;
        }

        public bool IsReadOnly { get; set; }
        internal IConfiguration Configuration => m_configuration;
        internal List<JsonConverter> Converters => m_converters;

        public IUser User { get; set; }

        /// <summary>
        /// Switching users first saves the outgoing user's user-specific settings and their dates
        /// file unless read-only. It then reloads every cached user-specific instance in place, so
        /// existing references see the new user's values. Passing the same user does nothing.
        /// </summary>
        public void Load(IUser user)
        {
            if (User == user)
            {
                return;
            }

            if (!IsReadOnly)
            {
                foreach (var setting in m_settings.Values)
                {
                    if (setting.GetType().IsDefined(typeof(UserSpecificAttribute)))
                    {
                        SaveSetting(setting);
                    }
                }
                if (User != null && m_userDefaultSettingsDates?.Changed == true)
                {
                    SaveJson(Path.Combine(m_configuration.UserSettingsPath, User.Guid.ToString(), DefaultSettingsDatesFile), m_userDefaultSettingsDates.Dates, User.EncryptorTransform);
                }
            }

            User = user;
            m_userDefaultSettingsDates = null;
            if (User == null)
            {
                return;
            }

            var userSettingsPath = Path.Combine(m_configuration.UserSettingsPath, user.Guid.ToString().ToUpperInvariant());
            // No folder is created for an empty Guid, matching SaveSetting's refusal to write for
            // such a user.
            if (!Directory.Exists(userSettingsPath) && user.Guid != Guid.Empty)
            {
                FileHelper.CreateDirectory(userSettingsPath, false);
            }

            // ToList takes a snapshot because LoadGenericSetting writes back into m_settings, and
            // changing a dictionary while enumerating it throws.
            foreach (ISettings setting in m_settings.Values.ToList())
            {
                if (setting.GetType().IsDefined(typeof(UserSpecificAttribute)))
                {
                    LoadSetting(setting);
                }
            }
        }

        /// <summary>
        /// Matches the exact type, so a request for a base type does not return a cached subclass.
        /// On a miss the type is loaded and cached; the nested lock is the same monitor and is
        /// re-entered.
        /// </summary>
        public T GetSetting<T>() where T : class, IRootSettings
        {
            lock (m_settings)
            {
                var setting = (T)m_settings.Values.FirstOrDefault(n => n.GetType() == typeof(T));
                if (setting == null)
                {
                    setting = (T)((IRootSettings)this.LoadGenericSetting<T>());
                }

                return setting;
            }
        }

        /// <summary>
        /// Returns the file's text only when its write time is not the one recorded. For example,
        /// with time A recorded and the file now at time B, the text is returned and B is recorded,
        /// so the next call returns null. It also returns null for a user-specific type with no
        /// current user. Errors are logged and yield null.
        /// </summary>
        private string LoadDefaultSettings<T>(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }

            try
            {
                var lastWriteTime = File.GetLastWriteTime(path);
                DefaultSettingsDates defaultSettings = null;
                if (typeof(T).IsDefined(typeof(UserSpecificAttribute)))
                {
                    if (User != null)
                    {
                        defaultSettings = GetDefaultSettingsDates(User);
                    }
                }
                else
                {
                    defaultSettings = GetDefaultSettingsDates();
                }

                if (defaultSettings != null)
                {
                    if (!defaultSettings.Dates.TryGetValue(path, out var date) || !date.Equals(lastWriteTime))
                    {
                        defaultSettings.Dates[path] = lastWriteTime;
                        defaultSettings.Changed = true;
                        // Default files are always read with the configuration's decryptor, even
                        // for user-specific types.
                        using (var reader = CryptoFileHelper.CreateStreamReader(path, m_configuration.DecryptorTransform))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log("SettingsManager", e.ToString());
            }

            return null;
        }

        /// <summary>
        /// An OEM default file is returned alone, and the base and localized folders are then not
        /// read. The localized file comes from the culture folder, or from the region folder when
        /// the culture folder has none. When both base and localized texts exist, the localized
        /// values override the base ones; arrays are replaced whole and localized nulls are
        /// skipped. Otherwise whichever text is non-empty is returned.
        /// </summary>
        private string ReadDefaultSettings<T>()
        {
            var fileName = GetFileName(typeof(T)) + ".cjson";
            var oemDefaultSettings = LoadDefaultSettings<T>(Path.Combine(m_configuration.OemDefaultSettingsPath, fileName));
            if (!string.IsNullOrEmpty(oemDefaultSettings))
            {
                return oemDefaultSettings;
            }

            var defaultSettings = LoadDefaultSettings<T>(Path.Combine(m_configuration.DefaultSettingsPath, fileName));
            var localizedDefaultSettings = LoadDefaultSettings<T>(Path.Combine(m_configuration.DefaultSettingsPath, CultureProps.CultureCode, fileName));
            if (string.IsNullOrEmpty(localizedDefaultSettings))
            {
                localizedDefaultSettings = LoadDefaultSettings<T>(Path.Combine(m_configuration.DefaultSettingsPath, CultureProps.RegionCode, fileName));
            }

            if (!string.IsNullOrEmpty(defaultSettings) && !string.IsNullOrEmpty(localizedDefaultSettings))
            {
                var defaults = JObject.Parse(defaultSettings);
                var localized = JObject.Parse(localizedDefaultSettings);
                defaults.Merge(localized, new JsonMergeSettings()
                {
                    MergeArrayHandling = MergeArrayHandling.Replace,
                    MergeNullValueHandling = MergeNullValueHandling.Ignore
                });
                return defaults.ToString(Formatting.Indented);
            }

            return string.IsNullOrEmpty(localizedDefaultSettings) ? defaultSettings : localizedDefaultSettings;
        }

        private bool LoadSetting(ISettings settings, string fileName = null)
        {
            // LoadGenericSetting is generic, so reflection closes it over the instance's runtime
            // type; true means the call produced a settings object.
            var genericMethod = GetType().GetMethod("LoadGenericSetting", BindingFlags.Instance | BindingFlags.NonPublic);
            var typedMethod = genericMethod?.MakeGenericMethod(settings.GetType());
            return typedMethod?.Invoke(this, new object[] { settings, fileName }) != null;
        }

        private string GetFileName(Type type)
        {
            // A SettingsFileNameAttribute overrides the type name as the file base name.
            var attribs = type.GetCustomAttribute<SettingsFileNameAttribute>(true);
            return attribs?.FileName ?? type.Name;
        }

        private string GetFileName(object setting)
        {
            var settingsType = setting.GetType();
            var userSpecific = settingsType.IsDefined(typeof(UserSpecificAttribute));

            var extension = ".cjson";
            // A user-specific file is plain .json when the current user has no decryptor, and
            // .cjson in every other case.
            if (userSpecific && User != null && User.DecryptorTransform == null)
            {
                extension = ".json";
            }
            return $"{GetFileName(settingsType)}{extension}";
        }

        private T LoadGenericSetting<T>(T settings = null, string fileName = null) where T : class, IRootSettings
        {
            typeof(IRootSettings).IsAssignableFrom(typeof(T));

            lock (m_settings)
            {
                // Without a passed instance, the cached one is reused, or a new one is made with
                // its constructor values.
                if (settings == null)
                {
                    if (m_settings.TryGetValue(typeof(T), out var setting))
                    {
                        settings = (T)setting;
                    }
                    else
                    {
                        settings = Activator.CreateInstance<T>();
                    }
                }

                var isUserSpecific = typeof(T).IsDefined(typeof(UserSpecificAttribute));

                if (fileName == null)
                {
                    fileName = GetFileName(settings);
                }
                // Null here unless some default file changed since it was last applied.
                var defaultSettings = ReadDefaultSettings<T>();
                var converters = (settings as Settings)?.GetConverters();

                // A user-specific type with no current user skips file reading and is cached with
                // constructor values only.
                if (!isUserSpecific || User != null)
                {
                    var userSettingsFile = isUserSpecific
                        ? Path.Combine(m_configuration.UserSettingsPath, User.Guid.ToString().ToUpperInvariant(), fileName)
                        : Path.Combine(m_configuration.CommonSettingsPath, fileName);

                    if (File.Exists(userSettingsFile))
                    {
                        try
                        {
                            using (var r = CryptoFileHelper.CreateStreamReader(userSettingsFile, isUserSpecific ? User.DecryptorTransform : m_configuration.DecryptorTransform))
                            {
                                var text = r.ReadToEnd();
                                // The stored file is merged over the defaults, so stored values
                                // win, arrays are replaced whole, and nulls in the stored file do
                                // not erase defaults.
                                if (!string.IsNullOrEmpty(defaultSettings))
                                {
                                    var defaults = JObject.Parse(defaultSettings);
                                    var userSettings = JObject.Parse(text);
                                    defaults.Merge(userSettings, new JsonMergeSettings()
                                    {
                                        MergeArrayHandling = MergeArrayHandling.Replace,
                                        MergeNullValueHandling = MergeNullValueHandling.Ignore
                                    });
                                    text = defaults.ToString(Formatting.Indented);
                                }
                                LoadJsonFromText(text, settings, converters);
                            }

                            // Writes the merged result back. The new default date is already
                            // recorded, so later loads read only the stored file.
                            if (!string.IsNullOrEmpty(defaultSettings))
                            {
                                SaveSetting(settings, fileName);
                            }
                        }
                        catch (Exception e)
                        {
                            // A stored file that fails to load is replaced: a fresh instance gets
                            // the defaults, if any, and is saved under the default file name.
                            // Failures during this recovery are ignored.
                            ProcessLoadError(e, fileName);
                            try
                            {
                                settings = Activator.CreateInstance<T>();
                                var ds = defaultSettings ?? ReadDefaultSettings<T>();
                                if (!string.IsNullOrEmpty(ds))
                                {
                                    LoadJsonFromText(ds, settings, converters);
                                }
                                SaveSetting<T>(settings);
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            // With no stored file, any available defaults are applied and saved,
                            // which creates the file.
                            var text = defaultSettings ?? ReadDefaultSettings<T>();
                            if (!string.IsNullOrEmpty(text))
                            {
                                LoadJsonFromText(text, settings, converters);
                                SaveSetting(settings);
                            }
                        }
                        catch (Exception e)
                        {
                            ProcessLoadError(e, fileName);
                        }
                    }
                }

                // The recovery path may have made a new instance, so the cache entry is replaced
                // when it differs.
                if (m_settings.TryGetValue(typeof(T), out var s))
                {
                    if (s != settings)
                    {
                        m_settings[typeof(T)] = settings;
                    }
                }
                else
                {
                    m_settings.Add(typeof(T), settings);
                }

                return settings;
            }
        }

        /// <summary>
        /// Logs the error and shows a message box; the title carries the user's name when there is
        /// one.
        /// </summary>
        private void ProcessLoadError(Exception e, string fileName = null)
        {
            if (fileName != null)
            {
                ErrorLogger.Log("SettingsManager", $"File: {fileName}\n" + e.ToString());
                SuiteProps.WinMessageBox($"Cannot parse file {fileName}, settings will be reset", $"Settings{(User?.Name!=null?" [" + User?.Name+ "]" : string.Empty)}");
            }
            else
            {
                ErrorLogger.Log("SettingsManager", e.ToString());
                SuiteProps.WinMessageBox("Cannot parse default settings\n" + e.Message);
            }
        }

        private void LoadJson(string path, object obj, ICryptoTransform cryptoTransform = null)
        {
            // With no transform given, the configuration's decryptor is used; only when that is
            // also null is the file read without one.
            if (cryptoTransform == null)
            {
                cryptoTransform = m_configuration.DecryptorTransform;
            }

            if (cryptoTransform != null)
            {
                // Locking on the transform keeps two reads from using the same transform object at
                // once.
                lock (cryptoTransform)
                {
                    using (StreamReader r = CryptoFileHelper.CreateStreamReader(path, cryptoTransform))
                    {
                        var text = r.ReadToEnd();
                        LoadJsonFromText(text, obj);
                    }
                }
            }
            else
            {
                using (StreamReader r = CryptoFileHelper.CreateStreamReader(path, null))
                {
                    var text = r.ReadToEnd();
                    LoadJsonFromText(text, obj);
                }
            }
        }

        private void LoadJsonFromText(string text, object obj, JsonConverter[] converters = null)
        {
            // Empty text leaves the object as it is.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // PopulateObject fills the existing instance. ObjectCreationHandling.Replace swaps
            // collections instead of appending to ones the constructor filled, and
            // TypeNameHandling.Auto reads type names written for polymorphic members. The contract
            // resolver is created once and reused.
            var serializerSettings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                Converters = m_converters.ToList(),
                ContractResolver = m_settingsJsonContractResolver ?? (m_settingsJsonContractResolver = new SettingsJsonContractResolver())
            };

            if (converters != null)
            {
                foreach (var c in converters)
                {
                    serializerSettings.Converters.Add(c);
                }
            }

            JsonConvert.PopulateObject(text, obj, serializerSettings);
        }

        private bool SaveJson(string path, object obj, JsonConverter[] converters = null)
        {
            return SaveJson(path, obj, m_configuration.EncryptorTransform, converters);
        }

        /// <summary>
        /// Uses the same type-name handling and resolver as loading, so saved files read back into
        /// the same types.
        /// </summary>
        private bool SaveJson(string path, object obj, ICryptoTransform cryptoTransform, JsonConverter[] converters = null)
        {
            var jSerializer = new JsonSerializer()
            {
                Formatting = Formatting.Indented,
                TypeNameHandling = TypeNameHandling.Auto,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                ContractResolver = m_settingsJsonContractResolver ?? (m_settingsJsonContractResolver = new SettingsJsonContractResolver())
            };

            m_converters.ForEach(jSerializer.Converters.Add);
            if (converters != null)
            {
                foreach (var c in converters)
                {
                    jSerializer.Converters.Add(c);
                }
            }
            if (converters != null)
            {
                foreach (var c in converters)
                {
                    jSerializer.Converters.Add(c);
                }
            }

            return JsonTools.Save(obj, path, jSerializer, cryptoTransform, JsonTools.Flags.AsCryptoData);
        }

        /// <summary>
        /// Saves the cached instance of T and returns false when none is cached.
        /// </summary>
        public bool SaveSetting<T>(string fileName = null) where T : class, IRootSettings
        {
            lock (m_settings)
            {
                if (m_settings.TryGetValue(typeof(T), out var setting))
                {
                    return SaveSetting((T)setting, fileName);
                }
            }
            return false;
        }

        /// <summary>
        /// Null allows every save; otherwise it can veto a save per instance.
        /// </summary>
        public Func<IRootSettings, bool> CanSaveSettings { get; set; } = null;

        public bool SaveSetting<T>(T setting, string fileName = null) where T : class, IRootSettings
        {
            // Saving is refused when the manager is read-only, the instance is null or marked
            // read-only, or CanSaveSettings returns false.
            if (IsReadOnly || setting == null || setting.IsSettingReadOnly || !(CanSaveSettings?.Invoke(setting) ?? true))
            {
                return false;
            }
            var isUserSpecific = setting.GetType().IsDefined(typeof(UserSpecificAttribute));
            // A user-specific type needs a user with a non-empty Guid, since the folder is named
            // by it.
            if (isUserSpecific && (User == null || User.Guid == Guid.Empty))
            {
                return false;
            }

            if (fileName == null)
            {
                fileName = GetFileName(setting);
            }
            var converters = (setting as Settings)?.GetConverters();
            var settingsFile = isUserSpecific
                ? Path.Combine(m_configuration.UserSettingsPath, User.Guid.ToString().ToUpperInvariant(), fileName)
                : Path.Combine(m_configuration.CommonSettingsPath, fileName);
            return SaveJson(settingsFile, setting, isUserSpecific ? User.EncryptorTransform : m_configuration.EncryptorTransform, converters);
        }

        /// <summary>
        /// Writes every cached setting, the access levels and any changed date maps, then clears
        /// their Changed flags.
        /// </summary>
        public void Save()
        {
            if (IsReadOnly)
            {
                return;
            }
            lock (m_settings)
            {
                foreach (var setting in m_settings)
                {
                    SaveSetting(setting.Value);
                }

                m_settingsAccessLevelManager?.Save();

                if (m_defaultSettingsDates?.Changed == true)
                {
                    SaveJson(Path.Combine(m_configuration.CommonSettingsPath, DefaultSettingsDatesFile), m_defaultSettingsDates.Dates);
                    m_defaultSettingsDates.Changed = false;
                }
                if (m_userDefaultSettingsDates?.Changed == true)
                {
                    SaveJson(Path.Combine(m_configuration.UserSettingsPath, User.Guid.ToString(), DefaultSettingsDatesFile), m_userDefaultSettingsDates.Dates, User.EncryptorTransform);
                    m_userDefaultSettingsDates.Changed = false;
                }
            }
        }

        public IList<ModuleId> GetExportModules()
        {
            var settingsExportImport = new SettingsExportImport(this);
            return settingsExportImport.GetSettingModules();
        }

        public bool Export(string filePath, ModuleId[] moduleIds = null)
        {
            try
            {
                // Saving first makes the export reflect the values held in memory.
                Save();
                var settingsExportImport = new SettingsExportImport(this);
                return settingsExportImport.Export(filePath, moduleIds);
            }
            catch (Exception e)
            {
                SuiteProps.ErrorMessageBox(e.Message);
            }

            return false;
        }

        public bool Import(string filePath)
        {
            try
            {
                lock (m_settings)
                {
                    var settingsExportImport = new SettingsExportImport(this);
                    if (settingsExportImport.Import(filePath))
                    {
                        // Each cached instance is reloaded in place from the imported files. The
                        // manager then becomes read-only, so later Save, SaveSetting and Load
                        // calls do not write over them.
                        foreach (var setting in m_settings.Values.ToList())
                        {
                            LoadSetting(setting);
                        }

                        IsReadOnly = true;

                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                SuiteProps.ErrorMessageBox(e.Message);
            }

            return false;
        }
    }
}
