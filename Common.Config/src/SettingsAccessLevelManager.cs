/*
 * Keeps a two-level map from class name to property name to access level, plus a base level. The
 * map is loaded from an encrypted JSON file when the object is constructed, and Save writes it
 * back to the same path. Lookups fall back to a caller-supplied default first and then to
 * BaseLevel.
 */
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace Common.Config
{
    internal class SettingsAccessLevelManager : ISettingsAccessLevelManager
    {
        private readonly string m_path;
        private readonly Dictionary<string, Dictionary<string, AccessLevel>> m_accessLevels = new Dictionary<string, Dictionary<string, AccessLevel>>();        

        public SettingsAccessLevelManager(string path)
        {
            m_path = path;
            JsonTools.Load(this, m_path, JsonTools.Flags.AllowInvalid | JsonTools.Flags.Encrypted);
        }

        public Dictionary<string, Dictionary<string, AccessLevel>> AccessLevels => m_accessLevels;

        public AccessLevel BaseLevel { get; set; }

        /// <summary>
        /// An explicit default wins over BaseLevel: if the class is known but the property is not,
        /// a non-null defaultAccessLevel is returned and BaseLevel is ignored.
        /// </summary>
        public AccessLevel GetAccessLevel(string className, string propName, AccessLevel? defaultAccessLevel = null)
        {
            if (m_accessLevels.TryGetValue(className, out var dict) &&
                dict.TryGetValue(propName, out var accessLevel))
            {
                return accessLevel;
            }

            return defaultAccessLevel ?? BaseLevel;
        }

        public void SetAccessLevel(string className, string propName, AccessLevel accessLevel)
        {
            // The inner dictionary is created the first time a class name is used. The indexer
            // below then overwrites any level already stored for the property, so a repeated set
            // replaces the old value.
            if (!m_accessLevels.TryGetValue(className, out var dict))
            {
                dict = new Dictionary<string, AccessLevel>();
                m_accessLevels.Add(className, dict);
            }
            dict[propName] = accessLevel;
        }

        public void Save()
        {
            // Save uses the same encryption and AllowInvalid flags as loading and adds
            // indentation.
            JsonTools.Save(this, m_path, JsonTools.Flags.Indent | JsonTools.Flags.AllowInvalid | JsonTools.Flags.Encrypted);
        }
    }
}
