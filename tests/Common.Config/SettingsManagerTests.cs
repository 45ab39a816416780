/*
 * Tests of one machine's SettingsManager. Every TestConfiguration here is built on the same
 * temporary root, so a second NewConfiguration stands for a later start of the program that reads
 * the same files. Settings are changed through the objects GetSetting returns, written with Save,
 * and checked either in the .cjson files or through a new manager. Default files are written by
 * hand with SettingsExchangeTests.Encrypt into DefaultSettingsPath before the manager is first
 * used. The per-user tests switch users with Load while keeping the same setting object, and
 * expect its values to be swapped in place.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using Common.Config;
using Common.Config.Suite;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Hit;
using Common.Config.TestSettings.Vo;
using Common.Interfaces.Access;
using Common.Interfaces.Enums;
using Tests.Shims;
using Xunit;

namespace Tests.CommonConfig
{
    /// <summary>
    /// The settings of one machine, kept below a temporary company data folder.
    /// </summary>
    public class SettingsManagerTests : TempFolderTests
    {
        public SettingsManagerTests() : base("SettingsTests_") { }

        /// <summary>
        /// Each call builds a new configuration on the same root, so anything carried over between
        /// two calls can only come through files.
        /// </summary>
        private TestConfiguration NewConfiguration() => new TestConfiguration(m_root);

        [Fact]
        public void SavedSettingsAreLoadedAgainByANewManager()
        {
            var first = NewConfiguration().SettingsManager;
            var telemetry = first.GetSetting<TelemetrySettings>();
            telemetry.IsEnabled = false;
            telemetry.ApplicationId = "app-1";
            first.Save();

            var again = NewConfiguration().SettingsManager.GetSetting<TelemetrySettings>();

            // A different object shows that the values came from the saved file and not from an
            // instance the two managers share.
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
            // The id is plain text in the setting, so finding it in the file would mean the file
            // was written unencrypted.
            Assert.DoesNotContain("app-2", File.ReadAllText(file));
        }

        [Fact]
        public void ReadOnlyManagerWritesNothing()
        {
            var configuration = NewConfiguration();
            var manager = configuration.SettingsManager;
            // Read-only is set before the change and the Save, and the test expects no file to be
            // written at all.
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
                SettingsExchangeTests.Encrypt(configuration, "{ \"ApplicationId\": \"from-defaults\" }"));

            // The default file holds only ApplicationId. Nothing has been saved yet, so the
            // default file is the only source besides the class's own values.
            var telemetry = configuration.SettingsManager.GetSetting<TelemetrySettings>();

            Assert.Equal("from-defaults", telemetry.ApplicationId);
            // IsEnabled is not in the default file, so it is expected to keep the value the
            // setting has without one, which is true.
            Assert.True(telemetry.IsEnabled);
        }

        [Fact]
        public void SavedValuesWinOverChangedDefaults()
        {
            var configuration = NewConfiguration();
            Directory.CreateDirectory(configuration.DefaultSettingsPath);
            var defaults = Path.Combine(configuration.DefaultSettingsPath, "TelemetrySettings.cjson");
            File.WriteAllBytes(defaults, SettingsExchangeTests.Encrypt(configuration, "{ \"ApplicationId\": \"default\" }"));
            var manager = configuration.SettingsManager;
            manager.GetSetting<TelemetrySettings>().ApplicationId = "saved";
            manager.Save();
            File.WriteAllBytes(defaults, SettingsExchangeTests.Encrypt(configuration, "{ \"ApplicationId\": \"new default\" }"));
            // The default file is dated a minute ahead so it is newer than the saved file. The
            // saved value must still win over a newer default.
            File.SetLastWriteTime(defaults, DateTime.Now.AddMinutes(1));

            var telemetry = NewConfiguration().SettingsManager.GetSetting<TelemetrySettings>();

            Assert.Equal("saved", telemetry.ApplicationId);
        }

        [Fact]
        public void EachUserGetsBackTheirOwnSettings()
        {
            var manager = NewConfiguration().SettingsManager;
            IUser ann = new FakeUser(), bob = new FakeUser();
            // Load with a user switches the per-user settings. The VoSettings object is taken once
            // and reused for both users, so Load is expected to change that object's values.
            manager.Load(ann);
            var vo = manager.GetSetting<VoSettings>();
            vo.JpeqQuality = 50;
            manager.Load(bob);
            vo.JpeqQuality = 70;

            // Switching back gives each user their last value, 50 for the first and 70 for the
            // second, with no Save in between.
            manager.Load(ann);
            Assert.Equal(50, vo.JpeqQuality);
            manager.Load(bob);
            Assert.Equal(70, vo.JpeqQuality);
        }

        [Fact]
        public void EachUserGetsTheDefaultsOfTheUserSettings()
        {
            var configuration = NewConfiguration();
            Directory.CreateDirectory(configuration.DefaultSettingsPath);
            File.WriteAllBytes(Path.Combine(configuration.DefaultSettingsPath, "VoSettings.cjson"),
                SettingsExchangeTests.Encrypt(configuration, "{ \"JpeqQuality\": 40 }"));
            var manager = configuration.SettingsManager;
            IUser ann = new FakeUser(), bob = new FakeUser();
            manager.Load(ann);
            var vo = manager.GetSetting<VoSettings>();
            // The first user starts from the default file's 40.
            Assert.Equal(40, vo.JpeqQuality);
            vo.JpeqQuality = 70;

            manager.Load(bob);
            // The second user has no values yet, so they get the default 40 and not the first
            // user's 70.
            Assert.Equal(40, vo.JpeqQuality);
            manager.Save();

            // At the next start, settings that the user had not used yet get their defaults too.
            File.WriteAllBytes(Path.Combine(configuration.DefaultSettingsPath, "HitSettings.cjson"),
                SettingsExchangeTests.Encrypt(configuration, "{ \"HitFittingSettings\": { \"UseDualPlot\": false } }"));
            var next = NewConfiguration().SettingsManager;
            next.Load(bob);
            // UseDualPlot can be false only through the HitSettings default written after the
            // Save, so that default must reach a user who had not used HitSettings yet.
            Assert.False(next.GetSetting<HitSettings>().HitFittingSettings.UseDualPlot);
        }

        [Fact]
        public void PresetSavedUnderANewNameLeavesTheOldPresetAsItWas()
        {
            // The configuration is built only for its constructor, which registers it as
            // SuiteProps.Configuration. The preset classes below are created without being given
            // it.
            NewConfiguration();
            var manager = new HearingAidManager();
            var preset = new HearingAidSettings();
            manager.SavePreset("First", preset);

            // The same settings object is saved a second time under a new name. Each name read
            // back must keep its own Name.
            manager.SavePreset("Second", preset);

            Assert.Equal("First", new HearingAidSettings("First").Name);
            Assert.Equal("Second", new HearingAidSettings("Second").Name);
        }

        /// <summary>
        /// A user with a fixed id and no encryption of their own.
        /// </summary>
        internal class FakeUser : IUser
        {
            /// <summary>
            /// The event accessors do nothing, so handlers added to PropertyChanged are never
            /// called.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
            /// <summary>
            /// Each instance gets its own new Guid, so two FakeUsers never share an id.
            /// </summary>
            public Guid Guid { get; } = Guid.NewGuid();
            public string Name { get; set; }
            public AccessLevel HighestAccessLevel { get; set; }
            public AccessLevel DefaultAccessLevel { get; set; }
            public bool IsNoahUser { get; set; }
            public bool IsOtoAccessUser { get; set; }
            public bool Hidden { get; set; }
            public string Password => null;
            public void SetPassword(string password) { }
            public bool VerifyPassword(string password, bool encryptedPassword) => false;
            public ICryptoTransform EncryptorTransform => null;
            public ICryptoTransform DecryptorTransform => null;
        }
    }
}
