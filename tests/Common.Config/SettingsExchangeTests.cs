/*
 * Tests that settings move from one machine to another. Each machine is a TestConfiguration in its
 * own folder under the shared temporary root. One manager exports to a .settings file, a second
 * one imports it, and the values are read back through GetSetting or through a newly built
 * manager. Encrypt builds import files by hand with the configuration's own encryptor, so a test
 * can write raw JSON, including entries a normal export would not produce. The OEM test places an
 * export in the OEM defaults folder and expects it to be applied the first time a setting is asked
 * for.
 */
using System;
using System.IO;
using System.Text;
using Common.Config;
using Common.Config.Suite;
using Common.Config.TestSettings.Impedance;
using Common.Interfaces.Enums;
using Tests.Shims;
using Xunit;

namespace Tests.CommonConfig
{
    /// <summary>
    /// Settings moved between machines: export files, import files and the OEM defaults package.
    /// </summary>
    public class SettingsExchangeTests : TempFolderTests
    {
        public SettingsExchangeTests() : base("SettingsExchange_") { }

        /// <summary>
        /// Each machine gets its own company data folder below the shared root, so two managers in
        /// one test never share files, while export files are placed in the root itself.
        /// </summary>
        private TestConfiguration NewMachine(string name) => new TestConfiguration(Path.Combine(m_root, name));

        /// <summary>
        /// Gives a fresh machine a telemetry id that marks where the value came from, then exports
        /// all its settings. Returns the file path, for example "a.settings" under the root, and
        /// fails the test if Export returns false.
        /// </summary>
        private string ExportFrom(string machine, string applicationId)
        {
            var manager = (SettingsManager)NewMachine(machine).SettingsManager;
            manager.GetSetting<TelemetrySettings>().ApplicationId = applicationId;
            var file = Path.Combine(m_root, machine + ".settings");
            Assert.True(manager.Export(file));
            return file;
        }

        [Fact]
        public void ExportedSettingsAreImportedOnAnotherMachine()
        {
            var file = ExportFrom("a", "exported");
            var target = (SettingsManager)NewMachine("b").SettingsManager;
            // The setting object is taken before the import, so the check below expects the import
            // to update this same object and not only the files.
            var telemetry = target.GetSetting<TelemetrySettings>();

            Assert.True(target.Import(file));

            Assert.Equal("exported", telemetry.ApplicationId);
            // The imported files must not be overwritten by what the program still holds.
            Assert.True(target.IsReadOnly);
            // A fresh manager on machine b reads the files again, so it sees the imported id only
            // if the import wrote it to disk.
            Assert.Equal("exported", ((SettingsManager)NewMachine("b").SettingsManager).GetSetting<TelemetrySettings>().ApplicationId);
        }

        [Fact]
        public void ExportOfOneModuleTakesOnlyThatModulesSettings()
        {
            var source = (SettingsManager)NewMachine("a").SettingsManager;
            source.GetSetting<MT10Settings>().PortName = "COM7";
            source.GetSetting<GSI39Settings>().PortName = "COM8";
            // The marker lets the target check that telemetry, which is outside the Imp module,
            // did not travel with the export.
            source.GetSetting<TelemetrySettings>().ApplicationId = "not exported";
            source.Save();
            var file = Path.Combine(m_root, "imp.settings");

            // The test expects Imp to be the only module this configuration offers for export.
            Assert.Equal(new[] { ModuleId.Imp }, source.GetExportModules());
            Assert.True(source.Export(file, new[] { ModuleId.Imp }));

            var target = (SettingsManager)NewMachine("b").SettingsManager;
            Assert.True(target.Import(file));
            Assert.Equal("COM7", target.GetSetting<MT10Settings>().PortName);
            // The target must keep its own telemetry id, because only the Imp module's settings
            // were in the file.
            Assert.NotEqual("not exported", target.GetSetting<TelemetrySettings>().ApplicationId);
        }

        [Fact]
        public void ImportWritesNoFileOutsideTheSettingsFolder()
        {
            var configuration = NewMachine("b");
            var manager = (SettingsManager)configuration.SettingsManager;
            Directory.CreateDirectory(configuration.DataPath);
            var file = Path.Combine(configuration.DataPath, "evil.settings");
            // The JSON holds three common setting names. Two try to step up a folder, one with a
            // backslash and one with a forward slash, and one is a plain name. The import is still
            // expected to succeed.
            var json = "{ \"Version\": 1, \"CommonSettings\": { \"..\\\\Evil\": { \"A\": 1 }, \"../Evil\": { \"A\": 1 }, \"Good\": { \"A\": 1 } } }";
            // The file is encrypted with the configuration's own transform, so the manager can
            // read it like a real export.
            File.WriteAllBytes(file, Encrypt(configuration, json));

            Assert.True(manager.Import(file));

            Assert.True(File.Exists(Path.Combine(configuration.CommonSettingsPath, "Good.cjson")));
            // Neither dotted name may leave an Evil.cjson in the data folder, while the plain name
            // lands in the common settings folder.
            Assert.False(File.Exists(Path.Combine(configuration.DataPath, "Evil.cjson")));
        }

        [Fact]
        public void OemPackageIsExpandedOnceIntoTheDefaults()
        {
            var package = ExportFrom("factory", "oem");
            var configuration = NewMachine("b");
            Directory.CreateDirectory(configuration.OemDefaultSettingsPath);
            var placed = Path.Combine(configuration.OemDefaultSettingsPath, "oem.settings");
            File.Copy(package, placed);

            // There is no explicit import call, because asking for a setting is what should expand
            // the package.
            var telemetry = configuration.SettingsManager.GetSetting<TelemetrySettings>();

            Assert.Equal("oem", telemetry.ApplicationId);
            // The package is expected to be removed after it is expanded, which is what makes the
            // expansion happen only once.
            Assert.False(File.Exists(placed));
        }

        /// <summary>
        /// Encrypts UTF-8 text with the configuration's EncryptorTransform and returns the bytes,
        /// which tests write as .settings or .cjson files. SettingsManagerTests uses it too.
        /// </summary>
        internal static byte[] Encrypt(TestConfiguration configuration, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            using (var memory = new MemoryStream())
            {
                using (var crypto = new System.Security.Cryptography.CryptoStream(memory, configuration.EncryptorTransform, System.Security.Cryptography.CryptoStreamMode.Write))
                {
                    crypto.Write(bytes, 0, bytes.Length);
                }
                // ToArray runs only after the inner using has closed the CryptoStream, which
                // writes the final padded block. MemoryStream.ToArray still works after the stream
                // is closed.
                return memory.ToArray();
            }
        }
    }
}
