using System.Windows.Controls;
using Common.Print.ViewModels.Standard;

namespace Common.Print.Views.Standard
{
    /// <summary>
    /// Lets the user pick the ear (left, right or both) that an earside element prints.
    /// </summary>
    public partial class PrintElementEarsideLeftRightSettingsView : UserControl
    {
        public PrintElementEarsideLeftRightSettingsView(PrintElementEarsideViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
