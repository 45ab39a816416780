using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware;

/// <summary>
/// Interface for handling REM Hit calibration.
/// </summary>
public interface IRemHitCalibration : IRemHitHardwareOffsets {
	/// <summary>
	/// Gets or sets calibration data for the specified earside.
	/// </summary>
	IDictionary<Earside, RemHitCalibrationData> Calibration { get; set; }

	/// <summary>
	/// Gets microphone calibration data for the specified earside and microphone type.
	/// </summary>
	/// <param name="earside">Earside (Left or right).</param>
	/// <param name="micType">Calibration type (probe, reference, coupler).</param>
	/// <returns>Calibration value.</returns>
	RemHitMicrophoneData GetData(Earside earside, RemHitCalibrationType micType);

	/// <summary>
	/// Sets the calibration value for a microphone.
	/// </summary>
	/// <param name="earside">Earside to set the value for.</param>
	/// <param name="micType">Microphone type to set the value for.</param>
	/// <param name="data">Microphone calibration data.s</param>
	void SetData(Earside earside, RemHitCalibrationType micType, RemHitMicrophoneData data);

	/// <summary>
	/// Gets the calibration serial number for the specified probe.
	/// </summary>
	/// <param name="earside">The earside (left or right) to get the serial number for.</param>
	/// <returns>The serial number for the specified earside.</returns>
	string GetDeviceSerial(Earside earside);

	/// <summary>
	/// Sets the calibration serial number for the specified probe.
	/// </summary>
	/// <param name="earside">The earside (left or right) to set the serial number for.</param>
	/// <param name="serial">New calibration serial number.</param>
	void SetDeviceSerial(Earside earside, string serial);

	/// <summary>
	/// Gets the calibration serial number for the specified microphone type.
	/// </summary>
	/// <param name="earside">The earside (left or right) to get the serial number for.</param>
	/// <param name="micType">The microphone type to get the serial number for.</param>
	/// <returns>The serial number.</returns>
	string GetSerial(Earside earside, RemHitCalibrationType micType);

	/// <summary>
	/// Sets the calibration serial number for the specified microphone type.
	/// </summary>
	/// <param name="earside">The earside (left or right) to set the serial number for.</param>
	/// <param name="micType">The microphone type to set the serial number for.</param>
	/// <param name="serial">The new calibration serial number.</param>
	void SetSerial(Earside earside, RemHitCalibrationType micType, string serial);

	/// <summary>
	/// Gets the calibration time for the specified microphone type.
	/// </summary>
	/// <param name="earside">The earside (left or right) to get the calibration time for.</param>
	/// <param name="micType">The microphone type to get the calibration time for.</param>
	/// <returns>The calibration time if any.</returns>
	DateTime? GetCalibrationTime(Earside earside, RemHitCalibrationType micType);

	/// <summary>
	/// Sets the calibration time for the specified microphone type.
	/// </summary>
	/// <param name="earside">The earside (left or right) to set the calibration time for.</param>
	/// <param name="micType">The microphone type to set the calibration time for.</param>
	/// <param name="calTime">The new calibration time to set, or null to clear it.</param>
	void SetCalibrationTime(Earside earside, RemHitCalibrationType micType, DateTime? calTime);

	/// <summary>
	/// Sets the desired calibration level for the specificed microphone type.
	/// </summary>
	/// <param name="earside">The earside (left or right) to set the desired level value for.</param>
	/// <param name="micType">The microphone type to set the desired level value for.</param>
	/// <param name="value">The new calibration level to set.</param>
	/// <returns>True if the value is allowed otherwise false.</returns>
	bool SetCalValue(Earside earside, RemHitCalibrationType micType, double value);

	/// <summary>
	/// Gets the desired calibration level for the specified microphone type.
	/// </summary>
	/// <param name="earside">The earside (left or right) to get the desired level value for.</param>
	/// <param name="micType">The microphone type to get the desired level value for.</param>
	/// <returns>The calibration level.</returns>
	double GetCalValue(Earside earside, RemHitCalibrationType micType);

	/// <summary>
	/// Gets the reference curve used by extended calibration methods.
	/// </summary>
	/// <param name="earside">The earside (left or right) to get the reference curve for.</param>
	/// <returns>The array of GainPoints containing the reference curve.</returns>
	GainPoint[] GetReferenceCurve(Earside earside);

	/// <summary>
	/// Sets the reference curve used by extended calibration methods.
	/// </summary>
	/// <param name="earside">The earside (left or right) to set the reference curve for.</param>
	/// <param name="referenceCurve">The new reference curve to set.</param>
	void SetReferenceCurve(Earside earside, GainPoint[] referenceCurve);

	/// <summary>
	/// Checks if the calibration values is valid for all
	/// the specified earside.
	/// </summary>
	/// <param name="earside">The earside (left, right, or both) to check.</param>
	/// <returns>True if the hardware has calibration data that is considered valid; otherwise false.</returns>
	bool IsValid(Earside earside = Earside.Both);

	/// <summary>
	/// Gets a value indicating whether the attached hardware supports calibration serial numbers.
	/// </summary>
	bool SupportSerial { get; }

	/// <summary>
	/// Exports hardware settings to an XML-file.
	/// </summary>
	/// <param name="path">Path for the export file.</param>
	/// <returns>True if success; otherwise false.</returns>
	bool Export(string path);

	/// <summary>
	/// Imports hardware settings from an XML-file.
	/// </summary>
	/// <param name="path">Path to the XML-file.</param>
	/// <returns>True if success; otherwise false.</returns>
	bool Import(string path);

	/// <summary>
	/// Converts calibration data to a binary array.
	/// </summary>
	/// <returns>The calibration data as a byte array.</returns>
	byte[] ToBinary();

	/// <summary>
	/// Imports data from a binary array.
	/// </summary>
	/// <param name="data">The data to import.</param>
	/// <returns>True if success; otherwise false.</returns>
	bool FromBinary(byte[] data);

	/// <summary>
	/// Clears all calibration information.
	/// </summary>
	/// <param name="earside">Which earside to clear.</param>
	void Clear(Earside earside);

	/// <summary>
	/// Saves calibration values to persistent storage.
	/// </summary>
	/// <param name="earside">Specifies which earside to save.</param>
	/// <returns>True if success; false if error, null if not supported.</returns>
	bool? Save(Earside earside = Earside.Both);

	/// <summary>
	/// Raised when calibration data has been changed.
	/// </summary>
	event Action<Earside, RemHitCalibrationType> CalibrationChanged;
}
