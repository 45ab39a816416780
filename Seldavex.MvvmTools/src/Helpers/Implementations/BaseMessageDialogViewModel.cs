/*
 * Message dialog with a bindable Text; every Close call drops the cached view, so a later View
 * access builds a fresh one.
 */
using System.Windows;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class BaseMessageDialogViewModel : BaseDialogViewModel, IMessageDialogViewModel
    {
        protected string m_text;

        public string Text
        {
            get => m_text;
            set => SetProperty(value, ref m_text);
        }

        public override void Close(ButtonType buttonType = ButtonType.Close)
        {
            base.Close(buttonType);
            m_view = null;
        }
    }
}
