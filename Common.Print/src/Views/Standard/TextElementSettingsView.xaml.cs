/*
 * Builds the XAML-defined control over a PrintTextElementViewModel, set as DataContext before
 * InitializeComponent so bindings resolve when the XAML loads.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Standard;

namespace Common.Print.Views.Standard
{
    /// <summary>
    /// Interaction logic for TextElementSettingsView.xaml
    /// </summary>
    public partial class TextElementSettingsView : UserControl
    {
        public TextElementSettingsView(PrintTextElementViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
