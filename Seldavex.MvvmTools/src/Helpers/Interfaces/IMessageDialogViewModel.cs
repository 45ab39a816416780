/*
 * Dialog view model contract that adds a settable message text.
 */
using System.ComponentModel;

namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    public interface IMessageDialogViewModel : IDialogViewModel, IViewModel, INotifyPropertyChanged
    {
        string Text { get; set; }
    }
}
