/*
 * Creates the XAML-defined control over a PrintTympLegendViewModel, set as DataContext ahead of
 * InitializeComponent so bindings resolve at load time.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Impedance;

namespace Common.Print.Views.Impedance
{
    /// <summary>
    /// Interaction logic for PrintTympLegendView.xaml
    /// </summary>
    public partial class PrintTympLegendView : UserControl
    {
        public PrintTympLegendView(PrintTympLegendViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
