using System.ComponentModel;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Playlists;
using System;
using System.Windows.Threading;

namespace Common.Interfaces.Core.RemHit
{
	/// <summary>
	/// Reference and probe RMS come together, so one call holds both values for the same moment.
	/// </summary>
	public delegate void NewRmsDelegate(Earside earside, double referenceRms, double probeRms);

	/// <summary>
	/// Fired for the reference microphone only, separate from the paired probe value.
	/// </summary>
	public delegate void NewReferenceRmsDelegate(Earside earside, double rms);

	/// <summary>
	/// Shared signature for the processed, peak, immediate, stable and result events.
	/// </summary>
	public delegate void NewDataPointsDelegate(Earside earside, ProbePoint[] points);

	/// <summary>
	/// Raw sample stream, kept apart from the processed RMS and FFT points.
	/// </summary>
	public delegate void SampleStreamDataDelegate(Earside earside, SampleStreamPoint[] points);

	/// <summary>
	/// Streamed RMS points, delivered per earside like the other delegates.
	/// </summary>
	public delegate void RmsStreamDataDelegate(Earside earside, StreamRmsPoint[] points);

	/// <summary>
	/// REMHIT core application
	/// </summary>
	public interface IRemHitCore : INotifyPropertyChanged
	{
		#region Hardware

		/// <summary>
		/// get or set the hardware provider for the core
		/// </summary>
		/// <exception cref="">IHardware</exception>
		IHardware Hardware { get; set; }

		/// <summary>
		/// get the core number of the box
		/// </summary>
		/// <exception cref="int">int</exception>
		int CoreNumber { get; }

		/// <summary>
		/// get the number of probe 
		/// 1 => old probe with one tube per probe
		/// 2 => new probe with two tubes per probe
		/// </summary>
		/// <exception cref="int">1 or 2</exception>
		int ProbeNumber { get; }

		#endregion

		#region Control



		/// <summary>
		/// activates the rem hit core
		/// should be invoked before other functions are called
		/// </summary>
		void Activate();

		/// <summary>
		/// deactivate rem hit core
		/// should be invoked after core is not used any more
		/// </summary>
		void Deactivate();

		/// <summary>
		/// check if core is activated
		/// </summary>
		/// <exception cref="bool">true or false</exception>
		bool IsActive { get; }

		#endregion

		#region Configuration

		/// <summary>
		/// get or set the active earside for measuring and signal output
		/// </summary>
		/// <exception cref="Earside">Earside</exception>
		Earside ActiveEarside { get; set; }

		/// <summary>
		/// get the earside of the pin level that is measured actually or measured at last
		/// </summary>
		/// <exception cref="Earside">Earside</exception>
		Earside ActiveRunningEarside { get; }

		/// <summary>
		/// get the earside of the reference microphone
		/// depends on the connected plub usually the opposite earside of the probe signal but can also be none
		/// </summary>
		/// <exception cref="Earside">Earside</exception>
		Earside ReferenceEarside { get; }

		/// <summary>
		/// Get or set the octave bands (3 for third octave band or 1 for octave band)
		/// </summary>
		/// <exception cref="int?">
		/// null if property is not used
		/// int value
		/// </exception>
		int? OctaveBands { get; set; }

		/// <summary>
		/// Get or set the frequency range of the measurement
		/// example: 8Khz for a frequency range of 125Hz-8kHz
		/// </summary>
		/// <exception cref="int?">
		/// null if property is not used
		/// ind value
		/// </exception>
		int? MaxFrequency { get; set; }

		/// <summary>
		/// Get or set the time averaging mode of multiple measurements
		/// </summary>
		/// <exception cref="AveragingMode?">
		/// null if property is not used
		/// AveragingMode value
		/// </exception>
		/// Constant = value from RmsAveragingTime
		/// Slow = value is not used
		/// Fast = value is not used
		/// Immediate = immediate value * AveragingTimeFactor
		AveragingMode? AveragingMode { get; set; }

		/// <summary>
		/// Get or set the averaging time factor
		/// </summary>
		/// <exception cref="double?">
		/// null if property is not used
		/// double value
		/// </exception>
		/// <see cref="AveragingMode"/> for usage
		double? AveragingTimeFactor { get; set; }

		/// <summary>
		/// get or set the average time including all averaging modes
		/// </summary>
		/// <exception cref="double?">
		/// null if property is not used
		/// double value
		/// </exception>
		double? AveragingTime { get; set; }

		/// <summary>
		/// Get or set the averaging time of the immedate value
		/// </summary>
		/// <exception cref="double?">
		/// null if property is not used
		/// double value
		/// </exception>
		double? ImmediateAveragingTime { get; set; }

		/// <summary>
		/// Get or set the RMS averaging time
		/// </summary>
		/// <exception cref="double?">
		/// null if property is not used
		/// double value
		/// </exception>
		double? RmsAveragingTime { get; set; }

		/// <summary>
		/// Get or set the Rms weighting 
		/// </summary>
		/// <exception cref="WeightingType?">
		/// null if property is not used
		/// WeightingType value
		/// </exception>
		WeightingType? RmsWeightingType { get; set; }

		/// <summary>
		/// Get or set the rate of measurement data processing per second
		/// </summary>
		/// <exception cref="int">
		/// int value
		/// </exception>
		int SamplesPerSecond { get; set; }

		/// <summary>
		/// get or set the measurement time for the complete measurement
		/// </summary>
		/// <exception cref="">
		/// double value
		/// </exception>
		double? MeasurementTime { get; set; }

		#endregion

		#region Level regulation

		/// <summary>
		/// get level regulation interface
		/// </summary>
		/// <exception cref="ILevelRegulator">
		/// ILevelRegulator object
		/// </exception>
		ILevelRegulator LevelRegulator { get; }

		/// <summary>
		/// Get or set level value
		/// </summary>
		/// <exception cref="double">
		/// double value
		/// </exception>
		double Level { get; set; }

		#endregion

		#region Signal

		/// <summary>
		/// get test signal options
		/// </summary>
		/// <exception cref="ITestSignal">
		/// ITestSignal object
		/// </exception>
		ITestSignal TestSignal { get; }

		/// <summary>
		/// get or set a possible vocal effort for the measurement
		/// </summary>
		/// <exception cref="VocalEffortType?">
		/// null if property is not used
		/// VocalEffortType value
		/// </exception>
		VocalEffortType? VocalEffort { get; set; }

		/// <summary>
		/// Nullable like the other settings here: null means the option is not used.
		/// </summary>
		bool? BypassSignalCalibration { get; set; }

		#endregion

		#region Open + Fit

		/// <summary>
		/// get the open fit control
		/// </summary>
		IOpenFitControl OpenFitControl { get; }

		#endregion

		#region Measurements

		/// <summary>
		/// get FFT measurements
		/// </summary>
		/// <exception cref="IMeasurement">
		/// IMeasurement interface
		/// </exception>
		IMeasurement[] Measurement { get; }

		/// <summary>
		/// get RMS measurements
		/// </summary>
		/// <exception cref="IRmsMeasurement">
		/// IRmsMeasurement interface
		/// </exception>
		IRmsMeasurement[] RmsMeasurement { get; }

		#endregion

		/// <summary>
		/// Determines whether this instance is ready for the specified earside.
		/// </summary>
		/// <param name="earside">The earside.</param>
		/// <param name="strict">Operating state: If <code>true</code> then <code>IoState != Inactive</code> must be true.</param>
		/// <param name="isCalibrated">Calibration state.</param>
		/// <returns>
		///   <c>true</c> if this instance is ready for the specified earside; otherwise, <c>false</c>.
		/// </returns>
		bool IsReady(Earside earside, bool strict = false, bool isCalibrated = false);

		/// <summary>
		/// Checked before Start; false means a start would not succeed in the current state.
		/// </summary>
		bool CanStart { get; }

		/// <summary>
		/// start measurement for 'ActiveEarside'
		/// </summary>
		void Start(bool autoStop = true, Earside earside = Earside.Both);

		/// <summary>
		/// start measurement for the specified earside
		/// </summary>
		bool Start(out Exception exception, bool autoStop, Earside earside = Earside.Both);

		/// <summary>
		/// stop measurement for 'ActiveEarside' or for the specified earside
		/// </summary>
		void Stop(Earside earside = Earside.Both);

		/// <summary>
		/// check if measurement is running
		/// </summary>
		/// <exception cref="bool">
		/// true or false
		/// </exception>
		bool IsRunning { get; }

		/// <exception cref="bool">true or false</exception>
		bool IsAutoStop { get; }

		/// <value>The last stop time.</value>
		/// <exception cref="DateTime">The last stop time.</exception>
		DateTime LastStopTime { get; }

		/// <summary>
		/// get the ready flat of measurement result
		/// </summary>
		/// <exception cref="bool">
		/// true or false
		/// </exception>
		bool IsResultReady { get; }

		/// <summary>
		/// get the values of measurement result
		/// </summary>
		/// <exception cref="ProbePoint[]">
		/// Probepoints which describe the rms values at all frequency points
		/// </exception>
		IResult GetResult(Earside earside);

		/// <summary>
		/// Null means the property is not used, following the other nullable settings.
		/// </summary>
		double? Tolerance { get; set; }

		/// <summary>
		/// get total samples count
		/// </summary>
		/// <returns></returns>
		int GetTotalSampleCount(Earside earside);

		/// <summary>
		/// Without fullReset only part of the state is reset; true resets everything.
		/// </summary>
		void Reset(bool fullReset = false);

		/// <summary>
		/// Progress of the running test, read while IsRunning is true.
		/// </summary>
		double TestProgress { get; }

		/// <summary>
		/// Null means unused; true bypasses LevelRegulator during the measurement.
		/// </summary>
		bool? IsLevelRegulatorDisabled { get; set; }

		/// <summary>
		/// Probe and reference offsets are set and read for each earside independently.
		/// </summary>
		double GetProbeCalOffset(Earside earside);

		void SetProbeCalOffset(Earside earside, double offset);

		double GetReferenceCalOffset(Earside earside);

		void SetReferenceCalOffset(Earside earside, double offset);

		/// <summary>
		/// Each earside holds its own probe response calibration object.
		/// </summary>
		IProbeResponseCalibration GetProbeResponseCalibration(Earside earside);

		void SetProbeResponseCalibration(Earside earside, IProbeResponseCalibration calibration);

		/// <summary>
		/// RECD points are stored per earside as gain points over frequency.
		/// </summary>
		GainPoint[] GetRecd(Earside earside);

		void SetRecd(Earside earside, GainPoint[] recdPoins);

		/// <summary>
		/// Holds the latest reference RMS values; ReferenceLevel gives a single level.
		/// </summary>
		double[] ReferenceRms { get; }

		double ReferenceLevel { get; }

		#region Result and/or Tube RMS values per frequency

		/// <summary>
		/// new data available
		/// </summary>
		event NewDataPointsDelegate OnProcessData;

		/// <summary>
		/// new peak value is available
		/// </summary>
		event NewDataPointsDelegate OnPeakData;

		/// <summary>
		/// new immediate value is available
		/// </summary>
		event NewDataPointsDelegate OnImmediateData;

		/// <summary>
		/// new stable value is available
		/// </summary>
		event NewDataPointsDelegate OnStableData;

		/// <summary>
		/// new result value is available
		/// </summary>
		event NewDataPointsDelegate OnResultData;

		/// <summary>
		/// new reference microphone RMS value is available
		/// </summary>
		event NewReferenceRmsDelegate OnReferenceRms;

		/// <summary>
		/// new RMS value is available
		/// </summary>
		event NewRmsDelegate OnRms;

		/// <summary>
		/// new sample stream data is available
		/// </summary>
		event SampleStreamDataDelegate OnSampleStreamData;

		/// <exception cref="">enable/disable processing of RMS measurement</exception>
		bool? ProcessRms { get; set; }

		/// <summary>
		/// enable/disable processing of immediate data
		/// </summary>
		bool? ProcessImmediateData { get; set; }

		/// <summary>
		/// enable disable processing of stable data
		/// </summary>
		bool? ProcessStableData { get; set; }

		#endregion

		#region Gain + Limit

		/// <summary>
		/// Probe and reference each have their own gain control mode; null means not used.
		/// </summary>
		GainControlMode? ProbeGainControlMode { get; set; }

		GainHintType? ProbeGainHint { get; set; }

		GainControlMode? ReferenceGainControlMode { get; set; }

		/// <summary>
		/// Source of the playlists for music and speech signals.
		/// </summary>
		IPlaylistManager PlaylistManager { get; }

		/// <summary>
		/// Per earside limit points; exceeding them sets IsProbeLevelLimitExceeded.
		/// </summary>
		void SetProbeLevelLimits(Earside earside, ProbePoint[] points);

		bool IsProbeLevelLimitExceeded { get; }

		#endregion

		#region Moved from Constants

		/// <summary>
		/// Null means unused, as with the other nullable flags.
		/// </summary>
		bool? UseInlineSpeakerCalibration { get; set; }

		/// <summary>
		/// Clears run state only, unlike Reset, which also covers measurement data.
		/// </summary>
		void ResetState();

		/// <summary>
		/// Events raised for the UI are marshalled through this dispatcher; it is settable so a
		/// host can supply its own.
		/// </summary>
		Dispatcher Dispatcher { get; set; }

		#endregion

		/// <summary>
		/// Input latency; TotalLatency combines the whole signal path.
		/// </summary>
		double InputLatency { get; }

		double TotalLatency { get; }

		/// <summary>
		/// FFT control of the core, apart from the per-earside measurements in Measurement.
		/// </summary>
		IFftControl FftControl { get; }

		/// <summary>
		/// Turns the probe indicator LEDs on or off.
		/// </summary>
		bool UseProbeLEDs { get; set; }

		/// <summary>
		/// Level calibration of the probes; response calibration lives in ProbeResponseCalibrator.
		/// </summary>
		IRemHitCalibration ProbeCalibration { get; }

		/// <summary>
		/// Calibrates the frequency response of the probe tubes.
		/// </summary>
		IProbeResponseCalibrator ProbeResponseCalibrator { get; }

		/// <summary>
		/// Result of one earside: points plus the levels in effect during the measurement.
		/// </summary>
		public interface IResult
		{
			ProbePoint[] Points { get; }

			double ReferenceLevel { get; }

			/// <summary>
			/// Null when no target level applied, for example without regulation.
			/// </summary>
			double? TargetLevel { get; }

			double SignalLevel { get; }

		}
	}
}
