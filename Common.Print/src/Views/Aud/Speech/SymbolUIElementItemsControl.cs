/*
 * ItemsControl that wraps every item in a generated container, even items that are UI elements.
 */
namespace Common.Print.Views.Aud.Speech
{
   using System.Windows;
   using System.Windows.Controls;

   public class SymbolUIElementItemsControl : ItemsControl
   {
      // ========================================================================
      protected override bool IsItemItsOwnContainerOverride( object item )
      {
         // The base class returns true for UIElement items and places them in the panel directly.
         return false;
      }
   }
}
