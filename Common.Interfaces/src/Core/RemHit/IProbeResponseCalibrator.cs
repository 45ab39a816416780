using System;
using System.ComponentModel;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.RemHit
{
	/// <summary>
	/// Zero stays Undefined, so an unset state is never read as Success.
	/// </summary>
	public enum TubeCalibratorState
	{
		Undefined = 0,
		Calibrating = 1,
		Success = 2,
		Failure = 3,
		Cancelled = 4
	}

	/// <summary>
	/// I am reqsponsable for calibrating probes.
	/// </summary>
	public interface IProbeResponseCalibrator : INotifyPropertyChanged
	{
		/// <summary>
		/// I try to activate me, so I can start calibration.
		/// </summary>
		void Activate();

		/// <summary>
		/// Pairs with Activate; Start requires an active calibrator.
		/// </summary>
		void Deactivate();

		/// <summary>
		/// True once Activate succeeded; a failed activation leaves it false.
		/// </summary>
		bool IsActive { get; }

		/// <summary>
		/// Starts the calibration for both earsides.
		/// </summary>
		void Start(Earside earside = Earside.Both);

		/// <summary>
		/// Starts the calibration for both earsides.
		/// </summary>
		bool Start(out Exception exception, Earside earside = Earside.Both  );

		/// <summary>
		/// Stops the currently running calibration.
		/// </summary>
		void Stop();

		/// <summary>
		/// Gets the active earside.
		/// </summary>
		Earside Earside { get; }

		/// <summary>
		/// Gets the state of the calibration.
		/// </summary>
		TubeCalibratorState State { get; }

		/// <summary>
		/// Gets the earside for which the calibration is invalid.
		/// </summary>
		Earside InvalidCalibration { get; }

		/// <summary>
		/// Gets this instances calibration's for the left earside.
		/// </summary>
		IProbeResponseCalibration LeftCalibration { get; }

		/// <summary>
		/// Gets this instances calibration's for the right earside.
		/// </summary>
		IProbeResponseCalibration RightCalibration { get; }

		/// <summary>
		/// Gets this instances calibration's for the left probe.
		/// </summary>
		GainPoint[] LeftProbePoints { get; }

		/// <summary>
		/// Gets this instances calibration's for the right probe.
		/// </summary>
		GainPoint[] RightProbePoints { get; }

		/// <summary>
		/// Clears only the given earside; Both clears the two calibrations.
		/// </summary>
		void Clear(Earside earside);

		/// <summary>
		/// number of 1/n octave bands in one octave
		/// </summary>
		int OctaveBands { get; set; }

		/// <summary>
		/// MinFrequency and MaxFrequency bound the bands calibrated together with OctaveBands; for
		/// example 3 bands per octave give third-octave points.
		/// </summary>
		int MinFrequency { get; set; }

		int MaxFrequency { get; set; }

		/// <summary>
		/// Target and Tolerance play the same roles as in ILevelRegulator, applied during
		/// calibration.
		/// </summary>
		double TargetLevel { get; set; }

		double Tolerance { get; set; }
	}
}
