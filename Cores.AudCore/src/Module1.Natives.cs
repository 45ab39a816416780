/*
 * Declares static native state and P/Invoke entry points into AudCore.dll for Module1, grouped by
 * the comments into C runtime state, C++ library vector members and start-up functions. Each
 * import sets SetLastError, so the runtime saves the native last error after the call for
 * Marshal.GetLastWin32Error. Each import also sets SuppressUnmanagedCodeSecurity, which skips the
 * per-call security stack walk on the .NET Framework. The fields marked FixedAddressValueType keep
 * one address for their whole lifetime, so a pointer that native code takes to them stays valid.
 * No call order is enforced here, and callers pass raw pointers that must point to live native
 * objects.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

// Native globals and native functions of this mixed assembly that Module1's code uses but that the
// decompiled Module1 does not declare; most keep the decompiler's short names. Like the other native
// entry points of Module1 they live in the assembly's native part, which is not rebuilt.
internal unsafe partial class Module1
{
	// C runtime start-up state
	[FixedAddressValueType]
	internal static bool it;

	[FixedAddressValueType]
	internal static bool iv;

	[FixedAddressValueType]
	internal static int loadedInstanceCount;

	[FixedAddressValueType]
	internal static bool iz;

	[FixedAddressValueType]
	internal static bool jc;

	[FixedAddressValueType]
	internal static delegate*<void>* jm;

	[FixedAddressValueType]
	internal static uint exitListSize;

	[FixedAddressValueType]
	internal static delegate*<void>* jq;

	internal static uint __scrt_native_dllmain_reason;

	internal static __scrt_native_startup_state __scrt_current_native_startup_state;

	// vector<> members of the C++ library
	[DllImport("AudCore.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void kc(std.aj* p0);

	/// <summary>
	/// ThisCall passes p0 as the native member function's this pointer, so it must point to an
	/// object of that type that has already been constructed, and the remaining parameters follow
	/// as ordinary arguments.
	/// </summary>
	[DllImport("AudCore.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void kd(std.ak* p0);

	[DllImport("AudCore.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ke(std.ak* p0, uint p1, std._Value_init_tag* p2);

	/// <summary>
	/// With Cdecl every argument goes on the stack and the caller pops them, the convention of free
	/// native functions rather than member functions.
	/// </summary>
	[DllImport("AudCore.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int* kf(int* p0, uint p1, std.al* p2);

	[DllImport("AudCore.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void kw();

	[DllImport("AudCore.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern CPixEqualizer.CEqPoint* lj(std.bf* p0, int p1, CPixEqualizer.CEqPoint* p2);

	[DllImport("AudCore.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int* ml(std.ak* p0, int* p1);

	[DllImport("AudCore.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int* mm(std.ak* p0, int p1, int* p2);

	// C runtime and C++/CLI start-up functions
	[DllImport("AudCore.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ly();

	[DllImport("AudCore.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int _atexit_m(delegate*<void> p0);

	/// <summary>
	/// U1 marshals the return as the one-byte native bool, whereas the default four-byte BOOL would
	/// read three more bytes than the function sets.
	/// </summary>
	[DllImport("AudCore.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool mu();

	[DllImport("AudCore.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool mv();

	[DllImport("AudCore.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void my();

	[DllImport("AudCore.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _app_exit_callback();

	[DllImport("AudCore.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _exit_callback();

	[DllImport("AudCore.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void nm(CrtImplementationDetails.LanguageSupport* p0);

	[DllImport("AudCore.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void np();

	[DllImport("AudCore.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void oc(object p0);

	[DllImport("AudCore.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern object od();

	[DllImport("AudCore.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void oe();
}
