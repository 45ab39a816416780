/*
 * Creates the XAML-defined control over a RemTablePrintElementViewModel, assigned as DataContext
 * before InitializeComponent so the XAML bindings resolve on load.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Rem;

namespace Common.Print.Views.Rem
{
    /// <summary>
    /// Interaction logic for RemResultDataPointsView.xaml
    /// </summary>
    public partial class RemResultDataPointsView : UserControl
    {
        public RemResultDataPointsView(RemTablePrintElementViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
