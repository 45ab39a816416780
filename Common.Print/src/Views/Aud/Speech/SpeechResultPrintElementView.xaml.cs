/*
 * WPF user control that prints a speech result, bound to the speech result print element view
 * model that the ear-side toggle settings view also takes.
 */
using Common.Print.ViewModels.Aud.Speech;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Common.Print.Views.Aud.Speech
{
   /// <summary>
   /// Interaction logic for SpeechResultPrintElementView.xaml
   /// </summary>
   public partial class SpeechResultPrintElementView : UserControl
   {
      public SpeechResultPrintElementView( SpeechResultPrintElementViewModel viewModel )
      {
         // The view model is assigned before InitializeComponent, so the bindings in the markup
         // resolve against it when the elements are first created.
         this.DataContext = viewModel;
         InitializeComponent();
      }

      
      protected override void OnRender( DrawingContext drawingContext )
      {
         base.OnRender( drawingContext );
      }

      private void test_sizeChange( object sender, SizeChangedEventArgs e ) {

      }
   }
}
