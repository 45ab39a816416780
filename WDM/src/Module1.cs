/*
 * Declares the native calls that the WdmDevice wrapper and WdmHwndHost make: user32 window
 * creation and destruction, and the WDM.dll exports that allocate, build, drive and tear down a
 * native capture device object. A device's life in WdmDevice.Open runs @new(520), then
 * CWdmDevice_Construct on that memory, then SetCallback and Open. The other CWdmDevice_ calls take
 * that pointer as their first argument under ThisCall. The two enumeration calls are Cdecl statics
 * that need no device object.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// The native entry points of this mixed assembly: the video capture device (CWdmDevice) of its
/// native part, which is not rebuilt, and the Win32 window functions.
/// </summary>
internal static unsafe class Module1
{
	/// <summary>
	/// CharSet.Unicode marshals the class and window names as UTF-16 for the W entry point.
	/// WdmHwndHost uses this call to make a visible "Static" child window at the padding offset
	/// with zero size.
	/// </summary>
	[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern HWND__* CreateWindowExW(int exStyle, string className, string windowName, int style, int x, int y, int width, int height, HWND__* parent, IntPtr menu, IntPtr instance, IntPtr param);

	[DllImport("user32.dll", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int DestroyWindow(HWND__* hWnd);

	/// <summary>
	/// The entry point is bound by its exported name, so the memory comes from WDM.dll's own
	/// allocator. WdmDevice.Open asks for 520 bytes and hands the raw block straight to
	/// CWdmDevice_Construct.
	/// </summary>
	[DllImport("WDM.dll", EntryPoint = "??2@YAPAXI@Z", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void* @new(uint size);

	[DllImport("WDM.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void delete(void* p, uint size);

	/// <summary>
	/// Under ThisCall the device pointer is passed as the object the constructor runs on. The
	/// returned pointer is what WdmDevice keeps in m_pDevice.
	/// </summary>
	[DllImport("WDM.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern CWdmDevice* CWdmDevice_Construct(CWdmDevice* device);

	[DllImport("WDM.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void CWdmDevice_Destroy(CWdmDevice* device);

	/// <summary>
	/// WdmDevice.Open passes name and id as pointers from a fixed block, so they are pinned only
	/// for the length of this call. U1 reads the result as a one-byte bool.
	/// </summary>
	[DllImport("WDM.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool CWdmDevice_Open(CWdmDevice* device, char* name, char* id);

	[DllImport("WDM.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void CWdmDevice_Close(CWdmDevice* device);

	/// <summary>
	/// The pointer comes from Marshal.GetFunctionPointerForDelegate. The delegate must stay
	/// referenced, as m_callback does, for as long as the device may call back.
	/// </summary>
	[DllImport("WDM.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void CWdmDevice_SetCallback(CWdmDevice* device, nint callback);

	[DllImport("WDM.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void CWdmDevice_SetWindow(CWdmDevice* device, HWND__* hWnd);

	[DllImport("WDM.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void CWdmDevice_SetVideoWindowPos(CWdmDevice* device, int x, int y, int width, int height);

	[DllImport("WDM.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool CWdmDevice_Start(CWdmDevice* device);

	[DllImport("WDM.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool CWdmDevice_Stop(CWdmDevice* device, [MarshalAs(UnmanagedType.U1)] bool p1);

	[DllImport("WDM.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool CWdmDevice_IsStarted(CWdmDevice* device);

	[DllImport("WDM.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool CWdmDevice_IsCapturing(CWdmDevice* device);

	[DllImport("WDM.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void CWdmDevice_StopCaptureVideo(CWdmDevice* device);

	/// <summary>
	/// WdmDevice passes its PropPages value cast to int, and a null parent when it has no host.
	/// </summary>
	[DllImport("WDM.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool CWdmDevice_ShowProperties(CWdmDevice* device, int page, HWND__* parent);

	[DllImport("WDM.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int CWdmDevice_GetDeviceCount();

	/// <summary>
	/// On success, name and id receive pointers to null-terminated strings. EnumerateDevices copies
	/// them with new string(char*) and skips any index where this returns false.
	/// </summary>
	[DllImport("WDM.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool CWdmDevice_GetDevice(int index, char** name, char** id);
}
