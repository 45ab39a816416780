/*
 * Creates the XAML-defined control with a PrintJournalElementViewModel as DataContext, assigned
 * before InitializeComponent so the XAML bindings resolve as created.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Standard;

namespace Common.Print.Views.Standard
{
    /// <summary>
    /// Interaction logic for PrintJournalSettingsView.xaml
    /// </summary>
    public partial class PrintJournalSettingsView : UserControl
    {
        public PrintJournalSettingsView(PrintJournalElementViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
