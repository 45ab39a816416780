/*
 * Message dialog view model that also exposes a WPF MessageBoxResult.
 */
using System.Windows;

namespace Seldavex.MvvmTools.Interfaces;

public interface IMessageBoxViewModel : IMessageDialogViewModel
{
    MessageBoxResult MessageBoxResult { get; }
}
