/*
 * Declares, as part of Module1, the start-up globals and the ARCHardware.dll entry points that
 * Module1's managed code uses. Fields marked FixedAddressValueType keep one address for their
 * lifetime, so pointers to them stay valid across garbage collections. All imports are Cdecl free
 * functions with SetLastError and SuppressUnmanagedCodeSecurity.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

// Native globals and native functions of this mixed assembly that Module1's code uses under the
// decompiler's short names but that the decompiled Module1 does not declare. Like the other native
// entry points of Module1 they live in the assembly's native part, which is not rebuilt.
internal partial class Module1
{
	// C runtime start-up state
	[FixedAddressValueType]
	internal static int moduleRefCount;

	[FixedAddressValueType]
	internal static bool ad;

	[FixedAddressValueType]
	internal static bool ag;

	/// <summary>
	/// exitListBegin and exitListEnd point at storage of C# function pointers with no arguments and
	/// no result, and exitListSize is unsigned, so it can never go below zero.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* exitListBegin;

	[FixedAddressValueType]
	internal static uint exitListSize;

	[FixedAddressValueType]
	internal unsafe static delegate*<void>* exitListEnd;

	[FixedAddressValueType]
	internal static bool x;

	[FixedAddressValueType]
	internal static bool z;

	/// <summary>
	/// These two lack FixedAddressValueType, so no fixed address is guaranteed for them.
	/// </summary>
	internal static uint __scrt_native_dllmain_reason;

	internal static __scrt_native_startup_state __scrt_current_native_startup_state;

	// C runtime and C++/CLI start-up functions
	[DllImport("ARCHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ba();

	[DllImport("ARCHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int _atexit_m(delegate*<void> p0);

	/// <summary>
	/// U1 reads the one-byte native bool; the default four-byte BOOL would also read three
	/// unrelated bytes and could turn false into true.
	/// </summary>
	[DllImport("ARCHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool bk();

	[DllImport("ARCHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool bl();

	[DllImport("ARCHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void bo();

	[DllImport("ARCHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void cd(CrtImplementationDetails.LanguageSupport* p0);

	[DllImport("ARCHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void cg();

	/// <summary>
	/// cs takes and ct returns a plain object, which P/Invoke marshals by its default rules for
	/// object.
	/// </summary>
	[DllImport("ARCHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void cs(object p0);

	[DllImport("ARCHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern object ct();

	[DllImport("ARCHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void cu();

	[DllImport("ARCHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _app_exit_callback();

	[DllImport("ARCHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _exit_callback();
}
