using System.ComponentModel;
namespace Common.Interfaces.Playlists;

/// <summary>
/// Defines a converter for speech material playlists.
/// </summary>
public interface IPlayListConverter : INotifyPropertyChanged {
	/// <summary>
	/// Converts the playlist of a speech material.
	/// </summary>
	/// <param name="speechMaterial">Speech material to convert.</param>
	void Convert(ISpeechMaterial speechMaterial);

	/// <summary>
	/// Gets the conversion progress in percent.
	/// </summary>
	double PercentDone { get; }

	/// <summary>
	/// Gets the file currently being converted.
	/// </summary>
	string FileConverting { get; }
}
