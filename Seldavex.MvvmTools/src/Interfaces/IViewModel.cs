/*
 * Base view-model contract: property change notification plus an associated FrameworkElement View.
 */
using System.ComponentModel;
using System.Windows;

namespace Seldavex.MvvmTools.Interfaces;

public interface IViewModel : INotifyPropertyChanged
{
    FrameworkElement View { get; }
}
