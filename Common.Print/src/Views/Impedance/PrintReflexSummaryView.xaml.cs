/*
 * Builds the XAML-defined control with a PrintReflexSummaryViewModel as DataContext, assigned
 * before InitializeComponent so its bindings resolve immediately on load.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Imp;

namespace Common.Print.Views.Impedance
{
    /// <summary>
    /// Interaction logic for PrintReflexSummaryView.xaml
    /// </summary>
    public partial class PrintReflexSummaryView : UserControl
    {
        public PrintReflexSummaryView(PrintReflexSummaryViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
