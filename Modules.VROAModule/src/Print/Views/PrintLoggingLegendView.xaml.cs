/*
 * Shows the print legend for the logging result; the DataContext is set before
 * InitializeComponent, so bindings resolve as the view is built.
 */
using System.Windows.Controls;

namespace Modules.VROAModule.Print.Views
{
    /// <summary>
    /// Interaction logic for PrintLoggingLegendView.xaml
    /// </summary>
    public partial class PrintLoggingLegendView : UserControl
    {
        public PrintLoggingLegendView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
