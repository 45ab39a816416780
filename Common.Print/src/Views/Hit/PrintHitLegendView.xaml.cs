/*
 * Legend panel that derives from StackPanel rather than UserControl, so its markup root is a
 * StackPanel that lays out its own children. Four constructor overloads each accept one hit graph
 * print element view model type. Each overload only stores that view model as the data context and
 * loads the markup. The overload is chosen at compile time from the argument's static type.
 */
namespace Common.Print.Views.Hit
{
   using System.Windows.Controls;
   using Common.Print.ViewModels.Hit;

   public partial class PrintHitLegendView : StackPanel
   {
      // ========================================================================
      public PrintHitLegendView( HitGraphPrintElementViewModel viewModel )
      {
         // This overload takes the general hit graph view model; the three after it take the
         // attack and release, battery current, and input and output graph view models.
         this.DataContext = viewModel;
         InitializeComponent();
      }

      // ========================================================================
      public PrintHitLegendView( HitAttackReleaseGraphPrintElementViewModel viewModel )
      {
         this.DataContext = viewModel;
         InitializeComponent();
      }

      // ========================================================================
      public PrintHitLegendView( HitBatteryCurrentGraphPrintElementViewModel viewModel )
      {
         this.DataContext = viewModel;
         InitializeComponent();
      }

      // ========================================================================
      public PrintHitLegendView( HitInputOutputGraphPrintElementViewModel viewModel )
      {
         // As in every overload, the context is set before InitializeComponent, so the legend's
         // bindings start out against the given view model.
         this.DataContext = viewModel;
         InitializeComponent();
      }
   }
}
