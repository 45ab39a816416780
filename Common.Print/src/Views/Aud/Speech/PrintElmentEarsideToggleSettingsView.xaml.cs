/*
 * WPF settings control bound to a speech result print element view model, the type that also backs
 * the speech result view.
 */
namespace Common.Print.Views.Aud.Speech
{
   using System.Windows.Controls;
   using Common.Print.ViewModels.Aud.Speech;

   public partial class PrintElmentEarsideToggleSettingsView : UserControl
   {
      public PrintElmentEarsideToggleSettingsView( SpeechResultPrintElementViewModel viewModel )
      {
         // The context is set before the markup loads.
         this.DataContext = viewModel;
         InitializeComponent();
      }
   }
}
