/*
 * Bundles settings files (.cjson) from the common settings directory and the current user's
 * directory into one encrypted export file, and imports such a bundle back into separate files.
 * GetExports decrypts and parses every top-level .cjson file in a directory. It skips files that
 * cannot be parsed, files without SettingFlags and files flagged Program. Populate then applies
 * the module filter and keys each JSON object by its file name without extension. Common files use
 * the configuration's crypto transforms, while user files use the user's own. Import reverses the
 * process through Save, which writes each entry through a temporary file and keeps a short-lived
 * backup of the old file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Common.Interfaces.Access;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Config
{
    public class SettingsExportImport
    {
        private readonly SettingsManager m_settingsManager;

        public SettingsExportImport(SettingsManager settingsManager) => m_settingsManager = settingsManager;

        private IConfiguration Configuration => m_settingsManager.Configuration;

        /// <summary>
        /// A null moduleIds exports everything. If nothing passes the filters, false is returned
        /// and no file is written. Otherwise the result is whatever JsonTools.Save reports.
        /// </summary>
        public bool Export(string filePath, ModuleId[] moduleIds = null)
        {
            var data = new SettingsExportData();
            Populate(data.CommonSettings, Configuration.CommonSettingsPath, moduleIds);
            var user = m_settingsManager.User;
            if (user != null)
            {
                // User settings live in a subfolder named by the user's GUID in upper case, and
                // they are decrypted with the user's transform rather than the configuration's.
                Populate(data.UserSettings, Path.Combine(Configuration.UserSettingsPath, user.Guid.ToString().ToUpperInvariant()), moduleIds, user.DecryptorTransform);                
            }
            return (data.CommonSettings.Count > 0 || data.UserSettings.Count > 0) && JsonTools.Save(data, filePath, Configuration.EncryptorTransform);
        }

        /// <summary>
        /// The result is a fully built list of (flags, full path, parsed JSON) tuples, so callers
        /// can enumerate or concatenate it freely.
        /// </summary>
        private IEnumerable<(SettingFlags, string, JObject)> GetExports(string dir, ICryptoTransform cryptoTransform = null)
        {
            var files = Directory.EnumerateFiles(dir, "*.cjson", SearchOption.TopDirectoryOnly);
            var list = new List<(SettingFlags, string, JObject)>();
            foreach (var file in files)
            {
                using (var s = CryptoFileHelper.CreateStreamReader(file, cryptoTransform ?? Configuration.DecryptorTransform))
                using (var r = new JsonTextReader(s))
                {
                    JObject settingsJson = null;
                    try
                    {
                        // Any deserialization error, or a root that is not a JSON object, leaves
                        // settingsJson null, and the file is skipped below.
                        settingsJson = JsonTools.DefaultSerializer(JsonTools.Flags.None, m_settingsManager.Converters.ToArray()).Deserialize(r) as JObject;
                    }
                    catch
                    {
                    }
                    if (settingsJson == null)
                    {
                        continue;
                    }
                    // A missing SettingFlags property counts as 0, and those files are dropped
                    // together with Program files.
                    var flags = settingsJson["SettingFlags"]?.ToObject<SettingFlags>() ?? 0;
                    if (flags == 0 || (flags & SettingFlags.Program) != 0)
                    {
                        continue;
                    }
                    list.Add((flags, file, settingsJson));
                }
            }
            return list;
        }

        private void Populate(Dictionary<string, object> list, string dir, ModuleId[] moduleIds = null, ICryptoTransform cryptoTransform = null)
        {
            var exports = GetExports(dir, cryptoTransform);
            foreach ((var flags, var fileName, var settingsJson) in exports)
            {
                // For example, with the filter [Undefined, X], a module file whose SettingModuleId
                // is X is kept, a module file with another id is dropped, and a file without the
                // Module flag is kept.
                if (moduleIds != null)
                {
                    if ((flags & SettingFlags.Module) != 0)
                    {
                        ModuleId moduleId = settingsJson["SettingModuleId"]?.ToObject<ModuleId>() ?? 0;
                        if (!moduleIds.Contains(moduleId))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // Files that are not module-dependent are kept only when the filter
                        // contains ModuleId.Undefined, the export dialog's General row.
                        if (!moduleIds.Contains(ModuleId.Undefined))
                        {
                            continue;
                        }
                    }
                }
                list.Add(Path.GetFileNameWithoutExtension(fileName), settingsJson);
            }
        }

        public IList<ModuleId> GetSettingModules()
        {
            var exports = GetExports(Configuration.CommonSettingsPath);
            var user = m_settingsManager.User;
            if (user != null)
            {
                // Both directories contribute ids. The user part is read with the user's
                // decryptor, as Export does.
                exports = exports.Concat(GetExports(Path.Combine(Configuration.UserSettingsPath, user.Guid.ToString().ToUpperInvariant()), user.DecryptorTransform));
            }
            var modules = exports.Where(s => (s.Item1 & SettingFlags.Module) != 0);
            // Each id is listed once, sorted ascending, and Unknown is excluded.
            return modules.Select(m => m.Item3["SettingModuleId"]?.ToObject<ModuleId>() ?? 0).Where(m => m != ModuleId.Undefined).Distinct().OrderBy(m => m).ToList();
        }

        public bool Import(string filePath) => Import(filePath, null);

        /// <summary>
        /// A non-empty saveDirectory sends both the common and the user parts into that single
        /// directory, encrypted with the configuration's transform. A null saveDirectory writes to
        /// the standard common path and to the current user's folder.
        /// </summary>
        private bool Import(string filePath, string saveDirectory)
        {
            var data = new SettingsExportData();
            if (!JsonTools.Load(data, filePath, Configuration.DecryptorTransform, JsonTools.Flags.Merge))
            {
                return false;
            }
            // A bundle that loads but holds no entries counts as a failed import.
            if (data.CommonSettings.Count == 0 && data.UserSettings.Count == 0)
            {
                return false;
            }
            if (data.CommonSettings.Count > 0)
            {
                Save(data.CommonSettings, saveDirectory ?? Configuration.CommonSettingsPath);
            }
            bool custom = !string.IsNullOrEmpty(saveDirectory);
            if (data.UserSettings.Count > 0)
            {
                if (custom)
                {
                    Save(data.UserSettings, saveDirectory);
                }
                else
                {
                    // With no current user, the user part is skipped, but the import still returns
                    // true.
                    var user = m_settingsManager.User;
                    if (user != null)
                    {
                        // These files are encrypted with the user's transform, so GetExports can
                        // later read them with the user's decryptor.
                        Save(data.UserSettings, saveDirectory ?? Path.Combine(Configuration.UserSettingsPath, user.Guid.ToString().ToUpperInvariant()), user.EncryptorTransform);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Each entry is written to a "_temp" file first. Only after that succeeds is the existing
        /// file moved into Backup and the temp file renamed into place. If a temp save fails, an
        /// exception is thrown and the remaining entries are not processed. The finally block
        /// always deletes the Backup folder, so backups do not outlive the call.
        /// </summary>
        private void Save(Dictionary<string, object> list, string dir, ICryptoTransform cryptoTransform = null)
        {
            string backupDir = Path.Combine(dir, "Backup");
            FileHelper.CreateDirectory(backupDir);
            try
            {
                foreach (var item in list)
                {
                    // Keys come from the imported bundle. A key with invalid characters or a path
                    // part, such as "sub\file", is ignored so that it cannot name a file outside
                    // dir.
                    if (!IsPlainFileName(item.Key))
                    {
                        continue;
                    }
                    var fileName = Path.Combine(dir, item.Key + ".cjson");
                    if (JsonTools.Save(item.Value, fileName + "_temp", cryptoTransform ?? Configuration.EncryptorTransform, JsonTools.Flags.Merge))
                    {
                        // The old file is moved aside first because File.Move into an existing
                        // path throws. Any error while making the backup is swallowed.
                        if (File.Exists(fileName))
                        {
                            try
                            {
                                var backFileName = Path.Combine(backupDir, Path.GetFileName(fileName));
                                if (File.Exists(backFileName))
                                {
                                    File.Delete(backFileName);
                                }
                                File.Move(fileName, backFileName);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        File.Move(fileName + "_temp", fileName);
                    }
                    else
                    {
                        throw new Exception("Cannot save settings");
                    }
                }
            }
            finally
            {
                try
                {
                    Directory.Delete(backupDir, true);
                }
                catch
                { }
            }

        }

        /// <summary>
        /// The name must be non-empty, contain no invalid file-name characters, and be equal to its
        /// own Path.GetFileName.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && string.Equals(Path.GetFileName(name), name, StringComparison.Ordinal);
        }

        /// <summary>
        /// Imports the first *.settings file found in the OEM default directory into that same
        /// directory. The file is deleted only when the import succeeds, so a successful expansion
        /// runs once. A missing directory, a missing file or any exception returns false.
        /// </summary>
        public static bool TryExpandDefaults(SettingsManager settingsManager)
        {
            try
            {
                var dir = settingsManager.Configuration.OemDefaultSettingsPath;
                if (!Directory.Exists(dir))
                {
                    return false;
                }
                var fileName = Directory.EnumerateFiles(dir, "*.settings")?.FirstOrDefault();
                if (string.IsNullOrEmpty(fileName))
                {
                    return false;
                }
                var importer = new SettingsExportImport(settingsManager);
                if (importer.Import(fileName, dir))
                {
                    File.Delete(fileName);
                    return true;                    
                }
            }
            catch (Exception)
            {
                // ignored
            }
            return false;
        }

        /// <summary>
        /// Describes the shape of the bundle file. On export, the values in both dictionaries are
        /// the parsed JObjects, keyed by file name. Import does not check Version.
        /// </summary>
        private class SettingsExportData
        {
            public int Version { get; set; } = 1;
            public Dictionary<string, object> CommonSettings
            {
                get;
                set;
            } = new Dictionary<string, object>();
            public Dictionary<string, object> UserSettings
            {
                get;
                set;
            } = new Dictionary<string, object>();
        }
    }
}
