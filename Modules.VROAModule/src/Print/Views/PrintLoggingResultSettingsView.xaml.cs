/*
 * Shows the print settings of the logging result, bound to the given context, which is set before
 * InitializeComponent so bindings resolve from the start.
 */
using System.Windows.Controls;

namespace Modules.VROAModule.Print.Views
{
    /// <summary>
    /// Interaction logic for PrintLoggingResultSettingsView.xaml
    /// </summary>
    public partial class PrintLoggingResultSettingsView : UserControl
    {
        public PrintLoggingResultSettingsView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
