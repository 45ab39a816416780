/*
 * Declares static state and platform-invoke entry points that Module1 uses. The fields have no
 * initialisers, so each starts at its type's default of false, zero or null. Every import targets
 * CommonHardware.dll, sets SetLastError and carries SuppressUnmanagedCodeSecurity. Most arguments
 * are raw pointers, so callers must keep the memory they point to valid and unmoved for each call.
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
	internal static bool agg;

	/// <summary>
	/// FixedAddressValueType keeps this static field, like each other field marked with it, at one
	/// address for its whole lifetime, so a pointer taken to it stays valid across garbage
	/// collections.
	/// </summary>
	[FixedAddressValueType]
	internal static bool agi;

	[FixedAddressValueType]
	internal static int agj;

	[FixedAddressValueType]
	internal static bool agm;

	[FixedAddressValueType]
	internal static bool agp;

	/// <summary>
	/// A pointer to parameterless function pointers; it pairs with __onexitend_m and the count
	/// __exit_list_size_m, which are pinned the same way.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_m;

	[FixedAddressValueType]
	internal static uint __exit_list_size_m;

	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_m;

	/// <summary>
	/// This field and the next lack FixedAddressValueType, so they are ordinary statics with no
	/// fixed-address guarantee.
	/// </summary>
	internal static uint __scrt_native_dllmain_reason;

	internal static __scrt_native_startup_state __scrt_current_native_startup_state;

	/// <summary>
	/// ThisCall passes p0 as the instance pointer (in ECX on x86), so it must point to a live
	/// std.cm; the same holds for the first argument of each ThisCall import below.
	/// </summary>
	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void aho(std.cm* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void aht(std.cm* p0, uint p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ahz();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ajf();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void aju(std.dd* p0, uint p1, std._Value_init_tag* p2);

	/// <summary>
	/// The returned byte* comes back as a raw pointer: the marshaller neither copies nor frees the
	/// memory it points to.
	/// </summary>
	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern byte* ajv(byte* p0, uint p1, std.dl* p2);

	/// <summary>
	/// PreserveSig stays at its default of true, so the int result is returned as is rather than
	/// turned into an exception.
	/// </summary>
	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int amx(_SYSTEMTIME* p0, double* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ani(std.gu* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int _atexit_m(delegate*<void> p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void aru();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void asc();

	/// <summary>
	/// U1 marshals the result as a one-byte bool; the default four-byte BOOL would also read upper
	/// bytes of the return register that the native code need not clear, and could report true
	/// wrongly.
	/// </summary>
	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool atz();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool aua();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void aud();

	/// <summary>
	/// SetLastError makes the runtime save the native error code right after each call, so
	/// Marshal.GetLastWin32Error still returns it after later managed code runs.
	/// </summary>
	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _app_exit_callback();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _exit_callback();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void auu();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void aur(CrtImplementationDetails.LanguageSupport* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void avh(object p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern object avi();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void avj();

	/// <summary>
	/// StdCall, unlike the Cdecl imports, has the callee remove its arguments from the stack; p3 is
	/// a function pointer taking a void*.
	/// </summary>
	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __ehvec_dtor(void* p0, uint p1, uint p2, delegate*<void*, void> p3);
}
