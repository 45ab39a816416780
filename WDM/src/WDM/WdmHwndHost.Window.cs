using System;
using System.Runtime.InteropServices;

namespace WDM
{
	public partial class WdmHwndHost
	{
		private const int WS_CHILD = 0x40000000;
		private const int WS_VISIBLE = 0x10000000;
		private const int WS_CLIPCHILDREN = 0x02000000;

		/// <summary>
		/// Creates the child window the device draws its video into, inset from the parent by the
		/// padding, and tells subscribers with true, the window and its parent.
		/// </summary>
		protected override unsafe HandleRef BuildWindowCore(HandleRef hwndParent)
		{
			this.m_hParentWnd = (HWND__*)hwndParent.Handle.ToPointer();
			this.m_hWnd = Module1.CreateWindowExW(0, "Static", "", WS_CHILD | WS_VISIBLE | WS_CLIPCHILDREN, this.m_padding, this.m_padding, 0, 0, this.m_hParentWnd, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			this.raise_EWindowCreated(true, new IntPtr(this.m_hWnd), hwndParent.Handle);
			return new HandleRef(this, new IntPtr(this.m_hWnd));
		}
	}
}
