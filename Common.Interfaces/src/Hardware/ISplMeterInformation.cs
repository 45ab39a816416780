using System;
namespace Common.Interfaces.Hardware;

/// <summary>
/// Interface for providing SPL meter information.
/// </summary>
public interface ISplMeterInformation {
	/// <summary>
	/// Gets the SPL meter serial number.
	/// </summary>
	string Serial { get; }

	/// <summary>
	/// Gets the date for the latest calibration.
	/// </summary>
	DateTime? CalibrationTime { get; }
}
