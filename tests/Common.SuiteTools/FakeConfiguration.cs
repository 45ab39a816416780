using System;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Cryptography;
using System.Windows;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Xunit;

namespace Tests.CommonSuiteTools
{
    /// <summary>
    /// The tests of this part change process-wide state (SuiteProps.Configuration, the service
    /// registry, ErrorLogger's statics), so they run one after another.
    /// </summary>
    [CollectionDefinition(Name)]
    public class SuiteToolsCollection { public const string Name = "CommonSuiteTools"; }

    /// <summary>
    /// An IConfiguration holding only the values the tested code reads, under one root folder.
    /// Internal, so xunit's discovery (which reflects on public types only) does not resolve its
    /// members before Ensure() has run; Mono would then remember the failed look-up.
    /// </summary>
    internal class FakeConfiguration : IConfiguration
    {
        public FakeConfiguration(string root) { Root = root; }

        public string Root { get; set; }
        /// <summary>
        /// Settable so the update tests can vary the running version; feed entries are compared
        /// against it.
        /// </summary>
        public Version Version { get; set; } = new Version(2, 0);
        /// <summary>
        /// A new build ID for each instance, so a feed entry matches it only when a test copies
        /// this value into the entry.
        /// </summary>
        public Guid BuildId { get; set; } = Guid.NewGuid();
        public ReleaseChannel ReleaseChannel { get; set; } = ReleaseChannel.Release;
        /// <summary>
        /// Each folder is worked out from Root on every read, so changing Root moves them all. The
        /// folders are not created here; the tests create the ones they use.
        /// </summary>
        public string ErrorLogPath => System.IO.Path.Combine(Root, "Logs");
        public string DataPath => System.IO.Path.Combine(Root, "Data");
        public string ProtectedDataPath => System.IO.Path.Combine(Root, "Protected");
        public string CompanyDataPath => System.IO.Path.Combine(Root, "Company");
        public string ProgramName => "TestProgram";
        public string VersionTextFull => "2.0 test";

        /// <summary>
        /// These members return defaults. A test that needs another value must set one of the
        /// settable members or change the class, since most of them are read-only.
        /// </summary>
        public Guid MachineGuid => Guid.Empty;
        public string CompanyName => null;
        public string ProgramTitle => null;
        public string ProgramKey => null;
        public string DataKey => null;
        public string RegistryKey => null;
        public string VersionText => null;
        public string Copyright => null;
        public string Culture { get; set; }
        public string HomePath => null;
        public string StoragePath => null;
        public string ProtectedSettingsPath { get; set; }
        public string CommonSettingsPath { get; set; }
        public string UserSettingsPath { get; set; }
        public string DefaultSettingsPath { get; set; }
        public string OemDefaultSettingsPath { get; set; }
        public string InstallPath { get; set; }
        public string LanguagesPath => null;
        public string AudioTracksPath => null;
        public string CachedAudioTracksPath => null;
        public Icon ApplicationIcon => null;
        public UIElement TitleBarIcon => null;
        public UIElement LogoIcon => null;
        public string ManufacturerUrl => null;
        public string TechnicalSupportUrl => null;
        public IList<ModuleId> ExcludedModules => null;
        public IList<TestId> ExcludedTests => null;
        public short NoahVendorId => 0;
        public short NoahModuleId => 0;
        public string NoahModuleName => null;
        public string NoahIconModulePath => null;
        public ISettingsManager SettingsManager => null;
        public bool ShowWindow { get; set; }
        public string GlobalUniqueId => null;
        public ICryptoTransform EncryptorTransform => null;
        public ICryptoTransform DecryptorTransform => null;
        public bool IsUiHidden { get; set; }
        public bool IsLaunchedByNoah => false;
        public bool IsLaunchedByOtoAccess { get; set; }
        public IntPtr MainWindowHandle { get; set; }
    }
}
