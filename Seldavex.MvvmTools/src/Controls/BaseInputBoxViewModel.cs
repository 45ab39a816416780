/*
 * Turns the base dialog into a text prompt with exactly an OK and a Cancel button. OK is enabled
 * only while an optional validator accepts the current text. Changes to Text or Validator rerun
 * the check. The constructor also runs it once on the initial null text, so a supplied validator
 * must accept null.
 */
using System;
using Seldavex.MvvmTools.Interfaces;

namespace Seldavex.MvvmTools.Controls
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

      // Adjust buttons
      Buttons.Clear();
      Buttons.Add(m_okButton = new DialogButton(ButtonType.OK));
      Buttons.Add(new DialogButton(ButtonType.Cancel));
      // With no validator, OK is always enabled.
      m_okButton.IsEnabled = m_validator == null || m_validator(m_text);
    }

    #region Public properties

    public string Text
    {
      get => m_text;
      set
      {
        // Validation only reruns when SetProperty reports a change, so assigning the same text
        // again does not call the validator.
        if (SetProperty(value, ref m_text))
          m_okButton.IsEnabled = m_validator == null || m_validator(m_text);
      }
    }
    public string TextTitle
    {
      get => m_textTitle;
      set => SetProperty(value, ref m_textTitle);
    }
    public Func<string, bool> Validator
    {
      get => m_validator;
      set
      {
        if (SetProperty(value, ref m_validator))
          m_okButton.IsEnabled = m_validator == null || m_validator(m_text);
      }
    }

    public double? MinWidth
    {
      get => m_minWidth;
      set => SetProperty(value, ref m_minWidth);
    }

    #endregion


    #region Public methods

    
    public override void Close(ButtonType buttonType = ButtonType.Close)
    {
      base.Close(buttonType);
      // The cached view is dropped after every close attempt, even a refused one, so the next View
      // read builds a fresh view.
      m_view = null;
    }

    #endregion
  }
}
