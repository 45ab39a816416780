/*
 * Keeps one process-wide list of playlist files, and for each key a set of hidden playlists and a
 * last-used folder. The first instance builds the shared list. It loads the shared JSON file, then
 * walks the audio tracks folder for .pl and .m3u files, and saves again if any were added. Each
 * instance then loads its own key-named JSON file; if that fails, it hides playlists by type
 * according to the key and saves. Playlists is a name-sorted view over a filter of the shared
 * list, so every change to the hidden set must be followed by m_filteredPlaylists.Update().
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Interfaces.Configuration;
using Common.Interfaces.Playlists;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Playlists
{
    public class PlaylistManager : IPlaylistManager
    {
        private const string DataFileDir = "AudioTracks";
        private const string DataFileName = "PlaylistManager.json";
        private const string PlaylistFileName = "Playlists.json";
        /// <summary>
        /// Shared by every instance regardless of key; only the first construction fills it.
        /// </summary>
        private static PlaylistManagerData m_staticData;

        private readonly IObservableCollection<IPlaylist> m_playlists;
        private readonly FilteredObservableCollection<IPlaylist> m_filteredPlaylists;
        private readonly string m_key;
        /// <summary>
        /// Entries are matched to shared playlists by file path, ignoring case, not by reference.
        /// </summary>
        private readonly IObservableCollection<IPlaylist> m_hiddenPlaylists = new ObservableCollection<IPlaylist>();
        private readonly IConfiguration m_configuration = SuiteProps.Configuration;
        private bool m_showHiddenPlaylists;
        private string m_lastUsedFolder;

        public PlaylistManager(string key)
        {
            // Only the first instance builds the shared list; Construct repeats the null check.
            if (m_staticData == null)
                Construct();

            m_key = key;
            // A false result means no usable per-key file exists yet, so the default hidden set
            // must be built below.
            var presetToDo = !Load();
            // The filter keeps a playlist when hidden ones are shown or when no hidden entry has
            // the same path; it is created after Load so it sees the loaded hidden set.
            m_filteredPlaylists = new FilteredObservableCollection<IPlaylist>(m_staticData.Playlists,
                x => m_showHiddenPlaylists || !m_hiddenPlaylists.Any(y => ComparePlaylists(x, y)));
            m_playlists = new SortedObservableCollection<IPlaylist>(m_filteredPlaylists,
                (a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));
            // Presets run only on first use of a key; after that the saved per-key file decides
            // what is hidden.
            if (!presetToDo) return;
            PresetDefaultPlaylists();
            // Applies the hidden entries just added to the view before the new state is saved.
            m_filteredPlaylists.Update();
            Save();
        }

        private void PresetDefaultPlaylists()
        {
            foreach (var playlist in m_playlists)
            {
                // The key is lowercased, so "VROA" and "vroa" behave alike. "audiometry" hides
                // everything except speech material, the listed keys hide only speech material,
                // and any other key hides nothing.
                switch (m_key.ToLower())
                {
                    case "audiometry":
                        if (playlist.PlaylistType != PlaylistType.SpeechMaterial)
                            m_hiddenPlaylists.Add(playlist);
                        break;
                    case "vroa":
                        if (playlist.PlaylistType == PlaylistType.SpeechMaterial)
                            m_hiddenPlaylists.Add(playlist);
                        break;
                    case "rem":
                    case "lsm":
                        if (playlist.PlaylistType == PlaylistType.SpeechMaterial)
                            m_hiddenPlaylists.Add(playlist);
                        break;

                    case "mhahls":
                    case "mha":
                    case "hls":
                        if (playlist.PlaylistType == PlaylistType.SpeechMaterial)
                            m_hiddenPlaylists.Add(playlist);
                        break;
                }
            }
        }

        private void Construct()
        {
            if (m_staticData != null) return;
            m_staticData = new PlaylistManagerData();
            LoadLists();
        }

        /// <summary>
        /// Paths are compared ignoring case by default, so "C:\A.m3u" and "c:\a.M3U" count as the
        /// same playlist.
        /// </summary>
        private bool ComparePlaylists(IPlaylist a, IPlaylist b, StringComparison stringComparison = StringComparison.OrdinalIgnoreCase)
        {
            return a.FilePath.Equals(b.FilePath, stringComparison);
        }

        [JsonIgnore]
        public string FileFilter => "*.m3u,*.pl";

        [JsonIgnore]
        public string DefaultFolderPath => m_configuration.AudioTracksPath;
        public string LastUsedFolderPath
        {
            // Falls back to the configured audio tracks path while no folder has been recorded or
            // an empty one was set.
            get => !string.IsNullOrEmpty(m_lastUsedFolder) ? m_lastUsedFolder : DefaultFolderPath;
            set => m_lastUsedFolder = value;
        }

        [JsonIgnore]
        public IEnumerable<IPlaylist> StaticPlaylists => m_staticData.Playlists;

        [JsonIgnore]
        public IObservableCollection<IPlaylist> Playlists => m_playlists;

        [JsonIgnore]
        public bool ShowHiddenPlaylists
        {
            get => m_showHiddenPlaylists;
            set
            {
                if (value == m_showHiddenPlaylists)
                    return;
                m_showHiddenPlaylists = value;
                // Re-runs the filter so hidden playlists appear or vanish from Playlists at once.
                m_filteredPlaylists.Update();
            }
        }

        public IObservableCollection<IPlaylist> HiddenPlaylists => m_hiddenPlaylists;

        public bool IsPlaylistHidden(IPlaylist playlist)
        {
            return m_hiddenPlaylists.Any(pl => ComparePlaylists(pl, playlist));
        }

        public IPlaylist GetPlaylist(string subPath)
        {
            // Returns the first shared playlist whose path contains subPath ignoring case, so
            // "audio\hint" matches "C:\Tracks\Audio\HINT\list.m3u"; the search follows the shared
            // list's order.
            return m_staticData.Playlists.FirstOrDefault(n => n.FilePath.ToLower().IndexOf(subPath.ToLower()) != -1);
        }

        /// <summary>
        /// Restores the saved shared list before scanning, so files already known are returned by
        /// TryAddPlaylist without counting as added; an exception is logged and ends the scan.
        /// </summary>
        private void LoadLists()
        {
            var basePath = m_configuration.AudioTracksPath;
            try
            {
                LoadStatic();
                var changed = false;

                FileHelper.WalkDirectory(basePath, dir =>
                {
                    foreach (var pls in Directory.EnumerateFiles(dir, "*.pl"))
                    {
                        TryAddPlaylist(pls, out var wasAdded);
                        if (wasAdded)
                            changed = true;
                    }

                    foreach (var pls in Directory.EnumerateFiles(dir, "*.m3u"))
                    {
                        TryAddPlaylist(pls, out var wasAdded);
                        if (wasAdded)
                            changed = true;
                    }
                });
                // The shared file is rewritten only when the scan found new files.
                if (changed)
                    SaveStatic();
            }
            catch (Exception e)
            {
                ErrorLogger.Log("PlaylistManager", e);
            }
        }

        private IPlaylist TryAddPlaylist(string path)
        {
            return TryAddPlaylist(path, out _);
        }

        /// <summary>
        /// Returns the existing entry for a known path with wasAdded false, null when the file is
        /// missing or creation throws, and otherwise the new Playlist added to the shared list.
        /// </summary>
        private IPlaylist TryAddPlaylist(string path, out bool wasAdded)
        {
            wasAdded = false;
            try
            {
                var newPlaylist =
                    m_staticData.Playlists.FirstOrDefault(n => n.FilePath.Equals(path, StringComparison.OrdinalIgnoreCase));
                if (newPlaylist != null)
                    return newPlaylist;
                if (!File.Exists(path))
                    return null;
                newPlaylist = new Playlist(path);
                if (!m_staticData.Playlists.Any(p => Equals(newPlaylist, p)))
                    m_staticData.Playlists.Add(newPlaylist);
                wasAdded = true;
                return newPlaylist;
            }
            catch (Exception e)
            {
                wasAdded = false;
                ErrorLogger.Log("PlaylistManager", e);
                return null;
            }
        }

        public IPlaylist AddPlaylist(string path)
        {
            // Unhides the path first, so re-adding a hidden playlist makes it visible again.
            var removed = m_hiddenPlaylists.RemoveAll(n => n.FilePath.Equals(path, StringComparison.OrdinalIgnoreCase));

            var newPlaylist = TryAddPlaylist(path);
            // For ".m3u", Path.GetExtension gives ".m3u", which FileFilter contains, so
            // "D:\Tracks\Set\a.m3u" records "D:\Tracks", the folder above the file's own; for
            // other extensions the file's own folder is recorded.
            if (newPlaylist != null || removed != 0)
                LastUsedFolderPath = FileFilter.Contains(Path.GetExtension(path))
                    ? Directory.GetParent(Path.GetDirectoryName(path))?.FullName ?? Path.GetDirectoryName(path)
                    : Path.GetDirectoryName(path);
            
            if (removed != 0)
                m_filteredPlaylists.Update();

            // Both files are written because a call can change the hidden set, the shared list, or
            // both.
            if (removed != 0 || newPlaylist != null)
            {
                Save();
                SaveStatic();
            }
            return newPlaylist;
        }

        public bool ShowPlaylist(IPlaylist playlist, bool show)
        {
            var changed = false;
            if (show)
            {
                // changed reports whether an entry with the same path was found in the hidden set
                // and removed.
                changed =
                    m_hiddenPlaylists.Remove(m_hiddenPlaylists.FirstOrDefault(pl => ComparePlaylists(pl, playlist)));
            }
            else if (!IsPlaylistHidden(playlist))
            {
                m_hiddenPlaylists.Add(playlist);
                changed = true;
            }

            // Unchanged calls skip the filter update and the save.
            if (!changed) return changed;
            m_filteredPlaylists.Update();
            Save();

            return changed;
        }

        [JsonIgnore]
        public bool HaveHiddenPlaylists => m_hiddenPlaylists.Count != 0;

        public bool UnhideAllPlaylists()
        {
            if (m_hiddenPlaylists.Count == 0)
                return false;
            // The filter update and save follow the clear, so the view and the per-key file match
            // the empty hidden set.
            m_hiddenPlaylists.Clear();
            m_filteredPlaylists.Update();
            Save();
            return true;
        }

        public void Save()
        {
            // Writes this key's state to DataPath\AudioTracks\<key>Playlists.json, with playlists
            // written as paths and enums as names.
            JsonTools.Save(this, Path.Combine(m_configuration.DataPath, DataFileDir, m_key + PlaylistFileName),
                JsonTools.Flags.NoTypenames,
                new JsonPlaylistConverter(), new Newtonsoft.Json.Converters.StringEnumConverter());
        }

        private bool Load()
        {
            if (JsonTools.Load(this, Path.Combine(m_configuration.DataPath, DataFileDir, m_key + PlaylistFileName),
                JsonTools.Flags.NoTypenames, new JsonPlaylistConverter()))
            {
                // The converter yields null for paths whose files no longer exist; these are
                // dropped and the cleaned state is saved back.
                if (m_hiddenPlaylists.RemoveAll(pl => pl == null) > 0)
                    Save();
                return true;
            }
            return false;
        }

        private void SaveStatic()
        {
            // Shared file for every key, holding the full playlist list.
            JsonTools.Save(m_staticData, Path.Combine(m_configuration.DataPath, DataFileDir, DataFileName),
                JsonTools.Flags.NoTypenames, new JsonPlaylistConverter());
        }

        private void LoadStatic()
        {
            // Drops entries whose files vanished, then rewrites the file only if any were dropped.
            if (JsonTools.Load(m_staticData, Path.Combine(m_configuration.DataPath, DataFileDir, DataFileName),
                    JsonTools.Flags.NoTypenames, new JsonPlaylistConverter()))
                if (m_staticData.Playlists.RemoveAll(pl => pl == null) > 0)
                    SaveStatic();
        }

        /// <summary>
        /// Stores a playlist as its file path string and rebuilds a Playlist from that path on
        /// reading.
        /// </summary>
        internal class JsonPlaylistConverter : JsonConverter
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var type = value.GetType();
                // The check is on the exact runtime type, so a playlist class derived from
                // Playlist is passed to the serializer unchanged.
                if (type == typeof(IPlaylist) || type == typeof(Playlist))
                {
                    writer.WriteValue(((IPlaylist)value).FilePath);
                }
                else
                {
                    serializer.Serialize(writer, value);
                }
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (objectType == typeof(IPlaylist) || objectType == typeof(Playlist))
                {
                    var path = reader.Value as string;
                    // A path whose file no longer exists reads as null, which Load and LoadStatic
                    // remove.
                    if (!string.IsNullOrEmpty(path) && File.Exists(path))
                        return new Playlist(path);
                }
                else if (objectType == typeof(IObservableCollection<IPlaylist>))
                {
                    // Lets the hidden list be read as an ObservableCollection whose elements pass
                    // back through this converter.
                    return serializer.Deserialize<ObservableCollection<IPlaylist>>(reader);
                }
                return null;
            }

            public override bool CanConvert(Type objectType)
            {
                if (typeof(IPlaylist) == objectType) return true;
                if (typeof(Playlist) == objectType) return true;
                return typeof(IObservableCollection<IPlaylist>) == objectType;
            }
        }
    }
}
