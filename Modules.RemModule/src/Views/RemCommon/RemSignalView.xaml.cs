/*
 * Code-behind for a signal control that can cancel its own context menu. When the menu is about to
 * open, it is suppressed if NoSetupMenu is true or if the DataContext is a RemSignalsViewModel
 * whose SignalsSetupCommand is null; other contexts keep the menu unless NoSetupMenu is set.
 */
using System.Windows;
using System.Windows.Controls;
using Modules.RemModule.ViewModels.RemCommon;

namespace Modules.RemModule.Views.RemCommon
{
    /// <summary>
    /// Interaction logic for RemSignalView.xaml
    /// </summary>
    public partial class RemSignalView : UserControl
    {
        //////////////////////////////////////////////////////////////////////////

        public bool NoSetupMenu
        {
            get { return (bool)GetValue(NoSetupMenuProperty); }
            set { SetValue(NoSetupMenuProperty, value); }
        }
        /// <summary>
        /// Registered without metadata, so NoSetupMenu defaults to false and the menu shows unless
        /// something sets it.
        /// </summary>
        private static readonly DependencyProperty NoSetupMenuProperty =
            DependencyProperty.Register("NoSetupMenu", typeof(bool), typeof(RemSignalView));

        //////////////////////////////////////////////////////////////////////////
        public RemSignalView()
        {
            InitializeComponent();

            ContextMenuOpening += (s, e) =>
            {
                // The check is made on every opening, so later changes to the property or context
                // take effect.
                if (NoSetupMenu || (DataContext is RemSignalsViewModel vm && vm.SignalsSetupCommand == null))
                {
                    // Marking the event handled stops WPF from showing the context menu.
                    e.Handled = true;
                }
            };
        }
    }
}
