/*
 * WPF user control whose data context is either handed in by the caller or, with the parameterless
 * constructor, left to be inherited or assigned later.
 */
namespace Common.Print.Views.Aud
{
   using System.Windows.Controls;

   public partial class PrintAudioSymbolsView : UserControl
   {
      // ========================================================================
      public PrintAudioSymbolsView( object context )
      {
         // The context is set before the markup loads, so its bindings resolve against it from the
         // start.
         this.DataContext = context;
         this.InitializeComponent();
      }

      // ========================================================================
      public PrintAudioSymbolsView()
      {
         this.InitializeComponent();
      }
   }
}
