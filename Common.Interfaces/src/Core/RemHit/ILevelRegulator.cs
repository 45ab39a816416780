using System;
using System.ComponentModel;

namespace Common.Interfaces.Core.RemHit
{
	/// <summary>
	/// Zero is the default of an unset field, so Undefined marks a mode that was never assigned.
	/// </summary>
	public enum LevelRegulatorMode
	{
		Undefined = 0,
		Inactive = 1,
		Regulate = 2,
		Measure = 3,
		Passive = 4,
		Idle = 5,
		RegulateBasedOnRmsAndCalibratedSignal = 6,
		MenuSwitch = 9,
		FixedGain = 10,
		FixedVoltage = 11,
		TargetAndSignalConstant = 12,
		Bypass = 15,
		Calibrated = 16,
		Auto = 17
	}

	/// <summary>
	/// Coarse state of a regulation run; RegulationProcessState gives the finer step within it.
	/// </summary>
	public enum RegulationState
	{
		Undefined = 0,
		Start = 1,
		Stop = 2,
		Regulating = 3,
		LevelReached = 4,
		Warning = 5,
		Error = 6,
		Ready = 7,
		OverProbeLimit = 8,
		Calibrating = 9,
		Running = 10
	}

	/// <summary>
	/// Only Undefined is numbered; the later members take consecutive values, so inserting one
	/// shifts every value after it.
	/// </summary>
	public enum RegulationProcessState
	{
		Undefined = 0,
		FindingNoiseFloor,
		FoundNoiseFloor,
		RegulationStarted,
		HoldLevelStarted,
		Stabilizing,
		WithinTolerance,
		TooLow,
		TooHigh,
		Reset
	}

	/// <summary>
	/// Members after Undefined are numbered implicitly, so their order fixes their stored values.
	/// </summary>
	public enum RegulationErrorState
	{
		Undefined = 0,
		TooMuchNoise,
		CannotReachLevel,
		/// <summary>
		/// signal level is not rising with a positive feedback of probe level
		/// </summary>
		NotIncreasing,
		/// <summary>
		/// signal level is to high or limited by probe limits
		/// </summary>
		ProbeLimitOverload,
		NoError = 5
	}

	/// <summary>
	/// level regulation control
	/// </summary>
	public interface ILevelRegulator : INotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// get or set level regulator mode
		/// </summary>
		LevelRegulatorMode Mode { get; set; }

		/// <summary>
		/// get or set target level [dBSPL]
		/// </summary>
		/// <exception cref="">
		/// double
		/// </exception>
		double TargetLevel { get; set; }

		/// <summary>
		/// get or set regulation level tolerance [dB]
		/// </summary>
		/// <exception cref="">
		/// double
		/// </exception>
		double Tolerance { get; set; }

		/// <summary>
		/// get or set auto stop after regulation within tolerance for a defined time
		/// </summary>
		/// <exception cref="">
		/// bool
		/// </exception>
		bool AutoStop { get; set; }

		/// <summary>
		/// get signal level in [dBSPL]
		/// </summary>
		double SignalLevel { get; set; }

		/// <summary>
		/// get state info
		/// </summary>
		/// <exception cref="">
		/// RegulationState
		/// </exception>
		RegulationState State { get; }

		/// <summary>
		/// get state info as text
		/// </summary>
		/// <exception cref="">
		/// text string
		/// </exception>
		string StateText { get; }

		/// <summary>
		/// get or set the process state info
		/// </summary>
		/// <exception cref="">
		/// RegulationProcessState
		/// </exception>
		/// For changing the process state outside the regulator a setter is implemented
		RegulationProcessState ProcessState { get; set; }

		/// <summary>
		/// get or set the error state info
		/// </summary>
		/// <exception cref="">
		/// RegulationErrorState
		/// </exception>
		/// For changing the error state outside the regulator a setter is implemented
		RegulationErrorState ErrorState { get; set; }

		/// <summary>
		/// get error state info as text
		/// </summary>
		/// <exception cref="">
		/// text string
		/// </exception>
		string ErrorText { get; }

		/// <param name="cycles"></param>
		void SkipCycle(int cycles = 1);

		/// <summary>
		/// Reset is separate from Mode, so clearing the regulator does not by itself switch it to
		/// Inactive or Idle.
		/// </summary>
		void Reset();

		/// <summary>
		/// get level reached info
		/// </summary>
		/// <value>true or false</value>
		bool IsLevelReached { get; }

		/// <summary>
		/// Kept apart from IsLevelReached, since a level can be within tolerance before it counts
		/// as reached.
		/// </summary>
		bool IsWithinTolerance { get; }

		/// <summary>
		/// get noise floor level value in [dBSPL]
		/// </summary>
		/// <value>double value</value>
		double? NoiseFloor { get; }

		/// <summary>
		/// get or set the probe level limit in [dBSPL]
		/// </summary>
		/// <value>double value</value>
		double? ProbeLimit { get; set; }

		/// <summary>
		/// get or set the info if the regulator should use the prove reference microphone as signal input
		/// </summary>
		/// <value>true or false</value>
		bool UseProbeReference { get; set; }

		/// <summary>
		/// get or set the average time of the rms response
		/// </summary>
		/// <value>double value</value>
		double? AveragingTime { get; set; }

		/// <summary>
		/// Raised with each new RMS value in dBSPL, the same unit as SignalLevel and TargetLevel.
		/// </summary>
		event Action<double> NewRms;

		/// <summary>
		/// Separate from UseProbeReference: this flag asks for detection, the other picks the
		/// input.
		/// </summary>
		bool DetectReferenceMicrophone { get; set; }
	}

}
