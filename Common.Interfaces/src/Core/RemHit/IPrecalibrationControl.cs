using System.ComponentModel;

namespace Common.Interfaces.Core.RemHit
{
	/// <summary>
	/// Shared calibration state for controls that must calibrate before measuring.
	/// </summary>
	public interface IPrecalibrationControl : INotifyPropertyChanged
	{
		/// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
		bool IsActive { get; set; }

		/// <summary>
		/// clear the calibration values
		/// </summary>
		void ClearCalibration();

		/// <value><c>true</c> if this instance is calibrating; otherwise, <c>false</c>.</value>
		bool IsCalibrating { get; }

		/// <value><c>true</c> if this instance is recalibrate; otherwise, <c>false</c>.</value>
		bool Recalibrate { get; set; }

		/// <summary>
		/// Clears the calibration, response correction and simulated response correction
		/// </summary>
		void ClearAll();

		/// <summary>
		/// if the calibration values are currently valid (Co or Eo and Tc)
		/// </summary>
		bool IsCalibrated { get; }
	}
}
