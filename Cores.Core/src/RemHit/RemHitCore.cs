/*
 * Runs a REM/HIT measurement on a device. Activate must come before Start: it fetches the device's
 * FFT control, wraps each of its channel measurements in a CalibratorMeasurement that forwards
 * blocks to OnNewData, and readies the test signal and level regulator. Blocks are moved to the
 * Dispatcher thread and shifted by per-side calibration offsets. They then feed two sets of RMS
 * measurements, one for reporting and one for the regulator, and are checked against probe limits.
 * Past the reached level and the settling samples, they are power-averaged into the side's result.
 * Per-side arrays use index 0 for left and 1 for right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Playlists;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// The measuring core shared by REM and HIT. The device's FFT control delivers a block of band
    /// levels (reference and probe microphone) per channel; each block is corrected by the probe
    /// response calibration, feeds the RMS measurements (level regulation and the RMS events) and,
    /// once the regulated level is reached and has settled, is averaged into the result of its
    /// side. The result is stable after MeasurementTime, or after <see cref="StableBlockCount"/>
    /// blocks without one; with auto stop the measurement then ends.
    /// </summary>
    public abstract class RemHitCore : PropertyChangeHelper, IRemHitCore
    {
        /// <summary>Blocks averaged before a result without MeasurementTime is stable.</summary>
        public const int StableBlockCount = 10;

        /// <summary>Level tolerance [dB] of the regulation when none is set.</summary>
        public const double BaseLevelTolerance = 1.0;

        protected int m_coreNumber;
        /// <summary>
        /// Derived cores may set this; 1 switches ReferenceEarside, IsReady and UpdateCalibration
        /// to single-channel handling.
        /// </summary>
        protected int m_probeNumber = 2;
        protected IHardware m_hardware;
        protected IFftControl m_fftControl;
        protected ITestSignal m_testSignal;
        protected ILevelRegulator m_levelRegulator;
        protected IProbeResponseCalibrator m_probeResponseCalibrator;
        /// <summary>
        /// Per-side RMS measurements whose values are reported through ReferenceRms, OnReferenceRms
        /// and OnRms.
        /// </summary>
        protected readonly RmsMeasurement[] m_rmsMeasurement = { new RmsMeasurement(), new RmsMeasurement() };
        /// <summary>
        /// Separate per-side instances fed the same blocks, handed to the level regulator; ForRms
        /// keeps their settings in step with the reporting ones.
        /// </summary>
        protected readonly RmsMeasurement[] m_rmsRegulatorMeasurement = { new RmsMeasurement(), new RmsMeasurement() };
        /// <summary>
        /// NaN until the first block after a start or reset.
        /// </summary>
        protected readonly double[] m_refRms = { double.NaN, double.NaN };
        protected readonly double[] m_probeRms = { double.NaN, double.NaN };

        /// <summary>
        /// One wrapper per FFT channel, rebuilt on every activation and emptied on deactivation.
        /// </summary>
        private readonly List<CalibratorMeasurement> m_calibratorMeasurement = new List<CalibratorMeasurement>();
        private readonly IProbeResponseCalibration[] m_probeResponseCalibration = new IProbeResponseCalibration[2];
        private readonly double[] m_probeCalOffset = new double[2];
        private readonly double[] m_referenceCalOffset = new double[2];
        private readonly GainPoint[][] m_recd = new GainPoint[2][];
        private readonly ProbePoint[][] m_probeLevelLimits = new ProbePoint[2][];
        /// <summary>
        /// Per-band running sums in linear power, not dB; null means no block has been averaged
        /// yet.
        /// </summary>
        private readonly ProbePoint[][] m_sum = new ProbePoint[2][];
        /// <summary>
        /// Blocks averaged into m_sum; compared with StableBlockCount.
        /// </summary>
        private readonly int[] m_count = new int[2];
        /// <summary>
        /// Blocks seen after the level was reached, settling blocks included; compared with
        /// SettlingSampleNumber.
        /// </summary>
        private readonly int[] m_sampleCount = new int[2];
        private readonly Result[] m_results = new Result[2];
        private MeasurementSettings m_measurementSettings;
        private IPlaylistManager m_playlistManager;
        private Earside m_activeEarside = Earside.Left;
        /// <summary>
        /// Undefined until the first Start; SetLevelRegulator uses it to pick the regulator's RMS
        /// side.
        /// </summary>
        private Earside m_activeRunningEarside = Earside.Undefined;
        private bool m_isActive;
        private bool m_isRunning;
        private bool m_isAutoStop;
        private bool m_isResultReady;
        private DateTime m_startTime;
        private DateTime m_lastStopTime;
        /// <summary>
        /// Starting target level, handed to the regulator in the constructor.
        /// </summary>
        private double m_level = 65;
        private double? m_tolerance;
        private int? m_octaveBands;
        private int? m_maxFrequency;
        private double? m_measurementTime;
        private double? m_rmsAveragingTime;
        /// <summary>
        /// Drives the RMS sampling interval, the FFT transform rate and the settling sample count.
        /// </summary>
        private int m_samplesPerSecond = 10;
        private bool m_isProbeLevelLimitExceeded;
        private bool m_useProbeLEDs = true;
        private bool? m_isLevelRegulatorDisabled;

        protected RemHitCore(int coreNumber, MeasurementSettings measurementSettings = null, IPlaylistManager playlistManager = null)
        {
            m_coreNumber = coreNumber;
            m_measurementSettings = measurementSettings;
            m_playlistManager = playlistManager;
            // The signal and the regulator exist from the start, so callers can set them up before
            // activation; activation hands them the device's measurements.
            m_testSignal = CreateTestSignal();
            // Lets the core re-raise SignalType and OutputType changes under its own property
            // names.
            m_testSignal.PropertyChanged += OnTestSignalPropertyChanged;
            // Created after the test signal because the regulator takes it; at this point
            // m_fftControl is still null and is set later by SetLevelRegulator.
            m_levelRegulator = CreateLevelRegulator();
            // A derived core may return no regulator; Level then lives only in m_level.
            if (m_levelRegulator != null)
                m_levelRegulator.TargetLevel = m_level;
        }

        public event NewDataPointsDelegate OnProcessData;
        public event NewDataPointsDelegate OnPeakData;
        public event NewDataPointsDelegate OnImmediateData;
        public event NewDataPointsDelegate OnStableData;
        public event NewDataPointsDelegate OnResultData;
        public event NewReferenceRmsDelegate OnReferenceRms;
        public event NewRmsDelegate OnRms;
        public event SampleStreamDataDelegate OnSampleStreamData;

        #region Hardware and settings

        public virtual IHardware Hardware
        {
            get => m_hardware;
            set
            {
                if (ReferenceEquals(m_hardware, value))
                    return;
                // The old device's FFT control and wrappers are released first; the core is
                // re-activated only if it was active and the new hardware is not null.
                var wasActive = m_isActive;
                if (wasActive)
                    Deactivate();
                m_hardware = value;
                // The signal follows the new hardware even while the core is inactive.
                m_testSignal.Hardware = SignalHardware;
                if (wasActive && value != null)
                    Activate();
                OnPropertyChanged(nameof(Hardware));
                OnPropertyChanged(nameof(CanStart));
            }
        }

        public MeasurementSettings MeasurementSettings { get => m_measurementSettings; set => SetProperty(value, ref m_measurementSettings); }

        public IPlaylistManager PlaylistManager { get => m_playlistManager; set => SetProperty(value, ref m_playlistManager); }

        /// <summary>
        /// The hardware the test signal plays on; the measuring hardware unless a core plays
        /// elsewhere.
        /// </summary>
        protected virtual IHardware SignalHardware => m_hardware;

        public int CoreNumber => m_coreNumber;

        public int ProbeNumber => m_probeNumber;

        public Dispatcher Dispatcher { get; set; }

        public IFftControl FftControl => m_fftControl;

        /// <summary>
        /// Looked up from the current device on every access; null without hardware, device or
        /// interface.
        /// </summary>
        public IRemHitCalibration ProbeCalibration => m_hardware?.Device?.GetInterface<IRemHitCalibration>();

        /// <summary>
        /// The microphones the core measures with.
        /// </summary>
        protected virtual MicrophoneSystem MicrophoneSystem => MicrophoneSystem.RemProbe;

        /// <summary>
        /// The calibration step put on the FFT blocks of each channel.
        /// </summary>
        public IList<CalibratorMeasurement> CalibratorMeasurement => m_calibratorMeasurement;

        #endregion

        #region Activation

        public virtual void Activate()
        {
            // Silently does nothing when already active or when no device is present.
            if (m_isActive || m_hardware?.Device == null)
                return;

            m_fftControl = m_hardware.Device.GetInterface<IFftControl>();
            // If the FFT control is missing or fails to activate, no further step runs and the
            // core stays inactive.
            if (m_fftControl == null || !m_fftControl.Activate())
            {
                m_fftControl = null;
                return;
            }
            // The device hands its measured data to the core's dispatcher, when it has one.
            m_fftControl.Dispatcher = Dispatcher;

            // Old wrappers are dropped before the new channel list is built.
            m_calibratorMeasurement.Clear();
            // A null channel list gives no wrappers, so no blocks will arrive.
            foreach (var measurement in m_fftControl.Measurement ?? new IMeasurement[0])
            {
                var calibrator = new CalibratorMeasurement(measurement);
                calibrator.NewDataAvailable += OnNewData;
                m_calibratorMeasurement.Add(calibrator);
            }
            // Pushes probe response calibrations set while inactive onto the new wrappers.
            UpdateCalibration();

            m_testSignal.Hardware = SignalHardware;
            m_testSignal.Activate();
            // Must follow the FFT lookup so the regulator receives the live FFT control.
            SetLevelRegulator();

            // Created once and kept across activations.
            m_probeResponseCalibrator ??= CreateProbeResponseCalibrator();

            // Runs after the FFT control exists, because ApplyFftSettings and the FFT part of
            // ApplySampling do nothing without it.
            ApplyMeasurementSettings();
            ActivateSpeakerCalibration();
            // Set last, so every early return above leaves IsActive false.
            m_isActive = true;
            OnPropertyChanged(nameof(IsActive));
            OnPropertyChanged(nameof(CanStart));
        }

        public virtual void Deactivate()
        {
            if (!m_isActive)
                return;
            // Stops a running measurement first, so FFT and signal are halted before teardown.
            if (m_isRunning)
                Stop();
            m_probeResponseCalibrator?.Deactivate();
            m_testSignal?.Deactivate();
            foreach (var calibrator in m_calibratorMeasurement)
            {
                calibrator.NewDataAvailable -= OnNewData;
                // Detaching the handler and source means the device's measurements no longer drive
                // these wrappers.
                calibrator.Source = null;
            }
            m_calibratorMeasurement.Clear();
            m_fftControl?.Deactivate();
            m_fftControl = null;
            m_isActive = false;
            OnPropertyChanged(nameof(IsActive));
            OnPropertyChanged(nameof(CanStart));
        }

        public bool IsActive => m_isActive;

        protected virtual ITestSignal CreateTestSignal()
        {
            return new TestSignal(this, m_hardware, m_playlistManager);
        }

        protected virtual ILevelRegulator CreateLevelRegulator()
        {
            // Starts with the left regulator RMS and no FFT control; SetLevelRegulator replaces
            // both on activation and on each start.
            return new LevelRegulator(m_testSignal, m_fftControl, m_rmsRegulatorMeasurement[0]) { Mode = LevelRegulatorMode.Regulate };
        }

        /// <summary>
        /// Hands the current measurements to a level regulator made before: the RMS of the side
        /// being measured (left when both are).
        /// </summary>
        protected virtual void SetLevelRegulator()
        {
            if (m_levelRegulator is LevelRegulator regulator)
            {
                // Example: Start with Right gives the regulator m_rmsRegulatorMeasurement[1];
                // Start with Both gives index 0.
                regulator.RmsMeasurement = m_rmsRegulatorMeasurement[m_activeRunningEarside.SingleOrDefault().Index()];
                regulator.FftControl = m_fftControl;
            }
        }

        protected virtual IProbeResponseCalibrator CreateProbeResponseCalibrator()
        {
            return null;
        }

        /// <summary>
        /// Puts a stored speaker calibration on the test signal on activation.
        /// </summary>
        protected virtual void ActivateSpeakerCalibration()
        {
        }

        protected bool SetSpeakerCalibration(ISpeakerCalibration calibration)
        {
            return m_testSignal?.SetSpeakerCalibration(calibration) ?? false;
        }

        #endregion

        #region Configuration

        public Earside ActiveEarside { get => m_activeEarside; set => SetProperty(value, ref m_activeEarside); }

        public Earside ActiveRunningEarside => m_activeRunningEarside;

        /// <summary>
        /// The reference microphone sits on the side opposite the measured probe; a single probe
        /// (coupler) measures with its own reference.
        /// </summary>
        public Earside ReferenceEarside => m_probeNumber == 1 ? m_activeEarside : m_activeEarside.Opposite();

        public int? OctaveBands
        {
            get => m_octaveBands;
            // With no FFT control yet the value only gets stored, and activation applies it.
            set => SetProperty(value, ref m_octaveBands, () => ApplyFftSettings());
        }

        public int? MaxFrequency
        {
            get => m_maxFrequency;
            set => SetProperty(value, ref m_maxFrequency, () => ApplyFftSettings());
        }

        public AveragingMode? AveragingMode { get; set; }

        public double? AveragingTimeFactor
        {
            get => m_rmsMeasurement[0].AveragingTimeFactor;
            // Writes to all four RMS measurements; the getter reads only the first.
            set => ForRms(m => m.AveragingTimeFactor = value);
        }

        public double? AveragingTime { get; set; }

        public double? ImmediateAveragingTime { get; set; }

        /// <summary>
        /// RMS averaging time [s]; null takes the measurement settings' time.
        /// </summary>
        public double? RmsAveragingTime
        {
            get => m_rmsAveragingTime;
            set
            {
                m_rmsAveragingTime = value;
                // Example: with null here and a settings time of 0.5, all four measurements
                // average over 0.5 s; with no settings either, they use 0.
                ForRms(m => m.AverageTime = value ?? m_measurementSettings?.RmsAveragingTime ?? 0);
            }
        }

        public WeightingType? RmsWeightingType
        {
            get => m_rmsMeasurement[0].WeightingType;
            // Null selects Z weighting.
            set => ForRms(m => m.WeightingType = value ?? WeightingType.Z);
        }

        /// <summary>
        /// FFT blocks per second.
        /// </summary>
        public int SamplesPerSecond
        {
            get => m_samplesPerSecond;
            // Example: 10 gives every RMS measurement a 0.1 s sampling interval and the FFT 10
            // transforms per second.
            set => SetProperty(value, ref m_samplesPerSecond, ApplySampling);
        }

        public double? MeasurementTime { get => m_measurementTime; set => SetProperty(value, ref m_measurementTime); }

        private void ForRms(Action<RmsMeasurement> action)
        {
            foreach (var m in m_rmsMeasurement.Concat(m_rmsRegulatorMeasurement))
                action(m);
        }

        private void ApplyMeasurementSettings()
        {
            // Re-assigning re-resolves a null time against the current measurement settings.
            RmsAveragingTime = m_rmsAveragingTime;
            ApplyFftSettings();
            ApplySampling();
        }

        private void ApplySampling()
        {
            ForRms(m => m.SamplingInterval = 1.0 / m_samplesPerSecond);
            if (m_fftControl != null)
                m_fftControl.TransformsPerSecond = m_samplesPerSecond;
        }

        private void ApplyFftSettings()
        {
            if (m_fftControl == null)
                return;
            // Values set on the core override the settings; when neither is set, the FFT control
            // is left as it is.
            var octaveBands = m_octaveBands ?? m_measurementSettings?.OctaveBands;
            var maxFrequency = m_maxFrequency ?? m_measurementSettings?.MaxFrequency;
            if (octaveBands.HasValue)
                m_fftControl.OctaveDivider = octaveBands.Value;
            if (maxFrequency.HasValue)
                m_fftControl.MaxFrequency = maxFrequency.Value;
        }

        #endregion

        #region Signal and level

        public ILevelRegulator LevelRegulator => m_levelRegulator;

        public ITestSignal TestSignal => m_testSignal;

        /// <summary>
        /// The level to regulate to: one value with the regulator's TargetLevel, whichever of the
        /// two a caller sets.
        /// </summary>
        public virtual double Level
        {
            // Prefers the regulator's target, so a TargetLevel set directly on the regulator is
            // what Level reports; m_level only serves without a regulator.
            get => m_levelRegulator?.TargetLevel ?? m_level;
            set
            {
                // Compares against the getter above, so equal values raise no change event.
                if (Level == value)
                    return;
                m_level = value;
                if (m_levelRegulator != null)
                    m_levelRegulator.TargetLevel = value;
                OnPropertyChanged(nameof(Level));
            }
        }

        public SignalType SignalType
        {
            get => m_testSignal?.SignalType ?? SignalType.Undefined;
            set
            {
                if (m_testSignal != null)
                    m_testSignal.SignalType = value;
            }
        }

        public OutputType OutputType
        {
            get => m_testSignal?.OutputType ?? OutputType.Undefined;
            set
            {
                if (m_testSignal != null)
                    m_testSignal.OutputType = value;
            }
        }

        protected virtual void OnSignalTypeChanged(SignalType signalType)
        {
        }

        private void OnTestSignalPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Re-raises the signal's changes under the core's property names so bindings on the
            // core update.
            if (e.PropertyName == nameof(ITestSignal.SignalType))
            {
                OnSignalTypeChanged(m_testSignal.SignalType);
                OnPropertyChanged(nameof(SignalType));
            }
            else if (e.PropertyName == nameof(ITestSignal.OutputType))
            {
                OnPropertyChanged(nameof(OutputType));
            }
        }

        public VocalEffortType? VocalEffort { get; set; }

        public bool? BypassSignalCalibration { get; set; }

        /// <summary>
        /// The test signal counts as calibrated when a stored level sweep exists for it.
        /// </summary>
        public bool IsTestSignalCalibrated => BypassSignalCalibration != true && (m_hardware?.Device?.GetInterface<IHitCalibration>()?.LevelSweepCalibration?.Length ?? 0) > 0;

        public double? Tolerance
        {
            get => m_tolerance;
            set => SetProperty(value, ref m_tolerance, () =>
            {
                // Null hands the regulator DefaultLevelTolerance, 1 dB unless a derived core
                // overrides it.
                if (m_levelRegulator != null)
                    m_levelRegulator.Tolerance = value ?? DefaultLevelTolerance;
            });
        }

        protected virtual double DefaultLevelTolerance => BaseLevelTolerance;

        /// <summary>
        /// Read when a measurement starts or is reset in full; disabling it while the level is being
        /// regulated switches the regulator to measuring at once.
        /// </summary>
        public bool? IsLevelRegulatorDisabled
        {
            get => m_isLevelRegulatorDisabled;
            set
            {
                m_isLevelRegulatorDisabled = value;
                // Only switches from regulating to measuring; setting false during a run does not
                // resume regulation until the next Start or Reset(true).
                if (m_isRunning && value == true && m_levelRegulator?.Mode == LevelRegulatorMode.Regulate)
                    m_levelRegulator.Mode = LevelRegulatorMode.Measure;
            }
        }

        /// <summary>
        /// StartRegulation and ProcessBlock work with it only when it is the concrete
        /// OpenFitControl.
        /// </summary>
        public IOpenFitControl OpenFitControl { get; protected set; } = new OpenFitControl();

        public bool? UseInlineSpeakerCalibration { get; set; }

        #endregion

        #region Measurement

        /// <summary>
        /// A new array each call, holding the current wrappers.
        /// </summary>
        public IMeasurement[] Measurement => m_calibratorMeasurement.ToArray<IMeasurement>();

        public IRmsMeasurement[] RmsMeasurement => m_rmsMeasurement;

        public bool IsReady(Earside earside, bool strict = false, bool isCalibrated = false)
        {
            if (!m_isActive || m_fftControl == null)
                return false;
            // Without strict or isCalibrated, an active core with an FFT control is ready.
            if (!strict && !isCalibrated)
                return true;
            // Strict needs a valid microphone calibration for the given side(s); without a
            // calibration interface this is false.
            if (strict && !(ProbeCalibration?.IsValid(earside) ?? false))
                return false;
            if (!isCalibrated)
                return true;
            // Example: one probe checks only index 0; Both with two probes checks 0 and 1; Right
            // checks only index 1.
            var sides = m_probeNumber == 1 ? new[] { 0 } : earside.IsDualSide() ? new[] { 0, 1 } : new[] { earside.SingleOrDefault().Index() };
            return sides.All(i => m_probeResponseCalibration[i]?.Points != null);
        }

        public bool CanStart => m_isActive && !m_isRunning;

        public bool Start(out Exception exception, bool autoStop, Earside earside = Earside.Both)
        {
            // Turns any exception of Start into a false result with the exception handed out.
            exception = null;
            try
            {
                Start(autoStop, earside);
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }

        /// <summary>
        /// Starts the measurement of the given side(s). With open fit calibrated (and no
        /// recalibration asked) the stored signal level is played and only measured; otherwise the
        /// level is regulated to Level.
        /// </summary>
        public virtual void Start(bool autoStop = true, Earside earside = Earside.Both)
        {
            // Throws before any state changes.
            if (!m_isActive)
                throw new InvalidOperationException("The core is not active.");
            // A running measurement is stopped first, so a second Start begins fresh.
            if (m_isRunning)
                Stop();

            m_isAutoStop = autoStop;
            m_activeRunningEarside = earside;
            IsResultReady = false;
            // Both sides are cleared even when only one will be measured.
            for (int i = 0; i < 2; i++)
                ResetSide(i);
            ForRms(m => m.Reset());

            // Regulation is set up before the FFT and the signal start, so the first block already
            // sees the right mode.
            StartRegulation();

            // Reference for MeasurementTime and TestProgress; Reset moves it.
            m_startTime = DateTime.Now;
            m_fftControl.Start(earside);
            m_testSignal.IsPlaying = true;
            m_isRunning = true;
            OnPropertyChanged(nameof(IsRunning));
            OnPropertyChanged(nameof(CanStart));
            OnPropertyChanged(nameof(ActiveRunningEarside));
        }

        public virtual void Stop(Earside earside = Earside.Both)
        {
            if (!m_isRunning)
                return;
            // Results and averages are kept, so GetResult still reads after a stop.
            m_fftControl?.Stop();
            if (m_testSignal != null)
                m_testSignal.IsPlaying = false;
            m_isRunning = false;
            m_lastStopTime = DateTime.Now;
            OnPropertyChanged(nameof(IsRunning));
            OnPropertyChanged(nameof(CanStart));
        }

        public bool IsRunning => m_isRunning;

        public bool IsAutoStop => m_isAutoStop;

        public DateTime LastStopTime => m_lastStopTime;

        public bool IsResultReady
        {
            get => m_isResultReady;
            protected set => SetProperty(value, ref m_isResultReady);
        }

        public IRemHitCore.IResult GetResult(Earside earside)
        {
            // Null before the first averaged block of that side or after Reset.
            return m_results[earside.SingleOrDefault().Index()];
        }

        /// <summary>
        /// Stores the result of a side and raises OnResultData.
        /// </summary>
        protected void CreateResult(Earside earside, ProbePoint[] points, double referenceRms)
        {
            var index = earside.SingleOrDefault().Index();
            // TargetLevel is recorded only while regulating; in measure mode (regulator disabled
            // or stored open fit level) it is null. SignalLevel is 0 without a test signal.
            m_results[index] = new Result(points, referenceRms, m_levelRegulator?.Mode == LevelRegulatorMode.Regulate ? Level : (double?)null, m_testSignal?.Level ?? 0);
            OnResultData?.Invoke(earside, points);
        }

        public int GetTotalSampleCount(Earside earside)
        {
            return m_sampleCount[earside.SingleOrDefault().Index()];
        }

        /// <summary>
        /// Clears the measured data. A running measurement goes on: its averaging starts anew, and
        /// with fullReset its level regulation too (the HIT tests reset this way after a new
        /// frequency or level).
        /// </summary>
        public void Reset(bool fullReset = false)
        {
            for (int i = 0; i < 2; i++)
            {
                ResetSide(i);
                // Results are cleared even when not running.
                m_results[i] = null;
            }
            IsResultReady = false;
            if (!m_isRunning)
                return;
            // MeasurementTime counts again from the reset, not from the start.
            m_startTime = DateTime.Now;
            ForRms(m => m.Reset());
            // A full reset re-runs the regulator and open fit setup as at Start.
            if (fullReset)
                StartRegulation();
        }

        private void StartRegulation()
        {
            if (m_levelRegulator != null)
            {
                var openFit = OpenFitControl as OpenFitControl;
                // The stored level is played only when open fit is active, calibrated and no
                // recalibration is asked.
                var useStoredLevel = openFit != null && openFit.IsActive && openFit.IsCalibrated && !openFit.Recalibrate;
                if (openFit != null)
                {
                    // Handed over on every start so OnLevelReached and SetLevel work with the
                    // current regulator and signal.
                    openFit.LevelRegulator = m_levelRegulator;
                    openFit.TestSignal = m_testSignal;
                }
                SetLevelRegulator();
                // Example: regulator not disabled and open fit active and calibrated gives
                // Measure; open fit with Recalibrate set gives Regulate, and the reached level is
                // stored.
                m_levelRegulator.Mode = IsLevelRegulatorDisabled == true || useStoredLevel ? LevelRegulatorMode.Measure : LevelRegulatorMode.Regulate;
                m_levelRegulator.Tolerance = m_tolerance ?? DefaultLevelTolerance;
                // The stored level is set after the reset, so it is the level that plays.
                m_levelRegulator.Reset();
                if (useStoredLevel)
                    openFit.SetLevel();
            }
        }

        /// <summary>
        /// Part of the measurement time passed (0..1); 0 without a measurement time.
        /// </summary>
        public virtual double TestProgress => m_isRunning && m_measurementTime > 0
            ? Math.Min(1.0, (DateTime.Now - m_startTime).TotalSeconds / m_measurementTime.Value)
            : IsResultReady ? 1.0 : 0.0;

        /// <summary>
        /// Blocks are averaged only once the regulated level is reached (or regulation is off).
        /// </summary>
        protected virtual bool IsLevelReached => IsLevelRegulatorDisabled == true || m_levelRegulator == null
            || m_levelRegulator.Mode != LevelRegulatorMode.Regulate || m_levelRegulator.IsLevelReached;

        /// <summary>
        /// Samples left out after the level is reached, for the signal path to settle.
        /// </summary>
        public virtual int SettlingSampleNumber => (int)Math.Ceiling(TotalLatency / 1000.0 * m_samplesPerSecond);

        /// <summary>
        /// Last word on a calibrated block before it is averaged; false drops it.
        /// </summary>
        protected virtual bool OnProcessCalibratedData(Earside earside, ref ProbePoint[] points)
        {
            // The base core keeps every block.
            return true;
        }

        /// <summary>
        /// Called with the RMS levels of each block; false stops the block from being averaged.
        /// </summary>
        protected virtual bool OnProcessRms(Earside earside, double refRms, double probeRms)
        {
            // The base core lets every block through.
            return true;
        }

        /// <summary>
        /// Puts the settings that tests change back to their start values.
        /// </summary>
        public virtual void ResetState()
        {
            // Fields are set directly, skipping change notifications; ApplyFftSettings at the end
            // then applies the measurement settings' FFT values.
            m_octaveBands = null;
            m_maxFrequency = null;
            m_tolerance = null;
            m_measurementTime = null;
            // Goes through the property so all RMS measurements fall back to the settings'
            // averaging time.
            RmsAveragingTime = null;
            ProbeGainControlMode = null;
            ReferenceGainControlMode = null;
            ProcessRms = null;
            ProcessImmediateData = null;
            ProcessStableData = null;
            ApplyFftSettings();
        }

        public bool? ProcessRms { get; set; }

        public bool? ProcessImmediateData { get; set; }

        /// <summary>
        /// Unlike the other two flags, null still raises OnStableData once when the result first
        /// becomes stable; only false suppresses it.
        /// </summary>
        public bool? ProcessStableData { get; set; }

        private void ResetSide(int index)
        {
            // A null sum makes Accumulate start a new average on the next block.
            m_sum[index] = null;
            m_count[index] = 0;
            m_sampleCount[index] = 0;
            m_refRms[index] = double.NaN;
            m_probeRms[index] = double.NaN;
        }

        private void OnNewData(Earside earside, ProbePoint[] points)
        {
            // Called off the dispatcher's thread, the block is queued with BeginInvoke, which
            // keeps arrival order; without a dispatcher it runs on the calling thread.
            if (Dispatcher != null && !Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => ProcessBlock(earside, points)));
                return;
            }
            ProcessBlock(earside, points);
        }

        /// <summary>
        /// One calibrated FFT block of a side.
        /// </summary>
        protected void ProcessBlock(Earside earside, ProbePoint[] points)
        {
            // Blocks that arrive or were queued after Stop are dropped.
            if (!m_isRunning || points == null)
                return;
            var index = earside.SingleOrDefault().Index();
            // Offsets go on before the RMS, so both the RMS values and the average see the
            // corrected levels.
            points = ApplyOffsets(index, points);

            m_rmsMeasurement[index].Process(earside, points);
            m_rmsRegulatorMeasurement[index].Process(earside, points);
            // Reported values come from the reporting measurement, not the regulator's.
            m_refRms[index] = m_rmsMeasurement[index].RefRms;
            m_probeRms[index] = m_rmsMeasurement[index].ProbeRms;
            OnReferenceRms?.Invoke(earside, m_refRms[index]);
            // Probe limits are checked on every block, even before the level is reached.
            CheckProbeLevelLimits(index, points);

            if (ProcessRms == true)
            {
                OnRms?.Invoke(earside, m_refRms[index], m_probeRms[index]);
                // Derived cores can drop a block here only while ProcessRms is true.
                if (!OnProcessRms(earside, m_refRms[index], m_probeRms[index]))
                    return;
            }

            if (ProcessImmediateData == true)
                OnImmediateData?.Invoke(earside, points);

            // Before the level is reached nothing is averaged and the sample count does not
            // advance.
            if (!IsLevelReached)
                return;
            (OpenFitControl as OpenFitControl)?.OnLevelReached();
            // Example: 150 ms total latency at 10 blocks per second gives ceil(1.5) = 2, so the
            // first two blocks after the level is reached are skipped and the third is averaged.
            if (++m_sampleCount[index] <= SettlingSampleNumber)
                return;

            if (!OnProcessCalibratedData(earside, ref points))
                return;

            OnProcessData?.Invoke(earside, points);
            var average = Accumulate(index, points);
            OnPeakData?.Invoke(earside, points);
            // The result is refreshed on every averaged block, so GetResult shows the running
            // average before it is stable.
            CreateResult(earside, average, m_refRms[index]);

            // Example: without MeasurementTime the 10th averaged block is stable; with 3 s, the
            // time counts from Start or Reset, including time spent before the level was reached.
            var stable = m_measurementTime.HasValue
                ? (DateTime.Now - m_startTime).TotalSeconds >= m_measurementTime.Value
                : m_count[index] >= StableBlockCount;
            if (!stable)
                return;
            // With ProcessStableData set, every block after the result became stable is stable data too.
            if (IsResultReady)
            {
                // With ProcessStableData true, every later block is stable data too; with null or
                // false, these later blocks raise nothing.
                if (ProcessStableData == true)
                    OnStableData?.Invoke(earside, average);
                return;
            }
            // First stable block: the result is marked ready, and the measurement stops here when
            // auto stop is on.
            IsResultReady = true;
            if (ProcessStableData != false)
                OnStableData?.Invoke(earside, average);
            if (m_isAutoStop)
                Stop();
        }

        /// <summary>
        /// Running power average of the bands of a side.
        /// </summary>
        private ProbePoint[] Accumulate(int index, ProbePoint[] points)
        {
            var sum = m_sum[index];
            // A change in band count starts a new average and resets the count.
            if (sum == null || sum.Length != points.Length)
            {
                sum = m_sum[index] = points.Select(p => new ProbePoint(p.Frequency)).ToArray();
                m_count[index] = 0;
            }
            var count = ++m_count[index];
            var result = new ProbePoint[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                // Converts dB to power before summing. Example: 60 and 70 dB give (1e6 + 1e7) / 2
                // = 5.5e6, i.e. 67.4 dB, not the 65 dB of a dB mean.
                sum[i].Input += Math.Pow(10, points[i].Input / 10);
                sum[i].Output += Math.Pow(10, points[i].Output / 10);
                result[i] = new ProbePoint(points[i].Frequency, 10 * Math.Log10(sum[i].Input / count), 10 * Math.Log10(sum[i].Output / count));
            }
            return result;
        }

        private ProbePoint[] ApplyOffsets(int index, ProbePoint[] points)
        {
            var probeOffset = m_probeCalOffset[index];
            var referenceOffset = m_referenceCalOffset[index];
            // With both offsets zero the same array is returned unchanged.
            if (probeOffset == 0 && referenceOffset == 0)
                return points;
            // Input carries the reference microphone and gets the reference offset; Output carries
            // the probe and gets the probe offset.
            return points.Select(p => new ProbePoint(p.Frequency, p.Input + referenceOffset, p.Output + probeOffset)).ToArray();
        }

        #endregion

        #region Calibration

        public double GetProbeCalOffset(Earside earside) => m_probeCalOffset[earside.SingleOrDefault().Index()];

        /// <summary>
        /// Applies to blocks processed from now on; the average built so far is not recomputed.
        /// </summary>
        public void SetProbeCalOffset(Earside earside, double offset) => m_probeCalOffset[earside.SingleOrDefault().Index()] = offset;

        public double GetReferenceCalOffset(Earside earside) => m_referenceCalOffset[earside.SingleOrDefault().Index()];

        public void SetReferenceCalOffset(Earside earside, double offset) => m_referenceCalOffset[earside.SingleOrDefault().Index()] = offset;

        public IProbeResponseCalibration GetProbeResponseCalibration(Earside earside) => m_probeResponseCalibration[earside.SingleOrDefault().Index()];

        public void SetProbeResponseCalibration(Earside earside, IProbeResponseCalibration calibration)
        {
            // Pushed to the wrappers at once; while inactive the wrapper list is empty, and the
            // next Activate applies it.
            m_probeResponseCalibration[earside.SingleOrDefault().Index()] = calibration;
            UpdateCalibration();
        }

        /// <summary>
        /// Channel i of the FFT control measures side i; a single probe measures on channel 0.
        /// </summary>
        private void UpdateCalibration()
        {
            // Example: with three channels, channel 0 takes the left calibration and channels 1
            // and 2 the right one; a null entry leaves that channel's blocks unchanged.
            for (int i = 0; i < m_calibratorMeasurement.Count; i++)
                m_calibratorMeasurement[i].Calibration = m_probeResponseCalibration[Math.Min(i, 1)]?.Points;
        }

        public GainPoint[] GetRecd(Earside earside) => m_recd[earside.SingleOrDefault().Index()];

        public void SetRecd(Earside earside, GainPoint[] recdPoins) => m_recd[earside.SingleOrDefault().Index()] = recdPoins;

        public IProbeResponseCalibrator ProbeResponseCalibrator => m_probeResponseCalibrator;

        public double[] ReferenceRms => m_refRms;

        /// <summary>
        /// NaN before the first block of the active side after a start or reset.
        /// </summary>
        public double ReferenceLevel => m_refRms[m_activeEarside.SingleOrDefault().Index()];

        public void SetProbeLevelLimits(Earside earside, ProbePoint[] points)
        {
            // Both stores the same array for both sides.
            if (earside.Includes(Earside.Left))
                m_probeLevelLimits[0] = points;
            if (earside.Includes(Earside.Right))
                m_probeLevelLimits[1] = points;
        }

        public bool IsProbeLevelLimitExceeded => m_isProbeLevelLimitExceeded;

        /// <summary>
        /// A probe band above the limit set for its frequency marks the limit as exceeded.
        /// </summary>
        private void CheckProbeLevelLimits(int index, ProbePoint[] points)
        {
            var limits = m_probeLevelLimits[index];
            // Bands match limits by exact frequency; a band without a limit entry never exceeds.
            // The flag is shared by both sides and follows the block checked last.
            var exceeded = limits != null && points.Any(p => limits.Any(l => l.Frequency == p.Frequency && p.Output > l.Output));
            // Notifies only when the flag flips.
            if (exceeded != m_isProbeLevelLimitExceeded)
            {
                m_isProbeLevelLimitExceeded = exceeded;
                OnPropertyChanged(nameof(IsProbeLevelLimitExceeded));
            }
        }

        public GainControlMode? ProbeGainControlMode
        {
            // Null without an FFT control.
            get => m_fftControl?.ProbeGainControlMode;
            set
            {
                if (m_fftControl != null && value.HasValue)
                    m_fftControl.ProbeGainControlMode = value.Value;
            }
        }

        public GainHintType? ProbeGainHint { get; set; }

        public GainControlMode? ReferenceGainControlMode
        {
            get => m_fftControl?.ReferenceGainControlMode;
            set
            {
                if (m_fftControl != null && value.HasValue)
                    m_fftControl.ReferenceGainControlMode = value.Value;
            }
        }

        /// <summary>
        /// In the same unit as TotalLatency; 0 without an FFT control.
        /// </summary>
        public double InputLatency => m_fftControl?.Latency ?? 0.0;

        /// <summary>
        /// Signal output plus measurement input [ms].
        /// </summary>
        public double TotalLatency => InputLatency + (m_testSignal?.Latency ?? 0.0);

        public bool UseProbeLEDs { get => m_useProbeLEDs; set => SetProperty(value, ref m_useProbeLEDs); }

        #endregion

        /// <summary>
        /// Snapshot of a side's average with the levels at the time it was made; CreateResult
        /// builds a new one for each averaged block.
        /// </summary>
        private class Result : IRemHitCore.IResult
        {
            public Result(ProbePoint[] points, double referenceLevel, double? targetLevel, double signalLevel)
            {
                Points = points;
                ReferenceLevel = referenceLevel;
                TargetLevel = targetLevel;
                SignalLevel = signalLevel;
            }

            public ProbePoint[] Points { get; }

            public double ReferenceLevel { get; }

            public double? TargetLevel { get; }

            public double SignalLevel { get; }
        }
    }
}
