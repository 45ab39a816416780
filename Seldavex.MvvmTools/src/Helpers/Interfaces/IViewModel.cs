/*
 * View model contract exposing its view element, with change notification.
 */
using System.ComponentModel;
using System.Windows;

namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    public interface IViewModel : INotifyPropertyChanged
    {
        FrameworkElement View { get; }
    }
}
