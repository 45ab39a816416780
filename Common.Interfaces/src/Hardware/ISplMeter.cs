using System;
using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware;

/// <summary>
/// Interface for SPL meters.
/// </summary>
public interface ISplMeter : IDisposable {
	/// <summary>
	/// Gets the SPL meter name.
	/// </summary>
	string Name { get; }

	/// <summary>
	/// Gets SPL meter information.
	/// </summary>
	ISplMeterInformation Information { get; }

	/// <summary>
	/// Gets the settings type for the SPL meter's custom settings.
	/// </summary>
	/// <returns>The SplMeterSettings type for the SplMeters settings derived from SplMeterSettings.</returns>
	Type? GetSettingsType();

	/// <summary>
	/// Gets or sets custom settings for the SPL meter.
	/// </summary>
	ISplMeterSettings? Settings { get; set; }

	/// <summary>
	/// Connects to SPL meter.
	/// </summary>
	/// <returns>True if connected; false if not.</returns>
	bool Connect();

	/// <summary>
	/// Disconnects from the SPL meter.
	/// </summary>
	void Disconnect();

	/// <summary>
	/// Gets connection state.
	/// </summary>
	bool IsConnected { get; }

	/// <summary>
	/// Gets SPL from SPL meter.
	/// </summary>
	/// <param name="frequency">Frequency to get SPL for.</param>
	/// <param name="splMeterFilterType">Filter type to use.</param>
	/// <returns>SPL value if defined; otherwise null.</returns>
	double? GetSpl(int frequency, SplMeterFilterType splMeterFilterType);

	/// <summary>
	/// Gets THD value.
	/// </summary>
	/// <param name="frequency">Stimuli frequency.</param>
	/// <param name="harmonicNumber">Number of harmonics to conisider.</param>
	/// <param name="harmonics">Optional list of individual harmonic levels.</param>
	/// <returns>THD value if defined; otherwise null.</returns>
	double? GetTHD(int frequency, int harmonicNumber, ref List<double>? harmonics);

	/// <summary>
	/// Requests that the current SPL reading should be canceled.
	/// </summary>
	void Abort();

	/// <summary>
	/// Gets a value indicating if the abort flag is set.
	/// </summary>
	bool IsAborted { get; }

	/// <summary>
	/// Provide live streaming data support.
	/// </summary>
	ISplMeterStreaming? Streaming { get; }
}
