/*
 * Message dialog contract that also reports its outcome as a WPF MessageBoxResult.
 */
using System.ComponentModel;
using System.Windows;

namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    public interface IMessageBoxViewModel : IMessageDialogViewModel, IDialogViewModel, IViewModel, INotifyPropertyChanged
    {
        MessageBoxResult MessageBoxResult { get; }
    }
}
