/*
 * Checks how UpdateManager picks an offer from update feed entries. It offers the highest version
 * newer than the configuration's, and a same version only under another build ID. It offers a less
 * stable channel only when that channel is chosen, and reads its settings file from the data
 * folder before the protected one. Most managers are built with enabled: false and get their
 * entries through SetUpdateInformation or a direct UpdateInformation set. The settings test uses
 * the default constructor instead, so it can see IsEnabled come from the files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Interfaces.Enums;
using Common.SuiteTools.UpdateManager;
using Newtonsoft.Json;
using Xunit;

namespace Tests.CommonSuiteTools
{
    [Collection(SuiteToolsCollection.Name)]
    public class UpdateManagerTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "SuiteToolsUpdate_" + Guid.NewGuid().ToString("N"));

        public UpdateManagerTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose() => Directory.Delete(m_dir, true);

        // Entries are filled the way the update feed fills them.
        private static IList<UpdateInformation> Feed(string json)
        {
            var list = new List<UpdateInformation>();
            // Single quotes keep the JSON readable inside C# strings and are swapped for double
            // quotes before parsing. PopulateObject fills the given list in place.
            JsonConvert.PopulateObject(json.Replace('\'', '"'), list);
            return list;
        }

        [Fact]
        public void HighestNewerVersionIsOffered()
        {
            var configuration = new FakeConfiguration(m_dir) { Version = new Version(2, 0) };
            var manager = new UpdateManager(configuration, enabled: false);
            // The entries are out of order, so the pick must be by version and not by position:
            // running 2.0, 1.9 is older and 2.2 beats 2.1.
            var feed = Feed("[{'Version':'1.9','ReleaseChannel':'Release','UpdatePageUrl':'https://updates.example/1.9'}," +
                            "{'Version':'2.2','ReleaseChannel':'Release','UpdatePageUrl':'https://updates.example/2.2'}," +
                            "{'Version':'2.1','ReleaseChannel':'Release','UpdatePageUrl':'https://updates.example/2.1'}]");

            manager.SetUpdateInformation(feed);
            Assert.Equal(new Version(2, 2), manager.UpdateInformation.Version);
            Assert.True(manager.IsUpdateAvailable);

            // Once the running version equals the highest entry, nothing newer remains, and the
            // earlier offer is cleared rather than kept.
            configuration.Version = new Version(2, 2);
            manager.SetUpdateInformation(feed);
            Assert.Null(manager.UpdateInformation);
            Assert.False(manager.IsUpdateAvailable);
        }

        [Fact]
        public void SameVersionIsOfferedOnlyAsAnotherBuild()
        {
            var configuration = new FakeConfiguration(m_dir) { Version = new Version(2, 0) };
            var manager = new UpdateManager(configuration, enabled: false);

            // Same version and the running build's own ID: nothing is offered. The next entry
            // differs only in its build ID and is offered.
            manager.SetUpdateInformation(Feed($"[{{'Version':'2.0','ReleaseChannel':'Release','BuildId':'{configuration.BuildId}','UpdatePageUrl':'https://updates.example/'}}]"));
            Assert.Null(manager.UpdateInformation);

            manager.SetUpdateInformation(Feed($"[{{'Version':'2.0','ReleaseChannel':'Release','BuildId':'{Guid.NewGuid()}','UpdatePageUrl':'https://updates.example/'}}]"));
            Assert.NotNull(manager.UpdateInformation);
        }

        [Fact]
        public void LessStableChannelIsOfferedOnlyWhenChosen()
        {
            var manager = new UpdateManager(new FakeConfiguration(m_dir) { Version = new Version(2, 0) }, enabled: false);
            var beta = Feed("[{'Version':'2.1','ReleaseChannel':'Beta','UpdatePageUrl':'https://updates.example/'}]");

            // Under the default channel choice, a Beta entry is not offered even though it is
            // newer.
            manager.SetUpdateInformation(beta);
            Assert.Null(manager.UpdateInformation);

            // Choosing Alpha does not bring in the Beta entry either; only choosing Beta does.
            manager.UpdateToReleaseChannel = ReleaseChannel.Alpha;
            manager.SetUpdateInformation(beta);
            Assert.Null(manager.UpdateInformation);

            manager.UpdateToReleaseChannel = ReleaseChannel.Beta;
            manager.SetUpdateInformation(beta);
            // With no shown version, the text is the version followed by the channel in capitals.
            Assert.Equal("2.1 BETA", manager.VersionText);
        }

        [Fact]
        public void VersionTextDoesNotRepeatAStageItAlreadyNames()
        {
            var manager = new UpdateManager(new FakeConfiguration(m_dir), enabled: false);
            // The shown version already names the beta stage, so the channel is not appended
            // again.
            manager.UpdateInformation = Feed("[{'Version':'2.1','ShowVersion':'2.1 beta 3','ReleaseChannel':'Beta'}]")[0];
            Assert.Equal("2.1 beta 3", manager.VersionText);
            Assert.False(manager.IsUpdateAvailable);
        }

        [Fact]
        public void SettingsComeFromTheDataPathBeforeTheProtectedPath()
        {
            var configuration = new FakeConfiguration(m_dir);
            Directory.CreateDirectory(configuration.DataPath);
            Directory.CreateDirectory(configuration.ProtectedDataPath);
            // Builds the settings JSON; only the Enabled value differs between the two files
            // written below.
            string settings(bool enabled) => $"{{\"Enabled\":{(enabled ? "true" : "false")},\"UpdateUrl\":[\"https://updates.example/feed.json\"]}}";

            // With neither settings file present, the manager is not enabled.
            Assert.False(new UpdateManager(configuration).IsEnabled);

            File.WriteAllText(Path.Combine(configuration.ProtectedDataPath, "UpdateManager.dat"), settings(true));
            Assert.True(new UpdateManager(configuration).IsEnabled);

            // When both files exist, the one in the data folder wins over the protected one.
            File.WriteAllText(Path.Combine(configuration.DataPath, "UpdateManager.dat"), settings(false));
            Assert.False(new UpdateManager(configuration).IsEnabled);
        }

        [Fact]
        public void OnlyAWebPageIsOpenedForAnUpdate()
        {
            var manager = new UpdateManager(new FakeConfiguration(m_dir), enabled: false);
            // A file URL pointing at an installer still counts as an available update, but
            // StartUpdate refuses it.
            manager.UpdateInformation = Feed("[{'Version':'9.0','UpdatePageUrl':'file:///nonexistent/setup.exe'}]")[0];

            Assert.True(manager.IsUpdateAvailable);
            Assert.False(manager.StartUpdate());
        }
    }
}
