/*
 * WPF control for a tinnitus table whose table width is made to match its view box once the
 * control is loaded.
 */
namespace Common.Print.Views.Aud.Tinnitus
{
   using System.Windows.Controls;

   public partial class TinnitusTablePrintElementView : UserControl
   {
      // ========================================================================
      public TinnitusTablePrintElementView( object context )
      {
         // Loaded fires after the markup has built both named elements and after layout, so the
         // view box's ActualWidth is known; this runs again on each load.
         this.Loaded += ( s, e ) => { _mainTable.Width = _viewBox.ActualWidth; };
         this.DataContext = context;
         InitializeComponent();
      }
   }
}
