/*
 * Tests how playlists and speech materials are read from the audio track folder of a test
 * configuration: M3U playlists and their saved .pl form, the playlist type, PlaylistManager's
 * hiding and sorting per module, and CDF speech-material files with their word timings. Each test
 * instance makes its own temporary root and installs a PlaylistConfiguration over it as
 * SuiteProps.Configuration. It then writes the files it needs with Write and builds the reader
 * under test. Dispose clears the static configuration and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.Interfaces.Playlists;
using Common.Playlists;
using Common.SuiteTools;
using Tests.CommonSuiteTools;
using Xunit;

namespace Tests.CommonPlaylists
{
    /// <summary>
    /// The suite-tools fake configuration with the two audio track folders the playlists are read from.
    /// </summary>
    internal class PlaylistConfiguration : FakeConfiguration, IConfiguration
    {
        public PlaylistConfiguration(string root) : base(root) { }

        /// <summary>
        /// Because the class lists IConfiguration again, these new AudioTracksPath and
        /// CachedAudioTracksPath members replace the base ones for callers that go through the
        /// interface, pointing them under the test root.
        /// </summary>
        public new string AudioTracksPath => Path.Combine(Root, "AudioTracks");
        public new string CachedAudioTracksPath => Path.Combine(Root, "Cache");
    }

    public class PlaylistTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, made unique
        /// by a GUID.
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "PlaylistTests_" + Guid.NewGuid().ToString("N"));

        public PlaylistTests()
        {
            Directory.CreateDirectory(m_root);
            SuiteProps.Configuration = new PlaylistConfiguration(m_root);
        }

        public void Dispose()
        {
            SuiteProps.Configuration = null;
            // A folder that cannot be deleted, for example one still in use, is left behind rather
            // than failing the test.
            try { Directory.Delete(m_root, true); } catch (IOException) { }
        }

        private string Write(string relPath, string text)
        {
            // relPath is resolved against the test root, and missing parent folders are created
            // first, so a test can write into nested audio folders in one call.
            var path = Path.Combine(m_root, relPath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void M3uPlaylistReadsTracksAndSavesAsPlThatLoadsBack()
        {
            // The ';' line, the #EXTM3U header and the blank line give no track; #EXTINF supplies
            // the name of cal.wav, while speech 1.wav has no such line and is named from its file
            // name without extension.
            var path = Write(@"AudioTracks/ISTS/ISTS English.m3u",
                "; comment\n#EXTM3U\n#EXTINF:12,Calibration noise\ncal.wav\n\nspeech 1.wav\n");

            var playlist = new Playlist(path);

            Assert.Equal(new[] { "Calibration noise", "speech 1" }, playlist.AudioTracks.Select(t => t.Name));
            Assert.Equal(new[] { "cal.wav", "speech 1.wav" }, playlist.AudioTracks.Select(t => t.FileName));
            Assert.Equal(new int?[] { 0, 1 }, playlist.AudioTracks.Select(t => t.Index));
            // Track files are resolved against the playlist's own folder.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(path), "speech 1.wav"), playlist.AudioTrackFiles[1]);
            Assert.Equal(PlaylistType.RemSignal, playlist.PlaylistType);
            Assert.Equal("ISTS English", playlist.Name);

            // Save writes a .pl file beside the .m3u, and reading it back yields the same names,
            // the same indices and an equal playlist.
            playlist.Save();
            var loaded = new Playlist(Path.ChangeExtension(path, ".pl"));

            Assert.Equal(new[] { "Calibration noise", "speech 1" }, loaded.AudioTracks.Select(t => t.Name));
            Assert.Equal(new int?[] { 0, 1 }, loaded.AudioTracks.Select(t => t.Index));
            Assert.Equal(playlist, loaded);
        }

        [Fact]
        public void AGivenOrSavedTypeIsKeptForANameWithNoKnownPrefix()
        {
            var path = Write("AudioTracks/music.wav", "");
            // The type passed in is kept for a name with no known prefix; without a given type,
            // words.wav comes out as SpeechMaterial.
            var playlist = new Playlist(path, PlaylistType.Media);
            Assert.Equal(PlaylistType.Media, playlist.PlaylistType);
            Assert.Equal(PlaylistType.SpeechMaterial, new Playlist(Write("AudioTracks/words.wav", "")).PlaylistType);

            // The type saved in a .pl file is read back.
            playlist.Save();
            Assert.Equal(PlaylistType.Media, new Playlist(Path.ChangeExtension(path, ".pl")).PlaylistType);
        }

        [Fact]
        public void ManagerHidesPlaylistsByModuleSortsByNameAndKeepsHiddenPerModule()
        {
            // Words B is written before Words A, yet the manager still lists them by name.
            Write("AudioTracks/ISTS/ISTS English.m3u", "ists.wav\n");
            Write("AudioTracks/Words/Words B.m3u", "b1.wav\n");
            var wordsA = Write("AudioTracks/Words/Words A.m3u", "a1.wav\n");

            var manager = new PlaylistManager("Audiometry");

            // For Audiometry, ISTS English is hidden by default and only appears once
            // ShowHiddenPlaylists is on.
            Assert.Equal(new[] { "Words A", "Words B" }, manager.Playlists.Select(p => p.Name));
            manager.ShowHiddenPlaylists = true;
            Assert.Equal(new[] { "ISTS English", "Words A", "Words B" }, manager.Playlists.Select(p => p.Name));
            manager.ShowHiddenPlaylists = false;
            // ShowPlaylist with false hides Words B and returns true, and the playlist stays
            // hidden after ShowHiddenPlaylists is turned off again.
            Assert.True(manager.ShowPlaylist(manager.Playlists.First(p => p.Name == "Words B"), false));
            Assert.Equal(new[] { "Words A" }, manager.Playlists.Select(p => p.Name));
            // GetPlaylist finds the file by name regardless of case.
            Assert.Equal(wordsA, manager.GetPlaylist("words a.m3u").FilePath);

            // A new manager of the same module reads the hidden list the first one saved; another
            // module gets its own defaults.
            Assert.Equal(new[] { "Words A" }, new PlaylistManager("Audiometry").Playlists.Select(p => p.Name));
            // For REM the defaults are reversed: ISTS English is shown and the Words playlists are
            // hidden.
            Assert.Equal(new[] { "ISTS English" }, new PlaylistManager("REM").Playlists.Select(p => p.Name));
        }

        [Fact]
        public void SpeechMaterialsAreReadFromCdfFilesAndABadFileIsSkipped()
        {
            // Word times follow from the offset and the word duration. house=1 starts at 1.5 + 1 =
            // 2.5 s and, with no stop given, ends 2000 ms later at 4500 ms. tree=3.250,4 starts at
            // 1.5 + 3.25 = 4.75 s and stops at 1.5 + 4 = 5.5 s.
            Write("AudioTracks/Words.cdf", @"schema=1
id=6f9619ff-8b86-d011-b42d-00cf4fc964ff
cd{
  name=Words
  serial=W-1
  filepath=Words\Words.m3u
  track{
    type=Calibration
  }
  track{
    wordduration=2000ms
    channel{
      name=List 1
      maskingtype=wbn,forced,level:-10
      properties=binaural
      wordlist{
        $offset=1.500
        house=1
        tree=3.250,4
      }
    }
    channel{
      name=List 2
    }
  }
}
");
            // Bad.cdf opens a second cd block without closing the first; the file is skipped, no
            // material comes from it and no exception escapes.
            Write("AudioTracks/Bad.cdf", "cd{\ncd{\n}\n");
            // A .qscdf file is read as QuickSin material.
            Write("AudioTracks/Quick.qscdf", "cd{\nname=Quick\n}\n");

            var manager = new SpeechMaterialManager(null, false);
            var materials = manager.SpeechMaterials.OrderBy(m => m.Name).ToList();

            Assert.Equal(new[] { "Quick", "Words" }, materials.Select(m => m.Name));
            Assert.Equal(SpeechMaterialType.QuickSin, materials[0].Type);
            var words = materials[1];
            Assert.Equal(SpeechMaterialType.Normal, words.Type);
            Assert.Equal(new Guid("6f9619ff-8b86-d011-b42d-00cf4fc964ff"), words.Guid);
            Assert.Equal("W-1", words.Serial);
            // The first track, typed Calibration, is index 0, and both word lists belong to the
            // second track, index 1.
            Assert.Equal(0, words.CalibrationFileIndex);
            Assert.Equal(new[] { "List 1", "List 2" }, words.WordLists.Select(l => l.Name));
            // The first channel is taken as the left ear and the second as the right.
            Assert.Equal(Earside.Left, words.WordLists[0].Earside);
            Assert.Equal(Earside.Right, words.WordLists[1].Earside);
            Assert.All(words.WordLists, l => Assert.Equal(1, l.TrackIndex));
            var list1 = words.WordLists[0];
            // maskingtype=wbn,forced,level:-10 splits into white noise, the Forced flag and a
            // level of -10.
            Assert.Equal(SignalType.WhiteNoise, list1.MaskingSignal);
            Assert.Equal(MaskingFlags.Forced, list1.MaskingFlags);
            Assert.Equal(-10, list1.MaskingLevel);
            Assert.True(list1.IsBinaural);
            Assert.Equal(new[] { ("house", 2500, 4500), ("tree", 4750, 5500) },
                list1.Words.Select(w => (w.Text, w.StartTime, w.StopTime)));
        }

        [Fact]
        public void TimesInSecondsWithAnSSuffixAreRead()
        {
            // Here times carry an s suffix or none, and both are read as seconds: a wordduration
            // of 2s is 2000 ms, house=1 runs from 1000 to 3000 ms, and tree=12s runs from 12000 to
            // 14000 ms.
            Write("AudioTracks/Seconds.cdf", "cd{\nname=Seconds\ntrack{\nwordduration=2s\nchannel{\nwordlist{\nhouse=1\ntree=12s\n}\n}\n}\n}\n");

            var words = new SpeechMaterialManager(null, false).SpeechMaterials.Single().WordLists.Single().Words;

            Assert.Equal(new[] { ("house", 1000, 3000), ("tree", 12000, 14000) }, words.Select(w => (w.Text, w.StartTime, w.StopTime)));
        }
    }
}
