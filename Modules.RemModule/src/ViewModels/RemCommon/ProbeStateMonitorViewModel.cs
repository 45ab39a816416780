/*
 * Wraps the shared probe state monitor for one ear and turns its state-change events into property
 * change notices, but only while IsActive is true. Every state property reads the monitor again on
 * each get, so Update stores nothing and only re-raises the notices. Setting IsActive to false
 * detaches the handler, so inactive instances receive no events.
 */
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// The state of one ear's probe as the device's probe state monitor reports it: connected,
    /// ready, calibrated, serial and battery charge. While active it follows the monitor's state
    /// changes for its ear.
    /// </summary>
    public class ProbeStateMonitorViewModel : PropertyChangeHelper
    {
        private readonly Earside m_earside;
        private readonly IRemProbeStateMonitor m_probeStateMonitor;
        private bool m_isActive;

        public ProbeStateMonitorViewModel(Earside earside, IRemProbeStateMonitor probeStateMonitor)
        {
            m_earside = earside;
            m_probeStateMonitor = probeStateMonitor;
        }

        public Earside Earside => m_earside;

        public bool IsActive
        {
            get => m_isActive;
            set
            {
                // SetProperty returns false when the value is unchanged, so repeated sets neither
                // add the handler twice nor remove one that was never added.
                if (!SetProperty(value, ref m_isActive))
                    return;

                if (m_isActive)
                {
                    m_probeStateMonitor.StateChanged += OnStateChanged;
                    // Refreshes bindings at once, since the state may have changed while the
                    // instance was inactive.
                    Update();
                }
                else
                {
                    m_probeStateMonitor.StateChanged -= OnStateChanged;
                }
            }
        }

        public bool IsConnected => m_probeStateMonitor.IsConnected(m_earside);

        public bool IsReady => m_probeStateMonitor.IsReady(m_earside);

        public bool? IsCalibrated => m_probeStateMonitor.IsCalibrated(m_earside);

        /// <summary>
        /// When GetSerial gives null, the serial of the last probe connected on this ear is shown
        /// instead.
        /// </summary>
        public string Serial => m_probeStateMonitor.GetSerial(m_earside) ?? m_probeStateMonitor.GetLastConnectedSerial(m_earside);

        public int? BatteryCharge => m_probeStateMonitor.GetBatteryCharge(m_earside);

        private void OnStateChanged(IRemProbeStateMonitor.StateChange change, Earside earside, IRemProbeStateMonitor monitor)
        {
            // Events for other ears are ignored; Includes decides which reported sides match this
            // ear.
            if (earside.Includes(m_earside))
                Update();
        }

        private void Update()
        {
            OnPropertyChanged(nameof(IsConnected));
            OnPropertyChanged(nameof(IsReady));
            OnPropertyChanged(nameof(IsCalibrated));
            OnPropertyChanged(nameof(Serial));
            OnPropertyChanged(nameof(BatteryCharge));
        }
    }
}
