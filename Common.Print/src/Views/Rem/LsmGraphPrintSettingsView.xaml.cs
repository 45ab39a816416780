/*
 * Builds the XAML-defined control with an LsmPrintElementViewModel as DataContext, assigned before
 * InitializeComponent so the XAML bindings resolve right away.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Rem;

namespace Common.Print.Views.Rem
{
    /// <summary>
    /// Interaction logic for LsmGraphPrintSettingsView.xaml
    /// </summary>
    public partial class LsmGraphPrintSettingsView : UserControl
    {
        public LsmGraphPrintSettingsView(LsmPrintElementViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
