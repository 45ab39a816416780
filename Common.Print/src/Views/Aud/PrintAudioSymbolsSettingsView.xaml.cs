/*
 * Code-behind of the print settings view for audio symbols; it is built only with a
 * PrintAudioSymbolsViewModel, which becomes its DataContext before the XAML loads.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Aud.Audiometry;

namespace Common.Print.Views.Aud
{
    /// <summary>
    /// Interaction logic for PrintAudioSymbolsSettingsView.xaml
    /// </summary>
    public partial class PrintAudioSymbolsSettingsView : UserControl
    {
        public PrintAudioSymbolsSettingsView(PrintAudioSymbolsViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
