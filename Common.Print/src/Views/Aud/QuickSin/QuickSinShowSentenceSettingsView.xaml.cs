/*
 * WPF settings control for a QuickSin sentence element, bound to the same view model type as the
 * sentence print element view.
 */
namespace Common.Print.Views.Aud.QuickSin
{
   using System.Windows.Controls;
   using Common.Print.ViewModels.Aud.QuickSin;

   public partial class QuickSinShowSentenceSettingsView : UserControl
   {
      // ========================================================================
      public QuickSinShowSentenceSettingsView( QuickSinPrintElementViewModel viewModel )
      {
         // Setting the context first lets the markup's bindings resolve as soon as the markup is
         // loaded.
         this.DataContext = viewModel;
         InitializeComponent();
      }
   }
}
