/*
 * Declares per-ModuleId hardware selection: a device list, an observable list of available
 * devices, and default, selected, any-available and active lookups. GetHardware allows simulated
 * hardware unless the caller passes false.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Interfaces.Hardware
{
    public interface IHardwareManager : INotifyPropertyChanged
    {
        List<IHardware> Devices { get; }
        IObservableCollection<IHardware> AvailableDevices { get; }

        IHardware GetDefaultHardware(ModuleId moduleId);
        bool SelectHardware(ModuleId moduleId, IHardware hardware);
        IHardware GetSelectedHardware(ModuleId moduleId);
        IHardware GetHardware(ModuleId moduleId, bool allowSimulated = true); // Any hardware available
        /// <summary>
        /// Because of params, callers can name any number of modules, including none.
        /// </summary>
        void UpdateAvailableDevices(params ModuleId[] modules);
        IHardware GetActiveHardware();
        bool IsCdRomAvailable { get;  }
    }
}
