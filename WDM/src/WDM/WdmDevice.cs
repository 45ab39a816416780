/*
 * Wraps a native capture-device object behind a managed class. Most query and control methods
 * first check IsValid, then call into Module1 through m_pDevice, then call GC.KeepAlive(this) so
 * the object stays reachable while native memory is in use. Each constructed instance takes the
 * single static active slot that GetActiveDevice returns, and disposal clears that slot only if
 * the instance still holds it. Native status callbacks arrive through WdmCallback, which turns
 * state codes into Status values and raises EStatusEvent, on the host window's dispatcher when a
 * host is set.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using WDM;

namespace WDM
{
	public partial class WdmDevice : IDisposable
	{
		/// <summary>
		/// The newest constructed instance replaces any earlier one as the active device, even
		/// while the earlier one is still open.
		/// </summary>
		public unsafe WdmDevice()
		{
			this.m_pDevice = null;
			this.m_hWndHost = null;
			WdmDevice.m_self = this;
		}

		public virtual event Action<WdmDevice, WdmDevice.Status, string> EStatusEvent;

		/// <summary>
		/// The delegate is copied to a local first, so a handler removed on another thread between
		/// the check and the call cannot cause a null invocation.
		/// </summary>
		protected virtual void raise_EStatusEvent(WdmDevice device, WdmDevice.Status status, string text)
		{
			Action<WdmDevice, WdmDevice.Status, string> eStatusEvent = this.EStatusEvent;
			if (eStatusEvent != null)
			{
				eStatusEvent(device, status, text);
			}
		}

		/// <summary>
		/// Returns null before any instance is constructed, and after the instance holding the slot
		/// is disposed.
		/// </summary>
		public static WdmDevice GetActiveDevice()
		{
			return WdmDevice.m_self;
		}

		private void ReleaseOnDispose()
		{
			// The active slot is cleared only while this instance holds it.
			if (WdmDevice.m_self == this)
				WdmDevice.m_self = null;
			this.Close();
		}

		private void ReleaseOnFinalize()
		{
			if (WdmDevice.m_self == this)
				WdmDevice.m_self = null;
			this.Close();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool Open(WdmDevice.WdmDeviceEnum device, WdmHwndHost hWndHost, string companyName, string profileName)
		{
			return this.Open(device.Name, device.Id, hWndHost, companyName, profileName);
		}

		public unsafe void Close()
		{
			// Guarded by the pointer, so a second Close, or Close after Dispose, does nothing.
			if (this.m_pDevice != null)
			{
				// Stop runs first, while m_pDevice is still set, because Stop reaches the native
				// object only through IsValid.
				this.Stop();
				// Clears the native callback before the close and destroy calls, so teardown runs
				// with no callback registered.
				Module1.CWdmDevice_SetCallback((CWdmDevice*)this.m_pDevice, 0);
				Module1.CWdmDevice_Close((CWdmDevice*)this.m_pDevice);
				CWdmDevice* device = (CWdmDevice*)this.m_pDevice;
				if (device != null)
				{
					Module1.CWdmDevice_Destroy((CWdmDevice*)this.m_pDevice);
					Module1.delete(device, 520U);
				}
				this.m_pDevice = null;
				if (this.m_hWndHost != null)
				{
					// The host is asked to re-measure and then released, so later callbacks raise
					// EStatusEvent directly instead of going through its dispatcher.
					this.m_hWndHost.InvalidateMeasure();
					this.m_hWndHost = null;
				}
			}
		}

		public void SetEnvironment(string companyName, string profileName)
		{
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool IsValid()
		{
			void* pDevice = this.m_pDevice;
			if (pDevice != null)
			{
				// Valid only when a native object exists and its byte at offset 368 is nonzero;
				// every method gated on IsValid returns false or does nothing otherwise.
				if (*(sbyte*)((IntPtr)pDevice + 368) != 0)
				{
					GC.KeepAlive(this);
					return true;
				}
			}
			GC.KeepAlive(this);
			return false;
		}

		public unsafe void SetWindow(IntPtr hVideoWnd)
		{
			void* pDevice = this.m_pDevice;
			if (pDevice != null)
			{
				// Unlike the other calls, this needs only a native object, not the IsValid flag.
				Module1.CWdmDevice_SetWindow((CWdmDevice*)pDevice, (HWND__*)hVideoWnd.ToPointer());
			}
			GC.KeepAlive(this);
		}

		public unsafe void SetVideoWindowPos(System.Windows.Rect rect)
		{
			if (this.IsValid())
			{
				// Casting truncates each double toward zero: for example, X 10.7 and Width 639.9
				// become 10 and 639.
				Module1.CWdmDevice_SetVideoWindowPos((CWdmDevice*)this.m_pDevice, (int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
			}
			GC.KeepAlive(this);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Start()
		{
			bool started;
			if (this.IsValid())
			{
				started = Module1.CWdmDevice_Start((CWdmDevice*)this.m_pDevice);
			}
			else
			{
				started = false;
			}
			GC.KeepAlive(this);
			return started;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Stop()
		{
			bool stopped;
			if (this.IsValid())
			{
				stopped = Module1.CWdmDevice_Stop((CWdmDevice*)this.m_pDevice, false);
			}
			else
			{
				stopped = false;
			}
			GC.KeepAlive(this);
			return stopped;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool IsStarted()
		{
			bool started;
			if (this.IsValid())
			{
				started = Module1.CWdmDevice_IsStarted((CWdmDevice*)this.m_pDevice);
			}
			else
			{
				started = false;
			}
			GC.KeepAlive(this);
			return started;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool IsCapturing()
		{
			bool capturing;
			if (this.IsValid())
			{
				capturing = Module1.CWdmDevice_IsCapturing((CWdmDevice*)this.m_pDevice);
			}
			else
			{
				capturing = false;
			}
			GC.KeepAlive(this);
			return capturing;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool HaveProperties(WdmDevice.PropPages page)
		{
			void* pDevice = this.m_pDevice;
			if (pDevice == null)
			{
				GC.KeepAlive(this);
				return false;
			}
			// Each page maps to one bit of the flag word at offset 364: source is bit 0, adjust
			// bit 1, format bit 2, setup bit 3; e.g. 0x5 means source and format. Without an open
			// device every page returns false.
			int pageFlags = *(int*)((IntPtr)pDevice + 364);
			// Values up to propVideoFormat are setup, source and format; any other value is
			// checked only against propVideoAdjust.
			if (page <= WdmDevice.PropPages.propVideoFormat)
			{
				if (page == WdmDevice.PropPages.propSetup)
				{
					GC.KeepAlive(this);
					return (pageFlags >> 3 & 1) != 0;
				}
				if (page == WdmDevice.PropPages.propVideoSource)
				{
					GC.KeepAlive(this);
					return (pageFlags & 1) != 0;
				}
				if (page == WdmDevice.PropPages.propVideoFormat)
				{
					GC.KeepAlive(this);
					return (pageFlags >> 2 & 1) != 0;
				}
			}
			else
			{
				if (page == WdmDevice.PropPages.propVideoAdjust)
				{
					GC.KeepAlive(this);
					return (pageFlags >> 1 & 1) != 0;
				}
			}
			// Undefined page values such as -1 or 7 match no branch and return false.
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool ShowProperties(WdmDevice.PropPages page)
		{
			bool result;
			if (!this.IsValid())
			{
				result = false;
			}
			else
			{
				// The page display is queued on the calling thread's dispatcher, so true only
				// means it was queued; ShowPropertiesInvoker's own result is discarded.
				Dispatcher.CurrentDispatcher.BeginInvoke(new Func<WdmDevice.PropPages, bool>(this.ShowPropertiesInvoker), new object[]
				{
					page
				});
				GC.KeepAlive(this);
				result = true;
			}
			return result;
		}

		public unsafe void StopCaptureVideo()
		{
			if (this.IsValid())
			{
				Module1.CWdmDevice_StopCaptureVideo((CWdmDevice*)this.m_pDevice);
			}
			GC.KeepAlive(this);
		}

		protected void StatusEventInvoker(WdmDevice.Status status, string text)
		{
			this.raise_EStatusEvent(this, status, text);
		}

		/// <summary>
		/// Native state codes don't follow Status's numeric order: code 4 becomes Button (value 6),
		/// and code 7 becomes Capture (value 3).
		/// </summary>
		public unsafe void WdmCallback(int State, char* Text)
		{
			WdmDevice.Status status;
			switch (State)
			{
			case 1:
				status = WdmDevice.Status.Start;
				break;
			case 2:
				status = WdmDevice.Status.Stop;
				break;
			case 3:
				status = WdmDevice.Status.Info;
				break;
			case 4:
				status = WdmDevice.Status.Button;
				break;
			case 5:
				status = WdmDevice.Status.ButtonLeft;
				break;
			case 6:
				status = WdmDevice.Status.ButtonRight;
				break;
			case 7:
				status = WdmDevice.Status.Capture;
				break;
			case 8:
				status = WdmDevice.Status.CaptureLeft;
				break;
			case 9:
				status = WdmDevice.Status.CaptureRight;
				break;
			default:
				// Codes outside 1 to 9 are dropped without raising any event.
				return;
			}
			// With a host, the event is queued asynchronously on the host's dispatcher, and the
			// text is copied into a managed string now, so the queued call never reads the native
			// buffer.
			WdmHwndHost hWndHost = this.m_hWndHost;
			if (hWndHost != null)
			{
				hWndHost.Dispatcher.BeginInvoke(new Action<WdmDevice.Status, string>(this.StatusEventInvoker), new object[]
				{
					status,
					(Text == null) ? null : new string(Text)
				});
			}
			else
			{
				// Without a host, the event is raised synchronously on whatever thread made the
				// callback.
				this.raise_EStatusEvent(this, status, (Text == null) ? null : new string(Text));
			}
		}

		/// <summary>
		/// Both branches do the same thing: release the active slot if this instance holds it, then
		/// Close.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				if (WdmDevice.m_self == this)
					WdmDevice.m_self = null;
				this.Close();
			}
			else
			{
				if (WdmDevice.m_self == this)
					WdmDevice.m_self = null;
				this.Close();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			// Called after Dispose(true), so no finalizer runs afterward for this already
			// torn-down object.
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		protected unsafe void* m_pDevice;
		protected WdmHwndHost m_hWndHost;
		protected static WdmDevice m_self;

		public class WdmDeviceEnum
		{
			public WdmDeviceEnum(string name, string id)
			{
				this.Name = name;
				this.Id = id;
			}

			public WdmDeviceEnum()
			{
				this.Name = null;
				this.Id = null;
			}

			[return: MarshalAs(UnmanagedType.U1)]
			public bool Equals(WdmDevice.WdmDeviceEnum c)
			{
				// c must not be null, since its fields are read directly.
				return this.Equals(c.Name, c.Id);
			}

			/// <summary>
			/// Matches when the ids are equal; when they differ, it still matches if the given id
			/// is null or empty and the names are equal. For Name "Cam" and Id "X", ("Cam", "")
			/// gives true and ("Cam", "Y") gives false.
			/// </summary>
			[return: MarshalAs(UnmanagedType.U1)]
			public bool Equals(string name, string id)
			{
				if (!(this.Id == id))
				{
					bool different = !string.IsNullOrEmpty(id);
					if (!different)
					{
						different = !(this.Name == name);
					}
					if (different)
					{
						GC.KeepAlive(this);
						return false;
					}
				}
				GC.KeepAlive(this);
				return true;
			}

			public override string ToString()
			{
				return this.Name;
			}

			public string Name;

			public string Id;
		}

		public enum PropPages
		{
			propSetup,
			propVideoSource,
			propVideoFormat,
			propVideoAdjust
		}

		public enum Status
		{
			Start,
			Stop,
			Info,
			Capture,
			CaptureLeft,
			CaptureRight,
			Button,
			ButtonLeft,
			ButtonRight
		}

		public enum VideoQuality
		{
			Default = -1,
			AVI,
			CbrFair,
			CbrGood,
			CbrBest,
			VbrFair = 75,
			VbrGood = 80,
			VbrBest = 85,
			VbrInsane = 90
		}
	}
}
