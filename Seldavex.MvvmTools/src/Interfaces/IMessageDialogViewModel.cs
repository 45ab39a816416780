/*
 * Dialog view model carrying a settable message Text string.
 */
using System.ComponentModel;

namespace Seldavex.MvvmTools.Interfaces;

public interface IMessageDialogViewModel : IDialogViewModel, IViewModel, INotifyPropertyChanged
{
    string Text { get; set; } 
}
