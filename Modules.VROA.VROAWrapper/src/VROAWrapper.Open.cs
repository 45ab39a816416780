using System;
using System.Runtime.InteropServices;

namespace Modules.VROA.VROAWrapper;

public partial class VROAWrapper
{
	/// <summary>
	/// Opens the VROA engine on the given port, with a hidden host window owned by the main window
	/// for its messages; the engine's callbacks then go to this wrapper. Returns false when the
	/// engine refuses to open.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public bool Open(IntPtr hWndParent, int port)
	{
		Close();
		NativeMethods.Current = this;
		RegisterCallbacks();
		m_hWnd = NativeMethods.CreateWindowExW(0, "STATIC", "VROA", 0, 0, 0, 0, 0, hWndParent, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
		m_isOpen = NativeMethods.OpenVROA(m_hWnd.ToInt32(), port) != 0;

		if (!m_isOpen)
		{
			Close();
		}
		return m_isOpen;
	}

	/// <summary>
	/// The reward titles, comma separated in playlist order; the engine names a reward by its
	/// place in this list.
	/// </summary>
	public string RewardsTitles
	{
		set
		{
			NativeMethods.SetRewardsTitles(value ?? string.Empty);
			GC.KeepAlive(this);
		}
	}

	/// <summary>
	/// Closes the engine when it is open and drops the host window; safe to call when not open.
	/// </summary>
	public void Close()
	{
		if (m_isOpen)
		{
			m_isOpen = false;
			NativeMethods.CloseVROA();
		}
		DestroyHostWindow();
		if (NativeMethods.Current == this)
		{
			NativeMethods.Current = null;
		}
		GC.KeepAlive(this);
	}
}
