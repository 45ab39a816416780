/*
 * WPF user control that shows a speech legend bound to the legend view model passed to its
 * constructor.
 */
namespace Common.Print.Views.Aud.Speech
{
   using System.Windows;
   using System.Windows.Controls;
   using Common.Print.ViewModels.Aud.Speech;

   public partial class PrintSpeechLegendView : UserControl
   {
      // ========================================================================
      public PrintSpeechLegendView( PrintSpeechLegendViewModel viewModel )
      {
         // The context is assigned first, so the markup's bindings resolve against the legend view
         // model when it loads.
         this.DataContext = viewModel;
         InitializeComponent();
      }
   }
}
