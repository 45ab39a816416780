namespace Common.Interfaces.Hardware;

using System;
using Common.Interfaces.Enums;

/// <summary>
/// Hardware that supports REM probe state monitor should provide this interface.
/// </summary>
public interface IRemProbeStateMonitor {
	/// <summary>
	/// Specifies which hardware state changed.
	/// </summary>
	enum StateChange {
		/// <summary>
		/// Specifies that connected state have been changed.
		/// </summary>
		IsConnected,

		/// <summary>
		/// Specifies that ready state have been changed.
		/// </summary>
		IsReady,

		/// <summary>
		/// Specifies that argumentsparameter contains new battery value.
		/// </summary>
		Battery,

		/// <summary>
		/// Specifies that a setting has been modified.
		/// </summary>
		Modified,

		/// <summary>
		/// Specifies that a hardware error has occured.
		/// </summary>
		HardwareError,

		/// <summary>
		/// Specifies that the device has gone into low battery shutdown error.
		/// </summary>
		LowBatteryShutdown,
		Discovered
	}

	/// <summary>
	/// Gets or sets state monitoring enabled state.
	/// </summary>
	bool IsActive { get; set; }

	/// <summary>
	/// Checks if a probe is connected.
	/// </summary>
	/// <param name="earside">REM probe to check.</param>
	/// <returns>True if connected; otherwise false.</returns>
	bool IsConnected(Earside earside);

	/// <summary>
	/// Checks if a probe is ready.
	/// </summary>
	/// <param name="earside">REM probe to check.</param>
	/// <returns>True if ready; otherwise false.</returns>
	bool IsReady(Earside earside);

	/// <summary>
	/// Checks if a probe is calibrated.
	/// </summary>
	/// <param name="earside">Probe to check.</param>
	/// <returns>True if calibrated; otherwise false or null of the hardware does not support the feature.</returns>
	bool? IsCalibrated(Earside earside);

	/// <summary>
	/// Gets serial number for the connected REM probe.
	/// </summary>
	/// <param name="earside">Probe to get the serial number for.</param>
	/// <returns>Probe serial number if any; otherwise null.</returns>
	string? GetSerial(Earside earside);

	/// <summary>
	/// Gets serial number for the last connected REM probe.
	/// </summary>
	/// <param name="earside">Probe to get the serial number for.</param>
	/// <returns>Probe serial number if any; otherwise null.</returns>
	string? GetLastConnectedSerial(Earside earside);

	/// <summary>
	/// Gets the probe battery charge (in percent).
	/// </summary>
	/// <param name="earside">Probe to get the battery charge for.</param>
	/// <returns>Battery charge in percent if available; otherwise null.</returns>
	int? GetBatteryCharge(Earside earside);

	/// <summary>
	/// Gets a value indicating whether a REM probe pairing is supported.
	/// </summary>
	bool IsPairingSupported { get; }

	/// <summary>
	/// Presents the pairing dialog for the hardware.
	/// </summary>
	void ShowPairing();

	/// <summary>
	/// Enables or disables a REM probe.
	/// </summary>
	/// <param name="earside">Probe to enable (or disable).</param>
	/// <param name="enable">True to enable; false to disable.</param>
	/// <returns>True if success; otherwise false.</returns>
	bool EnablePairing(Earside earside, bool enable);

	/// <summary>
	/// This event is raised when probe state changes.
	/// </summary>
	event Action<StateChange, Earside, IRemProbeStateMonitor> StateChanged;

	/// <summary>
	/// Allow to send debug commands.
	/// </summary>
	/// <param name="command">REM Device MCU Debug Command.</param>
	/// <param name="atrgs">Arguments for the Debug Command.</param>
	void DebugCommand(string command, params object[] atrgs);
}
