using System;
using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Playlists;

/// <summary>
/// Specifies a flags used by word lists.
/// </summary>
[Flags]
public enum MaskingFlags {
	/// <summary>
	/// Masking fleg not defined.
	/// </summary>
	None = 0,

	/// <summary>
	/// Masking is always presented.
	/// </summary>
	Forced = 1 << 0,

	/// <summary>
	/// Masking level cannot be changed.
	/// </summary>
	Locked = 1 << 1,

	/// <summary>
	/// The defined masking level is a level offset from current stimuli level instead of a fixed level.
	/// </summary>
	LevelIsOffset = 1 << 2,
}

/// <summary>
/// Defines a word list.
/// </summary>
public interface IWordList {
	/// <summary>
	/// Gets the type of the wordlist. General type are e.g. WRS or SRS50.
	/// </summary>
	string Name { get; }

	/// <summary>
	/// Gets the detailed word list type. E.g. HINT practice.
	/// </summary>
	string Type { get; }

	/// <summary>
	/// Gets the earside for the wordlist.
	/// </summary>
	Earside Earside { get; }

	/// <summary>
	/// Gets the index into the playlist where the wordlist is found.
	/// </summary>
	int TrackIndex { get; }

	/// <summary>
	/// Gets a value indicating whether the speech words are defined for both ears, and hence can be swapped.
	/// </summary>
	bool IsBinaural { get; }

	/// <summary>
	/// Gets the requested flags for the masking signal.
	/// </summary>
	MaskingFlags MaskingFlags { get; }

	/// <summary>
	/// Gets the requested masking signal to be presented together with the wordlist.
	/// </summary>
	SignalType MaskingSignal { get; }

	/// <summary>
	/// Gets the reuested masking level for the word list. It is an absolute level
	/// or an offset to the current speech level depending of flags.
	/// </summary>
	int MaskingLevel { get; }

	/// <summary>
	/// Gets a list of the words.
	/// </summary>
	List<IWord> Words { get; }
}
