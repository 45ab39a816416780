namespace Common.Interfaces.Playlists;

/// <summary>
/// Defines an audio track for playlists.
/// </summary>
public interface IAudioTrack {
	/// <summary>
	/// Gets the name of the audio track.
	/// (Free text. Can be the same as the filename.)
	/// </summary>
	string Name { get; }

	/// <summary>
	/// Gets the filename of the audio track.
	/// This is a simple filename, not a full path.
	/// </summary>
	string FileName { get; }

	/// <summary>
	/// Gets the (optional) index in the playlist.
	/// </summary>
	int? Index { get; }
}
