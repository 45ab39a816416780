/*
 * Feeds VU meter RMS readings into the base level regulator. Callbacks are registered for the
 * reference and probe inputs, and each reading is offset by 110. A probe reading above ProbeLimit
 * raises an overload state. Only the input selected by UseProbeReference is regulated. Changing
 * the meter or either input type first unregisters and then registers again, so callbacks always
 * match the current settings.
 */
namespace Cores.Hit
{

    using Common.Interfaces.Enums;
    using Common.Interfaces.Core.Common;
    using Common.Interfaces.Core.RemHit;
    using Cores.Core.RemHit;
    using Common.Data.Helpers.Calc;

    internal class VuLevelRegulator : BaseLevelRegulator
    {
        #region Constructors
        /// <summary>
        /// With a null meter nothing is registered until VuMeter is assigned.
        /// </summary>
        public VuLevelRegulator(ITestSignal testSignal, IVuMeter vuMeter)
            : base(testSignal)
        {
            if (vuMeter != null)
                VuMeter = vuMeter;
        }
        #endregion
        #region Properties
        public InputType ReferenceInputType
        {
            get => m_refInputType;
            set
            {
                if (value == m_refInputType)
                    return;
                // Unregistering before the change removes callbacks tied to the old input.
                UnsubscribeEvents();
                m_refInputType = value;
                SubscribeEvents();
                OnPropertyChanged(nameof(ReferenceInputType));
            }
        }

        public InputType ProbeInputType
        {
            get => m_probeInputType;
            set
            {
                if (value == m_probeInputType)
                    return;
                UnsubscribeEvents();
                m_probeInputType = value;
                SubscribeEvents();
                OnPropertyChanged(nameof(ProbeInputType));
            }
        }

        public IVuMeter VuMeter
        {
            get => m_vuMeter;
            set
            {
                if (value == m_vuMeter)
                    return;

                UnsubscribeEvents();
                m_vuMeter = value;
                SubscribeEvents();
                OnPropertyChanged(nameof(VuMeter));
            }
        }
        #endregion
        #region Fields
        IVuMeter m_vuMeter;
        private InputType m_probeInputType;
        private InputType m_refInputType;
        #endregion

        #region Methods
        protected override void SubscribeEvents()
        {
            // Nothing is registered while the mode is Inactive or no meter is set.
            if (m_mode == LevelRegulatorMode.Inactive || m_vuMeter == null)
                return;

            m_vuMeter.IsActive = true;
            m_vuMeter.RegisterCallback(m_refInputType, OnNewRms);
            m_vuMeter.RegisterCallback(m_probeInputType, OnNewRms);
        }
        protected override void UnsubscribeEvents()
        {
            if (m_vuMeter != null)
            {
                m_vuMeter.UnRegisterCallbacks();
                m_vuMeter.IsActive = false;
            }
        }

        private void OnNewRms(InputType signal, double rms)
        {
            // The offset applies before both the limit check and regulation, so ProbeLimit is
            // compared on the shifted scale; -30 becomes 80.
            rms += 110;

            if (ProbeLimit != null && signal == m_probeInputType)
                if (rms > ProbeLimit)
                    SetState(RegulationState.OverProbeLimit, RegulationErrorState.ProbeLimitOverload);

            // && binds tighter than ||, so the reading is regulated when it comes from the
            // reference input without probe reference, or from the probe input with it.
            if (!UseProbeReference && signal == m_refInputType || UseProbeReference && signal == m_probeInputType)
                ProcessNewRms(rms);
        }
    }
    #endregion
}
