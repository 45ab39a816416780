/*
 * Tests the base module's view models: the audiometry point and curve editors, the shown-test
 * checkboxes, the per-test keyboard map, the media player's track navigation and the HLS/MHA
 * audiogram page. Seven of the eight tests build their view models directly on plain data objects
 * or small local implementations of the interfaces. TestKeyMapTests points the static SuiteProps
 * configuration at a temporary folder for each test and undoes this in Dispose. SimpleAudTests
 * instead runs through StudioStart on the demo device, inside the shared test collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.Config.Suite;
using Common.Config.TestSettings.Common;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Playlists;
using Common.SuiteTools;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Aud;
using Modules.BaseModule.ViewModels.Common;
using Modules.BaseModule.ViewModels.Setup;
using Modules.HlsMhaModule.ViewModels;
using Tests.CommonSuiteTools;
using Tests.Shims;
using Xunit;

namespace Tests.BaseModule
{
    /// <summary>
    /// The editors work on a live AudiometryCurveData, so a change on either side shows on the
    /// other at once.
    /// </summary>
    public class DataEditorTests
    {
        [Fact]
        public void EnteringALevelStoresThePointAndClearingItRemovesIt()
        {
            var curve = new AudiometryCurveData { Earside = Earside.Left, ThresholdType = ThresholdType.Threshold };
            var editor = new AudometryDataPointEditorViewModel(1000, curve);

            // 130 is more than the curve keeps: the stored point reads 120, so the entered level
            // is capped on its way in.
            editor.Level = 130;
            var point = Assert.Single(curve);
            Assert.Equal(1000, point.Frequency);
            Assert.Equal(120, point.Level);

            // A second level at the same frequency changes the existing point in place rather than
            // adding one.
            editor.Level = 35;
            Assert.Same(point, Assert.Single(curve));
            Assert.Equal(35, point.Level);

            // Null means no entry: the point is removed, leaving the curve empty.
            editor.Level = null;
            Assert.Empty(curve);
        }

        [Fact]
        public void APointAddedToTheCurveShowsInItsFrequencyEditor()
        {
            var curve = new AudiometryCurveData { Earside = Earside.Right, ThresholdType = ThresholdType.Threshold };
            var editor = new AudometryDataPointEditorViewModel(2000, curve);

            // A point at another frequency leaves this 2000 Hz editor empty; only a point at the
            // editor's own frequency is picked up.
            curve.Add(new AudiometryDataPoint(500, 10));
            Assert.Null(editor.Level);

            curve.Add(new AudiometryDataPoint(2000, 45));
            Assert.Equal(45, editor.Level);
        }

        [Fact]
        public void HighFrequenciesShowWhenTheCurveHoldsThemOrWhenAsked()
        {
            var curve = new AudiometryCurveData { Earside = Earside.Left, ThresholdType = ThresholdType.Threshold };
            var editor = new AudiometryCurveDataEditorViewModel(curve);
            // By default the editor lists points up to 8000 Hz, and asking for high frequencies
            // extends the list to 16000 Hz.
            Assert.Equal(8000, editor.AllPoints.Max(p => p.Frequency));

            editor.ShowHighFrequencies = true;
            Assert.Equal(16000, editor.AllPoints.Max(p => p.Frequency));

            // Once turned off, the flag comes back on by itself when the curve gains a point above
            // 8000 Hz, here 12500 Hz.
            editor.ShowHighFrequencies = false;
            curve.Add(new AudiometryDataPoint(12500, 60));
            Assert.True(editor.ShowHighFrequencies);
        }
    }

    public class ShownTestsTests
    {
        [Fact]
        public void TickingATestAddsItToTheShownTestsOnce()
        {
            // Only the test given to the settings starts as shown: tone is ticked, speech is not.
            var settings = new ShownTestSettings(TestId.ToneAudiometry);
            var speech = new ShownTestViewModel(TestId.SpeechRecognition, settings);
            var tone = new ShownTestViewModel(TestId.ToneAudiometry, settings);
            Assert.False(speech.IsShown);
            Assert.True(tone.IsShown);

            speech.IsShown = true;
            tone.IsShown = false;

            // After speech is ticked and tone unticked, the list holds speech alone, once.
            Assert.Equal(new[] { TestId.SpeechRecognition }, settings.TestsToShow.ToArray());
        }
    }

    /// <summary>
    /// SuiteProps is static state, so each test gets its own temporary folder as the configuration
    /// and default-settings path. Dispose unregisters KeyMapSettings, clears the configuration and
    /// deletes the folder, so no later test sees these settings.
    /// </summary>
    public class TestKeyMapTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "BaseModule_" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// A minimal test view model that records each command its keyboard handler runs instead of
        /// acting on it, and reports every command as handled.
        /// </summary>
        private class KeyTest : BaseTestViewModel
        {
            public readonly List<Commands> Executed = new List<Commands>();

            public KeyTest() : base(null, TestId.ToneAudiometry, "Tone") { }

            public override bool CommandExecuter(Commands command)
            {
                Executed.Add(command);
                return true;
            }
        }

        public TestKeyMapTests()
        {
            Directory.CreateDirectory(m_dir);
            SuiteProps.Configuration = new FakeConfiguration(m_dir) { DefaultSettingsPath = m_dir };
        }

        public void Dispose()
        {
            SuiteProps.UnRegister<KeyMapSettings>();
            SuiteProps.Configuration = null;
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void TheTestsKeyMapRunsItsCommandsWithTheKeysOfTheMapItIsBasedOn()
        {
            // The general map binds F1 and ctrl+D. The ToneAudiometry map is based on it and
            // rebinds ctrl+D to Test1, so the expected commands are ShowHelp from the general map
            // and Test1 from the override.
            File.WriteAllText(Path.Combine(m_dir, KeyMapSettings.FileName), @"{
  ""GeneralKeyMap"": { ""DownMap"": { ""F1"": ""ShowHelp"", ""ctrl+D"": ""ClearData"" } },
  ""TestKeyMaps"": { ""ToneAudiometry"": { ""BasedOn"": ""General"", ""DownMap"": { ""ctrl+D"": ""Test1"" } } }
}");
            // The settings are read from the file just written, so the write must come first;
            // Result blocks until the asynchronous load has ended.
            SuiteProps.Register<KeyMapSettings>(KeyMapSettings.CreateAsync().Result);
            var test = new KeyTest();

            Assert.True(test.KeyboardHandler.HandleKeyDown(new KeyEvent { Key = Key.F1 }, false));
            Assert.True(test.KeyboardHandler.HandleKeyDown(new KeyEvent { Key = Key.D, ModifierKeys = ModifierKeys.Control }, false));
            // A held key repeats without running the command again.
            Assert.True(test.KeyboardHandler.HandleKeyDown(new KeyEvent { Key = Key.D, ModifierKeys = ModifierKeys.Control }, true));
            // F2 is in neither map, so the handler reports it as not handled.
            Assert.False(test.KeyboardHandler.HandleKeyDown(new KeyEvent { Key = Key.F2 }, false));

            // Only two commands run: the repeated ctrl+D is handled but adds nothing.
            Assert.Equal(new[] { Commands.ShowHelp, Commands.Test1 }, test.Executed.ToArray());
        }
    }

    /// <summary>
    /// Uses small local implementations of a track, a playlist of three tracks a, b and c, and a
    /// player that only stores what the view model sets on it.
    /// </summary>
    public class MediaPlayerTests
    {
        private class Track : IAudioTrack
        {
            public string Name { get; set; }
            public string FileName { get; set; }
            public int? Index { get; set; }
        }

        private class Playlist : IPlaylist
        {
            public string Id => "list";
            public string Name { get; set; } = "list";
            public PlaylistType PlaylistType => PlaylistType.Undefined;
            public IList<IAudioTrack> AudioTracks { get; } = new List<IAudioTrack>
            {
                new Track { Name = "a", FileName = "a.wav" }, new Track { Name = "b", FileName = "b.wav" }, new Track { Name = "c", FileName = "c.wav" },
            };
            public IList<string> AudioTrackFiles => null;
            /// <summary>
            /// The playlist file lies in the temp folder, and the second test expects each track's
            /// path to be its file name combined with that folder.
            /// </summary>
            public string FilePath => Path.Combine(Path.GetTempPath(), "list.pls");
            public int? CalibrationTrackIndex => null;
            public bool? AutoRepeat => null;
            public bool? AutoStop => null;
            public double Gain => 0;
            public double? CalibrationGain => null;
            public double LeftAudGain => 0;
            public double RightAudGain => 0;
            public string GetProperty(string key) => null;
            public void Save() { }
            public bool Equals(IPlaylist other) => ReferenceEquals(this, other);
        }

        private class Player : IMediaPlayer
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public string Name => "player";
            public string Path { get; set; }
            public bool IsTrackProvider => false;
            public string TracksId => null;
            public string PlaylistName { get; set; }
            public IList<string> Tracks { get; set; }
            public bool CanLoad => false;
            public string FileFilter => null;
            public bool Play() => true;
            public void Stop() { }
            public bool IsPlaying => false;
            public int Index { get; set; }
            public double Length => 5000;
            public double Position { get; set; }
            public bool Repeat { get; set; }
            public bool SingleTrack { get; set; }
            public void Eject() { }
            public bool CanEject => false;
            /// <summary>
            /// Raise lets a test fire the player's PropertyChanged by hand, for example after
            /// setting Index directly.
            /// </summary>
            public void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        [Fact]
        public void NextAndPreviousTrackWrapAroundThePlaylist()
        {
            var player = new Player();
            var playlist = new Playlist();
            // Setting the player and the playlist selects the first track and hands the player all
            // three file paths.
            var viewModel = new MediaPlayerViewModel { MediaPlayer = player, Playlist = playlist };
            Assert.Same(playlist.AudioTracks[0], viewModel.SelectedTrack);
            Assert.Equal(new[] { "a.wav", "b.wav", "c.wav" }, player.Tracks.Select(Path.GetFileName));

            // Previous from track 0 wraps to the last track at index 2, and next from index 2
            // wraps back to 0; the player's Index follows each move.
            viewModel.PrevTrackCommand.Execute(null);
            Assert.Same(playlist.AudioTracks[2], viewModel.SelectedTrack);
            Assert.Equal(2, player.Index);

            viewModel.NextTrackCommand.Execute(null);
            Assert.Same(playlist.AudioTracks[0], viewModel.SelectedTrack);
            Assert.Equal(0, player.Index);
        }

        [Fact]
        public void APlayerJoinedWhileActiveGetsTheTracksInTheirFolderAndAnIndexOutsideTheListClearsTheTrack()
        {
            var playlist = new Playlist();
            var viewModel = new MediaPlayerViewModel { Playlist = playlist };
            // The view model is activated before any player is joined, yet the player set
            // afterwards still receives the full track paths.
            viewModel.Activate();
            var player = new Player();
            viewModel.MediaPlayer = player;
            Assert.Equal(playlist.AudioTracks.Select(t => Path.Combine(Path.GetTempPath(), t.FileName)), player.Tracks);

            // The view model itself hands the player -1 for a track that is not in the list.
            player.Index = -1;
            player.Raise(nameof(IMediaPlayer.Index));
            Assert.Null(viewModel.SelectedTrack);
        }
    }

    /// <summary>
    /// The audiogram page of the HLS/MHA module, opened from the Studio's start on the demo device.
    /// </summary>
    [Collection(StudioStart.Collection)]
    public class SimpleAudTests
    {
        [Fact]
        public void APointDeletedOnTheBothEarsGraphIsRemovedFromTheSelectedEar()
        {
            using var studio = new StudioStart();
            studio.Start("Demo");
            studio.NewClient();
            // The Aud module is opened before HLS/MHA, whose selected test is then taken as the
            // audiogram page.
            studio.SelectModule(ModuleId.Aud);
            var module = (HlsMhaViewModel)((Modules.BaseModule.Module)studio.SelectModule(ModuleId.HlsMha)).ViewModel;
            var audiogram = (SimpleAudTestViewModel)module.SelectedTest;

            // A point stored for Both lands only in the curve of the page's current ear. Deleting
            // it again for Both leaves no point in any curve of the data set.
            audiogram.StorePoint(new Point(1000, 30), Earside.Both);
            Assert.Single(audiogram.DataSet.Single(c => c.Earside == audiogram.Earside));
            audiogram.DeletePoint(new Point(1000, 30), Earside.Both);
            Assert.Empty(audiogram.DataSet.SelectMany(c => c));
        }
    }
}
