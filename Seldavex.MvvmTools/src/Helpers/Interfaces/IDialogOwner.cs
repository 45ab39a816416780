/*
 * Change-notifying owner of the embedded dialog stack, the message box and input box view models,
 * and a factory that creates dialog windows.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.ComponentModel;

namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    public interface IDialogOwner : INotifyPropertyChanged
    {
        DialogViewModel DialogViewModel { get; }
        IMessageBoxViewModel MessageBoxViewModel { get; }
        IInputBoxViewModel InputBoxViewModel { get; }

        Func<Seldavex.MvvmTools.BaseStyledWindow> CreateDialogWindow { get; }
    }
}
