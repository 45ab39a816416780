using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace WDM
{
	public partial class WdmDevice
	{
		/// <summary>
		/// The native device calls back with its state and a text.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private unsafe delegate void WdmCallbackDelegate(int state, char* text);

		// Held for as long as the native device may call back through it.
		private WdmCallbackDelegate m_callback;

		~WdmDevice()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// The video capture devices of the computer.
		/// </summary>
		public static unsafe IList<WdmDevice.WdmDeviceEnum> EnumerateDevices()
		{
			List<WdmDevice.WdmDeviceEnum> devices = new List<WdmDevice.WdmDeviceEnum>();
			int count = Module1.CWdmDevice_GetDeviceCount();
			for (int i = 0; i < count; i++)
			{
				char* name;
				char* id;
				if (Module1.CWdmDevice_GetDevice(i, &name, &id))
				{
					devices.Add(new WdmDevice.WdmDeviceEnum(new string(name), new string(id)));
				}
			}
			return devices;
		}

		/// <summary>
		/// Opens the device and shows its video in the host's window, once that exists. Any device
		/// open before is closed first.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Open(string name, string id, WdmHwndHost hWndHost, string companyName, string profileName)
		{
			this.Close();
			this.SetEnvironment(companyName, profileName);
			CWdmDevice* device = Module1.CWdmDevice_Construct((CWdmDevice*)Module1.@new(520U));
			this.m_pDevice = device;
			this.m_callback = new WdmCallbackDelegate(this.WdmCallback);
			Module1.CWdmDevice_SetCallback(device, Marshal.GetFunctionPointerForDelegate(this.m_callback));
			bool opened;
			fixed (char* pName = name, pId = id)
			{
				opened = Module1.CWdmDevice_Open(device, pName, pId);
			}
			if (!opened)
			{
				this.Close();
				return false;
			}
			this.m_hWndHost = hWndHost;
			if (hWndHost != null)
			{
				hWndHost.EWindowCreated += this.OnWindowCreated;
				if (hWndHost.IsValid())
				{
					this.SetWindow(hWndHost.getHwnd());
				}
			}
			return true;
		}

		private void OnWindowCreated(bool created, nint hWnd, nint hParentWnd)
		{
			// A device closed since has no window to take.
			if (this.m_hWndHost != null)
			{
				this.SetWindow(created ? hWnd : IntPtr.Zero);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool ShowPropertiesInvoker(WdmDevice.PropPages page)
		{
			if (!this.IsValid())
			{
				return false;
			}
			HWND__* parent = (this.m_hWndHost != null) ? (HWND__*)(void*)this.m_hWndHost.getParentHwnd() : null;
			return Module1.CWdmDevice_ShowProperties((CWdmDevice*)this.m_pDevice, (int)page, parent);
		}
	}
}
