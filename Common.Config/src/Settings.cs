/*
 * Provides the base for settings objects: per-property access levels kept by a shared access-level
 * manager, a lazily resolved settings manager, and JSON cloning that uses converters each subclass
 * may supply through GetConverters.
 */
using System;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Services;
using System.Reflection;
using Common.Interfaces.Access;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Common.Config.Attributes;

namespace Common.Config
{
    [JsonObject]
    public class Settings : PropertyChangeHelper, ISettings
    {
        /// <summary>
        /// Key used in place of a property name when a caller passes null, so the access level then
        /// applies to the settings object as a whole.
        /// </summary>
        public const string This = "This";
        /// <summary>
        /// Both fields are static, so every settings instance shares one resolved manager; each is
        /// looked up on first use.
        /// </summary>
        private static ISettingsManager m_settingsManager;
        private static ISettingsAccessLevelManager m_settingsAccessLevelManager;

        /// <summary>
        /// A Forced AccessLevelAttribute returns its level without asking the manager. A non-forced
        /// attribute passes the manager the attribute level combined by Max with the caller's
        /// default, with an absent default taken as 0. Without the attribute, the caller's default
        /// is passed unchanged. When no manager resolves, the result is AccessLevel.Lowest.
        /// </summary>
        public AccessLevel GetAccessLevel(string propName, AccessLevel? defaultAccessLevel = null)
        {
            if (m_settingsAccessLevelManager == null)
            {
                m_settingsAccessLevelManager = SeldavexServiceProvider.ResolveOrDefault<ISettingsAccessLevelManager>();
            }

            var attribute = GetType().GetCustomAttribute<AccessLevelAttribute>(true);
            if (attribute != null)
            {
                if (attribute.Forced)
                {
                    return attribute.Level;
                }

                return m_settingsAccessLevelManager?.GetAccessLevel(GetType().FullName, propName ?? This, attribute.Level.Max(defaultAccessLevel ?? 0)) ?? AccessLevel.Lowest;
            }

            return m_settingsAccessLevelManager?.GetAccessLevel(GetType().FullName, propName ?? This, defaultAccessLevel) ?? AccessLevel.Lowest;
        }

        public void SetAccessLevel(string propName, AccessLevel value)
        {
            if (m_settingsAccessLevelManager == null)
            {
                m_settingsAccessLevelManager = SeldavexServiceProvider.ResolveOrDefault<ISettingsAccessLevelManager>();
            }

            m_settingsAccessLevelManager?.SetAccessLevel(GetType().FullName, propName ?? This, value);
        }

        protected ISettingsManager SettingsManager => m_settingsManager ?? (m_settingsManager = SeldavexServiceProvider.Resolve<ISettingsManager>());

        /// <summary>
        /// Creates an instance only for types implementing ISettings and returns null for any other
        /// type.
        /// </summary>
        protected object CreateSetting(Type type)
        {
            if (typeof(ISettings).IsAssignableFrom(type))
            {
                return Activator.CreateInstance(type);
            }

            return null;
        }
        [JsonIgnore]
        [DoNotShow]
        public bool IsSettingReadOnly { get; set; }

        /// <summary>
        /// Subclasses override this to add converters, which SettingsManager also uses on load and
        /// save.
        /// </summary>
        public virtual JsonConverter[] GetConverters()
        {
            return null;
        }

        public virtual object Clone()
        {
            return JsonTools.Clone(this, GetConverters());
        }
    }
}
