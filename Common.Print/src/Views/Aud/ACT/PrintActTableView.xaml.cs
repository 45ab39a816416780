/*
 * Code-behind that hosts the printed ACT table; its only constructor sets the view model as
 * DataContext before the XAML loads.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Aud.ACT;

namespace Common.Print.Views.Aud.ACT
{
    /// <summary>
    /// Interaction logic for PrintActTableView.xaml
    /// </summary>
    public partial class PrintActTableView : UserControl
    {
        public PrintActTableView(PrintActTableViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
