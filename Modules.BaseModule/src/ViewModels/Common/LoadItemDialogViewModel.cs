/*
 * Backs a dialog where the user picks one item from a collection to load, with an optional delete
 * button. The first available item is preselected. Load and SelectCommand are usable only while
 * CanSelect holds, and every change of SelectedItem refreshes both buttons and the command.
 * SelectCommand closes the dialog with Apply.
 */
namespace Modules.BaseModule.ViewModels.Common;

using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.BaseModule.Views.Common;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ButtonType = Seldavex.MvvmTools.Helpers.Interfaces.ButtonType;
using global::Common.Icons;
using global::Common.Localization.Properties;

public class LoadItemDialogViewModel<T> : BaseDialogViewModel
{
    private readonly IObservableCollection<T> m_availableItems;
    private ICommand m_deleteCommand;
    private T m_item;
    private readonly DialogButton m_okButton;
    private readonly DialogButton m_deleteButton;

    public LoadItemDialogViewModel(IObservableCollection<T> availableItems, ICommand deleteCommand = null)
    {
        m_availableItems = availableItems;
        m_deleteCommand = deleteCommand;

        m_title = Resources.Load;
        m_icon = new LoadFromFileIcon();

        m_buttons.Clear();
        // Load's enabled state is read from CanSelect, and m_okButton.Update in the SelectedItem
        // setter re-reads it.
        m_buttons.Add(m_okButton = new DialogButton(ButtonType.Load, () => CanSelect));
        // The delete button exists only when a delete command is given, so m_deleteButton may stay
        // null and is used with null checks below.
        if (deleteCommand != null)
        {
            m_buttons.Add(m_deleteButton = new DialogButton(ButtonType.Delete, deleteCommand));
        }
        m_buttons.Add(new DialogButton(ButtonType.Cancel));
        
        SelectCommand = new Command(() => Close(ButtonType.Apply), () => CanSelect);

        // A null collection skips preselection; an empty one sets SelectedItem to the default
        // value of T.
        if (availableItems != null)
        {
            SelectedItem = availableItems.FirstOrDefault();
        }
    }

    protected override void ExecuteCommand(ICommand command, object parameter)
    {
        // For the delete command, the selection is cleared first and the previously selected item
        // is passed as the parameter in place of the view's one. The item being deleted is
        // therefore no longer selected when the command runs.
        if (m_deleteButton != null && command == m_deleteButton.Command)
        {
            var temp = SelectedItem;
            SelectedItem = default;
            base.ExecuteCommand(command, temp);
        }
        else
            base.ExecuteCommand(command, parameter);
    }

    public override void Close(ButtonType buttonType = ButtonType.OK)
    {
        base.Close(buttonType);
    }

    /// <summary>
    /// m_item is compared with null, so for a non-nullable value type T this is always true.
    /// </summary>
    public bool CanSelect => m_item != null;
    public bool CanDelete => m_deleteCommand != null && CanSelect;

    public IObservableCollection<T> AvailableItems => m_availableItems;

    public T SelectedItem
    {
        get => m_item;
        set
        {
            // CanSelect is raised by name because it is computed from m_item and has no setter of
            // its own to notify.
            if (SetProperty(value, ref m_item))
            {
                m_okButton.Update();
                m_deleteButton?.Update(SelectedItem);
                SelectCommand.Update();
                OnPropertyChanged(nameof(CanSelect));
            }
        }
    }

    public Command SelectCommand { get; }

    protected override FrameworkElement GenerateView()
    {
        return new LoadItemDialogView(this);
    }
}
