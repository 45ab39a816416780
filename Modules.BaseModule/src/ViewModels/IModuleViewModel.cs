using System.ComponentModel;

using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Modules.BaseModule.ViewModels
{
    /// <summary>
    /// Contract for a module view model that exposes its module and earside controllers, a settable
    /// Earside and a setup flag, with change notifications.
    /// </summary>
    public interface IModuleViewModel : IViewModel, INotifyPropertyChanged
    {
        IModuleController ModuleController { get; }
        IEarsideController EarsideController { get; }
        Earside Earside { get; set; }
        bool IsShowingSetup { get; }
    }
}
