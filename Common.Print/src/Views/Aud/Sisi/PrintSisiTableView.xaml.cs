/*
 * Code-behind that builds the XAML Sisi table view, optionally with a caller-supplied view model
 * as its data context.
 */
using System.Windows.Controls;

namespace Common.Print.Views.Aud.Sisi
{
    /// <summary>
    /// Interaction logic for PrintSisiTableView.xaml
    /// </summary>
    public partial class PrintSisiTableView
    {
        public PrintSisiTableView()
        {
            InitializeComponent();
        }
        public PrintSisiTableView(object viewmodel)
        {
            // Assigned before InitializeComponent, so elements created from the XAML inherit it as
            // they are built.
            DataContext = viewmodel;
            InitializeComponent();
        }
    }
}
