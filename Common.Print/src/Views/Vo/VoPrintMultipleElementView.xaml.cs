/*
 * Builds the XAML-defined control over a VoPrintMultipleElementViewModel, assigned as DataContext
 * before InitializeComponent so the XAML bindings resolve on load.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Vo;

namespace Common.Print.Views.Vo
{
    /// <summary>
    /// Interaction logic for VoPrintMultipleElementView.xaml
    /// </summary>
    public partial class VoPrintMultipleElementView : UserControl
    {
        public VoPrintMultipleElementView(VoPrintMultipleElementViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
