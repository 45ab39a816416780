/*
 * Connects an RMS measurement to the base level regulator. Each RMS event passes either the
 * reference or the probe RMS to ProcessNewRms. A probe RMS above ProbeLimit first sets a warning
 * state, and regulation still goes on. Replacing the measurement moves the event subscription from
 * the old instance to the new one.
 */
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// Level regulator fed by an RMS measurement of the core: the reference microphone drives the
    /// regulation, or the probe when UseProbeReference is set.
    /// </summary>
    public class LevelRegulator : BaseLevelRegulator
    {
        private IRmsMeasurement m_rmsMeasurement;
        private IFftControl m_fftControl;

        public LevelRegulator(ITestSignal testSignal, IFftControl fftControl, IRmsMeasurement rmsMeasurement)
            : base(testSignal)
        {
            m_fftControl = fftControl;
            RmsMeasurement = rmsMeasurement;
        }

        public IRmsMeasurement RmsMeasurement
        {
            get => m_rmsMeasurement;
            set
            {
                // Same instance returns early, so the handler is never attached twice.
                if (ReferenceEquals(m_rmsMeasurement, value))
                    return;
                UnsubscribeEvents();
                m_rmsMeasurement = value;
                SubscribeEvents();
                OnPropertyChanged(nameof(RmsMeasurement));
            }
        }

        public IFftControl FftControl { get => m_fftControl; set => SetProperty(value, ref m_fftControl); }

        protected override void SubscribeEvents()
        {
            // Subscribes only while the base class's mode reports active, and only when a
            // measurement is set.
            if (m_rmsMeasurement != null && m_mode.IsActive())
                m_rmsMeasurement.NewRmsValuesAvailable += OnNewRmsValues;
        }

        protected override void UnsubscribeEvents()
        {
            // Always detaches; removing a handler that was never attached is harmless for .NET
            // events.
            if (m_rmsMeasurement != null)
                m_rmsMeasurement.NewRmsValuesAvailable -= OnNewRmsValues;
        }

        /// <summary>
        /// The averaging of the RMS starts anew at the new level.
        /// </summary>
        protected override void OnLevelChanged()
        {
            (m_rmsMeasurement as RmsMeasurement)?.Reset();
        }

        private void OnNewRmsValues(Earside earside, double referenceRms, double probeRms)
        {
            // The warning does not skip the block; the selected RMS is still processed on the next
            // line.
            if (ProbeLimit.HasValue && probeRms > ProbeLimit.Value)
                SetState(RegulationState.Warning, RegulationErrorState.ProbeLimitOverload);
            ProcessNewRms(UseProbeReference ? probeRms : referenceRms);
        }
    }
}
