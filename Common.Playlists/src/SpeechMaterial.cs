/*
 * Holds one speech material: name, serial, calibration index, type, word lists and a link to a
 * playlist kept as a path. The path-taking constructor fills the object from a JSON file and
 * remembers the path, so Save writes back to it. The playlist is looked up lazily through the
 * manager's substring search and cached until PlaylistPath changes. Setting Name or PlaylistPath
 * copies the name onto that playlist once both are non-empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Interfaces.Playlists;
using Common.SuiteTools;
using Seldavex.MvvmTools.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Common.Playlists
{
    public class SpeechMaterial : ISpeechMaterial
    {
        private readonly IPlaylistManager m_playlistManager;
        private string m_name;
        private string m_serial;
        private string m_path;
        private int? m_calibrationFileIndex;
        private string m_playlistPath;
        private IPlaylist m_playlist;
        private readonly List<IWordList> m_wordLists = new List<IWordList>();
        private SpeechMaterialType m_type = SpeechMaterialType.Normal;

        public SpeechMaterial(IPlaylistManager playlistManager)
        {
            m_playlistManager = playlistManager;
            // Only newly created materials get a fresh Guid; loaded ones take it from the file or
            // keep Guid.Empty.
            Guid = System.Guid.NewGuid();
        }

        public SpeechMaterial(IPlaylistManager playlistManager, string path)
        {
            m_playlistManager = playlistManager;
            m_path = path;
            // Maps the interface types in the file to concrete classes so the word lists can be
            // built on load.
            var typeConverter = new JsonTypeConverter();
            typeConverter.Add<IWordList, WordList>();
            typeConverter.Add<IWord, Word>();
            typeConverter.Add<IAudioTrack, AudioTrack>();
            JsonTools.Load(this, path, JsonTools.Flags.NoTypenames, typeConverter, new JsonSpeechMaterialConverter());
        }
        
        public string Schema { get; set; }
        public Guid Guid { get; set; }

        /// <summary>
        /// Because Playlist resolves lazily, this can trigger the lookup. During JSON loading the
        /// name is applied when the second of Name and PlaylistPath is set.
        /// </summary>
        private void ReplacePlaylistName()
        {
            if (!string.IsNullOrEmpty(m_playlistPath) && !string.IsNullOrEmpty(m_name))
                if (Playlist != null)
                    Playlist.Name = m_name;
        }
        public string Name
        {
            get => m_name;
            set
            {
                if (m_name == value)
                    return;
                m_name = value;
                ReplacePlaylistName();
            }
        }

        public string Serial
        {
            get => m_serial;
            set => m_serial = value;
        }
        
        public int? CalibrationFileIndex
        {
            get => m_calibrationFileIndex;
            set => m_calibrationFileIndex = value;
        }

        public string PlaylistPath
        {
            get => m_playlistPath;
            set
            {
                if (m_playlistPath == value)
                    return;
                m_playlistPath = value;
                // Clears the cached playlist so the next access looks up the new path.
                m_playlist = null;
                ReplacePlaylistName();
            }
        }
        
        public List<IWordList> WordLists => m_wordLists;

        [JsonIgnore]
        public IPlaylist Playlist => m_playlist ?? (m_playlist = m_playlistManager?.GetPlaylist(m_playlistPath));

        public SpeechMaterialType Type
        {
            get => m_type;
            set => m_type = value;
        }

        internal string Path
        {
            get => m_path;
            set => m_path = value;
        }

        public void Save()
        {
            JsonTools.Save(this, m_path, JsonTools.Flags.NoTypenames, new StringEnumConverter());
        }
        
        /// <summary>
        /// Used only on load: writes playlists as paths and reads them back through the
        /// IPlaylistManager from the service provider rather than m_playlistManager.
        /// </summary>
        private class JsonSpeechMaterialConverter : JsonConverter
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (value.GetType() == typeof(IPlaylist))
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
                if (objectType == typeof(IPlaylist))
                {
                    return SeldavexServiceProvider.Resolve<IPlaylistManager>().GetPlaylist((string)reader.Value);
                }
                // Never reached for other types, since CanConvert accepts only IPlaylist.
                return null;
            }

            public override bool CanConvert(Type objectType)
            {
                return typeof(IPlaylist) == objectType;
            }
        }
    }
}
