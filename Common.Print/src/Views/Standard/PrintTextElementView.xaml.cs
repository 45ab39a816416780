/*
 * Creates the XAML-defined control with a PrintTextElementViewModel as DataContext, set ahead of
 * InitializeComponent so the XAML's bindings resolve at load.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Standard;
using System.Windows;

namespace Common.Print.Views.Standard
{
    /// <summary>
    /// Interaction logic for PrintTextElementView.xaml
    /// </summary>
    public partial class PrintTextElementView : UserControl
    {
        public PrintTextElementView(PrintTextElementViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
