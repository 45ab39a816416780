/*
 * Briefly shows a numbered label on every monitor so the user can match screen numbers to physical
 * displays. For each screen it opens a borderless, topmost, dark blue window at the monitor's raw
 * pixel origin, and on first activation moves it into DPI-scaled units and maximizes it. A
 * DispatcherTimer then closes all windows after three seconds or when the key polled on each tick
 * is held down.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VROAModule.Base
{
	public static class IdentifyScreenHelper
	{
		public static void IdentifyScreens()
		{
			var windows = new Window[System.Windows.Forms.Screen.AllScreens.Length];
			var dpi = System.Drawing.Graphics.FromHwnd(IntPtr.Zero)?.DpiX ?? 96;
			// Converts pixels to WPF device-independent units; at 144 DPI the factor is 96/144 ≈
			// 0.667, so a monitor at X = 1920 becomes Left = 1280.
			var scaleFactor = 96.0 / (dpi);
			for (var i = 0; i < System.Windows.Forms.Screen.AllScreens.Length; i++)
			{
				var screen = System.Windows.Forms.Screen.AllScreens[i];
				var screenRect = new Rect(screen.Bounds.X, screen.Bounds.Y, screen.Bounds.Width, screen.Bounds.Height);
				WindowsScreenHelper.GetDpiForMonitor(WindowsScreenHelper.MonitorFromPoint(screen.Bounds.Location, 2), WindowsScreenHelper.MONITOR_DPI_TYPE.MDT_ANGULAR_DPI, out uint dpiX, out uint _);

				var label = new TextBlock
				{
					Text = $"{Resources.Screen} {i + 1}",
					Foreground = new SolidColorBrush(Colors.White),
					FontWeight = FontWeights.Bold,
					FontSize = 100,
					Padding = new Thickness(40, 20, 40, 20),
					HorizontalAlignment = HorizontalAlignment.Center,
					VerticalAlignment = VerticalAlignment.Center,
				};
				// Freezing makes the brush immutable, so WPF can skip change tracking for it.
				label.Foreground.Freeze();
				var window = new Window
				{
					SizeToContent = SizeToContent.WidthAndHeight,
					WindowStyle = WindowStyle.None,
					ResizeMode = ResizeMode.CanMinimize,
					Topmost = true,
					Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 128)),
					Content = label,
					Left = screenRect.Left,
					Top = screenRect.Top,
				};
				window.Background.Freeze();
				windows[i] = window;
				EventHandler onActivated = null;
				onActivated = (sender, e) =>
				{
					// The handler removes itself so repositioning and maximizing happen only on
					// the first activation, not every time the window regains focus.
					window.Activated -= onActivated;

					window.Left = screenRect.Left * scaleFactor;
					window.Top = screenRect.Top * scaleFactor;
					// Maximizing after the move makes the window fill the monitor it now sits on.
					window.WindowState = WindowState.Maximized;
				};
				window.Activated += onActivated;
				window.Show();
			}
			var startTime = DateTime.Now;
			var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
			timer.Start();
			timer.Tick += (o, args) =>
			{
				// Checked every 50 ms: stops on timeout or when the high bit (0x8000) of the state
				// for key 0x1B is set.
				if ((DateTime.Now - startTime).TotalMilliseconds >= 3000 || (NativeWindowsHelper.GetAsyncKeyState(0x1B) & 0x8000) != 0)
				{
					timer.Stop();
					foreach (var window in windows)
					{
						// Null-conditional because entries that were never filled stay null in the
						// array.
						window?.Close();
					}
				}
			};
		}
	}
}
