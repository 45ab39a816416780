using System;
using System.ComponentModel;
using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Cores.Core.RemHit;
using Cores.Core.RemHit.SpeakerCalibrator;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// Measures a free-field speaker with the core: the test signal is played uncorrected through
    /// OutputType, and when the run is stable the reference microphone's level per band becomes the
    /// speaker's response. In Calibrator mode each band also gets the correction that brings it to
    /// the core's level; DoNotCalibrate only measures.
    /// </summary>
    public class SpeakerCalibrator : PropertyChangeHelper
    {
        private readonly IRemHitCore m_core;
        private bool m_isRunning;
        private Earside m_probeSide = Earside.Left;
        private ISpeakerCalibrationData m_result;

        public SpeakerCalibrator(IRemHitCore core, CalibratorMode mode)
        {
            m_core = core;
            Mode = mode;
        }

        public CalibratorMode Mode { get; set; }

        public OutputType OutputType { get; set; }

        /// <summary>The band range kept; 0 takes every band the core measures.</summary>
        public int MinFrequency { get; set; }

        public int MaxFrequency { get; set; }

        /// <summary>Seconds the core averages before the result is taken.</summary>
        public double MeasurementTime { get; set; }

        public bool IsRunning
        {
            get => m_isRunning;
            private set => SetProperty(value, ref m_isRunning);
        }

        /// <summary>The last measurement; null until one is done.</summary>
        public ISpeakerCalibrationData Result
        {
            get => m_result;
            private set => SetProperty(value, ref m_result);
        }

        public void Start(Earside probeSide)
        {
            if (m_isRunning)
                return;

            m_probeSide = probeSide;
            Result = null;
            m_core.TestSignal.OutputType = OutputType;
            // The speaker is measured as it is, without a calibration in use.
            m_core.TestSignal.SetSpeakerCalibration(null);
            m_core.MeasurementTime = MeasurementTime > 0 ? MeasurementTime : (double?)null;
            m_core.PropertyChanged += OnCorePropertyChanged;
            IsRunning = true;
            try
            {
                m_core.Start(true, probeSide);
            }
            catch (Exception)
            {
                Stop();
                throw;
            }
        }

        public void Stop()
        {
            if (!m_isRunning)
                return;

            m_core.PropertyChanged -= OnCorePropertyChanged;
            IsRunning = false;
            if (m_core.IsRunning)
                m_core.Stop();
            m_core.MeasurementTime = null;
        }

        private void OnCorePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(IRemHitCore.IsRunning) || m_core.IsRunning)
                return;

            var points = m_core.IsResultReady ? m_core.GetResult(m_probeSide)?.Points : null;
            Stop();
            if (points != null && points.Length > 0)
                Result = Calculate(points, m_core.Level);
        }

        /// <summary>
        /// The response is the reference level of each band in range; the correction of a band is
        /// the target level less that response (none in DoNotCalibrate mode).
        /// </summary>
        public ISpeakerCalibrationData Calculate(ProbePoint[] points, double targetLevel)
        {
            var inRange = points.Where(p => (MinFrequency <= 0 || p.Frequency >= MinFrequency) &&
                                            (MaxFrequency <= 0 || p.Frequency <= MaxFrequency)).ToArray();
            return new SpeakerCalibrationData
            {
                ResultPoints = inRange.Select(p => new GainPoint(p.Frequency, p.Input)).ToArray(),
                CalibrationPoints = Mode == CalibratorMode.Calibrator
                    ? inRange.Select(p => new EqPoint(p.Frequency, targetLevel - p.Input)).ToArray()
                    : null
            };
        }
    }
}
