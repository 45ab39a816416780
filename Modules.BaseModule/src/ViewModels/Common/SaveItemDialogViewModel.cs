/*
 * Runs a save dialog in which the user types a name or picks one of the available items. A picked
 * item's text becomes the name. Each name change re-evaluates the Save button against the optional
 * validator, and Cancel is always offered.
 */
using System;
using System.Collections.Generic;
using Common.Icons;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.BaseModule.Views.Common;

namespace Modules.BaseModule.ViewModels.Common
{
    public class SaveItemDialogViewModel<T> : BaseDialogViewModel
    {
        private readonly IObservableCollection<T> m_availableItems;
        
        private T m_item;
        private string m_name;

        private readonly DialogButton m_okButton;

        private readonly Func<string, bool> m_nameValidator;
        
        public SaveItemDialogViewModel(Func<string, bool> nameValidator = null, IObservableCollection<T> availableItems = null)
        {
            m_nameValidator = nameValidator;
            m_availableItems = availableItems;

            m_title = Resources.Save;
            m_icon = new SaveToFileIcon();
            // The Save button's enabled check is IsValidName; Name's setter calls Update so the
            // button follows each edit.
            m_okButton = new DialogButton(ButtonType.Save, () => IsValidName);
            m_buttons.Clear();
            // The base list is replaced, so the dialog shows exactly Save followed by Cancel.
            m_buttons = new List<DialogButton> { m_okButton, new DialogButton(ButtonType.Cancel) };
        }

        public override void Close(ButtonType buttonType = ButtonType.OK)
        {
            base.Close(buttonType);
        }

        public IObservableCollection<T> AvailableItems => m_availableItems;
        
        public T SelectedItem
        {
            get => m_item;

            set
            {
                // Only a real change to a non-null item overwrites Name with the item's
                // ToString(); clearing the selection leaves the typed name as it is.
                if (SetProperty(value, ref m_item) && m_item != null)
                {
                    Name = m_item.ToString();
                }
            } 
        }


        /// <summary>
        /// Without a validator, every name counts as valid, including null or empty.
        /// </summary>
        private bool IsValidName => m_nameValidator == null || m_nameValidator(m_name);

        public string Name
        {
            get => m_name;
            set
            {
                if (SetProperty(value, ref m_name))
                {
                    // Assigning the same name again neither re-checks nor updates the button.
                    m_okButton.Update();
                }
            }
        }

        protected override System.Windows.FrameworkElement GenerateView()
        {
            return new SaveItemDialogView(this);
        }
    }
}
