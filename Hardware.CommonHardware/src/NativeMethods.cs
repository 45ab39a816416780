using System;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// The native device look-ups that BaseHardwareDevice calls, in the call shape the code uses (a 0
/// stands for an unused native argument). Like Module1's entry points they live in the assembly's
/// native part, which is not rebuilt.
/// </summary>
internal static class NativeMethods
{
	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool CheckDevicePresent(int vid, int pid, int p2, int p3);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool CheckDevicePresent(char* deviceId, int p1, int p2);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool PixCheckDevicePresent(char* deviceId, Guid* deviceClass, int p2);
}
