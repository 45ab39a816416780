using System;
using System.Collections.Generic;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Interfaces.Playlists;

/// <summary>
/// Interface for a speech material.
/// </summary>
public interface ISpeechMaterial {
	/// <summary>
	/// Gets the schema/version of the speech material.
	/// </summary>
	string Schema { get; }

	/// <summary>
	/// Gets the internal speech material GUID.
	/// </summary>
	Guid Guid { get; }

	/// <summary>
	/// Gets or sets the name of the speech material.
	/// </summary>
	string? Name { get; set; }

	/// <summary>
	/// Gets or sets the speech material description (col: tg_file).
	/// </summary>
	string? Serial { get; set; }

	/// <summary>
	/// Gets or sets an optional track index for a calibration track and associated gain.
	/// </summary>
	int? CalibrationFileIndex { get; set; }

	/// <summary>
	/// Gets or sets the file name of the woord list texts (col: ff).
	/// </summary>
	string? PlaylistPath { get; set; }

	/// <summary>
	/// Gets a list of word lists.
	/// </summary>
	List<IWordList> WordLists { get; }

	/// <summary>
	/// Gets the (loaded) playlist.
	/// </summary>
	[JsonIgnore]
	IPlaylist? Playlist {
		// The playlist is excluded from JSON, so a serialized speech material keeps only
		// PlaylistPath and the playlist has to be loaded again from that path after
		// deserialization.
		get;
	}

	/// <summary>
	/// Gets or sets the speech material type.
	/// </summary>
	SpeechMaterialType Type { get; set; }
}
