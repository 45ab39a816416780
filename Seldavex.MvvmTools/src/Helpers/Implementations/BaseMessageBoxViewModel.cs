/*
 * Exposes the dialog's Result as a MessageBoxResult for callers written against the WPF message
 * box types.
 */
using System.Windows;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class BaseMessageBoxViewModel : BaseMessageDialogViewModel, IMessageBoxViewModel
    {
        public BaseMessageBoxViewModel()
        {
        }

        /// <summary>
        /// Close and Exit count as Cancel; Undefined, which Result holds while the dialog is open,
        /// and any other type also fall through to Cancel.
        /// </summary>
        private MessageBoxResult DialogButtonToMessageBoxResult(ButtonType button)
        {
            switch (button)
            {
                case ButtonType.OK:
                    return MessageBoxResult.OK;
                case ButtonType.Cancel:
                case ButtonType.Close:
                case ButtonType.Exit:
                    return MessageBoxResult.Cancel;
                case ButtonType.Yes:
                    return MessageBoxResult.Yes;
                case ButtonType.No:
                    return MessageBoxResult.No;
            }

            return MessageBoxResult.Cancel;
        }

        public MessageBoxResult MessageBoxResult => DialogButtonToMessageBoxResult(Result);
    }
}
