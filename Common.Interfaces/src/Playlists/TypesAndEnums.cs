namespace Common.Interfaces.Playlists;

/// <summary>
/// Specifies the known playlist types.
/// </summary>
public enum PlaylistType {
	/// <summary>
	/// Unknown or not seen.
	/// </summary>
	Undefined,

	/// <summary>
	///  "Normal" general audio.
	/// </summary>
	GeneralAudio,

	/// <summary>
	/// Speech material.
	/// </summary>
	SpeechMaterial,

	/// <summary>
	/// REM Audio.
	/// </summary>
	RemAudio,

	/// <summary>
	/// REM real ear signal (e.g. MLV).
	/// </summary>
	RemSignal,

	/// <summary>
	/// Private.
	/// </summary>
	Private,
	Media,
	Cd,
	Wilde,
	Calibration,
	NoSound
}

/// <summary>
/// Defines the different speech material types.
/// </summary>
public enum SpeechMaterialType {
	/// <summary>
	/// Unknown or not seen.
	/// </summary>
	Undefined,

	/// <summary>
	/// Normal.
	/// </summary>
	Normal,

	/// <summary>
	/// QuickSIN.
	/// </summary>
	QuickSin,

	/// <summary>
	/// REM signal.
	/// </summary>
	RemSignal,
}

/// <summary>
/// Defines the track types.
/// </summary>
public enum TrackType {
	/// <summary>
	/// Unknown or not seen.
	/// </summary>
	Undefined,

	/// <summary>
	/// Calibration track.
	/// </summary>
	Calibration,

	/// <summary>
	/// Word list track.
	/// </summary>
	WordList,
}
