/*
 * WPF settings control bound to the speech graph view model given to its constructor.
 */
namespace Common.Print.Views.Aud.Speech.Settings
{
   using System.Windows.Controls;
   using Common.Print.ViewModels.Aud.Speech;

   public partial class PrintSpeechGraphSettingsView : UserControl
   {
      public PrintSpeechGraphSettingsView( PrintSpeechGraphViewModel viewModel )
      {
         // The context is set before the markup loads.
         this.DataContext = viewModel;
         InitializeComponent();
      }
   }
}
