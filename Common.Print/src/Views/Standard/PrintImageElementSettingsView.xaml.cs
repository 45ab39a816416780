/*
 * Builds the XAML-defined control with a PrintImageElementViewModel as DataContext, set before
 * InitializeComponent so the bindings in the XAML resolve at once.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Standard;

namespace Common.Print.Views.Standard
{
    /// <summary>
    /// Interaction logic for PrintImageElementSettingsView.xaml
    /// </summary>
    public partial class PrintImageElementSettingsView : UserControl
    {
        public PrintImageElementSettingsView(PrintImageElementViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
