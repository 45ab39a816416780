/*
 * Declares, as part of Module1, the static globals and the RemHit.dll entry points that Module1's
 * managed code reads and calls, plus one generic helper that gets native storage for an engine
 * struct. Each field marked FixedAddressValueType keeps one address for its whole lifetime, so a
 * pointer taken to it stays valid across garbage collections. Every import sets SetLastError and
 * SuppressUnmanagedCodeSecurity, and the calling convention splits them. Cdecl is used for free
 * functions, and ThisCall where p0 is a C++ object pointer passed as this.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using CrtImplementationDetails;

// Native globals and native functions of this mixed assembly that Module1's code uses but that the
// decompiled Module1 does not declare; most keep the decompiler's short names. Like the other native
// entry points of Module1 they live in the assembly's native part, which is not rebuilt.
internal partial class Module1
{
	// C runtime start-up state
	[FixedAddressValueType]
	internal static bool jb;

	[FixedAddressValueType]
	internal static bool jf;

	[FixedAddressValueType]
	internal static bool ji;

	[FixedAddressValueType]
	internal static bool iz;

	[FixedAddressValueType]
	internal static int loadedInstanceCount;

	/// <summary>
	/// ip and iu each point at storage of C# function pointers with no arguments and no result, the
	/// same type that _atexit_m accepts; reading through them needs an unsafe context.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* ip;

	[FixedAddressValueType]
	internal unsafe static delegate*<void>* iu;

	[FixedAddressValueType]
	internal static uint exitListSize;

	/// <summary>
	/// Unlike the fields above, these two carry no FixedAddressValueType, so the runtime gives them
	/// no fixed-address guarantee.
	/// </summary>
	internal static uint __scrt_native_dllmain_reason;

	internal static __scrt_native_startup_state __scrt_current_native_startup_state;

	/// <summary>
	/// The function pointer goes to native code as a raw address. SetLastError makes the runtime
	/// save the Win32 error right after the call, so Marshal.GetLastWin32Error reads this call's
	/// error and not one from later runtime work.
	/// </summary>
	[DllImport("RemHit.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int _atexit_m(delegate*<void> p0);

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void jz();

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ki();

	/// <summary>
	/// For every ThisCall import p0 must be a live pointer of the declared native type, because on
	/// x86 it arrives in ECX as the member function's this; a null or mistyped pointer hands the
	/// native code a wrong object.
	/// </summary>
	[DllImport("RemHit.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void kn(std.k* p0);

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ko(std.j* p0);

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ku(std.av* p0);

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void kv(std.au* p0);

	/// <summary>
	/// lc and ld return raw int pointers, which the garbage collector neither tracks nor frees.
	/// </summary>
	[DllImport("RemHit.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int* lc(std.au* p0, int* p1);

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int* ld(std.au* p0, int p1, int* p2);

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CPixEqualizer.CEqPoint* lf(std.aw* p0, int p1, CPixEqualizer.CEqPoint* p2);

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ma(std.ba* p0);

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void mu(CRMSStreamFilter* p0);

	/// <summary>
	/// my, mz and na share one shape (object, buffer pointer, int) and differ only in element type:
	/// byte, short or int. A buffer from a managed array must stay in a fixed block for the whole
	/// call, since the array can otherwise move.
	/// </summary>
	[DllImport("RemHit.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void my(CRMSStreamFilter* p0, byte* p1, int p2);

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void mz(CRMSStreamFilter* p0, short* p1, int p2);

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void na(CRMSStreamFilter* p0, int* p1, int p2);

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void nh(std.j* p0, uint p1, std._Value_init_tag* p2);

	/// <summary>
	/// ni is Cdecl although p0 is an engine object pointer, so p0 goes on the stack like p1 and p2
	/// instead of in the this register; declaring it ThisCall would shift all three arguments on
	/// x86.
	/// </summary>
	[DllImport("RemHit.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CRMSStreamFilter.CStreamData* ni(CRMSStreamFilter.CStreamData* p0, uint p1, std.m* p2);

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void no(std.j* p0, uint p1);

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void od(object p0);

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern object oe();

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void of();

	/// <summary>
	/// The native result is a one-byte bool, so U1 makes the marshaler read a single byte; the
	/// default four-byte Win32 BOOL would also take in three unrelated bytes and could give true
	/// for a false result.
	/// </summary>
	[DllImport("RemHit.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool oz();

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool pa();

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void pd();

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void pu();

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void pr(LanguageSupport* p0);

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _app_exit_callback();

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _exit_callback();

	// Engine calls of the FFT measurement that the decompiled Module1 does not declare
	[DllImport("RemHit.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern double qy(CPixFFTFilter* p0);

	/// <summary>
	/// qy's double comes back in the x87 floating-point register under x86 ThisCall, and qp passes
	/// its int by value after the CPixSampleFilter this pointer.
	/// </summary>
	[DllImport("RemHit.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void qp(CPixSampleFilter* p0, int p1);

	/// <summary>
	/// The native operator new for one object of the engine type T, as the C++ code's "new T" begins.
	/// </summary>
	internal unsafe static T* New<T>() where T : unmanaged
	{
		// sizeof(T) gives the unmanaged struct's byte size, so a 12-byte T asks @new for 12 bytes;
		// this method runs no constructor, and the result is a typed pointer to that raw block.
		return (T*)@new((uint)sizeof(T));
	}
}
