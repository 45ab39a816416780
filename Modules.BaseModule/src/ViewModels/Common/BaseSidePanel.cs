/*
 * Pairs an icon with a panel element for a test's side panel strip. When IsActive changes, the
 * panel's data context is switched too if it implements IActivable. NeedsKeyboardInput is what
 * BaseTestViewModel.ActiveSidePanel uses to disable the module's keyboard overrider.
 */
using System.Windows;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Modules.BaseModule.ViewModels.Common
{
    public class BaseSidePanel : PropertyChangeHelper, ISidePanel
    {
        /// <summary>
        /// Leaves Icon and Panel null and NeedsKeyboardInput false unless a derived panel overrides
        /// them.
        /// </summary>
        public BaseSidePanel()
        {}

        public BaseSidePanel(UIElement icon, UIElement panel, bool needsKeyboardInput = false)
        {
            Icon = icon;
            Panel = panel;
            NeedsKeyboardInput = needsKeyboardInput;
        }

        public string Tag { get; set; }

        public virtual UIElement Icon { get; }

        public virtual UIElement Panel { get; }

        private bool m_isActive;

        public virtual bool IsActive
        {
            get => m_isActive;
            set
            {
                if (m_isActive == value)
                {
                    return;
                }

                m_isActive = value;
                // The change is passed on only when the panel is a FrameworkElement whose
                // DataContext implements IActivable; otherwise just this flag changes.
                if (Panel is FrameworkElement fe && fe.DataContext is IActivable act)
                {
                    act.IsActive = m_isActive;
                }

                OnPropertyChanged(nameof(IsActive));
            }
        }

        public virtual bool NeedsKeyboardInput { get; }
    }
}
