/*
 * Pairs one shared probe state monitor with two per-ear view models, index 0 exposed as left and 1
 * as right, each built with EarsideExtensions.ToEarside of its index. Setting IsActive pushes the
 * flag to the shared monitor, then to both children. Reading it reports whether either child is
 * active.
 */
using Common.Interfaces.Hardware;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.Interfaces.Enums;

namespace Modules.RemModule.ViewModels.RemCommon
{
    public class ProbeStateMonitorViewModels : PropertyChangeHelper
    {
        private readonly IRemProbeStateMonitor m_probeStateMonitor;

        private bool m_isActive;
        private readonly ProbeStateMonitorViewModel[] m_probeStateMonitorViewModel =
          new ProbeStateMonitorViewModel[2];

        public ProbeStateMonitorViewModels(IRemProbeStateMonitor probeStateMonitor)
        {
            m_probeStateMonitor = probeStateMonitor;
            for (int i = 0; i < 2; i++)
            {
                m_probeStateMonitorViewModel[i] = new ProbeStateMonitorViewModel(EarsideExtensions.ToEarside(i),
                                                                                 probeStateMonitor);
            }
        }

        public ProbeStateMonitorViewModel LeftProbeStateMonitor
        {
            get { return m_probeStateMonitorViewModel[0]; }
        }

        public ProbeStateMonitorViewModel RightProbeStateMonitor
        {
            get { return m_probeStateMonitorViewModel[1]; }
        }

        public bool IsActive
        {
            get { return LeftProbeStateMonitor.IsActive || RightProbeStateMonitor.IsActive; }
            set
            {
                // Compares against the last value set here rather than the getter's child state,
                // so repeating that value returns early even if a child's IsActive has changed
                // since.
                if (m_isActive == value)
                {
                    return;
                }
                m_isActive = value;
                m_probeStateMonitor.IsActive = value;

                for (int i = 0; i < 2; i++)
                {
                    m_probeStateMonitorViewModel[i].IsActive = value;
                }
            }
        }
    }
}
