using Common.Utility;
using Common.Interfaces;
using Common.Interfaces.Hardware;
using Common.Interfaces.Interaction;
using Common.Error;
using Common.Dispatchers;
using System.Windows;
using HardwareError = Common.Error.HardwareError;

namespace Hardware.SoldaVo
{
    /// <summary>
    /// A sound monitor bound to one ALNOZO device, which is kept in the inherited m_device field.
    /// </summary>
    internal class ALNOZOSoundMonitor : Hardware.CommonHardware.BaseSoundMonitor
    {
        public ALNOZOSoundMonitor(ALNOZO device)
        {
			m_device = device;
        }
    }
}
