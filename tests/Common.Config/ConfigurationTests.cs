/*
 * Checks how the configuration derives its folders and keys. Data folders sit under the company
 * data path in a folder named by the data key, a configuration built without keys behaves as the
 * Studio program, and protected data falls back to the install path.
 */
using System.IO;
using Common.Interfaces.Configuration;
using ConfigurationNS;
using Xunit;

namespace Tests.CommonConfig
{
    public class ConfigurationTests
    {
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "ConfigurationTests");

        [Fact]
        public void DataFoldersFollowTheCompanyDataPathAndTheDataKey()
        {
            // The Studio passes a null first key and gives its data key second, while the client
            // passes one key, which then also names its data folder.
            IConfiguration studio = new Configuration(null, "Studio") { CompanyDataPath = Root };
            IConfiguration client = new Configuration("VRAClient") { CompanyDataPath = Root };

            Assert.Equal(Path.Combine(Root, "Studio"), studio.DataPath);
            Assert.Equal(Path.Combine(Root, "VRAClient"), client.DataPath);
            foreach (var path in new[] { studio.CommonSettingsPath, studio.UserSettingsPath, studio.DefaultSettingsPath,
                                         studio.OemDefaultSettingsPath, studio.ErrorLogPath, studio.StoragePath, studio.AudioTracksPath })
            {
                // Each settings, log, storage and audio folder sits directly inside the data
                // folder.
                Assert.Equal(studio.DataPath, Path.GetDirectoryName(path));
            }
            Assert.NotEqual(studio.CommonSettingsPath, studio.UserSettingsPath);
            Assert.Equal(studio.AudioTracksPath, Path.GetDirectoryName(studio.CachedAudioTracksPath));
        }

        [Fact]
        public void ProgramWithoutKeysIsTheStudioAndSharesItsData()
        {
            IConfiguration api = new Configuration { CompanyDataPath = Root };
            IConfiguration studio = Configuration.CreateConfiguration(null, "Studio");

            Assert.Equal("Studio", api.ProgramKey);
            Assert.Equal(studio.DataKey, api.DataKey);
            Assert.Equal(@"SOFTWARE\" + api.CompanyName + @"\Studio", api.RegistryKey);
            // Unique ids differ between programs even when the company data path is the same.
            Assert.NotEqual(new Configuration("VRAClient").GlobalUniqueId, api.GlobalUniqueId);
        }

        [Fact]
        public void ProtectedDataDefaultsToTheProgramFolder()
        {
            // With no protected data path set, the install path is used, and its Settings
            // subfolder holds the protected settings.
            var configuration = new Configuration { InstallPath = Root };

            Assert.Equal(Root, configuration.ProtectedDataPath);
            Assert.Equal(Path.Combine(Root, "Settings"), configuration.ProtectedSettingsPath);
        }
    }
}
