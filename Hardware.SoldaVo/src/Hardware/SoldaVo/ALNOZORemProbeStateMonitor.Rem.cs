// Stands in for device code not in the first commit: the REM side of the probe monitor (the
// interface members the first commit's copies do not hold). The probe's Bluetooth protocol is not
// rebuilt: changes reach the listeners as the monitor's own setters report them.
using System;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Hardware.CommonHardware;

namespace Hardware.SoldaVo
{
    internal partial class ALNOZORemProbeStateMonitor
    {
        private IFftControl m_fftControl;
        private int m_probeGain;

        public event Action<IRemProbeStateMonitor.StateChange, Earside, IRemProbeStateMonitor> StateChanged;

        void IRemProbeStateMonitor.ShowPairing()
        {
            ShowPairing();
        }

        /// <summary>
        /// Debug commands go to the probe firmware, which is not here: none is known.
        /// </summary>
        public void DebugCommand(string command, params object[] atrgs)
        {
        }

        /// <summary>
        /// A new calibration counts as a modified probe for the REM listeners.
        /// </summary>
        protected override void InvokeStateChanged(IBtStateMonitor.StateChange change, int index, Earside? earside, object sender)
        {
            var remChange = change == IBtStateMonitor.StateChange.Calibration
                ? IRemProbeStateMonitor.StateChange.Modified
                : (IRemProbeStateMonitor.StateChange)change;
            StateChanged?.Invoke(remChange, earside ?? (Earside)index, this);
        }
    }
}
