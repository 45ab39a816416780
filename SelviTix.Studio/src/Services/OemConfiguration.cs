/*
 * Chooses and builds the application configuration. CreateConfiguration looks for an OEM module
 * assembly, named by a registry value under HKLM or else found next to the executable, and returns
 * an OemConfiguration when that file exists or a plain Configuration otherwise. The
 * OemConfiguration constructor loads the assembly, creates its OemStudioModule.OemModule type by
 * reflection and copies that object's public properties into an OemConfigurationData snapshot. The
 * overridden properties then read the snapshot and fall back to the base configuration where the
 * module gave nothing. TitleBarIcon and LogoIcon are instead read from the module instance on
 * every access.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Common.Interfaces.Enums;
using Configuration = ConfigurationNS.Configuration;
using Microsoft.Win32;

namespace SelviTix.Studio.Services
{
    /// <summary>
    /// Values copied once from the OEM module at load time.
    /// </summary>
    class OemConfigurationData
    {
        public string OemDllPath;
        
        public string CompanyName;
        public string ProgramTitle;
        public string ProgramName;
        public string Copyright;
        public Version Version;
        public string ManufacturerUrl;
        public string TechnicalSupportUrl;

        public System.Drawing.Icon ApplicationIcon;

        public IList<ModuleId> ExcludedModules;
        public string DefaultTheme;
    }

    public class OemConfiguration : Configuration
    {
        /// <summary>
        /// Stays null when no module was loaded, and that null is what every override's fallback
        /// tests.
        /// </summary>
        private OemConfigurationData m_config = null;
        /// <summary>
        /// Kept after loading for the live icon reads and for Configure.
        /// </summary>
        private object m_classInstance;

		/// <summary>
		/// Hides the base static factory with 'new', so it must be called through OemConfiguration
		/// to get OEM detection. A non-empty registry value wins; with no key, or an empty
		/// OemModule value, the path becomes BaseDirectory plus OemStudioModule.dll.
		/// </summary>
		public static new Configuration CreateConfiguration(string programKey = null, string dataKey = null)
		{
			// Check if an Oem dll is specified in the registry (used while testing)
			const string RegistryKey = @"SOFTWARE\SelviTix\Studio";

            using (var key = Registry.LocalMachine.OpenSubKey(RegistryKey, false))
            {
                // key is null when the subkey is missing, so the null-conditional yields null and
                // the default path is used; a non-string value also becomes null through 'as'.
                var oemDllPath = key?.GetValue("OemModule", string.Empty) as string;
                if (string.IsNullOrEmpty(oemDllPath))
                    oemDllPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OemStudioModule.dll");

                // A file that exists but cannot be loaded still yields an OemConfiguration whose
                // snapshot stays null, so each override either falls back to the base value or
                // returns null.
                if (File.Exists(oemDllPath))
                    return new OemConfiguration(oemDllPath, programKey, dataKey);
            }

			return new Configuration(programKey, dataKey);
		}

        // public constructors
        public OemConfiguration(string path, string programKey = null, string dataKey = null) : base(programKey, dataKey)
        {
            LoadOemModule(path);
        }
        
        // override members
        public override string CompanyName => m_config?.CompanyName ?? base.CompanyName;
        public override string ProgramName => m_config?.ProgramName ?? base.ProgramName;
        /// <summary>
        /// Falls back first to the module's ProgramName and only then to the base title.
        /// </summary>
        public override string ProgramTitle => m_config?.ProgramTitle ?? m_config?.ProgramName ?? base.ProgramTitle;
        public override Version Version => m_config?.Version ?? base.Version;
        public override string Copyright => !string.IsNullOrEmpty(m_config?.Copyright) ? base.Copyright + '\n' + m_config.Copyright : base.Copyright;
        /// <summary>
        /// Unlike the members above, ApplicationIcon, ManufacturerUrl, TechnicalSupportUrl and
        /// ExcludedModules have no base fallback and are null without a loaded module.
        /// </summary>
        public override System.Drawing.Icon ApplicationIcon => m_config?.ApplicationIcon;
        /// <summary>
        /// Read through reflection on each access rather than from the snapshot, so every access
        /// calls the module's getter again.
        /// </summary>
        public override UIElement TitleBarIcon => GetProperty<UIElement>(nameof(TitleBarIcon)) ?? base.TitleBarIcon;
        public override UIElement LogoIcon => GetProperty<UIElement>(nameof(LogoIcon)) ?? base.LogoIcon;
        public override string ManufacturerUrl => m_config?.ManufacturerUrl;
        public override string TechnicalSupportUrl => m_config?.TechnicalSupportUrl;
        /// <summary>
        /// Uses the effective ProgramTitle, so the chain is module title, module name, base title;
        /// base.NoahModuleName is reached only if all of them are null.
        /// </summary>
        public override string NoahModuleName => ProgramTitle ?? base.NoahModuleName;
        /// <summary>
        /// The same dll path is also the file the application icon is extracted from.
        /// </summary>
        public override string NoahIconModulePath => m_config?.OemDllPath ?? base.NoahIconModulePath;
        public override IList<ModuleId> ExcludedModules => m_config?.ExcludedModules;
        public string DefaultTheme => m_config?.DefaultTheme;

        // private methods

        private void LoadOemModule(string path)
        {
            // The constructor is public, so the path is checked again here instead of relying on
            // CreateConfiguration.
            if (!File.Exists(path))
                return;

            // Make an instance of the OemModule class defined in the external OemStudioModule
            Assembly assembly = null;

            // Any load failure is swallowed and leaves m_config null, so the configuration falls
            // back to base values.
            try
            {
                assembly = Assembly.LoadFrom(path);
            }
            catch
            {
            }

            if (assembly == null)
                return;

            var t = assembly.GetType("OemStudioModule.OemModule");
            if (t == null)
                return;

            // Needs a public parameterless constructor; exceptions from CreateInstance are not
            // caught here and reach the constructor's caller.
            m_classInstance = Activator.CreateInstance(t);
            if (m_classInstance == null)
                return;

            // Load all its properties
            m_config = new OemConfigurationData();
            m_config.OemDllPath = path;
            // GetProperty reads m_classInstance, so these reads have to come after it is assigned
            // above.
            m_config.CompanyName = GetProperty<string>(nameof(CompanyName));
            m_config.ProgramName = GetProperty<string>(nameof(ProgramName));
            m_config.ProgramTitle = GetProperty<string>(nameof(ProgramTitle));
            m_config.Copyright = GetProperty<string>(nameof(Copyright));
            m_config.Version = GetProperty<Version>(nameof(Version));
            m_config.TechnicalSupportUrl = GetProperty<string>(nameof(TechnicalSupportUrl));
            m_config.ManufacturerUrl = GetProperty<string>(nameof(ManufacturerUrl));
            // The icon comes from the dll file itself, not from a module property.
            m_config.ApplicationIcon = BitmapHelper.ExtractAssociatedIcon(path);
            m_config.DefaultTheme = GetProperty<string>(nameof(DefaultTheme));

            // Find any available modules that the OEM wants us to exclude.
            // All the other modules will show up in the Module Selector.
            var available = GetProperty<IList<string>>("AvailableModules");
            // Without an AvailableModules property, ExcludedModules stays null rather than empty.
            if (available != null)
            {
                var allModules = Enum.GetValues(typeof(ModuleId)).Cast<ModuleId>().Where(m => m != ModuleId.Undefined);
                // Unknown names parse to Undefined and are dropped, so typos neither fail nor exclude
                // anything extra.
                var availableModules = available.Select(ms => Enum.TryParse(ms, out ModuleId m) ? m : ModuleId.Undefined).Where(m => m != ModuleId.Undefined).Distinct();
                // TryParse here is case-sensitive. Example: if the module lists "Aud" and "aud",
                // only "Aud" parses, so every defined module except Aud and Undefined ends up
                // excluded.
                m_config.ExcludedModules = allModules.Except(availableModules).ToList();
            }
        }

        /// <summary>
        /// Returns default(T) when there is no module instance, when the property is missing (the
        /// null-conditional gives null), or when the getter or the cast throws; a null cast to a
        /// value type throws and is caught the same way.
        /// </summary>
        private T GetProperty<T>(string name)
        {
            try
            {
                return m_classInstance == null ? default(T) : (T)m_classInstance.GetType().GetProperty(name)?.GetValue(m_classInstance);
            }
            catch (Exception)
            {
            }

            return default(T);
        }

        /// <summary>
        /// Calls the module's Configure method with no arguments if it has one; without a module
        /// nothing happens, and exceptions from the call are not caught here.
        /// </summary>
        internal void Configure()
        {
            m_classInstance?.GetType().GetMethod(nameof(Configure))?.Invoke(m_classInstance, null);
        }
    }
}
