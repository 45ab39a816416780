/*
 * Shows an OK message box with an exclamation icon by queuing it on the calling thread's
 * dispatcher, so Show returns before the box appears.
 */
using System;
using System.Windows;
using System.Windows.Threading;

internal class WdmMessageBox
{
	public static void Show(string msg, string title)
	{
		Dispatcher.CurrentDispatcher.BeginInvoke(new Action<string, string>(WdmMessageBox.DoShow), new object[]
		{
			msg,
			title
		});
	}

	private static void DoShow(string msg, string title)
	{
		MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
	}
}
