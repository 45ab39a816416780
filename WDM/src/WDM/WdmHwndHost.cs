/*
 * Hosts a native child window inside a WPF Decorator and keeps its handle and its parent's handle.
 * The constructor optionally attaches to a parent and sets the padding. DestroyWindowCore raises
 * EWindowCreated with false before destroying the window, and WndProc leaves every message
 * unhandled.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using WDM;

namespace WDM
{
	public partial class WdmHwndHost : HwndHost
	{
		public virtual event Action<bool, nint, nint> EWindowCreated;

		protected virtual void raise_EWindowCreated(bool created, nint hWnd, nint hParentWnd)
		{
			Action<bool, nint, nint> eWindowCreated = this.EWindowCreated;
			if (eWindowCreated != null)
			{
				eWindowCreated(created, hWnd, hParentWnd);
			}
		}

		public unsafe WdmHwndHost(Decorator parent)
		{
			this.m_hWnd = null;
			this.m_hParentWnd = null;
			this.m_parent = null;
			bool built = false;
			try
			{
				if (parent != null)
				{
					this.Attach(parent);
				}
				this.SetPadding(1);
				built = true;
			}
			finally
			{
				// If Attach or SetPadding throws, the base is disposed here and the exception
				// still propagates.
				if (!built)
				{
					base.Dispose(true);
				}
			}
		}

		public WdmHwndHost() : this(null)
		{
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool IsValid()
		{
			return this.m_hWnd != null;
		}

		public unsafe void Attach(Decorator parent)
		{
			this.m_parent = parent;
			// A Decorator holds one child, so this replaces any existing child; a null parent
			// throws here.
			parent.Child = this;
		}

		public unsafe nint getHwnd()
		{
			// Zero when no window exists.
			nint hWnd = new IntPtr(this.m_hWnd);
			GC.KeepAlive(this);
			return hWnd;
		}

		public unsafe nint getParentHwnd()
		{
			nint hParentWnd = new IntPtr(this.m_hParentWnd);
			GC.KeepAlive(this);
			return hParentWnd;
		}

		public Decorator getParent()
		{
			return this.m_parent;
		}

		public void SetPadding(int size)
		{
			this.m_padding = size;
		}

		protected override unsafe void DestroyWindowCore(HandleRef hwnd)
		{
			if (hwnd.Handle.ToPointer() != null)
			{
				// Raised before DestroyWindow so handlers get the still-live handle; the parent
				// argument is always zero here.
				this.raise_EWindowCreated(false, hwnd.Handle, IntPtr.Zero);
				Module1.DestroyWindow((HWND__*)hwnd.Handle.ToPointer());
				this.m_hWnd = null;
				this.m_hParentWnd = null;
			}
		}

		protected override unsafe nint WndProc(nint hWnd, int msg, nint wParam, nint lParam, ref bool handled)
		{
			// Leaving handled false lets HwndHost's default processing run for every message.
			handled = false;
			GC.KeepAlive(this);
			return IntPtr.Zero;
		}

		protected unsafe HWND__* m_hWnd;
		protected unsafe HWND__* m_hParentWnd;
		protected Decorator m_parent;
		protected int m_padding;
	}
}
