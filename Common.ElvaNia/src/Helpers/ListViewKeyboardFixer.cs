/*
 * Registers a preview key handler for every ListView that marks Ctrl+Space as handled, so the list
 * never processes it.
 */
using System.Windows;
using System.Windows.Input;

namespace Common.ElvaNia.Module.Helpers
{
	public static class ListViewKeyboardFixer
	{
		public static void Fix()
		{
			EventManager.RegisterClassHandler(typeof(System.Windows.Controls.ListView),
				UIElement.PreviewKeyDownEvent, new RoutedEventHandler(OnListViewKeyDown));
		}

		private static void OnListViewKeyDown(object sender, RoutedEventArgs args)
		{
			var keyArgs = args as KeyEventArgs;

            // Modifiers must equal exactly Control, so Ctrl+Shift+Space still passes through.
            if (keyArgs?.Key == Key.Space
			    && Keyboard.Modifiers == ModifierKeys.Control)
			{
				args.Handled = true;
			}
		}
	}
}
