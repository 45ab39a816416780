/*
 * WPF legend control for an input and output graph that takes its data context from the caller or
 * from its parent.
 */
namespace Common.Print.Views.Hit
{
   using System.Windows.Controls;

   public partial class PrintHitInputOutputGraphLegendView : UserControl
   {
      // ========================================================================
      public PrintHitInputOutputGraphLegendView()
      {
         // The parameterless form is the one XAML can instantiate; the context is then inherited
         // from the parent element.
         InitializeComponent();
      }

      // ========================================================================
      public PrintHitInputOutputGraphLegendView( object viewModel )
      {
         // The context is assigned before the markup loads.
         this.DataContext = viewModel;
         InitializeComponent();
      }
   }
}
