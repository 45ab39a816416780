/*
 * Code-behind of the printed audiometry table; it sets DataContext before InitializeComponent so
 * the XAML bindings resolve against the view model as they load.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Aud.Audiometry;

namespace Common.Print.Views.Aud.Audiometry
{
    /// <summary>
    /// Interaction logic for PrintAudiometryTableView.xaml
    /// </summary>
    public partial class PrintAudiometryTableView : UserControl
    {
        public PrintAudiometryTableView(PrintAudiometryTableViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
