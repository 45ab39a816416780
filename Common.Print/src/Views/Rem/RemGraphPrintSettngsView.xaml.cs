/*
 * Builds the XAML-defined control with a RemPrintElementViewModel as DataContext, assigned before
 * InitializeComponent so the XAML bindings resolve right away.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Rem;

namespace Common.Print.Views.Rem
{
    /// <summary>
    /// Interaction logic for RemGraphPrintSettngsView.xaml
    /// </summary>
    public partial class RemGraphPrintSettngsView : UserControl
    {
        public RemGraphPrintSettngsView(RemPrintElementViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
