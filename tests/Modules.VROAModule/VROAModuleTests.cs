/*
 * Tests of the VROA module's availability check, reward playlists, engine callbacks, response log
 * views and settings migration. VROAFolder builds a throwaway folder tree under the temp path and
 * writes the reward videos into it. It also points the static SuiteProps configuration and the
 * service provider at that tree, and its Dispose removes both registrations before deleting the
 * tree. VROAModuleTests owns one such folder per test instance, holding three videos, so its
 * playlist tests read a, b and c from disk. VROAEngineTests needs no folder: it calls the engine
 * wrapper's Internal callbacks directly, checks the events and values they raise, and builds log
 * data sets in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Data.VROA;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;
using Modules.VROA.VROAWrapper;
using Modules.VROAModule.Base;
using Modules.VROAModule.ViewModels;
using Modules.VROAModule.ViewModels.Setup;
using Seldavex.MvvmTools.Services;
using Tests.AudBaseModule;
using Tests.CommonSuiteTools;
using Xunit;

namespace Tests.VROAModule
{
    /// <summary>
    /// A folder of its own as the configuration's data, install and company folders, with the
    /// given reward videos in the rewards folder.
    /// </summary>
    internal class VROAFolder : IDisposable
    {
        /// <summary>
        /// Each instance gets its own root under the temp folder, and every path below hangs off
        /// it, so Dispose can remove all of it at once. The Guid in the "N" format (32 hex digits,
        /// no hyphens) keeps parallel or leftover folders from colliding.
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "VROAModule_" + Guid.NewGuid().ToString("N"));
        public readonly FakeConfiguration Configuration;

        public VROAFolder(params string[] rewards)
        {
            // The configuration is rooted at the folder, and its install path is moved into an
            // Install subfolder. That folder and the company data folder are both created before
            // the configuration is published.
            Configuration = new FakeConfiguration(m_root) { InstallPath = Path.Combine(m_root, "Install") };
            Directory.CreateDirectory(Configuration.InstallPath);
            Directory.CreateDirectory(Configuration.CompanyDataPath);
            // These two registrations are process-wide state, which Dispose resets. The rewards
            // folder is created only after both are set.
            SuiteProps.Configuration = Configuration;
            SeldavexServiceProvider.Register<IConfiguration>(Configuration);
            Directory.CreateDirectory(VRAPlaylistManager.RewardsFolderPath);
            // Each reward file holds its own name as text. The tests check only the file names.
            foreach (var reward in rewards)
                File.WriteAllText(Path.Combine(VRAPlaylistManager.RewardsFolderPath, reward), reward);
        }

        public void Dispose()
        {
            // The constructor's two registrations are undone first, so the process is not left
            // pointing at a configuration whose folder is gone. An IOException while deleting is
            // swallowed so it does not fail the test, but other exceptions still propagate.
            SuiteProps.Configuration = null;
            SeldavexServiceProvider.UnRegister<IConfiguration>();
            try { Directory.Delete(m_root, true); } catch (IOException) { }
        }
    }

    public class VROAModuleTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test and calls Dispose after it, so each test
        /// starts with a fresh folder holding a.mp4, b.mp4 and c.mp4.
        /// </summary>
        private readonly VROAFolder m_folder = new VROAFolder("a.mp4", "b.mp4", "c.mp4");

        public void Dispose() => m_folder.Dispose();

        /// <summary>
        /// Builds a fake controller whose Configuration and GetHardware members are given by name
        /// from the dictionary. A null coordinator gives a controller with no hardware.
        /// </summary>
        private IModuleController Controller(IHardware coordinator) => Fake<IModuleController>.Create(new Dictionary<string, object>
        {
            ["Configuration"] = m_folder.Configuration,
            ["GetHardware"] = coordinator,
        });

        [Fact]
        public void TheModuleIsRefusedWithoutItsLicenceUnlessTheDeviceGrantsIt()
        {
            // The engine's library file is written, empty, before either module is built. The two
            // availability checks below therefore differ only in the controller's hardware.
            File.WriteAllText(Path.Combine(m_folder.Configuration.InstallPath, "svroa.dll"), string.Empty);

            // With no hardware there is no device to grant the feature, so the module is not
            // available.
            Assert.False(new Modules.VROAModule.VROAModule(Controller(null)).IsAvailable);

            // The feature control allows the feature and the coordinator hands out the proxied
            // device, so the same module class becomes available.
            var featureControl = Fake<IFeatureControl>.Create(new Dictionary<string, object> { ["IsAllowed"] = true });
            var device = new FeatureDevice(featureControl);
            var coordinator = Fake<IHardware>.Create(new Dictionary<string, object> { ["Device"] = device.Proxy });
            Assert.True(new Modules.VROAModule.VROAModule(Controller(coordinator)).IsAvailable);
        }

        /// <summary>
        /// A device whose GetInterface&lt;IFeatureControl&gt; answers the feature control.
        /// </summary>
        private class FeatureDevice : System.Runtime.Remoting.Proxies.RealProxy
        {
            private readonly IFeatureControl m_featureControl;
            /// <summary>
            /// A RealProxy over IHardwareDevice: every call made on the transparent proxy is routed
            /// to Invoke below.
            /// </summary>
            public FeatureDevice(IFeatureControl featureControl) : base(typeof(IHardwareDevice)) { m_featureControl = featureControl; }
            public IHardwareDevice Proxy => (IHardwareDevice)GetTransparentProxy();
            /// <summary>
            /// Answers the generic GetInterface&lt;IFeatureControl&gt; with the stored feature
            /// control. Every other call, including GetInterface for another interface, is answered
            /// with null. The ReturnMessage carries no out arguments and reuses the call's own
            /// context.
            /// </summary>
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
                var method = (System.Reflection.MethodInfo)call.MethodBase;
                // SingleOrDefault yields null for a non-generic method, so only a GetInterface
                // with exactly the IFeatureControl type argument matches.
                object value = method.Name == "GetInterface" && method.GetGenericArguments().SingleOrDefault() == typeof(IFeatureControl) ? m_featureControl : null;
                return new System.Runtime.Remoting.Messaging.ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void TheRewardTheEngineOrTheStationNamesIsTheOneThatPlays()
        {
            // A new manager lists the rewards folder's three videos, named without their
            // extension, in a, b, c order.
            var manager = new VRAPlaylistManager(true);
            Assert.Equal(new[] { "a", "b", "c" }, manager.SelectedPlaylist.RewardVideos.Select(r => r.RewardVideoName));

            // the engine names a reward by its place in the titles it was sent
            manager.Select(1);
            Assert.Equal("b.mp4", Path.GetFileName(manager.SelectedPath.LocalPath));
            // After selecting index 1, the last video is a and the next is b.
            Assert.Equal(("a", "b"), (manager.LastVideo, manager.NextVideo));
            // Index 7 lies past the three titles, and the assertion expects the selection to stay
            // on b.mp4.
            manager.Select(7);
            Assert.Equal("b.mp4", Path.GetFileName(manager.SelectedPath.LocalPath));

            // the station names it by its file
            manager.Select("C.MP4");
            // Selecting by file name ignores case, so C.MP4 selects c.mp4.
            Assert.Equal("c.mp4", Path.GetFileName(manager.SelectedPath.LocalPath));
        }

        [Fact]
        public void ASavedPlaylistComesBackWithItsVideosInOrder()
        {
            var manager = new VRAPlaylistManager(true);
            // The titles come in file order, so index 2 is c and index 0 is a. Adding them in that
            // order makes c the playlist's first video.
            var titles = VRAPlaylistManager.LoadRewardTitles();
            var playlist = new VRAPlaylist { PlaylistName = "Cars" };
            playlist.RewardVideos.Add(titles[2]);
            playlist.RewardVideos.Add(titles[0]);
            manager.Playlists.Add(playlist);
            manager.SavePlaylist(playlist);
            // Saving clears the playlist's dirty flag.
            Assert.False(playlist.IsDirty);

            // A second manager reads the saved playlist back. Single asserts that it is the only
            // playlist found.
            var loaded = new VRAPlaylistManager(true).Playlists.Single();
            Assert.Equal("Cars", loaded.PlaylistName);
            Assert.Equal(new[] { "c", "a" }, loaded.RewardVideos.Select(r => r.RewardVideoName));
            // The loaded video keeps a full path into the rewards folder, not just its name.
            Assert.Equal(Path.Combine(VRAPlaylistManager.RewardsFolderPath, "c.mp4"), loaded.RewardVideos[0].RewardVideoPathUri.LocalPath);
            Assert.False(loaded.IsDirty);
        }
    }

    public class VROAEngineTests
    {
        [Fact]
        public unsafe void TheEnginesEventsStimuliAndResultsReachTheModuleUnderItsNames()
        {
            // The using block disposes the wrapper at the end. The Internal methods are called
            // here as the engine would call them.
            using (var wrapper = new VROAWrapper())
            {
                var events = new List<VROAEventType>();
                // The handler's return value is handed back to the caller: 1 for EnterTest and 0
                // for the rest, as the assertion on the next line checks.
                wrapper.VROAEvent += (e, param) =>
                {
                    events.Add(e);
                    return e == VROAEventType.EnterTest ? 1 : 0;
                };
                wrapper.InternalOnVroaEvent(VROAEventType.HandshakeOK);
                Assert.Equal(1, wrapper.InternalOnVroaEvent(VROAEventType.EnterTest));
                // A mode entry with the argument 3 raises the ModeEntry event, the third one
                // recorded.
                wrapper.InternalOnModeEntry(3);
                Assert.True(events.SequenceEqual(new[] { VROAEventType.HandshakeOK, VROAEventType.EnterTest, VROAEventType.ModeEntry }));

                int frequency = 0, level = 0;
                wrapper.VROAPresentStimulus += (type, ear, f, l, ms) => { frequency = f; level = l; };
                // The frequency argument 2 reaches the handler as 1000 Hz, while the level of 40
                // is passed through unchanged.
                wrapper.InternalOnPresentStimulus((int)VROAStimulusType.Warble, 1, 2, 40, 2000);
                Assert.Equal((1000, 40), (frequency, level));

                int[] left = null, right = null;
                string log = null;
                wrapper.VROASaveResults += (l, r, text) => { left = l; right = r; log = text; };
                // Each ear gets eight thresholds, the last of each being 999, and the handler is
                // expected to receive arrays equal to these.
                var leftThresholds = new[] { 10, 15, 20, 25, 30, 35, 40, 999 };
                var rightThresholds = new[] { 50, 45, 40, 35, 30, 25, 20, 999 };
                // fixed pins both arrays and the log string so their pointers stay valid for the
                // call. The log is null-terminated, and the handler receives it without the
                // terminator.
                fixed (int* pLeft = leftThresholds, pRight = rightThresholds)
                fixed (char* pLog = "E0F2 40dB Z3\0")
                {
                    wrapper.InternalOnSaveResults(pLeft, pRight, pLog);
                }
                Assert.Equal(leftThresholds, left);
                Assert.Equal(rightThresholds, right);
                Assert.Equal("E0F2 40dB Z3", log);

                // every transducer the module reports is one the engine takes, an Oticon bone
                // conductor as bone
                wrapper.TransducerType = VROATransducerType.VROA_TRANSDUCER_BONE_OTICON;
                // The bone conductor type is reported to the engine as 2, and a headphone as 3.
                Assert.Equal(2, wrapper.InternalOnReportTestTransducerType());
                wrapper.TransducerType = VROATransducerType.Headphone;
                Assert.Equal(3, wrapper.InternalOnReportTestTransducerType());
            }
        }

        [Fact]
        public void TheLogShowsTheStoredResponsesPerEarSplitAndFiltered()
        {
            var dataSet = new VROADataSet(TestId.TraditionalVRA);
            var curve = dataSet.CreateCurve();
            // a stored log comes back as plain JSON
            curve.ExtraData = Newtonsoft.Json.Linq.JObject.FromObject(new TraditionalVRATestViewModel.VRALogData
            {
                Points = new List<TraditionalVRATestViewModel.VRAPoint>
                {
                    new TraditionalVRATestViewModel.VRAPoint { Earside = Earside.Right, Frequency = 1000, Level = 40, Result = VRAResult.Response, CreatedTime = 3 },
                    new TraditionalVRATestViewModel.VRAPoint { Earside = Earside.Left, Frequency = 500, Level = 30, Result = VRAResult.NoResponse, CreatedTime = 1 },
                    new TraditionalVRATestViewModel.VRAPoint { Earside = Earside.Right, Frequency = 500, Level = 35, Result = VRAResult.RewardResponse, CreatedTime = 2 },
                },
            });
            // The curve's ExtraData holds three points: two for the right ear and one for the
            // left.
            dataSet.Add(curve);

            // With extra data hidden, the view groups points by ear, Left before Right.
            var log = new VRALoggingViewModel(null, true) { HideExtraData = true, DataSet = dataSet };
            Assert.Equal(new[] { "Left", "Right" }, log.Groups.Select(g => g.Title));
            // The right group lists the reward response (CreatedTime 2) before the response
            // (CreatedTime 3), the reverse of their order in the list.
            Assert.Equal(new[] { "RewardResponse", "Response" }, log.Groups[1].Points.Select(p => p.Text));

            // Splitting by frequency and filtering to the right ear gives one group per right-ear
            // frequency, 500 Hz before 1000 Hz. The left ear's point is dropped.
            log.IsSplitByFrequency = true;
            log.EarsFilter = new List<Earside> { Earside.Right };
            Assert.Equal(new[] { "Right 500 Hz", "Right 1000 Hz" }, log.Groups.Select(g => g.Title));
        }

        [Fact]
        public void ThePrintedLogShowsEveryEarWhenNoneIsChosenAndKeepsItsSplit()
        {
            var dataSet = new VROADataSet(TestId.TraditionalVRA);
            var curve = dataSet.CreateCurve();
            // Here ExtraData is the log object itself, not JSON.
            curve.ExtraData = new TraditionalVRATestViewModel.VRALogData
            {
                Points = new List<TraditionalVRATestViewModel.VRAPoint>
                {
                    new TraditionalVRATestViewModel.VRAPoint { Earside = Earside.Left, Frequency = 500, Level = 30, Result = VRAResult.Response, CreatedTime = 1 },
                    new TraditionalVRATestViewModel.VRAPoint { Earside = Earside.Both, Frequency = 1000, Level = 40, Result = VRAResult.Response, CreatedTime = 2 },
                },
            };
            dataSet.Add(curve);
            var session = new Common.Data.Common.SimpleSession(ModuleId.VROA, Earside.Both);
            session.Add(dataSet);

            // The element's stored choices (no ear chosen, split by frequency) come before its sessions.
            var print = new Modules.VROAModule.Print.ViewModels.PrintLoggingResultViewModel { IsSplitByFrequency = true };
            print.Sessions = new List<Common.Interfaces.Data.ISession> { session };
            // The print keeps its logging view in a private field, which is read here by
            // reflection.
            var shown = (VRALoggingViewModel)print.GetType().GetField("m_loggingViewModel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(print);
            // With no ear filter, both the left-ear point and the both-ears point show, each in
            // its own ear-and-frequency group.
            Assert.Equal(new[] { "Left 500 Hz", "Both 1000 Hz" }, shown.Groups.Select(g => g.Title));
        }

        [Fact]
        public void AnEarlierTraditionalSessionReloadedKeepsToItsOwnTest()
        {
            var session = new Common.Data.Common.SimpleSession(ModuleId.VROA, Earside.Both);
            session.Add(new VROADataSet(TestId.TraditionalVRA));
            // The view is made for the traditional test, on a session holding only a traditional
            // data set.
            var shown = new VRASessionViewModel(session, null, TestId.TraditionalVRA, null);

            // the session holds no VROA test's data
            session.Reload();
            // After the reload, the view shows no curves.
            Assert.Empty(shown.Curves);
        }

        [Fact]
        public void AnOldNoSoundTrialCountBecomesTheNearestPercentage()
        {
            var settings = new VROASettings();
#pragma warning disable CS0612
            settings.NoSoundTrials = 8;   // 12.5 %: as near 10 as 15, the first is kept
            // NoSoundTrials is marked obsolete, hence the CS0612 suppression. Each value set on it
            // is turned into a percentage: 8 becomes 10, 3 becomes 30 and 0 becomes 10.
            Assert.Equal(10, settings.NoSoundTrialsPercent);
            settings.NoSoundTrials = 3;
            Assert.Equal(30, settings.NoSoundTrialsPercent);
            settings.NoSoundTrials = 0;   // the old "average"
#pragma warning restore CS0612
            Assert.Equal(10, settings.NoSoundTrialsPercent);
        }
    }
}
