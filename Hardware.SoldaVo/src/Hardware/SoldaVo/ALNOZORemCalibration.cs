// Stands in for device code not in the first commit: the REM microphone calibration of the ALNOZO
// device, kept in its Bluetooth probes. Reading and writing the probes is device protocol and is
// not rebuilt: the calibration is held here as the common REM calibration holds it.
using Common.Interfaces.Hardware;
using Cores.Core.RemHit;

namespace Hardware.SoldaVo
{
    internal class ALNOZORemCalibration : BaseRemHitCalibration, IRemCalibration
    {
        private readonly ALNOZORemProbeStateMonitor m_monitor;

        public ALNOZORemCalibration(ALNOZORemProbeStateMonitor monitor)
        {
            m_monitor = monitor;
        }
    }
}
