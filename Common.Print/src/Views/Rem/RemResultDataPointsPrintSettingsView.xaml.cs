/*
 * Creates the XAML-defined control with a RemTablePrintElementViewModel as DataContext, set before
 * InitializeComponent so every binding in the XAML resolves at load.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Rem;

namespace Common.Print.Views.Rem
{
    /// <summary>
    /// Interaction logic for RemResultDataPointsPrintSettingsView.xaml
    /// </summary>
    public partial class RemResultDataPointsPrintSettingsView : UserControl
    {
        public RemResultDataPointsPrintSettingsView(RemTablePrintElementViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
