using System;
using Common.Interfaces.Core.Common;

namespace SelviTix.Studio.Services
{
    /// <summary>
    /// The program's relay of hardware changes: whoever changes a device (a calibration, a newly
    /// selected device) raises it here and the main view model hears it.
    /// </summary>
    public class NotifyHardwareChanged : INotifyHardwareChanged
    {
        public event Action<object, HardwareChangedEventArgs> HardwareChanged;

        public void OnHardwareChanged(object sender, HardwareChangedEventArgs args) => HardwareChanged?.Invoke(sender, args);
    }
}
