/*
 * Drives a probe response calibration on a core. Activate loads the stored calibrations through
 * the derived class and subscribes to the core's stable data, so Start only yields a result after
 * Activate. Start copies the measuring settings onto the core and starts it for one or both sides,
 * and each stable block becomes gain points for its side. Once every requested side has points,
 * the core is stopped and each side's calibration goes to Save, and State ends as Success or
 * Failure. Setting either calibration pushes it to the core and refreshes InvalidCalibration.
 */
using System;
using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// Measures the response of the probe tubes (or of the coupler): the core plays its test
    /// signal at TargetLevel, and the stable result, probe minus reference per band within
    /// MinFrequency..MaxFrequency, becomes the calibration of the side. Derived classes load and
    /// store the calibrations.
    /// </summary>
    public abstract class BaseProbeResponseCalibrator : PropertyChangeHelper, IProbeResponseCalibrator
    {
        protected readonly RemHitCore m_core;
        /// <summary>
        /// With 1, only the left side is measured and InvalidCalibration ignores the right side.
        /// </summary>
        protected readonly int m_probeCount;
        private bool m_isActive;
        private Earside m_earside = Earside.Undefined;
        private TubeCalibratorState m_state;
        private IProbeResponseCalibration m_leftCalibration;
        private IProbeResponseCalibration m_rightCalibration;
        private GainPoint[] m_leftProbePoints;
        private GainPoint[] m_rightProbePoints;
        private int m_octaveBands = 3;
        /// <summary>
        /// MinFrequency is not passed to the core; it only trims the result in ToCalibrationPoints,
        /// while MaxFrequency limits both.
        /// </summary>
        private int m_minFrequency = 125;
        private int m_maxFrequency = 8000;
        private double m_targetLevel = 70;
        private double m_tolerance = 1.0;

        protected BaseProbeResponseCalibrator(RemHitCore core, int probeCount)
        {
            m_core = core;
            m_probeCount = probeCount;
        }

        protected abstract void Load(Earside earside = Earside.Both);

        protected abstract bool Save(Earside earside, IProbeResponseCalibration calibration);

        public void Activate()
        {
            if (m_isActive)
                return;
            // Load goes through the calibration setters, which pass changes on to the core before
            // any new result can arrive.
            Load();
            m_core.OnStableData += OnStableData;
            m_isActive = true;
            OnPropertyChanged(nameof(IsActive));
        }

        public void Deactivate()
        {
            if (!m_isActive)
                return;
            // A calibration under way is cancelled before the handler is removed, so the
            // calibrator does not stay in Calibrating.
            Stop();
            m_core.OnStableData -= OnStableData;
            m_isActive = false;
            OnPropertyChanged(nameof(IsActive));
        }

        public bool IsActive => m_isActive;

        public void Start(Earside earside = Earside.Both)
        {
            if (!Start(out var exception, earside))
                throw exception;
        }

        public bool Start(out Exception exception, Earside earside = Earside.Both)
        {
            // A single probe (coupler) measures one side only.
            Earside = m_probeCount == 1 ? Earside.Left : earside;
            // Only the sides about to be measured are cleared; the other side's points stay.
            Clear(Earside);
            // The settings are copied onto the core at each start, so changes made during a run
            // apply from the next start.
            m_core.OctaveBands = m_octaveBands;
            m_core.MaxFrequency = m_maxFrequency;
            m_core.Level = m_targetLevel;
            m_core.Tolerance = m_tolerance;
            // State is Calibrating before the core starts, so the handler accepts results as soon
            // as they come; a failed start turns it to Failure and hands out the core's exception.
            State = TubeCalibratorState.Calibrating;
            if (!m_core.Start(out exception, true, Earside))
            {
                State = TubeCalibratorState.Failure;
                return false;
            }
            return true;
        }

        public void Stop()
        {
            // Has effect only while calibrating; after a finished run the core was already stopped
            // by OnStableData.
            if (State != TubeCalibratorState.Calibrating)
                return;
            m_core.Stop();
            State = TubeCalibratorState.Cancelled;
        }

        public Earside Earside { get => m_earside; private set => SetProperty(value, ref m_earside); }

        public TubeCalibratorState State { get => m_state; private set => SetProperty(value, ref m_state); }

        /// <summary>
        /// The sides whose stored calibration has no points.
        /// </summary>
        public Earside InvalidCalibration
        {
            get
            {
                var left = m_leftCalibration?.Points == null || m_leftCalibration.Points.Length == 0;
                // The right side counts only with more than one probe: with one probe and no left
                // points the result is Left, never Both.
                var right = m_probeCount > 1 && (m_rightCalibration?.Points == null || m_rightCalibration.Points.Length == 0);
                return left && right ? Earside.Both : left ? Earside.Left : right ? Earside.Right : Earside.Undefined;
            }
        }

        public IProbeResponseCalibration LeftCalibration
        {
            get => m_leftCalibration;
            protected set => SetProperty(value, ref m_leftCalibration, () => OnCalibrationChanged(Earside.Left, value));
        }

        public IProbeResponseCalibration RightCalibration
        {
            get => m_rightCalibration;
            protected set => SetProperty(value, ref m_rightCalibration, () => OnCalibrationChanged(Earside.Right, value));
        }

        public GainPoint[] LeftProbePoints { get => m_leftProbePoints; private set => SetProperty(value, ref m_leftProbePoints); }

        public GainPoint[] RightProbePoints { get => m_rightProbePoints; private set => SetProperty(value, ref m_rightProbePoints); }

        public void Clear(Earside earside)
        {
            if (earside.Includes(Earside.Left))
                LeftProbePoints = null;
            if (earside.Includes(Earside.Right))
                RightProbePoints = null;
        }

        public int OctaveBands { get => m_octaveBands; set => SetProperty(value, ref m_octaveBands); }

        public int MinFrequency { get => m_minFrequency; set => SetProperty(value, ref m_minFrequency); }

        public int MaxFrequency { get => m_maxFrequency; set => SetProperty(value, ref m_maxFrequency); }

        public double TargetLevel { get => m_targetLevel; set => SetProperty(value, ref m_targetLevel); }

        public double Tolerance { get => m_tolerance; set => SetProperty(value, ref m_tolerance); }

        /// <summary>
        /// The probe response of one side from a stable block: probe minus reference per band.
        /// </summary>
        public GainPoint[] ToCalibrationPoints(ProbePoint[] points)
        {
            // A null block gives null; both bounds are inclusive, so with the defaults the 125 Hz
            // and 8000 Hz bands are kept.
            return points?.Where(p => p.Frequency >= m_minFrequency && p.Frequency <= m_maxFrequency)
                .Select(p => new GainPoint(p.Frequency, p.Gain)).ToArray();
        }

        private void OnStableData(Earside earside, ProbePoint[] points)
        {
            // Blocks arriving outside a calibration, or for a side not requested, are dropped.
            if (State != TubeCalibratorState.Calibrating || !m_earside.Includes(earside))
                return;

            var gains = ToCalibrationPoints(points);
            // Any side value other than Right is stored as the left points.
            if (earside == Earside.Right)
                RightProbePoints = gains;
            else
                LeftProbePoints = gains;

            // Both sides of a dual run must be in before the run ends.
            if (m_earside.IsDualSide() && m_probeCount > 1 && (LeftProbePoints == null || RightProbePoints == null))
                return;

            // The core is stopped as soon as every requested side has points.
            m_core.Stop();
            var saved = true;
            // Each requested side with points is saved, stamped with the current time; one failed
            // Save makes the whole run a Failure.
            if (LeftProbePoints != null && m_earside.Includes(Earside.Left))
                saved &= Save(Earside.Left, new ProbeResponseCalibration(DateTime.Now, Earside.Left, LeftProbePoints));
            if (RightProbePoints != null && m_earside.Includes(Earside.Right))
                saved &= Save(Earside.Right, new ProbeResponseCalibration(DateTime.Now, Earside.Right, RightProbePoints));
            State = saved ? TubeCalibratorState.Success : TubeCalibratorState.Failure;
        }

        private void OnCalibrationChanged(Earside earside, IProbeResponseCalibration calibration)
        {
            // Every calibration set through LeftCalibration or RightCalibration, whether loaded or
            // saved, is applied to the core at once.
            m_core.SetProbeResponseCalibration(earside, calibration);
            OnPropertyChanged(nameof(InvalidCalibration));
        }
    }
}
