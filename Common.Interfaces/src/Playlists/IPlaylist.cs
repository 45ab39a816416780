using System.Collections.Generic;
namespace Common.Interfaces.Playlists;

/// <summary>
/// Specifies an audio playlist.
/// </summary>
public interface IPlaylist {
	/// <summary>
	/// Gets the (globally unique) ID of the playlist.
	/// </summary>
	string Id { get; }

	/// <summary>
	/// Gets or sets the name of the playlist.
	/// </summary>
	string Name { get; set; }

	/// <summary>
	/// Gets the playlist type.
	/// </summary>
	PlaylistType PlaylistType { get; }

	/// <summary>
	/// Gets a list of audio track objects in the playlist.
	/// </summary>
	IList<IAudioTrack> AudioTracks { get; }

	/// <summary>
	/// Gets a list of audio track filenames.
	/// This is supplied for backwards compatibility.
	/// </summary>
	IList<string> AudioTrackFiles { get; }

	/// <summary>
	/// Gets the filepath to the playlist file.
	/// </summary>
	string FilePath { get; }

	/// <summary>
	/// Gets the (optional) track index for the calibration track.
	/// </summary>
	int? CalibrationTrackIndex { get; }

	/// <summary>
	/// Gets a value indicating whether the playlist should be auto repeated (optional).
	/// </summary>
	bool? AutoRepeat { get; }

	/// <summary>
	/// Gets a value indicating whether the playlist should be auto stopped after playing (optional).
	/// </summary>
	bool? AutoStop { get; }

	/// <summary>
	/// Gets the default playlist gain(optional).
	/// </summary>
	double Gain { get; }

	/// <summary>
	/// Gets default calibration track used for callibration.
	/// </summary>
	double? CalibrationGain { get; }

	/// <summary>
	/// Gets the left audiometer media gain (optional).
	/// </summary>
	double LeftAudGain { get; }

	/// <summary>
	/// Gets the right audiometer media gain (optional).
	/// </summary>
	double RightAudGain { get; }

	/// <summary>
	/// Gets a string with extra product specific properties in the playlist.
	/// </summary>
	/// <param name="key">Key of the playlist property to get.i.e. String for transducer used when doing digital calibration of the playlist.</param>
	/// <returns>Property value if defined; otherwise null.</returns>
	string? GetProperty(string key);

	/// <summary>
	/// Saves the afore-loaded playlist.
	/// </summary>
	void Save();

	/// <summary>
	/// Implements an equality operation.
	/// </summary>
	/// <param name="playlist">Other playlist to compare to.</param>
	/// <returns>True if equal; otherwise false</returns>
	bool Equals(IPlaylist? playlist);
}
