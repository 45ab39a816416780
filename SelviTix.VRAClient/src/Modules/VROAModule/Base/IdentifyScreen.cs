/*
 * Provides two helpers, one for displays and one for the network. IdentifyScreenHelper shows a
 * numbered, topmost label window on every monitor and closes them all after three seconds or on a
 * key press. IPBroadcaster discovers peers by UDP broadcast on a shared key: a server answers each
 * query with its host name, while SendAsync broadcasts a query and gathers replies for a fixed
 * wait. Both roles receive on one background thread in ListeningProcess, only one role may run at
 * a time, and Stop ends either.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Helpers.Implementations;

using Screen = System.Windows.Forms.Screen;
using Color = System.Windows.Media.Color;

namespace Modules.VROAModule.Base
{
	public static class IdentifyScreenHelper
	{
		public static void IdentifyScreens()
		{
			Window[] windows = new Window[Screen.AllScreens.Length];
			var pic = Graphics.FromHwnd(IntPtr.Zero);
			// WPF places windows in 1/96-inch units, so pixel bounds are scaled by 96 over the
			// system DPI. At 144 DPI the factor is 0.667, so a screen at X = 1920 maps to Left =
			// 1280. Without a device context, the default of 96 gives a factor of 1.
			double dpiX = pic?.DpiX ?? 96.0f;
			double scaleFactor = 96.0 / dpiX;

			for (int i = 0; i < Screen.AllScreens.Length; i++)
			{
				var currScreen = Screen.AllScreens[i];
				Rect screenRect = new Rect(currScreen.Bounds.X, currScreen.Bounds.Y, currScreen.Bounds.Width, currScreen.Bounds.Height);
				uint dpiXInOut = 0;
				uint dpiYInOut = 0;
				WindowsScreenHelper.GetDpiForMonitor(WindowsScreenHelper.MonitorFromPoint(currScreen.Bounds.Location, 2), WindowsScreenHelper.MONITOR_DPI_TYPE.MDT_ANGULAR_DPI, out dpiXInOut, out dpiYInOut);

				var text = new TextBlock()
				{
					Text = $"{Resources.Screen} {i + 1}",
					Foreground = new SolidColorBrush(Colors.White),
					FontWeight = FontWeights.Bold,
					FontSize = 100.0,
					Padding = new Thickness(40, 20, 40, 20),
					HorizontalAlignment = HorizontalAlignment.Center,
					VerticalAlignment = VerticalAlignment.Center
				};

				text.Foreground.Freeze();

				Window window = new Window
				{
					SizeToContent = SizeToContent.WidthAndHeight,
					WindowStyle = WindowStyle.None,
					ResizeMode = ResizeMode.CanMinimize,
					Topmost = true,
					Background = new SolidColorBrush(Color.FromRgb(0, 0, 128)),
					Content = text,
					Left = screenRect.Left,
					Top = screenRect.Top
				};

				window.Background.Freeze();
				windows[i] = window;
				// The handler is declared before assignment so it can unsubscribe itself. It runs
				// once, moving the window to scaled coordinates and maximizing it on that monitor.
				EventHandler onActivated = null;
				onActivated = (sender, e) =>
				{
					window.Activated -= onActivated;
					window.Left = screenRect.Left * scaleFactor;
					window.Top = screenRect.Top * scaleFactor;
					window.WindowState = WindowState.Maximized;
				};
				window.Activated += onActivated;

				window.Show();
			}

			var start = DateTime.Now;
			var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
			timer.Start();
			timer.Tick += (o, args) =>
			{
				// Checked every 50 ms. The 0x8000 bit of GetAsyncKeyState is set while key code 27
				// is held down.
				if ((DateTime.Now - start).TotalMilliseconds >= 3000 || (NativeWindowsHelper.GetAsyncKeyState(27) & 0x8000) != 0)
				{
					timer.Stop();
					foreach (var w in windows)
					{
						w?.Close();
					}
				}
			};
		}
	}

	public class IPBroadcasterAddress
	{
		public string IP;
		public string Name;
	}

	public class IPBroadcaster : PropertyChangeHelper
	{
		private string m_key;
		private int m_port;
		private UdpClient m_udpClient;
		private Thread m_thread;
		private bool m_isServer;

		public IPBroadcaster(string key)
		{
			m_key = key;
		}

		/// <summary>
		/// Both flags depend on m_thread, which Stop resets to null.
		/// </summary>
		public bool IsServerStarted => m_isServer && m_thread != null;
		public bool IsWaiting => !m_isServer && m_thread != null;

		public void StartServer(int port)
		{
			if (m_udpClient != null || m_thread != null)
			{
				throw new Exception("Already running");
			}

			m_isServer = true;
			m_port = port;
			m_thread = new Thread(ListeningProcess);
			m_thread.Start(new Action<string, IPEndPoint>(OnServerData));
			OnPropertyChanged(nameof(IsServerStarted));
		}

		public List<IPBroadcasterAddress> Send(int port, int timeout = 5000)
		{
			List<IPBroadcasterAddress> result = null;
			// Runs SendAsync on a pool thread and blocks until it finishes, so the result is null
			// if no peer answered.
			var task = System.Threading.Tasks.Task.Factory.StartNew(() => { result = SendAsync(port, timeout).Result; });
			task.Wait();
			return result;
		}

		public async System.Threading.Tasks.Task<List<IPBroadcasterAddress>> SendAsync(int port, int timeout = 5000)
		{
			if (m_udpClient != null || m_thread != null)
			{
				throw new Exception("Already running");
			}

			m_port = port;
			List<IPBroadcasterAddress> addresses = null;
			try
			{
				m_udpClient = new UdpClient(port, AddressFamily.InterNetwork);
				m_udpClient.EnableBroadcast = true;
				IPEndPoint ep = new IPEndPoint(IPAddress.Broadcast, port);
				// ListeningProcess reuses the socket created here because it opens its own only
				// when m_udpClient is null, so replies to the broadcast reach this listener.
				StartClient((s, endpoint) =>
				{
					var header = m_key + "_Response";
					if (!s.StartsWith(header)) return;

					// Replies look like key_Response,host. With key X the header is 10 characters,
					// so removing 11 also strips the comma and leaves the host name.
					s = s.Remove(0, header.Length + 1).Trim();
					if (addresses == null) addresses = new List<IPBroadcasterAddress>();
					addresses.Add(new IPBroadcasterAddress() { IP = endpoint.Address.ToString(), Name = s });
				});
				OnPropertyChanged(nameof(IsWaiting));
				byte[] bytes = Encoding.ASCII.GetBytes(m_key + "_Query");
				m_udpClient.Send(bytes, bytes.Length, ep);
				// Replies are collected for the whole timeout before Stop ends the listener. If
				// anything fails, Stop still runs and whatever was gathered is returned, possibly
				// null.
				await System.Threading.Tasks.Task.Delay(timeout);
				Stop();
			}
			catch (Exception)
			{
				Stop();
			}

			return addresses;
		}

		private void StartClient(Action<string, IPEndPoint> onData)
		{
			if (m_thread != null)
			{
				throw new Exception("Already running");
			}

			m_isServer = false;
			m_thread = new Thread(ListeningProcess);
			m_thread.Start(onData);
		}

		private void OnServerData(string data, IPEndPoint endPoint)
		{
			// Only an exact key_Query message is answered, and the reply goes back to the sending
			// endpoint.
			if (data == m_key + "_Query")
			{
				byte[] bytes = Encoding.ASCII.GetBytes(m_key + "_Response," + Dns.GetHostName());
				m_udpClient.Send(bytes, bytes.Length, endPoint);
			}
		}

		public void Stop()
		{
			if (m_udpClient != null)
			{
				// Closing the socket first makes a blocked Receive in the listening thread throw,
				// and its catch swallows the error so the thread can end within the 500 ms join.
				m_udpClient.Close();
			}
			if (m_thread != null)
			{
				if (m_thread.IsAlive)
				{
					if (!m_thread.Join(500))
					{
						m_thread.Abort();
					}
				}

				m_thread = null;
			}

			if (m_udpClient != null)
			{
				m_udpClient.Dispose();
				m_udpClient = null;
			}

			m_isServer = false;
			OnPropertyChanged(nameof(IsServerStarted));
			OnPropertyChanged(nameof(IsWaiting));
		}

		private void ListeningProcess(object state)
		{
			var onData = state as Action<string, IPEndPoint>;
			try
			{
				if (m_udpClient == null)
				{
					m_udpClient = new UdpClient(m_port);
				}
				IPEndPoint ep = new IPEndPoint(IPAddress.Any, m_port);
				// Loops until Stop clears m_udpClient or the socket fails. An empty datagram also
				// ends the thread.
				while (m_udpClient != null)
				{
					byte[] receivedBytes = m_udpClient.Receive(ref ep);
					if (receivedBytes == null || receivedBytes.Length == 0) return;

					string data = Encoding.ASCII.GetString(receivedBytes, 0, receivedBytes.Length);
					if (onData != null)
					{
						onData(data, ep);
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
