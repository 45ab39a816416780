/*
 * Wraps a playlist collection so it can be written to and read from JSON through an internal
 * property.
 */
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Common.Interfaces.Playlists;
using Newtonsoft.Json;

namespace Common.Playlists
{
    class PlaylistManagerData
    {
        /// <summary>
        /// The property reads and writes a static field, so every instance shares one collection.
        /// </summary>
        [JsonProperty] internal IObservableCollection<IPlaylist> Playlists { get => m_playlists; set => m_playlists = value; }

        static IObservableCollection<IPlaylist> m_playlists = new ObservableCollection<IPlaylist>();
    }
}
