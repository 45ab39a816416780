using System;
using System.IO;
using Common.Config;
using Common.Config.Suite;
using ConfigurationNS;
using Xunit;

namespace Tests.CommonConfig
{
    /// <summary>
    /// The settings of one machine, kept below a temporary company data folder.
    /// </summary>
    public class SettingsManagerTests : IDisposable
    {
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "SettingsTests_" + Guid.NewGuid().ToString("N"));

        public SettingsManagerTests() => Tests.CommonSuiteTools.PresentationCoreTypeName.Ensure();

        public void Dispose()
        {
            if (Directory.Exists(m_root))
            {
                Directory.Delete(m_root, true);
            }
        }

        private Configuration NewConfiguration() => new Configuration(null, "Studio") { CompanyDataPath = m_root };

        [Fact]
        public void SavedSettingsAreLoadedAgainByANewManager()
        {
            var first = NewConfiguration().SettingsManager;
            var telemetry = first.GetSetting<TelemetrySettings>();
            telemetry.IsEnabled = false;
            telemetry.ApplicationId = "app-1";
            first.Save();

            var again = NewConfiguration().SettingsManager.GetSetting<TelemetrySettings>();

            Assert.NotSame(telemetry, again);
            Assert.False(again.IsEnabled);
            Assert.Equal("app-1", again.ApplicationId);
        }

        [Fact]
        public void CommonSettingsFilesAreEncrypted()
        {
            var configuration = NewConfiguration();
            var manager = configuration.SettingsManager;
            manager.GetSetting<TelemetrySettings>().ApplicationId = "app-2";
            manager.Save();

            var file = Path.Combine(configuration.CommonSettingsPath, "TelemetrySettings.cjson");
            Assert.True(File.Exists(file));
            Assert.DoesNotContain("app-2", File.ReadAllText(file));
        }

        [Fact]
        public void ReadOnlyManagerWritesNothing()
        {
            var configuration = NewConfiguration();
            var manager = configuration.SettingsManager;
            manager.IsReadOnly = true;
            manager.GetSetting<TelemetrySettings>().ApplicationId = "app-3";
            manager.Save();

            Assert.False(File.Exists(Path.Combine(configuration.CommonSettingsPath, "TelemetrySettings.cjson")));
        }

        [Fact]
        public void DefaultSettingsFileFillsInWhatNoSavedFileHolds()
        {
            var configuration = NewConfiguration();
            Directory.CreateDirectory(configuration.DefaultSettingsPath);
            File.WriteAllBytes(Path.Combine(configuration.DefaultSettingsPath, "TelemetrySettings.cjson"),
                Encrypt(configuration, "{ \"ApplicationId\": \"from-defaults\" }"));

            var telemetry = configuration.SettingsManager.GetSetting<TelemetrySettings>();

            Assert.Equal("from-defaults", telemetry.ApplicationId);
            Assert.True(telemetry.IsEnabled);
        }

        private static byte[] Encrypt(Configuration configuration, string text)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(text);
            using (var memory = new MemoryStream())
            {
                using (var crypto = new System.Security.Cryptography.CryptoStream(memory, configuration.EncryptorTransform, System.Security.Cryptography.CryptoStreamMode.Write))
                {
                    crypto.Write(bytes, 0, bytes.Length);
                }
                return memory.ToArray();
            }
        }
    }
}
