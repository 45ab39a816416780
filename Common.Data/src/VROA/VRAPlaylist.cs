/*
 * Tracks a named playlist of reward videos and whether it has unsaved changes. Renaming it, or
 * adding, removing or replacing items in its video collection, sets IsDirty. The constructor and
 * JSON deserialization reset IsDirty to false. A file name is derived from the name only while
 * none is set, and neither FileName nor IsDirty is written to JSON.
 */
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System.Collections.Specialized;
using System.Runtime.Serialization;

namespace Common.Data.VROA {
  public class VRAPlaylist: PropertyChangeHelper {
    private string m_playlistName;
    private ObservableCollection<RewardVideoDTO> m_collection;

    public VRAPlaylist() {
      RewardVideos = new ObservableCollection<RewardVideoDTO>();

      IsDirty = false;
    }

    public string PlaylistName {
      get => m_playlistName;
      set {
        // Marking the playlist dirty and deriving a file name happen only when SetProperty reports
        // a change.
        if (SetProperty(value, ref m_playlistName)) {
          IsDirty = true;
          // Once FileName holds a value it is kept, so a later rename leaves the file name
          // unchanged.
          if (!string.IsNullOrEmpty(m_playlistName) && string.IsNullOrEmpty(FileName)){
            FileName = FileHelper.GetSafeFileName(m_playlistName, false);
          }

        }
      }
    }

    public ObservableCollection<RewardVideoDTO> RewardVideos {
      get => m_collection;
      set {
        // Moves the CollectionChanged handler from the old collection to the new one, so edits to
        // a detached collection no longer dirty this playlist. Swapping the collection itself does
        // not set IsDirty.
        if (m_collection == value) return;

        if (m_collection != null) {
          m_collection.CollectionChanged -= OnCollectionChanged;
        }

        m_collection = value;

        if (m_collection != null) {
          m_collection.CollectionChanged += OnCollectionChanged;
        }

      }
    }

    [JsonIgnore]
    public string FileName { get; set; }

    [JsonIgnore]
    public bool IsDirty { get; set; }

    private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) =>
      IsDirty = true;

    [OnDeserialized]
    internal void OnDeserialized(StreamingContext context) {
      // Filling the name or collection while loading goes through handlers that set IsDirty, so a
      // freshly loaded playlist is marked clean again here.
      IsDirty = false;
    }

  }
}
