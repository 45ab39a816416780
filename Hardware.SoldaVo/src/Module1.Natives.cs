using System.Runtime.InteropServices;
using System.Security;

// Native functions of this mixed assembly that its code uses under the decompiler's short names;
// the first commit holds no Module1 for this assembly. They live in the assembly's native part (the
// device protocol), which is not rebuilt.
internal partial class Module1
{
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Winapi)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint p0);

	[DllImport("SoldaVo.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void lv(ATL.NativeAtlStruct* p0);

	/// <summary>
	/// Sends a HID command (command, index, count, data) to the device.
	/// </summary>
	[DllImport("SoldaVo.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool mq(CHidSwitch* p0, byte p1, ushort p2, int p3, byte* p4, int p5, [MarshalAs(UnmanagedType.U1)] bool p6);

	/// <summary>
	/// CRC-16 over size bytes from start value init.
	/// </summary>
	[DllImport("SoldaVo.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ushort CalcCRC(void* p0, int p1, ushort p2, [MarshalAs(UnmanagedType.U1)] bool p3);
}
