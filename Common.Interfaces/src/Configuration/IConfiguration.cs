/*
 * Declares the application configuration. It covers product identity and version, data, settings,
 * log and media folders, branding icons and links, and module and test exclusion lists. It also
 * holds the Noah* identifiers, a settings manager, a crypto transform pair and launch and window
 * state. Most members are get-only. Culture, InstallPath, ShowWindow, IsUiHidden,
 * IsLaunchedByOtoAccess and MainWindowHandle are the only settable ones, so they are the values
 * other code may change through this interface.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Windows;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Configuration
{
    public interface IConfiguration
    {
        System.Guid MachineGuid { get; }
        string CompanyName { get; }
        string ProgramTitle { get; }
        string ProgramName { get; }
        string ProgramKey { get; }
        string DataKey { get; }
        string RegistryKey { get; }
        System.Version Version { get; }
        System.Guid BuildId { get; }
        ReleaseChannel ReleaseChannel { get; }
        string VersionText { get; }
        string VersionTextFull { get; }
        string Copyright { get; }
        string CompanyDataPath { get; }
        string Culture { get; set; }
        string HomePath { get; }
        string DataPath { get; }
        string StoragePath { get; }
        string ProtectedDataPath { get; }
        string ProtectedSettingsPath { get; }
        string CommonSettingsPath { get; }
        string UserSettingsPath { get; }
        string DefaultSettingsPath { get; }
        string OemDefaultSettingsPath { get; }
        string InstallPath { get; set; }
        string ErrorLogPath { get; }
        string LanguagesPath { get; }
        string AudioTracksPath { get; }
        string CachedAudioTracksPath { get; }
        Icon ApplicationIcon { get; }
        UIElement TitleBarIcon { get; }
        UIElement LogoIcon { get; }
        string ManufacturerUrl { get; }
        string TechnicalSupportUrl { get; }
        IList<ModuleId> ExcludedModules { get; }
        IList<TestId> ExcludedTests { get; }
        short NoahVendorId { get; }
        short NoahModuleId { get; }
        string NoahModuleName { get; }
        string NoahIconModulePath { get; }
        Setup.ISettingsManager SettingsManager { get; }
        bool ShowWindow { get; set; }
        string GlobalUniqueId { get; }

        /// <summary>
        /// Both transforms are exposed as ICryptoTransform, whose CanReuseTransform property tells
        /// a caller whether one instance may serve more than one transform.
        /// </summary>
        System.Security.Cryptography.ICryptoTransform EncryptorTransform { get; }
        System.Security.Cryptography.ICryptoTransform DecryptorTransform { get; }

        bool IsUiHidden { get; set; }
        /// <summary>
        /// IsLaunchedByNoah is get-only while IsLaunchedByOtoAccess is settable, so only the latter
        /// can be assigned through this interface.
        /// </summary>
        bool IsLaunchedByNoah { get; }
        bool IsLaunchedByOtoAccess { get; set; }
        System.IntPtr MainWindowHandle { get; set; }
    }
}
