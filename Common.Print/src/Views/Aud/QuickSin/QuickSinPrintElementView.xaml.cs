/*
 * Creates the XAML-defined control with the given QuickSinPrintElementViewModel as its
 * DataContext, set before InitializeComponent so the bindings find it at load.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Aud.QuickSin;

namespace Common.Print.Views.Aud.QuickSin
{
    /// <summary>
    /// Interaction logic for QuickSinPrintElementView.xaml
    /// </summary>
    public partial class QuickSinPrintElementView : UserControl
    {
        public QuickSinPrintElementView(QuickSinPrintElementViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
