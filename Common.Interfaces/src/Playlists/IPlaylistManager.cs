using System.Collections.Generic;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Interfaces.Playlists;

/// <summary>
/// Interface for handling playlist collections.
/// </summary>
public interface IPlaylistManager {
	/// <summary>
	/// Gets a list of all static / predefined playlists.
	/// </summary>
	IEnumerable<IPlaylist> StaticPlaylists { get; }

	/// <summary>
	/// Gets a list of the playlists.
	/// </summary>
	IObservableCollection<IPlaylist> Playlists { get; }

	/// <summary>
	/// Gets a playlist from a path.
	/// </summary>
	/// <param name="path">The path can be a path, filename, or a port of a filename.</param>
	/// <returns>Playlist if found; otherwise null.</returns>
	IPlaylist? GetPlaylist(string path);

	/// <summary>
	/// Adds new playlist for the path.
	/// </summary>
	/// <param name="path">Full path to a playlist file.</param>
	/// <returns>A playlist reading from the file.</returns>
	IPlaylist? AddPlaylist(string path);

	/// <summary>
	/// Shows/hide a playlist.
	/// </summary>
	/// <param name="playlist">Playlist to show/hide.</param>
	/// <param name="show">True to show; false to hide.</param>
	/// <returns>True if state has been modified; otherwise false.</returns>
	bool ShowPlaylist(IPlaylist playlist, bool show);

	/// <summary>
	/// Check if a playlist is hidden.
	/// </summary>
	/// <param name="playlist">Playlist to check.</param>
	/// <returns>True if playlist is hidden; otherwise false.</returns>
	bool IsPlaylistHidden(IPlaylist playlist);

	/// <summary>
	/// Unhiding all playlists.
	/// </summary>
	/// <returns>True if state is modified; otherwise false.</returns>
	bool UnhideAllPlaylists();

	/// <summary>
	/// Gets a value indicating if there are any hidden playlist at all.
	/// </summary>
	bool HaveHiddenPlaylists { get; }

	/// <summary>
	/// Gets or sets a value indicating if hidden playlists should be shown.
	/// </summary>
	bool ShowHiddenPlaylists { get; set; }

	/// <summary>
	/// Gets the playlist file filter.
	/// </summary>
	string FileFilter { get; }

	/// <summary>
	/// The default folder path for the playlist manager if not using an absolute path or
	/// specifying a path in another way.
	/// It is e.g. used when opening a file dialog.
	/// </summary>
	string DefaultFolderPath { get; }

	/// <summary>
	/// Gets or sets last used folder.
	/// </summary>
	string LastUsedFolderPath { get; set; }
}
