/*
 * Builds the XAML-defined control over a PrintImageElementViewModel, which is DataContext before
 * InitializeComponent runs, so its bindings resolve on load.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Standard;

namespace Common.Print.Views.Standard
{
    /// <summary>
    /// Interaction logic for PrintImageElementView.xaml
    /// </summary>
    public partial class PrintImageElementView : UserControl
    {
        public PrintImageElementView(PrintImageElementViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
