/*
 * WPF legend control for an attack and release graph, with its data context supplied by the caller
 * or left unset.
 */
namespace Common.Print.Views.Hit
{
   using System.Windows.Controls;

   public partial class PrintHitAttackReleaseGraphLegendView : UserControl
   {
      // ========================================================================
      public PrintHitAttackReleaseGraphLegendView()
      {
         // XAML can create the control only through this constructor; the context is then
         // inherited from the parent element.
         InitializeComponent();
      }

      // ========================================================================
      public PrintHitAttackReleaseGraphLegendView( object viewModel )
      {
         // The context is set before the markup loads.
         this.DataContext = viewModel;
         InitializeComponent();
      }
   }
}
