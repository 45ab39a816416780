/*
 * Creates the XAML-defined control with the shared PrintTympLegendViewModel as DataContext, set
 * before InitializeComponent so the XAML bindings resolve on load.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Impedance;

namespace Common.Print.Views.Impedance
{
    /// <summary>
    /// Interaction logic for PrintTympLegendVerticalView.xaml
    /// </summary>
    public partial class PrintTympLegendVerticalView : UserControl
    {
        public PrintTympLegendVerticalView(PrintTympLegendViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
