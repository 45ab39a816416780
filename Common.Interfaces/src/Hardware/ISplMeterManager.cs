using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Setup;

namespace Common.Interfaces.Hardware;

/// <summary>
/// SPL meter manager branches.
/// </summary>
public interface ISplMeterManager : INotifyPropertyChanged {
	/// <summary>
	/// Gets a list of SPL meters discovered.
	/// </summary>
	IList<ISplMeter> SplMeters { get; }

	/// <summary>
	/// Gets the currently selected SPL meter.
	/// </summary>
	ISplMeter? SplMeter { get; }

	/// <summary>
	/// Gets user settings.
	/// </summary>
	ISettings Settings { get; }

	/// <summary>
	/// Shake-up all handling if SPL meter related settings have changed.
	/// </summary>
	void OnSettingsUpdated();

	/// <summary>
	/// Gets a view model for SPL meter settings if any. (Can return null.)
	/// </summary>
	ISplMeterViewModel? SplMeterViewModel { get; }

	/// <summary>
	/// Loads microphone response for SPL meter.
	/// </summary>
	/// <param name="pathOrName">File path to microphone response file. (Or just the name of the response.)</param>
	/// <returns>A dictionary with vaues (and their level offset).</returns>
	IDictionary<int, double>? LoadMicrophoneResponse(string pathOrName);
}
