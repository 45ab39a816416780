/*
 * Runs a single-probe fit core on top of RemHitCore, adding a tone sweep, a battery pill, speaker
 * equalization and an output compressor. The constructor subscribes to three settings objects, so
 * later edits move the sweep's frequency limits and the simulator voltage. Start sets up the
 * sweep, the RMS start frequencies and the optional RMS stream hook, then hands over to the base
 * start. As data arrive, OnProcessRms starts the sweep once the level is reached, and
 * OnProcessCalibratedData feeds each batch into the sweep until it reports done and the core stops
 * itself. Activate must run before the battery pill exists.
 */
using System;

namespace Cores.Hit
{
    #region Namespace

    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Common.Config.TestSettings.Common;
    using Common.Config.TestSettings.Hit;
    using Common.Config.TestSettings.Hit.Common;
    using Common.Interfaces.Core.Common;
    using Common.Interfaces.Core.Hit;
    using Common.Interfaces.Core.RemHit;
    using Common.Interfaces.Enums;
    using Common.Interfaces.Hardware;
    using Common.Interfaces.Playlists;
    using Cores.Core.RemHit;
    using Seldavex.MvvmTools.Helpers.Implementations;

    #endregion

    /// <summary>
    /// Represents the HIT fit core, which extends the REM fit core.
    /// </summary>
    public class HitCore : RemHitCore, IHitCore, IDisposable
    {
        #region Constants and Fields

        /// <summary>
        /// Source of GeneralHitSettings, HearingAidSettings and the measurement settings handed to
        /// the base constructor.
        /// </summary>
        private readonly HitSettings m_hitSettings;

        /// <summary>
        /// Cached device calibration; the Hardware setter nulls it so the next HitCalibration read
        /// queries the new device.
        /// </summary>
        private IHitCalibration m_hitCalibration;

        /// <summary>
        /// Kept as the concrete type so SetLevelRegulator can rewire its inputs without building a
        /// new regulator.
        /// </summary>
        private LevelRegulator m_hitLevelRegulator;

        /// <summary>
        /// Stays null until the first Activate, then is reused by every later activation.
        /// </summary>
        private BatteryPillControl m_batteryPillControl;

        /// <summary>
        /// Created in the constructor, so every method uses it without a null check.
        /// </summary>
        private readonly SweepControl m_sweep;

        private HitTestSignal m_hitTestSignal;

        private SpeakerCalibration m_speakerCalibration;

        /// <summary>
        /// Caller override of the sweep start frequency; null means
        /// GeneralHitSettings.ToneSweepStartFrequency is used.
        /// </summary>
        private int? m_startSweepFrequency;

        #endregion Constants and Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="HitCore"/> class.
        /// </summary>
        /// <param name="hitSettings">The hit test settings.</param>
        /// <param name="playlistManager">The optional playlist manager.</param>
        public HitCore(HitSettings hitSettings, IPlaylistManager playlistManager = null)
            : base(1, hitSettings.MeasurementSettings, playlistManager)
        {
            m_probeNumber = 1;
            m_hitSettings = hitSettings;
            // These subscriptions let MaxFrequency, ToneSweepStartFrequency and Voltage edits take
            // effect without a restart.
            GeneralHitSettings.PropertyChanged += OnGeneralHitSettingsPropertyChanged;
            MeasurementSettings.PropertyChanged += OnMeasurementSettingsPropertyChanged;
            HearingAidSettings.PropertyChanged += OnHearingAidSettingsPropertyChanged;
            // The sweep starts with no calibration; one is attached when Hardware is assigned or a
            // sweep is started.
            m_sweep = new SweepControl(this, GeneralHitSettings.ToneSweepStartFrequency, MeasurementSettings.MaxFrequency, null);
            ProcessStableData = true;
            ProcessRms = true;
        }

        #region Overrides of RemHitCore
        protected override MicrophoneSystem MicrophoneSystem => MicrophoneSystem.SlmInput1;

        protected override ITestSignal CreateTestSignal()
        {
            // The concrete reference is kept so UpdateCompressor can switch the compressor.
            return m_hitTestSignal = new HitTestSignal(this)
            {
                OutputType = OutputType.SlmOut1,
                SignalType = SignalType.Tone,
                Level = 60,
            };
        }

        /// <summary>
        /// Casts the base SignalType value to HitSignalType, which is how Start detects ToneSweep.
        /// </summary>
        private HitSignalType HitSignalType => (HitSignalType)SignalType;

        /// <inheritdoc />
        public override IHardware Hardware
        {
            get => base.Hardware;
            set
            {
                // Assigning the same instance returns here and keeps both the cached and the sweep
                // calibration.
                if (ReferenceEquals(base.Hardware, value))
                {
                    return;
                }

                base.Hardware = value;
                // The sweep calibration is reloaded only when the hardware instance actually
                // changes. The cached HitCalibration is cleared so it is read from the new device.
                m_hitCalibration = null;
                // ToList gives the sweep its own list of points; if there is no device or no
                // calibration, the sweep's calibration becomes null.
                m_sweep.Calibration = HitCalibration?.ToneSweepCalibration?.ToList();
            }
        }

        internal SweepControl SweepControl => m_sweep;

        /// <inheritdoc />
        public IBatterySimulator BatterySimulator => m_batteryPillControl?.BatterySimulator;

        /// <summary>
        /// The battery pill powered by the device's battery simulator; null until the core is activated.
        /// </summary>
        internal IHitBatteryPill BatteryPill => m_batteryPillControl;

        public override void Activate()
        {
            base.Activate();
            // m_hardware.Device is dereferenced without a null check, so Hardware must be set
            // before Activate. Each activation re-points the pill at the current device's
            // simulator.
            m_batteryPillControl ??= new BatteryPillControl(null);
            m_batteryPillControl.BatterySimulator = m_hardware.Device.GetInterface<IBatterySimulator>();
            m_batteryPillControl.IsActive = true;
        }

        public override void Deactivate()
        {
            // Halts the FFT, the sweep and the base measurement before the pill and the base are
            // deactivated.
            Stop();
            // m_batteryPillControl is null until Activate has run.
            if (m_batteryPillControl != null)
            {
                m_batteryPillControl.IsActive = false;
            }
            base.Deactivate();
        }

        /// <inheritdoc />
        public IHitCalibration HitCalibration => m_hitCalibration ??= m_hardware?.Device.GetInterface<IHitCalibration>();

        /// <inheritdoc />
        public GeneralHitSettings GeneralHitSettings => m_hitSettings.GeneralHitSettings;

        /// <inheritdoc />
        public HearingAidSettings HearingAidSettings => m_hitSettings.HearingAidSettings;

        protected override ILevelRegulator CreateLevelRegulator()
        {
            // The mode is chosen once, at creation. A calibrated test signal regulates on RMS plus
            // the calibrated signal; otherwise plain regulation is used.
            return m_hitLevelRegulator = new LevelRegulator(TestSignal, m_fftControl, m_rmsRegulatorMeasurement[0])
            {
                Mode = IsTestSignalCalibrated ? LevelRegulatorMode.RegulateBasedOnRmsAndCalibratedSignal : LevelRegulatorMode.Regulate
            };
        }

        protected override void SetLevelRegulator()
        {
            // Re-points the existing regulator at the current first RMS regulator measurement and
            // FFT control.
            m_hitLevelRegulator.RmsMeasurement = m_rmsRegulatorMeasurement[0];
            m_hitLevelRegulator.FftControl = m_fftControl;
        }

        public override double Level
        {
            get => base.Level;
            set
            {
                // Ignore input if it's equal to the current value.
                if (Level == value)
                {
                    return;
                }

                base.Level = value;
                UpdateCompressor();
                // Reevaluated on each level change, because the default tolerance depends on the
                // level; an explicit Tolerance takes precedence.
                LevelRegulator.Tolerance = Tolerance ?? DefaultLevelTolerance;
            }
        }

        /// <summary>
        /// Worked values: a tone at any level gives 0.75. A PRN signal at 90 gives 3.0 and another
        /// non-tone signal at 90 gives 2.5. At 87 these are 2.5 and 1.5. At 85 or below, non-tone
        /// signals get the base default.
        /// </summary>
        protected override double DefaultLevelTolerance => m_testSignal.SignalType.IsTone() ? 0.75 : Level > 88 ? (m_testSignal.SignalType.IsPrn() ? 3.0 : 2.5) : Level > 85 ? (m_testSignal.SignalType.IsPrn() ? 2.5 : 1.5) : base.DefaultLevelTolerance;

        /// <summary>
        /// Start frequency of tone sweep.
        /// if not set, the value from settings is used instead.
        /// </summary>
        public int? StartSweepFrequency
        {
            get => m_startSweepFrequency;
            set
            {
                if (m_startSweepFrequency == value)
                {
                    return;
                }

                m_startSweepFrequency = value;
                // Clearing the override to null puts the settings start frequency back on the
                // sweep.
                m_sweep.MinFrequency = m_startSweepFrequency ?? GeneralHitSettings.ToneSweepStartFrequency;
            }
        }

        private void UpdateCompressor()
        {
            // Only MpoTestNoise on SlmOut1 above 80 turns the compressor on: level 80 leaves it
            // off and 80.5 turns it on. The setter acts only when the state flips.
            m_hitTestSignal.IsCompressorActive = (OutputType == OutputType.SlmOut1 && SignalType == SignalType.MpoTestNoise && Level > 80);
        }

        protected override void OnSignalTypeChanged(SignalType signalType)
        {
            if (signalType == SignalType.Tone)
            {
                // Tone measurements use 24 bands. Other types clear the bands and reapply the
                // stored speaker calibration, which Start clears for tone sweeps.
                OctaveBands = 24;
            }
            else
            {
                OctaveBands = null;
                SetSpeakerCalibration(m_speakerCalibration);
            }
        }

        /// <summary>
        /// Start the measuring.
        /// </summary>
        /// <param name="autoStop">if set to <c>true</c> stop measuring when data are stable.</param>
        /// <param name="earside">The earside when connected devices support this.</param>
        public override void Start(bool autoStop, Earside earside = Earside.Both)
        {
            // On core number 1 the earside argument is overridden with Both.
            if (m_coreNumber == 1)
            {
                earside = Earside.Both;
            }

            // The sweep skips its calibrating step only when open fit is active, already calibrated
            // and no recalibration is requested, or on SlmOut3 below.
            bool precalibrated = (OpenFitControl.IsActive && OpenFitControl.IsCalibrated && OpenFitControl.Recalibrate == false);
            if (HitSignalType == HitSignalType.ToneSweep)
            {
                // Only an autoStop tone sweep runs the sweep. autoStop is then passed to the base
                // as false, and the sweep ends the test through OnProcessCalibratedData.
                if (autoStop)
                {
                    autoStop = false;
                    m_sweep.MinFrequency = m_startSweepFrequency ?? GeneralHitSettings.ToneSweepStartFrequency;
                    m_sweep.MaxFrequency = MeasurementSettings.MaxFrequency;
                    if (TestSignal.OutputType == OutputType.SlmOut3)
                    {
                        precalibrated = true;
                        // The stored tone sweep calibration is not applied on SlmOut3, so the
                        // sweep runs uncalibrated and skips the calibrating step.
                        m_sweep.Calibration = null;
                    }
                    else
                    {
                        m_sweep.Calibration = HitCalibration?.ToneSweepCalibration?.ToList();
                    }
                    m_sweep.Start(precalibrated);
                }
                else
                {
                    // A manual tone sweep uses at least 24 bands: a setting of 12 gives 24 and a
                    // setting of 48 gives 48.
                    OctaveBands = Math.Max(24, MeasurementSettings.OctaveBands);
                }

                // The speaker equalization is dropped for any tone sweep; OnSignalTypeChanged
                // restores it when the type becomes non-tone.
                SetSpeakerCalibration(null);
            }
            UpdateCompressor();
            // This runs on every start, so it replaces the 125 Hz that StartSweepCalibration sets.
            m_rmsMeasurement[0].MinFrequency = GeneralHitSettings.RmsStartFrequency;
            m_rmsRegulatorMeasurement[0].MinFrequency = GeneralHitSettings.RmsStartFrequency;
            RmsWeightingType = GeneralHitSettings.RmsWeighting;

            // Detaching first prevents duplicate handlers across repeated starts. A listener added
            // to OnRmsStreamData after Start gets no data until the next Start.
            m_fftControl.RmsStreamMeasurement[0].NewRmsDataAvailable -= OnRmsStreamDataAvailable;
            if (OnRmsStreamData != null)
            {
                m_fftControl.RmsStreamMeasurement[0].NewRmsDataAvailable += OnRmsStreamDataAvailable;
            }

            base.Start(autoStop, earside);
        }

        /// <summary>
        /// Forces a tone on SlmOut1, disables open fit and puts every calibrator measurement into
        /// Generate mode before sweeping.
        /// </summary>
        public void StartSweepCalibration(int maxFrequency = 12500)
        {
            TestSignal.SignalType = SignalType.Tone;
            TestSignal.OutputType = OutputType.SlmOut1;
            OpenFitControl.IsActive = false;
            // A calibration sweep always spans 125 Hz up to maxFrequency and ignores the
            // configured start frequency; its tones are measured from there.
            m_sweep.MinFrequency = 125;
            m_sweep.MaxFrequency = maxFrequency;
            // Both RMS measurements also begin at the sweep's 125 Hz.
            m_rmsMeasurement[0].MinFrequency = m_rmsRegulatorMeasurement[0].MinFrequency = m_sweep.MinFrequency;
            foreach (var measurement in CalibratorMeasurement)
            {
                measurement.Mode = Cores.Core.RemHit.CalibratorMeasurement.CalibratorMode.Generate;
            }

            // Starting the sweep before base.Start means it is already started when the first data
            // batch arrives.
            m_sweep.StartCalibration();

            // Start measuring with autoStop = false, the sweep control stops the test.
            base.Start(false);
        }

        /// <inheritdoc />
        public override void Stop(Earside earside = Earside.Both)
        {
            // The null checks let Stop run before the FFT control exists, as Deactivate does. The
            // RMS stream handler is detached last.
            m_fftControl?.Stop();
            m_sweep.Stop();
            base.Stop(earside);
            if (m_fftControl?.RmsStreamMeasurement[0] != null)
            {
                m_fftControl.RmsStreamMeasurement[0].NewRmsDataAvailable -= OnRmsStreamDataAvailable;
            }
        }

        protected override IProbeResponseCalibrator CreateProbeResponseCalibrator()
        {
            // HitCalibration is null when no hardware is set, and that null is passed on to the
            // calibrator.
            return new HitCouplerResponseCalibrator(this, HitCalibration);
        }

        private void OnMeasurementSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // An OctaveBands change leaves the sweep untouched.
                case "OctaveBands":
                    break;
                case "MaxFrequency":
                    m_sweep.MaxFrequency = MeasurementSettings.MaxFrequency;
                    break;
            }
        }

        private void OnGeneralHitSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "ToneSweepStartFrequency":
                    // The settings value reaches the sweep only while no StartSweepFrequency
                    // override is set.
                    m_sweep.MinFrequency = m_startSweepFrequency ?? GeneralHitSettings.ToneSweepStartFrequency;
                    break;
            }
        }

        private void OnHearingAidSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "Voltage":
                    // Before Activate, BatterySimulator is null and the voltage edit goes nowhere.
                    BatterySimulator?.SetVoltage(HearingAidSettings.Voltage);
                    break;
            }
        }

        public IRemHitCore.IResult ResultData
        {
            // With a single probe, results and offsets are read and written on the left side.
            get => GetResult(Earside.Left);
        }

        /// <inheritdoc />
        public double RefCalOffset
        {
            get => GetReferenceCalOffset(Earside.Left);
            set => SetReferenceCalOffset(Earside.Left, value);
        }

        /// <inheritdoc />
        public double CouplerCalOffset
        {
            get => GetProbeCalOffset(Earside.Left);
            set => SetProbeCalOffset(Earside.Left, value);
        }
        #endregion

        #region Overrides of RemHitCore

        protected override void ActivateSpeakerCalibration()
        {
            // Without device equalization data, m_speakerCalibration keeps its previous value and
            // nothing is applied.
            if (HitCalibration?.SpeakerEqualization != null)
            {
                m_speakerCalibration = new SpeakerCalibration
                {
                    LeftCalibration = new SpeakerCalibrationData
                    {
                        CalibrationPoints = HitCalibration.SpeakerEqualization.EqualizationPoints,
                        InputGain = HitCalibration.SpeakerEqualization.InputGain,
                    }
                };
                SetSpeakerCalibration(m_speakerCalibration);
            }
        }

        /// <summary>
        /// While the sweep is started, progress comes from the sweep instead of the base.
        /// </summary>
        public override double TestProgress => m_sweep.IsStarted ? m_sweep.Progress : base.TestProgress;

        /// <summary>
        /// While sweeping, the level counts as reached, so the base level check never holds the
        /// sweep back.
        /// </summary>
        protected override bool IsLevelReached => m_sweep.IsSweeping || base.IsLevelReached;

        /// <inheritdoc />
        public override int SettlingSampleNumber
        {
            get
            {
                if ((TestSignal.SignalType == SignalType.Tone) && m_sweep.IsSweeping)
                {
                    // 1.5 seconds of samples; at 48000 samples per second this is 72000.
                    return (int)(1.5 * SamplesPerSecond);
                }

                return base.SettlingSampleNumber;
            }
        }

        internal delegate void TransformDataPointsDelegate(ref ProbePoint[] points);

        internal TransformDataPointsDelegate OnTransformPoints { get; set; }

        /// <summary>
        /// Runs the transform hook first, so the sweep sees the transformed points. Returns true
        /// outside a sweep and false while the sweep is started but not yet sweeping.
        /// </summary>
        protected override bool OnProcessCalibratedData(Earside earside, ref ProbePoint[] points)
        {
            OnTransformPoints?.Invoke(ref points);
            if (m_sweep.IsStarted)
            {
                if (m_sweep.IsSweeping)
                {
                    // When Process returns true, the batch is replaced by the sweep's collected
                    // points, a result is built with that ear's reference RMS and progress is
                    // signalled. When it returns false, the result is marked ready and the core
                    // stops.
                    if (m_sweep.Process(points))
                    {
                        points = m_sweep.Points;
                        CreateResult(earside, points, m_refRms[earside.Index()]);
                        OnPropertyChanged("TestProgress");
                    }
                    else
                    {
                        IsResultReady = true;
                        Stop();
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        public IList<GainPoint> SweepCalibration => m_sweep.Calibration;

        protected override bool OnProcessRms(Earside earside, double refRms, double probeRms)
        {
            // The sweep receives both RMS values once the level is reached.
            if (m_sweep.IsStarted && IsLevelReached)
            {
                m_sweep.StartSweep(refRms, probeRms);
            }

            return true;
        }

        /// <inheritdoc />
        public GainPoint[] Recd
        {
            get => GetRecd(Earside.Left);
            set => SetRecd(Earside.Left, value);
        }

        #endregion

        internal event RmsStreamDataDelegate OnRmsStreamData;

        private void OnRmsStreamDataAvailable(Earside earside, StreamRmsPoint[] points)
        {
            OnRmsStreamData?.Invoke(earside, points);
        }

        #region Overrides of RemHitCore

        /// <inheritdoc />
        public override void ResetState()
        {
            base.ResetState();
            // Puts the sweep output back to RMS, clears the override and restores the sweep range
            // and processing flags from settings, as the constructor does.
            m_sweep.OutputMode = SweepControl.OutputModes.Rms;
            StartSweepFrequency = null;
            m_sweep.MinFrequency = GeneralHitSettings.ToneSweepStartFrequency;
            m_sweep.MaxFrequency = MeasurementSettings.MaxFrequency;
            ProcessStableData = true;
            ProcessRms = true;
        }

        #endregion

        /// <inheritdoc />
        public void Dispose()
        {
            // Deactivate stops all measurement before the pill and the hardware are disposed.
            Deactivate();
            m_batteryPillControl?.Dispose();
            ((IDisposable)m_hardware)?.Dispose();
        }
    }
}
