/*
 * One settings control shared by three hit graph print element view model types. Each constructor
 * overload takes one of those types and only sets it as the data context before loading the
 * markup. The overload is picked at compile time from the argument's static type.
 */
namespace Common.Print.Views.Hit
{
   using System.Windows.Controls;
   using Common.Print.ViewModels.Hit;

   public partial class HitGraphPrintSimpleSettngsView : UserControl
   {
      // ========================================================================
      public HitGraphPrintSimpleSettngsView( HitAttackReleaseGraphPrintElementViewModel viewModel  )
      {
         this.DataContext = viewModel;
         InitializeComponent();
      }

      // ========================================================================
      public HitGraphPrintSimpleSettngsView( HitBatteryCurrentGraphPrintElementViewModel viewModel )
      {
         // The battery current graph view model gets the same treatment as the other two types.
         this.DataContext = viewModel;
         InitializeComponent();
      }

      // ========================================================================
      public HitGraphPrintSimpleSettngsView( HitInputOutputGraphPrintElementViewModel viewModel )
      {
         this.DataContext = viewModel;
         InitializeComponent();
      }
   }
}
