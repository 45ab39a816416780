/*
 * Builds the XAML-defined control with a VoPrintElementViewModel as DataContext, assigned before
 * InitializeComponent so the XAML bindings resolve at load.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Vo;

namespace Common.Print.Views.Vo
{
    /// <summary>
    /// Interaction logic for PrintElmentVoSettingsView.xaml
    /// </summary>
    public partial class PrintElmentVoSettingsView : UserControl
    {
        public PrintElmentVoSettingsView(VoPrintElementViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
