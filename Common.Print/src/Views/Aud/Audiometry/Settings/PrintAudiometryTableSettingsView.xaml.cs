/*
 * Code-behind for the audiometry table settings view, which takes its data context from a required
 * table view model.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Aud.Audiometry;

namespace Common.Print.Views.Aud.Audiometry.Settings
{
    /// <summary>
    /// Interaction logic for PrintAudiometryTableSettingsView.xaml
    /// </summary>
    public partial class PrintAudiometryTableSettingsView
    {

        /// <summary>
        /// This is the only constructor, so the view cannot be created without a
        /// PrintAudiometryTableViewModel.
        /// </summary>
        public PrintAudiometryTableSettingsView(PrintAudiometryTableViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }

    }
}
