using System;

namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// Provides interface to INotifyHardwareChanged module.
    /// </summary>
    public interface INotifyHardwareChanged
    {
        /// <summary>
        /// Raised when hardware is added, removed or changed.
        /// </summary>
        event Action<object, HardwareChangedEventArgs> HardwareChanged;
        /// <summary>
        /// Raises HardwareChanged; public so a forwarding component can relay changes from another
        /// source.
        /// </summary>
        void OnHardwareChanged(object sender, HardwareChangedEventArgs args);
    }
}
