/*
 * Exposes a dialog view model's button result as a WPF MessageBoxResult, computed on every read
 * from the inherited Result.
 */
using System.Windows;
using Seldavex.MvvmTools.Interfaces;

namespace Seldavex.MvvmTools
{
    public class BaseMessageBoxViewModel : BaseMessageDialogViewModel, IMessageBoxViewModel
    {
        private MessageBoxResult DialogButtonToMessageBoxResult(ButtonType button)
        {
            // OK, Yes and No map one-to-one; Exit, Close, Cancel and any other button all become
            // Cancel, so None is never returned.
            switch (button)
            {
                case ButtonType.OK:
                    return MessageBoxResult.OK;
                case ButtonType.Exit:
                case ButtonType.Close:
                case ButtonType.Cancel:
                    return MessageBoxResult.Cancel;
                case ButtonType.Yes:
                    return MessageBoxResult.Yes;
                case ButtonType.No:
                    return MessageBoxResult.No;
                default:
                    return MessageBoxResult.Cancel;
            }
        }
        
        public MessageBoxResult MessageBoxResult => DialogButtonToMessageBoxResult(Result);
    }
}
