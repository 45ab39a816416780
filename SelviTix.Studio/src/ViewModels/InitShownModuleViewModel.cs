/*
 * Wraps one module as an item in a selectable list, exposing the module's id and icon with a
 * selection flag that the view binds to and flips through a command.
 */
using System.Windows;
using System.Windows.Input;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace SelviTix.Studio.ViewModels
{
    internal class InitShownModuleViewModel : PropertyChangeHelper
    {
        private readonly ModuleId m_moduleId;
        private bool m_selected;
        private readonly FrameworkElement m_icon;

        /// <summary>
        /// Only the id and icon are read from the module; the module itself is not kept.
        /// </summary>
        public InitShownModuleViewModel(IModule module)
        {
            m_moduleId = module.ModuleId;
            m_icon = module.Icon;

            // Goes through the Selected setter rather than the field, so SetProperty handles the
            // change.
            ToggleSelectedCommand = new ManualCommand(() => Selected = !Selected);
        }

        public bool Selected
        {
            get { return m_selected; }
            set { SetProperty(value, ref m_selected); }
        }

        public FrameworkElement Icon
        {
            get { return m_icon; }
        }

        public ModuleId ModuleId
        {
            get { return m_moduleId; }
        }

        public ICommand ToggleSelectedCommand { get; }
    }
}
