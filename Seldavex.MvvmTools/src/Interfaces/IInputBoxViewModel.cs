/*
 * Dialog view model for text entry. It adds the text, its title and a Func<string, bool> validator
 * for the entered string.
 */
using System;
using System.ComponentModel;

namespace Seldavex.MvvmTools.Interfaces;

public interface IInputBoxViewModel : IDialogViewModel, IViewModel, INotifyPropertyChanged
{
    string               Text      { get; set; }
    string               TextTitle { get; set; }
    Func<string, bool>   Validator { get; set; }
}
