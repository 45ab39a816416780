/*
 * Input dialog contract that adds the edited text, a caption for it and a validator taking that
 * text.
 */
using System;
using System.ComponentModel;

namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    public interface IInputBoxViewModel : IDialogViewModel, IViewModel, INotifyPropertyChanged
    {
        string Text { get; set; }
        string TextTitle { get; set; }
        Func<string, bool> Validator { get; set; }
    }
}
