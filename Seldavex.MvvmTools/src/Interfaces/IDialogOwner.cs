/*
 * Factory contract producing the dialog, message-box and input-box view models and the
 * BaseStyledWindow used for dialogs.
 */
using Seldavex.MvvmTools.Controls;

namespace Seldavex.MvvmTools.Interfaces;

public interface IDialogOwner
{
    DialogViewModel      CreateDialogViewModel();
    IMessageBoxViewModel CreateMessageBoxViewModel();
    IInputBoxViewModel   CreateInputBoxViewModel();
    BaseStyledWindow     CreateDialogWindow();
}
