namespace Common.Interfaces.Playlists;

/// <summary>
/// Defines a word.
/// </summary>
public interface IWord {
	/// <summary>
	/// Gets or sets the displayed text for the word.
	/// (It is normally just one word in a word list, but can - because of
	/// wordlists can also include pre phrases, e.g. "a" in "a top" - be more.)
	/// </summary>
	string Text { get; set; }

	/// <summary>
	/// Gets or sets the pbject start time (ms).
	/// </summary>
	int StartTime { get; set; }

	/// <summary>
	/// Gets or sets the object stop time (ms).
	/// </summary>
	int StopTime { get; set; }
}
