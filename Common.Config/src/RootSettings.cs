using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System.Reflection;

namespace Common.Config
{
    /// <summary>
    /// base class for all setting
    /// </summary>
    [JsonObject]
    public class RootSettings : Settings, IRootSettings
    {
        /// <summary>
        /// Runs for every subclass, so each instance starts with the flags and module id of its
        /// most derived type that carries the attribute.
        /// </summary>
        public RootSettings()
        {
            // Inherited lookup: a subclass without its own SettingFlags attribute gets the ones
            // from its base class. Without any attribute, both values keep their defaults.
            var attribute = GetType().GetCustomAttribute<SettingFlagsAttribute>(true);
            if (attribute != null)
            {
                SettingFlags = attribute.Flags;
                SettingModuleId = attribute.ModuleId;
            }            
        }

        /// <summary>
        /// gets setting flags based on SettingsFlags attribute
        /// </summary>
        [DoNotShow]
        [JsonProperty]
        public virtual SettingFlags SettingFlags { get; }

        /// <summary>
        /// gets module id based on SettingsFlags attribute
        /// </summary>
        [DoNotShow]
        [JsonProperty]
        public virtual ModuleId SettingModuleId { get; }

        /// <summary>
        /// uses only in newtonsoft serialization
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeSettingFlags()
        {
            // Newtonsoft calls ShouldSerialize<Property> by naming convention; the flags are left
            // out of the JSON when they are None.
            return SettingFlags != SettingFlags.None;
        }

        /// <summary>
        /// uses only in newtonsoft serialization
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeSettingModuleId()
        {
            // The module id is written only when the Module flag is set.
            return SettingFlags.TestFlags(SettingFlags.Module);
        }
    }
}
