/*
 * Creates the XAML-defined control with a VoPrintMultipleElementViewModel as DataContext, set
 * before InitializeComponent so every binding in the XAML resolves at load.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Vo;

namespace Common.Print.Views.Vo
{
    /// <summary>
    /// Interaction logic for VoPrintMultipleElementSettingsView.xaml
    /// </summary>
    public partial class VoPrintMultipleElementSettingsView : UserControl
    {
        public VoPrintMultipleElementSettingsView(VoPrintMultipleElementViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
