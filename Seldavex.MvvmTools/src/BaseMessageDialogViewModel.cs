/*
 * Adds change-notifying message Text to the dialog view model and, on close, drops the view
 * reference after the base close has run.
 */
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Interfaces;

namespace Seldavex.MvvmTools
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
