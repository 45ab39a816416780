/*
 * Adds a single text entry to a dialog whose OK button is enabled only while an optional validator
 * accepts the text; the validator runs again whenever Text or Validator actually changes.
 */
using System;
using System.Windows;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class BaseInputBoxViewModel : BaseDialogViewModel, IInputBoxViewModel
    {
        private string m_text;
        private string m_textTitle;
        private double? m_minWidth;
        private Func<string, bool> m_validator;
        private readonly DialogButton m_okButton;

        public BaseInputBoxViewModel(Func<string, bool> validator = null)
        {
            m_validator = validator;
            // Replaces the inherited lone Close button with OK and Cancel, keeping the OK button
            // in a field so its state can be updated later. Since no text is set yet, the
            // validator first sees null.
            Buttons.Clear();
            Buttons.Add(m_okButton = new DialogButton(ButtonType.OK));
            Buttons.Add(new DialogButton(ButtonType.Cancel));
            m_okButton.IsEnabled = m_validator == null || m_validator(m_text);
        }

        public string Text
        {
            get { return m_text; }
            set
            {
                if (SetProperty(value, ref m_text))
                {
                    m_okButton.IsEnabled = m_validator == null || m_validator(m_text);
                }
            }
        }

        public string TextTitle
        {
            get { return m_textTitle; }
            set { SetProperty(value, ref m_textTitle); }
        }

        public Func<string, bool> Validator
        {
            get => m_validator;
            set
            {
                if (SetProperty(value, ref m_validator))
                {
                    m_okButton.IsEnabled = m_validator == null || m_validator(m_text);
                }
            }
        }

        public double? MinWidth
        {
            get => m_minWidth;
            set => SetProperty(value, ref m_minWidth);
        }

        public override void Close(ButtonType buttonType = ButtonType.Close)
        {
            base.Close(buttonType);
            // Drops the cached view after every Close call, even one refused by CanClose, so the
            // next View access builds a new one.
            m_view = null;
        }
    }
}
