/*
 * Exposes a command the XAML can bind to for opening a level popup. The command opens
 * LevelContextMenuPopup only when the current DataContext is a BaseRemCoreTestViewModel that
 * reports CanBypassSignalCalibration.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Seldavex.MvvmTools.Commands;
using Modules.RemModule.ViewModels.RemCommon;

namespace Modules.RemModule.Views.RemCommon
{
    /// <summary>
    /// Interaction logic for RemLevelView.xaml
    /// </summary>
    public partial class RemLevelView : UserControl
    {
        //////////////////////////////////////////////////////////////////////////

        private readonly ICommand m_levelContextMenuCommand;

        public ICommand LevelContextMenuCommand => m_levelContextMenuCommand;

        public RemLevelView()
        {
            // The command is built before InitializeComponent, so the property already holds it
            // when the XAML reads LevelContextMenuCommand.
            m_levelContextMenuCommand = new Command(() =>
            {
                // The check runs each time the command executes. It reads whatever DataContext
                // holds then, and does nothing for any other context type or when bypass is not
                // allowed.
                if (DataContext is BaseRemCoreTestViewModel vm && vm.CanBypassSignalCalibration)
                {
                    LevelContextMenuPopup.IsOpen = true;
                }
            });

            InitializeComponent();
        }
    }
}
