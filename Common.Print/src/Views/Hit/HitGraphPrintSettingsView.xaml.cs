/*
 * Creates the XAML-defined control bound to a HitGraphPrintElementViewModel, which is set as
 * DataContext before InitializeComponent so bindings resolve at load.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Hit;

namespace Common.Print.Views.Hit
{
    /// <summary>
    /// Interaction logic for HitGraphPrintSettingsView.xaml
    /// </summary>
    public partial class HitGraphPrintSettingsView : UserControl
    {
        public HitGraphPrintSettingsView(HitGraphPrintElementViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
