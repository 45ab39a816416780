/*
 * Builds the XAML-defined control over a PrintReflexViewModel, which becomes DataContext before
 * InitializeComponent so bindings resolve as they are created.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Impedance;

namespace Common.Print.Views.Impedance
{
    /// <summary>
    /// Interaction logic for PrintReflexView.xaml
    /// </summary>
    public partial class PrintReflexView : UserControl
    {
        public PrintReflexView(PrintReflexViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
