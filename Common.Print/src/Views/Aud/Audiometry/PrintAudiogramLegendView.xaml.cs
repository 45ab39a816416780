/*
 * Code-behind of the printed audiogram legend; it has no parameterless constructor, so it can only
 * be created with a view model.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Aud.Audiometry;

namespace Common.Print.Views.Aud.Audiometry
{
    /// <summary>
    /// Interaction logic for PrintAudiogramLegendView.xaml
    /// </summary>
    public partial class PrintAudiogramLegendView : UserControl
    {
        public PrintAudiogramLegendView(PrintAudiogramLegendViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
