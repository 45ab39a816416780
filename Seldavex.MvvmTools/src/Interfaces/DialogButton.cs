using System;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Interfaces;

/// <summary>
/// The dialog button of this namespace's dialogs: the button of Helpers.Interfaces, made with and
/// reporting this namespace's ButtonType, whose members carry the same values.
/// </summary>
public class DialogButton : Helpers.Interfaces.DialogButton
{
    public DialogButton(ButtonType buttonType)
        : base((Helpers.Interfaces.ButtonType)(int)buttonType)
    {
    }

    public DialogButton(ButtonType buttonType, Func<bool> isEnabled, Func<bool> isVisible = null)
        : base((Helpers.Interfaces.ButtonType)(int)buttonType, isEnabled, isVisible)
    {
    }

    public DialogButton(ButtonType buttonType, ICommand command, object commandParam = null, Func<bool> isVisible = null)
        : base((Helpers.Interfaces.ButtonType)(int)buttonType, command, commandParam, isVisible)
    {
    }

    public new ButtonType ButtonType => (ButtonType)(int)base.ButtonType;
}
