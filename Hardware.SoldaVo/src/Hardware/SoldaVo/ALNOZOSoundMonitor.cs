using Common.Interfaces;
using Common.Interfaces.Hardware;
using System.Windows;

namespace Hardware.SoldaVo
{
    /// <summary>
    /// A sound monitor bound to one ALNOZO device, which is kept in the inherited m_device field.
    /// </summary>
    internal partial class ALNOZOSoundMonitor : Hardware.CommonHardware.BaseSoundMonitor
    {
        public ALNOZOSoundMonitor(ALNOZO device)
        {
			m_device = device;
        }
    }
}
