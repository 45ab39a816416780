/*
 * WPF user control for a QuickSin sentence print element, bound to the view model passed to its
 * constructor.
 */
namespace Common.Print.Views.Aud.QuickSin
{
   using System.Windows.Controls;
   using Common.Print.ViewModels.Aud.QuickSin;

   public partial class QuickSinSentencePrintElementView : UserControl
   {
      // ========================================================================
      public QuickSinSentencePrintElementView( QuickSinPrintElementViewModel viewModel )
      {
         // The context is assigned before the markup loads, so the bindings start out against this
         // view model.
         this.DataContext = viewModel;
         InitializeComponent();
      }
   }
}
