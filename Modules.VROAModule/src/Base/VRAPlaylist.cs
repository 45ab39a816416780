/*
 * Holds a named list of reward videos and tracks unsaved changes. Renaming the playlist or
 * changing the contents of its collection sets IsDirty, while construction and JSON
 * deserialization reset it. On the first non-empty name, FileName is derived from that name.
 */
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.VROAModule.Base.Remote;
using Newtonsoft.Json;
using System.Collections.Specialized;
using System.Runtime.Serialization;

namespace Modules.VROAModule.Base
{
	public class VRAPlaylist : PropertyChangeHelper
	{
		#region Member Variables

		private string m_playlistName;
		private ObservableCollection<RewardVideoDTO> m_collection;

		#endregion 

		#region .Ctor()

		public VRAPlaylist() : base()
		{
			RewardVideos = new ObservableCollection<RewardVideoDTO>();
			IsDirty = false;
		}

		#endregion 

		#region Properties

		public string PlaylistName
		{
			get => m_playlistName;
			set
			{
				if (SetProperty(value, ref m_playlistName))
				{
					IsDirty = true;
					// FileName is filled only while empty, so a later rename keeps the first
					// derived file name.
					if (!string.IsNullOrEmpty(m_playlistName) &&
						string.IsNullOrEmpty(FileName))
					{
						FileName = FileHelper.GetSafeFileName(m_playlistName, false);
					}
				}
			}
		}
		public ObservableCollection<RewardVideoDTO> RewardVideos
		{
			get => m_collection;
			set
			{
				// Replacing the collection moves the change subscription to the new one; the swap
				// itself does not mark the playlist dirty.
				if (m_collection == value)
					return;
				if (m_collection != null)
					m_collection.CollectionChanged -= OnCollectionChanged;

				m_collection = value;

				if (m_collection != null)
					m_collection.CollectionChanged += OnCollectionChanged;
			}
		}

		/// <summary>
		/// FileName and IsDirty are excluded from JSON, so they are not saved with the playlist.
		/// </summary>
		[JsonIgnore] public string FileName { get; set; }
		/// <summary>
		/// Indicates, if the Playlist has been saved yet after some changes
		/// </summary>
		[JsonIgnore]
		public bool IsDirty { get; set; }

		#endregion 

		#region Methods

		void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			IsDirty = true;
		}

		/// <summary>
		/// Runs after deserialization, when setting PlaylistName and adding videos will have marked
		/// the playlist dirty; a freshly loaded playlist counts as saved.
		/// </summary>
		[OnDeserialized]
		internal void OnDeserialized(StreamingContext context)
		{
			IsDirty = false;
		}

		#endregion 
	}
}
