/*
 * Backs a dialog that asks for a name and, optionally, an item from a collection to base the new
 * item on. After each change of Name, the caller's name check decides whether the Apply button is
 * enabled. Closing with Apply runs the caller's action before the base close.
 */
namespace Modules.BaseModule.ViewModels.Common;

using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.BaseModule.Views.Common;
using System;
using System.Collections.Generic;
using System.Windows;
using ButtonType = Seldavex.MvvmTools.Helpers.Interfaces.ButtonType;
using global::Common.Icons;
using global::Common.Localization.Properties;
public class CreateNewDialogViewModel<T> : BaseDialogViewModel
{
    private readonly IObservableCollection<T> m_basedOnCollection;
    private string m_name;
    private T m_basedOn;
    /// <summary>
    /// Caller's rule for a valid name; when it returns false for the current name, Apply is
    /// disabled.
    /// </summary>
    private readonly Func<string, bool> m_checkName;
    private readonly Action m_okAction;
    private readonly DialogButton m_okButton;

    public CreateNewDialogViewModel(Func<string, bool> checkName, IObservableCollection<T> basedOnCollection = null, Action okAction = null)
    {
        m_checkName = checkName;
        m_okAction = okAction;
        m_basedOnCollection = basedOnCollection;

        m_title = Resources.New;

        m_icon = new NewIcon();

        // Apply comes first, then Cancel; m_okButton is kept in a field so the Name setter can
        // enable or disable it later.
        m_buttons.Clear();
        m_okButton = new DialogButton(ButtonType.Apply);
        m_buttons = new List<DialogButton>() { m_okButton, new DialogButton(ButtonType.Cancel) };
    }

    public override void Close(ButtonType buttonType = ButtonType.OK)
    {
        // Only Apply runs the optional action, and it runs before base.Close is called; Cancel or
        // any other button just closes.
        if (buttonType == ButtonType.Apply)
        {
            m_okAction?.Invoke();
        }
        base.Close(buttonType);
    }

    public IObservableCollection<T> BasedOnCollection => m_basedOnCollection;

    public T BasedOn
    {
        get => m_basedOn;
        set => SetProperty(value, ref m_basedOn);
    }

    public string Name
    {
        get => m_name;
        set
        {
            // The check runs only when SetProperty reports a real change, and m_checkName is
            // called without a null check, so it must be supplied.
            if (SetProperty(value, ref m_name))
            {
                m_okButton.IsEnabled = m_checkName(m_name);
            }
        }
    }

    protected override FrameworkElement GenerateView()
    {
        return new CreateNewDialogView(this);
    }
}
