/*
 * WPF legend control for a hit graph whose data context is either passed in or left to
 * inheritance.
 */
namespace Common.Print.Views.Hit
{
   using System.Windows.Controls;

   public partial class PrintHitGraphnLegendView : UserControl
   {
      // ========================================================================
      public PrintHitGraphnLegendView()
      {
         // Markup instantiation needs this parameterless constructor; the context then comes from
         // the parent element.
         InitializeComponent();
      }

      // ========================================================================
      public PrintHitGraphnLegendView( object viewModel )
      {
         // The context is set before the markup loads.
         this.DataContext = viewModel;
         InitializeComponent();
      }
   }
}
