/*
 * Creates the XAML-defined control over a VoPrintElementViewModel, set as DataContext before
 * InitializeComponent so its bindings resolve on load.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Vo;

namespace Common.Print.Views.Vo
{
    /// <summary>
    /// Interaction logic for VoPrintElementView.xaml
    /// </summary>
    public partial class VoPrintElementView : UserControl
    {
        public VoPrintElementView(VoPrintElementViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
