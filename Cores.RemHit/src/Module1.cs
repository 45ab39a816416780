/*
 * Managed half of a mixed native and managed module: it binds entry points in RemHit.dll and
 * KERNEL32, rebuilds small vector, allocation and sample-walking helpers over raw 32-bit memory
 * layouts, and runs module load and unload bookkeeping. Vector helpers read a header of three
 * 4-byte words, first, last and end of capacity, grow capacity by half, and cap it at a
 * per-element maximum count. Sample iterators are set up from a CPixAudioFormat, then stepped by a
 * stride of samples while a remaining count runs down. A Monitor lock, created on the first
 * AddLockRef and counted by lockRefCount, guards the at-exit callback lists, whose bounds are kept
 * only in encoded form. InitializeModule counts loaded instances and, when loading throws, unwinds
 * through CleanupAfterFailedLoad before raising ModuleLoadException with the last stage message.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using CrtImplementationDetails;

internal partial class Module1
{
	/// <summary>
	/// Encoded end of the app-domain exit list, one slot past the last registered callback.
	/// _initatexit_app_domain starts it equal to the begin pointer, so an empty list has end equal
	/// to begin. It is only usable after DecodePointer.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Holds a GCHandle as a raw pointer. GetLockHandle turns it back into a GCHandle and treats
	/// null as no handle. SetLockObject clears it before passing the new lock object to od.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* lockHandle;

	/// <summary>
	/// Number of InitializeLock callers still holding the lock. AddLockRef resets it to zero when
	/// it creates the lock object and then adds one; ReleaseLockRef calls of once it falls to zero,
	/// so each AddLockRef needs exactly one matching ReleaseLockRef.
	/// </summary>
	[FixedAddressValueType]
	internal static int lockRefCount;

	/// <summary>
	/// Capacity of the app-domain exit list counted in 4-byte slots, not bytes. It starts at 32 to
	/// match the 128-byte block from _initatexit_app_domain, and _atexit_helper raises it as the
	/// block grows.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	/// <summary>
	/// Encoded start of the app-domain exit list block. Decoded, it is also the HGLOBAL given to
	/// Marshal.ReAllocHGlobal when the list grows, so it must keep pointing at the start of that
	/// block.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// Load stage marker; ResetVtablesProgress puts it back to Progress.NotStarted.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress vtablesProgress;

	/// <summary>
	/// Gate for unload work: the first OnDomainUnload swaps it from 0 to 1 with
	/// Interlocked.Exchange, and every later call sees 1 and skips, so the exit callbacks run at
	/// most once until ResetExitInProgress clears it.
	/// </summary>
	[FixedAddressValueType]
	internal static int exitInProgress;

	/// <summary>
	/// Load stage marker; ResetNativeProgress puts it back to Progress.NotStarted.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress nativeProgress;

	/// <summary>
	/// OnDomainUnload does nothing while this is zero. ResetDomainInitialized sets it back to zero.
	/// </summary>
	[FixedAddressValueType]
	internal static int domainInitialized;

	/// <summary>
	/// Load stage marker; ResetProcessProgress puts it back to Progress.NotStarted.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress processProgress;

	/// <summary>
	/// Set back to false by ResetInitialized.
	/// </summary>
	[FixedAddressValueType]
	internal static bool initialized;

	/// <summary>
	/// Load stage marker; ResetAppDomainProgress puts it back to Progress.NotStarted.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress appDomainProgress;

	/// <summary>
	/// Reverses EncodePointer. _atexit_helper passes both stored list bounds through it before
	/// doing any pointer arithmetic, since the stored values are not usable addresses.
	/// </summary>
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Winapi)]
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	public unsafe extern static void* DecodePointer(void* _Ptr);

	/// <summary>
	/// Every value written into an exit-list begin or end field goes through this call, and every
	/// read goes back through DecodePointer; mixing a raw pointer into those fields would break the
	/// pairing.
	/// </summary>
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Winapi)]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SuppressUnmanagedCodeSecurity]
	[SecurityCritical]
	public unsafe extern static void* EncodePointer(void* _Ptr);

	/// <summary>
	/// The native entry points from here on are bound from RemHit.dll. Those marked ThisCall pass
	/// p0 as the native this pointer of the object named by its type; Cdecl and StdCall ones are
	/// plain functions with no instance.
	/// </summary>
	[DllImport("RemHit.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static ATL.CAtlComModule* AtlComModuleConstruct(ATL.CAtlComModule* p0);

	/// <summary>
	/// Paired with AtlComModuleConstruct on the same module storage.
	/// </summary>
	[DllImport("RemHit.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void AtlComModuleDestruct(ATL.CAtlComModule* p0);

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void AtlComModuleTerm(ATL.CAtlComModule* p0);

	/// <summary>
	/// Returns a CEvent pointer; EventReset reads the handle stored 4 bytes into such an object.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CEvent* GetGlobalEvent();

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static ATL.h* GetGlobalString();

	/// <summary>
	/// This and the other FFTFilter calls take the FFT filter instance as p0.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static std.i* FFTFilterGetBands(CPixFFTFilter* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static double FFTFilterGetValue(CPixFFTFilter* p0, double p1);

	/// <summary>
	/// Level and peak readers return doubles from the sample filter given as p0.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static double SampleFilterGetLevel(CPixSampleFilter* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static double SampleFilterGetPeak(CPixSampleFilter* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void SampleFilterSetMode(CPixSampleFilter* p0, int p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static ATL.h* StringConstruct(ATL.h* p0);

	/// <summary>
	/// Returns the character buffer of an ATL.l string; the string types appear here only as opaque
	/// pointers.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static char* SimpleStringGetBuffer(ATL.l* p0);

	/// <summary>
	/// AllocateAligned calls this when the raw allocation returns null, before setting its result
	/// to null.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void _invalid_parameter_noinfo_noreturn();

	/// <summary>
	/// Constructor imports like this one take the storage to build in as p0 and return a pointer of
	/// the same type.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixSampleFilter* SampleFilterConstruct(CPixSampleFilter* p0, double p1, int p2);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void SampleFilterSetEvent(CPixSampleFilter* p0, CEvent* p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void SampleFilterSetInterval(CPixSampleFilter* p0, double p1);

	/// <summary>
	/// Takes two sample vectors of type std.k, the layout whose three pointer words
	/// SampleVectorConstruct zeroes.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void SampleFilterGetSamples(CPixSampleFilter* p0, std.k* p1, std.k* p2, [MarshalAs(UnmanagedType.U1)] bool p3);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixFFTFilter* FFTFilterConstruct(CPixFFTFilter* p0);

	/// <summary>
	/// Five int settings are passed straight through with no checks on the managed side.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void FFTFilterSetup(CPixFFTFilter* p0, int p1, int p2, int p3, int p4, int p5);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static double FFTFilterGetFrequency(CPixFFTFilter* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void FFTFilterSetEvent(CPixFFTFilter* p0, CEvent* p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void FFTFilterSetSize(CPixFFTFilter* p0, int p1);

	/// <summary>
	/// The final bool is marshalled as one byte, like every bool parameter marked U1 in this list.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void FFTFilterSetRange(CPixFFTFilter* p0, double p1, double p2, double p3, double p4, [MarshalAs(UnmanagedType.U1)] bool p5);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void FFTFilterSetBands(CPixFFTFilter* p0, int p1, int p2, int p3, int p4);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void FFTFilterGetResult(CPixFFTFilter* p0, int p1, std.i* p2, double* p3);

	/// <summary>
	/// The critical section calls are bound from RemHit.dll here. CriticalSectionInit,
	/// CriticalSectionLock and CriticalSectionUnlock all pass the CRITICAL_SECTION found 8 bytes
	/// into a CCriticalSection.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);

	/// <summary>
	/// Plain C free, distinct from the two delete overloads below.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void free(void* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	/// <summary>
	/// EventReset calls this with the handle read from a CEvent.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static int ResetEvent(void* p0);

	/// <summary>
	/// ThrowHResult calls this for its one special HRESULT.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void AfxThrowMemoryException();

	/// <summary>
	/// ThrowHResult passes every other HRESULT here unchanged.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void AfxThrowOleException(int p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static int SetEvent(void* p0);

	/// <summary>
	/// CriticalSectionInit reads this right after a failed initialization to build its HRESULT.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static uint GetLastError();

	/// <summary>
	/// Sized delete: p1 carries the byte size of the block. DeletePointer uses the one-argument
	/// overload that follows.
	/// </summary>
	[DllImport("RemHit.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void delete(void* p0, uint p1);

	[DllImport("RemHit.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void delete(void* p0);

	/// <summary>
	/// Copy and destroy of std exception data take the data by pointer; the managed side never
	/// looks inside it.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

	/// <summary>
	/// Multi-filter calls take the CPixMultiFilter instance as p0 and base-class CPixAudioFilter
	/// pointers for the filters they hold.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixMultiFilter* MultiFilterConstruct(CPixMultiFilter* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void MultiFilterAdd(CPixMultiFilter* p0, CPixAudioFilter* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void MultiFilterClear(CPixMultiFilter* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void MultiFilterEnable(CPixMultiFilter* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	/// <summary>
	/// Takes a narrow, sbyte-based string pointer rather than the char pointer used by the string
	/// calls.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void RaiseError(sbyte* p0);

	/// <summary>
	/// Raw allocation used by AllocateAligned and by the Allocate helpers for blocks under 4096
	/// bytes; AllocateAligned treats null from it as failure.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void* @new(uint p0);

	/// <summary>
	/// Waits on p0 handles read from the array p1; p2 is the wait-all flag as an int and p3 a
	/// timeout in the Win32 shape.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static uint WaitForMultipleObjects(uint p0, void** p1, int p2, uint p3);

	/// <summary>
	/// Overlap-tolerant copy used by CopyInts and CopyStreams; both return the end of the
	/// destination range themselves rather than this call's result.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void* memmove(void* p0, void* p1, uint p2);

	/// <summary>
	/// Frees a block with its byte size as p1.
	/// </summary>
	[DllImport("RemHit.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void DeallocateBlock(void* p0, uint p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void __std_exception_destroy(__std_exception_data* p0);

	/// <summary>
	/// Event constructor: p1 and p2 are int flags, p3 a name and p4 security attributes, in the
	/// shape of the Win32 event creation arguments.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CEvent* EventConstruct(CEvent* p0, int p1, int p2, char* p3, _SECURITY_ATTRIBUTES* p4);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CIIRFilter* IirFilterConstruct(CIIRFilter* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	/// <summary>
	/// Filter setup with two ints, two doubles and an int, passed through unchanged.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void IirFilterSetup(CIIRFilter* p0, int p1, int p2, double p3, double p4, int p5);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void IirFilterReset(CIIRFilter* p0);

	/// <summary>
	/// The __Cxx exception imports are used by C++ exception handling code; this file itself calls
	/// none of them.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static int __CxxQueryExceptionSize();

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static int __CxxDetectRethrow(void* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void __CxxUnregisterExceptionObject(void* p0, int p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CGainControlFilter* GainControlConstruct(CGainControlFilter* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	/// <summary>
	/// Returns the gain for the channel index p1.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static double GainControlGetGain(CGainControlFilter* p0, int p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static int __CxxRegisterExceptionObject(void* p0, void* p1);

	/// <summary>
	/// Builds a format from three ints and a bool; the AudioFormatGet imports below read the values
	/// back.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixAudioFormat* AudioFormatConstruct(CPixAudioFormat* p0, int p1, int p2, int p3, [MarshalAs(UnmanagedType.U1)] bool p4);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixEqualizer* EqualizerConstruct(CPixEqualizer* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixEqualizer.CEqPoint* EqPointConstruct(CPixEqualizer.CEqPoint* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixEqualizer.CEqPoint* EqPointConstruct(CPixEqualizer.CEqPoint* p0, CPixEqualizer.CEqPoint* p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixEqualizer.CEqData* EqDataConstruct(CPixEqualizer.CEqData* p0);

	/// <summary>
	/// Bool results marked U1 are read as one native byte; without that mark the marshaller would
	/// expect a 4-byte Win32 BOOL.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe extern static bool EqDataIsValid(CPixEqualizer.CEqData* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void EqDataDestruct(CPixEqualizer.CEqData* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void EqDataClear(CPixEqualizer.CEqData* p0);

	/// <summary>
	/// Gives the equalizer a CEqData pointer plus an int and a bool.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void EqualizerSetData(CPixEqualizer* p0, CPixEqualizer.CEqData* p1, int p2, [MarshalAs(UnmanagedType.U1)] bool p3);

	/// <summary>
	/// Fills an int vector and a value vector, the std.au and std.av types whose destruct helpers
	/// appear further down.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe extern static bool EqualizerGetCurve(CPixEqualizer* p0, int p1, std.au* p2, std.av* p3);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixAudioDevice* AudioDeviceConstruct(CPixAudioDevice* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void AudioDeviceDestruct(CPixAudioDevice* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static ATL.h* StringConstruct(ATL.h* p0, char* p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static ATL.h* StringConstruct(ATL.h* p0, ATL.h* p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void StringDestruct(ATL.h* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe extern static bool SimpleStringIsEmpty(ATL.l* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void SimpleStringDestruct(ATL.l* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static ATL.l* SimpleStringConstruct(ATL.l* p0, ATL.IAtlStringMgr* p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void* Allocate(uint p0);

	/// <summary>
	/// Fills the std.ba list passed in p0; DeviceListDestruct later hands such a list to ma.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static std.ba* EnumerateDevices(std.ba* p0, CPixAudio.CPixAudioAPI p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe extern static bool AudioDeviceOpen(CPixAudioDevice* p0, CPixAudio.CPixAudioAPI p1, CPixAudio.__CPixDeviceData* p2, [MarshalAs(UnmanagedType.U1)] bool p3, [MarshalAs(UnmanagedType.U1)] bool p4);

	/// <summary>
	/// Builds an ATL.h string in p0 from the text in p1.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static ATL.h* PixVidPidExtract(ATL.h* p0, char* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static ATL.IAtlStringMgr* AfxGetStringManager();

	/// <summary>
	/// Plain function, not ThisCall: it returns a new producer pointer rather than taking storage
	/// to build in.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixInputProducer* CreateInputProducer(CPixAudio.CPixAudioAPI p0, CPixAudio.__CPixDeviceData* p1, CPixAudioFormat* p2, int p3, int p4);

	/// <summary>
	/// The mixer binds to a device, a window handle, an int and a bool; AudioMixerDestruct is its
	/// counterpart.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixAudioMixer* AudioMixerConstruct(CPixAudioMixer* p0, CPixAudio.__CPixDeviceData* p1, HWND__* p2, int p3, [MarshalAs(UnmanagedType.U1)] bool p4);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void AudioMixerDestruct(CPixAudioMixer* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixMixerLine* AudioMixerGetLine(CPixAudioMixer* p0, int p1, int p2);

	/// <summary>
	/// Adds a filter to an audio object; the bool p2 is marshalled as one byte.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void AudioAddFilter(CPixAudio* p0, CPixAudioFilter* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixAudioReader* AudioReaderConstruct(CPixAudioReader* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixAudioFormat* AudioFormatConstruct(CPixAudioFormat* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void AudioFormatSet(CPixAudioFormat* p0, int p1, int p2, int p3, [MarshalAs(UnmanagedType.U1)] bool p4);

	/// <summary>
	/// Writes the audio object's format into the caller's storage p1 and returns a CPixAudioFormat
	/// pointer.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixAudioFormat* AudioGetFormat(CPixAudio* p0, CPixAudioFormat* p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static int ProducerGetStatus(CPixAudioProducer* p0);

	/// <summary>
	/// Sets a level for the producer index p1 of a mux.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe extern static bool MuxSetLevel(CPixAudioMux* p0, int p1, double p2, double p3);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixAudioProducer* ProxyGetProducer(CPixProducerProxy* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixFilteredProducer* FilteredProducerConstruct(CPixFilteredProducer* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixFilteredProducer* FilteredProducerConstruct(CPixFilteredProducer* p0, CPixAudioProducer* p1, CPixAudioFilter* p2, [MarshalAs(UnmanagedType.U1)] bool p3);

	/// <summary>
	/// Fetches the filter at index p1 of a filtered producer.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixAudioFilter* FilteredProducerGetFilter(CPixFilteredProducer* p0, int p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void GainFilterEnable(CPixGainFilter* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	/// <summary>
	/// Sets a threshold as a double plus an int.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void CompressorSetThreshold(CPixCompressorFilter* p0, double p1, int p2);

	/// <summary>
	/// EqPoint constructor with two ints, two doubles and a bool; the one-argument copy constructor
	/// is what EqPointVectorAppend and the EqPointBuffer helpers call.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixEqualizer.CEqPoint* EqPointConstruct(CPixEqualizer.CEqPoint* p0, int p1, int p2, double p3, double p4, [MarshalAs(UnmanagedType.U1)] bool p5);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void PulseFilterSetPeriod(CPixPulseFilter* p0, int p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixAudioDevices* AudioDevicesConstruct(CPixAudioDevices* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void AudioDevicesDestruct(CPixAudioDevices* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixAudioMux* MuxConstruct(CPixAudioMux* p0, char* p1);

	/// <summary>
	/// Two overloads: one with two int arguments before the bool, one with only the bool.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static int MuxAddProducer(CPixAudioMux* p0, CPixAudioProducer* p1, int p2, int p3, [MarshalAs(UnmanagedType.U1)] bool p4);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static int MuxAddProducer(CPixAudioMux* p0, CPixAudioProducer* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void MuxSetChannel(CPixAudioMux* p0, int p1, int p2);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void MuxDestruct(CPixAudioMux* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixCompressorFilter* CompressorConstruct(CPixCompressorFilter* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void CompressorSetRatio(CPixCompressorFilter* p0, double p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void CompressorEnable(CPixCompressorFilter* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void CompressorSetGain(CPixCompressorFilter* p0, double p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void CompressorSetTimes(CPixCompressorFilter* p0, double p1, double p2);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void AudioMixerEnable(CPixAudioMixer* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	/// <summary>
	/// Pulse filter constructor with an int, a bool and an int; PulseFilterSetLength and
	/// PulseFilterSetPeriod adjust it later.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixPulseFilter* PulseFilterConstruct(CPixPulseFilter* p0, int p1, [MarshalAs(UnmanagedType.U1)] bool p2, int p3);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void PulseFilterSetLength(CPixPulseFilter* p0, int p1);

	/// <summary>
	/// Plain function returning a new CPixAudio pointer for the chosen API value.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixAudio* CreateAudio(CPixAudio.CPixAudioAPI p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixSoundProducer* SoundProducerConstruct(CPixSoundProducer* p0, int p1, CPixAudioFormat* p2, int p3);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void SoundProducerSetFrequency(CPixSoundProducer* p0, double p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void SoundProducerSetTone(CPixSoundProducer* p0, double p1, double p2);

	/// <summary>
	/// Looks up a device for the API p1 using the device data p2 and returns a one-byte bool.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe extern static bool AudioDevicesFind(CPixAudioDevices* p0, CPixAudio.CPixAudioAPI p1, CPixAudio.__CPixDeviceData* p2);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void FilteredProducerSetup(CPixFilteredProducer* p0, CPixAudioProducer* p1, CPixAudioFilter* p2);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void FilteredProducerAddFilter(CPixFilteredProducer* p0, CPixAudioFilter* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void FilteredProducerRemoveFilter(CPixFilteredProducer* p0, CPixAudioFilter* p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixFFTProducer* FFTProducerConstruct(CPixFFTProducer* p0, CPixAudioFormat* p1, int p2);

	/// <summary>
	/// Opens a media file named by the char pointer p1.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixMediaFileProducer* MediaFileProducerConstruct(CPixMediaFileProducer* p0, char* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixGainFilter* GainFilterConstruct(CPixGainFilter* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe extern static bool GainFilterSetGain(CPixGainFilter* p0, double p1, int p2);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void GainFilterSetAutoGain(CPixGainFilter* p0, [MarshalAs(UnmanagedType.U1)] bool p1, double p2);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixConvertProducer* ConvertProducerConstruct(CPixConvertProducer* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void ConvertProducerSetup(CPixConvertProducer* p0, CPixAudioProducer* p1, CPixAudioFormat* p2);

	/// <summary>
	/// The AudioFormatGet imports from here down are what the sample iterators and
	/// StreamFilterProcess read.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static int AudioFormatGetSampleRate(CPixAudioFormat* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static int AudioFormatGetChannels(CPixAudioFormat* p0);

	/// <summary>
	/// Feeds the flag that the iterator setup routines store with the channel.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe extern static bool AudioFormatIsInterleaved(CPixAudioFormat* p0);

	/// <summary>
	/// StreamFilterProcess switches on this value to pick 8, 16 or 32-bit sample handling.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static int AudioFormatGetBitsPerSample(CPixAudioFormat* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe extern static bool AudioFormatIsFloat(CPixAudioFormat* p0);

	/// <summary>
	/// Min and max sample values are read by the iterator setup routines and narrowed to the
	/// iterator's sample width before they are stored.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static int AudioFormatGetMinSample(CPixAudioFormat* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static int AudioFormatGetMaxSample(CPixAudioFormat* p0);

	/// <summary>
	/// Base filter calls: StreamFilterStart and StreamFilterStop cast a CRMSStreamFilter to
	/// CPixAudioFilter and pass it here.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CPixAudioFilter* AudioFilterConstruct(CPixAudioFilter* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void AudioFilterDestruct(CPixAudioFilter* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void AudioFilterSetFormat(CPixAudioFilter* p0, CPixAudioFormat* p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void AudioFilterStart(CPixAudioFilter* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void AudioFilterStop(CPixAudioFilter* p0);

	/// <summary>
	/// SingleLockDestruct calls SingleLockUnlock on the object this builds.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CSingleLock* SingleLockConstruct(CSingleLock* p0, CSyncObject* p1, int p2);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static int SingleLockUnlock(CSingleLock* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void LeaveCriticalSection(_RTL_CRITICAL_SECTION* p0);

	/// <summary>
	/// CriticalSectionInit treats a nonzero result as success and passes a spin count of zero.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static int InitializeCriticalSectionAndSpinCount(_RTL_CRITICAL_SECTION* p0, uint p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static CSyncObject* SyncObjectConstruct(CSyncObject* p0, char* p1);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void SyncObjectDestruct(CSyncObject* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void EnterCriticalSection(_RTL_CRITICAL_SECTION* p0);

	/// <summary>
	/// The exception context imports below are written by FilterCxxException before it calls
	/// terminate.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void** __current_exception_context();

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void terminate();

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void** __current_exception();

	/// <summary>
	/// Returns a fiber or thread identifier pointer; nothing in this file calls it.
	/// </summary>
	[DllImport("RemHit.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static void* _getFiberPtrId();

	/// <summary>
	/// RunExitCallback calls this only while jf is set.
	/// </summary>
	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void _cexit();

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void Sleep(uint p0);

	[DllImport("RemHit.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void abort();

	/// <summary>
	/// Not called from this file.
	/// </summary>
	[DllImport("RemHit.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();

	/// <summary>
	/// Raises a native exception for a failing HRESULT: one specific value is first routed to
	/// AfxThrowMemoryException, and AfxThrowOleException then receives hr unchanged.
	/// </summary>
	internal static void ThrowHResult(int hr)
	{
		// The comparison is on the signed int form of the HRESULT, so the negative literal stands
		// for a value with the high bit set.
		if (hr == -2147024882)
		{
			AfxThrowMemoryException();
		}
		AfxThrowOleException(hr);
	}

	/// <summary>
	/// Releases p with the one-argument delete import, not free or DeallocateBlock, so p must come
	/// from the matching native allocation.
	/// </summary>
	internal unsafe static void DeletePointer(void* p)
	{
		delete(p);
	}

	/// <summary>
	/// Puts jz on the process-level exit list through _atexit_m; the pointer passed is jz's static
	/// address.
	/// </summary>
	internal unsafe static void RegisterExitHandler()
	{
		_atexit_m(&jz);
	}

	/// <summary>
	/// The CEvent keeps its native handle 4 bytes in; that word is what gets reset, and
	/// ResetEvent's int comes back unchanged.
	/// </summary>
	internal unsafe static int EventReset(CEvent* d)
	{
		return ResetEvent(*(void**)((nint)d + 4));
	}

	/// <summary>
	/// Teardown of a sample vector is left to kn.
	/// </summary>
	internal unsafe static void SampleVectorDestruct(std.k* d)
	{
		kn(d);
	}

	/// <summary>
	/// Zeroing first, last and end of capacity gives an empty vector with no storage; d itself is
	/// returned, like the constructor imports.
	/// </summary>
	internal unsafe static std.k* SampleVectorConstruct(std.k* d)
	{
		*(int*)d = 0;
		*(int*)((nint)d + 4) = 0;
		*(int*)((nint)d + 8) = 0;
		return d;
	}

	internal unsafe static void StreamVectorDestruct(std.j* d)
	{
		ko(d);
	}

	/// <summary>
	/// Empty body: destroying a range of stream entries runs no per-element code.
	/// </summary>
	internal unsafe static void DestroyStreamRange(CRMSStreamFilter.CStreamData* _First, CRMSStreamFilter.CStreamData* _Last, std.m* _Al)
	{
	}

	/// <summary>
	/// Returns a 32-byte-aligned address inside a larger block and keeps the raw block address in
	/// the 4 bytes just below it. The Allocate helpers use it for requests of 4096 bytes or more.
	/// </summary>
	internal unsafe static void* AllocateAligned(uint _Bytes)
	{
		// 35 covers up to 31 bytes of rounding plus the 4-byte slot for the stored block address.
		uint size = _Bytes + 35;
		// If the addition wrapped past uint.MaxValue, the sum is no larger than _Bytes and ki is
		// called. Example: 0xFFFFFFF0 plus 35 wraps to 0x13.
		if (size <= _Bytes)
		{
			ki();
		}
		void* block = @new(size);
		void* result;
		if (block != null)
		{
			// Adds 35 and clears the low five bits. This always lands at least 4 bytes past block,
			// so the stored pointer stays inside the block. Example: block 0x1004 gives 0x1027,
			// rounded down to 0x1020, and the original pointer is stored at 0x101C.
			void* aligned = (void*)((uint)((nint)block + 35) & 0xFFFFFFE0u);
			*(int*)((nint)aligned - 4) = (int)(nint)block;
			result = aligned;
		}
		else
		{
			// A null block goes to _invalid_parameter_noinfo_noreturn; the null result only
			// matters if that call returns.
			_invalid_parameter_noinfo_noreturn();
			result = null;
		}
		return result;
	}

	/// <summary>
	/// Teardown of a value vector is left to ku.
	/// </summary>
	internal unsafe static void ValueVectorDestruct(std.av* d)
	{
		ku(d);
	}

	/// <summary>
	/// Teardown of an int vector is left to kv.
	/// </summary>
	internal unsafe static void IntVectorDestruct(std.au* d)
	{
		kv(d);
	}

	/// <summary>
	/// Checks for spare room: when the last pointer at offset 4 differs from the capacity end at
	/// offset 8 it calls lc, and when they are equal the vector is full and ld also gets the last
	/// pointer. Whichever helper ran supplies the returned element pointer.
	/// </summary>
	internal unsafe static int* IntVectorPushBack(std.au* d, int* e)
	{
		uint last = (uint)(*(int*)((nint)d + 4));
		int result;
		if ((int)last != *(int*)((nint)d + 8))
		{
			result = (int)(nint)lc(d, e);
		}
		else
		{
			result = (int)(nint)ld(d, (int)last, e);
		}
		return (int*)(nint)result;
	}

	/// <summary>
	/// Empty body: destroying EqPoint ranges runs no per-element code.
	/// </summary>
	internal unsafe static void DestroyEqPointRange(CPixEqualizer.CEqPoint* _First, CPixEqualizer.CEqPoint* _Last, std.ax* _Al)
	{
	}

	/// <summary>
	/// Same split as IntVectorPushBack for 56-byte CEqPoint entries: spare capacity goes through
	/// EqPointVectorAppend, a full vector goes to lf with the current last pointer.
	/// </summary>
	internal unsafe static CPixEqualizer.CEqPoint* EqPointVectorPushBack(std.aw* d, CPixEqualizer.CEqPoint* e)
	{
		uint last = (uint)(*(int*)((nint)d + 4));
		CPixEqualizer.CEqPoint* result;
		if ((int)last != *(int*)((nint)d + 8))
		{
			result = EqPointVectorAppend(d, e);
		}
		else
		{
			result = lf(d, (int)last, e);
		}
		return result;
	}

	/// <summary>
	/// Empty body: destroying int ranges runs no per-element code.
	/// </summary>
	internal unsafe static void DestroyIntRange(int* _First, int* _Last, std.ay* _Al)
	{
	}

	/// <summary>
	/// Copy-constructs *e in the slot at the last pointer, moves last on by 56 bytes, the CEqPoint
	/// size used throughout this file, and returns the slot's address, which is the new element.
	/// The caller must already have seen that last is below the capacity end.
	/// </summary>
	internal unsafe static CPixEqualizer.CEqPoint* EqPointVectorAppend(std.aw* d, CPixEqualizer.CEqPoint* e)
	{
		EqPointConstruct(*(CPixEqualizer.CEqPoint**)((nint)d + 4), e);
		int slot = *(int*)((nint)d + 4);
		*(int*)((nint)d + 4) = slot + 56;
		return (CPixEqualizer.CEqPoint*)(nint)slot;
	}

	/// <summary>
	/// Picks a new int capacity: current capacity plus half of it, raised to _Newsize if that is
	/// larger, and capped at IntVectorMaxSize. Example: capacity 10 asked for 11 gives 15; capacity
	/// 10 asked for 20 gives 20; capacity 0 gives _Newsize.
	/// </summary>
	internal unsafe static uint IntVectorCalculateGrowth(std.au* d, uint _Newsize)
	{
		// Capacity in elements is the byte span from first to capacity end shifted right by 2,
		// since each int takes 4 bytes.
		uint capacity = (uint)(*(int*)((nint)d + 8) - *(int*)d >> 2);
		uint maximum = IntVectorMaxSize(d);
		uint half;
		uint result;
		// Testing capacity against maximum minus capacity/2 rejects overflow before the addition
		// is made.
		if (capacity > maximum - (half = capacity >> 1))
		{
			result = maximum;
		}
		else
		{
			uint grown = half + capacity;
			result = ((grown >= _Newsize) ? grown : _Newsize);
		}
		return result;
	}

	/// <summary>
	/// 1073741823 is the largest int count whose byte size, times 4, still fits in a 32-bit uint.
	/// </summary>
	internal unsafe static uint IntVectorMaxSize(std.au* d)
	{
		return 1073741823u;
	}

	/// <summary>
	/// Same growth rule for 56-byte CEqPoint entries. Example: capacity 4 asked for 5 gives 6.
	/// </summary>
	internal unsafe static uint EqPointVectorCalculateGrowth(std.aw* d, uint _Newsize)
	{
		// Byte span divided by 56 gives the element count, since each CEqPoint is 56 bytes here.
		uint capacity = (uint)(*(int*)((nint)d + 8) - *(int*)d) / 56;
		uint maximum = EqPointVectorMaxSize(d);
		uint half;
		uint result;
		if (capacity > maximum - (half = capacity >> 1))
		{
			result = maximum;
		}
		else
		{
			uint grown = half + capacity;
			result = ((grown >= _Newsize) ? grown : _Newsize);
		}
		return result;
	}

	/// <summary>
	/// 76695844 is uint.MaxValue divided by 56 and rounded down, so any count up to it times 56
	/// stays within 32 bits.
	/// </summary>
	internal unsafe static uint EqPointVectorMaxSize(std.aw* d)
	{
		return 76695844u;
	}

	/// <summary>
	/// Moves a range of ints with CopyInts and returns the destination end, rebuilt as the element
	/// count times 4 added to _Dest.
	/// </summary>
	internal unsafe static int* MoveInts(int* _First, int* _Last, int* _Dest, std.ay* _Al)
	{
		CopyInts(_First, _Last, _Dest);
		return (int*)(((nint)_Last - (nint)_First >> 2) * 4 + (nint)_Dest);
	}

	/// <summary>
	/// Empty body: releasing an EqPoint buffer runs no code here.
	/// </summary>
	internal unsafe static void ReleaseEqPointBuffer(std.az* d)
	{
	}

	/// <summary>
	/// Counts above IntVectorMaxSize go to ki before the shift, which keeps _Count &lt;&lt; 2 from
	/// wrapping.
	/// </summary>
	internal unsafe static int* AllocateInts(std.ay* d, uint _Count)
	{
		if (_Count > 1073741823)
		{
			ki();
		}
		uint size = _Count << 2;
		void* result;
		// A count of zero yields null without any allocation call.
		if (size == 0)
		{
			result = null;
		}
		else
		{
			// 4096 bytes is the switch point: 1023 ints is 4092 bytes and goes to @new, while 1024
			// ints is exactly 4096 bytes and goes to AllocateAligned.
			result = ((size >= 4096) ? AllocateAligned(size) : @new(size));
		}
		return (int*)result;
	}

	internal unsafe static CPixEqualizer.CEqPoint* AllocateEqPoints(std.ax* d, uint _Count)
	{
		if (_Count > 76695844)
		{
			ki();
		}
		uint size = _Count * 56;
		void* result;
		if (size == 0)
		{
			result = null;
		}
		else
		{
			result = ((size >= 4096) ? AllocateAligned(size) : @new(size));
		}
		return (CPixEqualizer.CEqPoint*)result;
	}

	internal unsafe static int* CopyInts(int* _First, int* _Last, int* _Dest)
	{
		// The byte span is taken from the two pointers and cut to 32 bits; memmove copes with
		// overlap, and the return is _Dest plus that span.
		uint size = (uint)(int)((nint)_Last - (nint)_First);
		memmove(_Dest, _First, size);
		int result = (int)((nint)size + (nint)_Dest);
		return (int*)result;
	}

	/// <summary>
	/// Builds a copy of *e at the buffer's end pointer, then advances it by 56 bytes. No capacity
	/// check is made, so the caller must have room reserved.
	/// </summary>
	internal unsafe static void EqPointBufferEmplace(std.az* d, CPixEqualizer.CEqPoint* e)
	{
		EqPointConstruct(*(CPixEqualizer.CEqPoint**)((nint)d + 4), e);
		*(int*)((nint)d + 4) = *(int*)((nint)d + 4) + 56;
	}

	/// <summary>
	/// Identical to EqPointBufferEmplace: same copy constructor, same 56-byte advance.
	/// </summary>
	internal unsafe static void EqPointBufferEmplaceCopy(std.az* d, CPixEqualizer.CEqPoint* e)
	{
		EqPointConstruct(*(CPixEqualizer.CEqPoint**)((nint)d + 4), e);
		*(int*)((nint)d + 4) = *(int*)((nint)d + 4) + 56;
	}

	/// <summary>
	/// Teardown of a device list is left to ma.
	/// </summary>
	internal unsafe static void DeviceListDestruct(std.ba* d)
	{
		ma(d);
	}

	/// <summary>
	/// Serialize, AssertValid and Dump have empty bodies, so calls to them do nothing.
	/// </summary>
	internal unsafe static void ObjectSerialize(CObject* d, CArchive* ar)
	{
	}

	internal unsafe static void ObjectAssertValid(CObject* d)
	{
	}

	internal unsafe static void ObjectDump(CObject* d, CDumpContext* dc)
	{
	}

	/// <summary>
	/// Ignores count and previousCount and reports success with 1 without touching any native
	/// object.
	/// </summary>
	internal unsafe static int SyncObjectUnlock(CSyncObject* d, int count, int* previousCount)
	{
		return 1;
	}

	/// <summary>
	/// Unlocking on destruction means a CSingleLock that still holds its lock lets it go when
	/// destroyed.
	/// </summary>
	internal unsafe static void SingleLockDestruct(CSingleLock* d)
	{
		SingleLockUnlock(d);
	}

	/// <summary>
	/// Sets up the CRITICAL_SECTION 8 bytes into the object with a spin count of zero. Returns 0 on
	/// success, or an HRESULT built from GetLastError on failure.
	/// </summary>
	internal unsafe static int CriticalSectionInit(CCriticalSection* d)
	{
		int result;
		if (InitializeCriticalSectionAndSpinCount(
			(_RTL_CRITICAL_SECTION*)((nint)d + 8), 0u) != 0)
		{
			result = 0;
		}
		else
		{
			uint lastError = GetLastError();
			// Positive Win32 error codes keep their low 16 bits and gain 0x80070000; values that
			// are zero or negative as ints pass through unchanged. Example: error 8 becomes
			// 0x80070008.
			uint hresult = (((int)lastError <= 0) ? lastError : (lastError & 0xFFFFu | 0x80070000u));
			result = (int)hresult;
		}
		return result;
	}

	/// <summary>
	/// dwTimeout is never read, and the method returns 1 once EnterCriticalSection returns.
	/// </summary>
	internal unsafe static int CriticalSectionLock(CCriticalSection* d, uint dwTimeout)
	{
		EnterCriticalSection(
			(_RTL_CRITICAL_SECTION*)((nint)d + 8));
		return 1;
	}

	/// <summary>
	/// Leaves the embedded section and reports 1 in every case.
	/// </summary>
	internal unsafe static int CriticalSectionUnlock(CCriticalSection* d)
	{
		LeaveCriticalSection(
			(_RTL_CRITICAL_SECTION*)((nint)d + 8));
		return 1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool StreamFilterHasStreams(CRMSStreamFilter* d)
	{
		// The stream vector sits at byte 68 of the filter; unequal first and last pointers mean it
		// holds at least one entry.
		return *(int*)((nint)d + 68) != *(int*)((nint)d + 68 + 4);
	}

	/// <summary>
	/// Runs the base AudioFilterStart first, then mu on the same object.
	/// </summary>
	internal unsafe static void StreamFilterStart(CRMSStreamFilter* d)
	{
		AudioFilterStart((CPixAudioFilter*)d);
		mu(d);
	}

	internal unsafe static void StreamFilterStop(CRMSStreamFilter* d)
	{
		// Only the base filter is stopped; nothing stream-specific runs here.
		AudioFilterStop((CPixAudioFilter*)d);
	}

	/// <summary>
	/// Reads bits per sample from the CPixAudioFormat embedded 12 bytes into the filter and hands
	/// the raw buffer, with Size still in bytes, to my, mz or na as byte, short or int samples. Any
	/// other width, such as 24, matches no case and the buffer is left as it is.
	/// </summary>
	internal unsafe static void StreamFilterProcess(CRMSStreamFilter* d, void* Data, int Size)
	{
		switch (AudioFormatGetBitsPerSample((CPixAudioFormat*)((nint)d + 12)))
		{
		case 8:
		{
			byte* p = (byte*)Data;
			my(d, p, Size);
			break;
		}
		case 16:
		{
			short* p = (short*)Data;
			mz(d, p, Size);
			break;
		}
		case 32:
		{
			int* p = (int*)Data;
			na(d, p, Size);
			break;
		}
		}
	}

	/// <summary>
	/// Empties the vector by moving last back to first; storage and capacity stay in place and no
	/// element destructors run.
	/// </summary>
	internal unsafe static void StreamVectorClear(std.j* d)
	{
		int first = *(int*)d;
		if (first != *(int*)((nint)d + 4))
		{
			*(int*)((nint)d + 4) = first;
		}
	}

	/// <summary>
	/// Resizes a vector of 24-byte stream entries. Shrinking just moves last; growing within
	/// capacity lets ni fill the spare tail and stores its result as last; growing past capacity
	/// goes to nh. Example: size 3 cut to 1 sets last to first plus 24.
	/// </summary>
	internal unsafe static void StreamVectorResize(std.j* d, uint _Newsize, std._Value_init_tag* _Val)
	{
		int last = *(int*)((nint)d + 4);
		int first = *(int*)d;
		// Element count is the byte span divided by 24, the CStreamData size assumed throughout
		// this file.
		uint size = (uint)((last - first) / 24);
		if (_Newsize < size)
		{
			*(int*)((nint)d + 4) = (int)((int)_Newsize * 24 + (nint)first);
		}
		else if (_Newsize > size)
		{
			// Capacity in entries is computed the same way from the capacity end at offset 8.
			if (_Newsize > (uint)((*(int*)((nint)d + 8) - first) / 24))
			{
				nh(d, _Newsize, _Val);
			}
			else
			{
				// The new entries start at the current last slot.
				CRMSStreamFilter.CStreamData* pData = (CRMSStreamFilter.CStreamData*)last;
				*(int*)((nint)d + 4) = (int)(nint)ni(
					pData, _Newsize - size, (std.m*)d);
			}
		}
	}

	/// <summary>
	/// Moves the current pointer at offset 4 on by stride ints, stride being the word at offset 12,
	/// counts the remaining total at offset 8 down by one, and returns the new position. Example:
	/// stride 2 moves 8 bytes.
	/// </summary>
	internal unsafe static int* IntSampleIteratorNext(bi* d)
	{
		*(int*)((nint)d + 4) = *(int*)((nint)d + 4) + (*(int*)((nint)d + 12) << 2);
		int result = *(int*)((nint)d + 4);
		*(int*)((nint)d + 8) = *(int*)((nint)d + 8) + -1;
		return (int*)(nint)result;
	}

	/// <summary>
	/// Same step for 2-byte samples: stride is shifted left by 1, so stride 2 moves 4 bytes.
	/// </summary>
	internal unsafe static short* ShortSampleIteratorNext(bh* d)
	{
		*(int*)((nint)d + 4) = *(int*)((nint)d + 4) + (*(int*)((nint)d + 12) << 1);
		int result = *(int*)((nint)d + 4);
		*(int*)((nint)d + 8) = *(int*)((nint)d + 8) + -1;
		return (short*)(nint)result;
	}

	/// <summary>
	/// Same step for 1-byte samples: the pointer moves by exactly stride bytes.
	/// </summary>
	internal unsafe static byte* ByteSampleIteratorNext(bg* d)
	{
		*(int*)((nint)d + 4) = *(int*)((nint)d + 4) + *(int*)((nint)d + 12);
		int result = *(int*)((nint)d + 4);
		*(int*)((nint)d + 8) = *(int*)((nint)d + 8) + -1;
		return (byte*)(nint)result;
	}

	/// <summary>
	/// Replaces the contents with _Newsize entries read from _First, in one of three ways: past
	/// capacity it reallocates and copies everything; above the current size but within capacity it
	/// overwrites the live entries and appends the rest; otherwise it copies over the front and
	/// moves last.
	/// </summary>
	internal unsafe static void StreamVectorAssign(std.j* d, CRMSStreamFilter.CStreamData* _First, uint _Newsize)
	{
		int first = *(int*)d;
		if (_Newsize > (uint)((*(int*)((nint)d + 8) - first) / 24))
		{
			// first is read again after no, and the copy goes to that address.
			no(d, _Newsize);
			int newFirst = *(int*)d;
			*(int*)((nint)d + 4) = (int)(nint)CopyStreamsCount(
				_First, _Newsize, (CRMSStreamFilter.CStreamData*)newFirst, (std.m*)d);
		}
		else
		{
			// Current size in entries, used to split the source between overwriting and appending.
			uint size = (uint)((*(int*)((nint)d + 4) - first) / 24);
			if (_Newsize > size)
			{
				// The first size entries of the source overwrite live slots; the remainder starts
				// at pLast and is copied after the current last.
				CRMSStreamFilter.CStreamData* pLast = (CRMSStreamFilter.CStreamData*)((nint)_First + (int)(size * 24));
				CopyStreams(_First, pLast, (CRMSStreamFilter.CStreamData*)first);
				_First = pLast;
				int last = *(int*)((nint)d + 4);
				*(int*)((nint)d + 4) = (int)(nint)CopyStreamsCount(
					_First, _Newsize - size, (CRMSStreamFilter.CStreamData*)last, (std.m*)d);
			}
			else
			{
				// Shrinking or same-size case: copies _Newsize entries over the front, and last
				// becomes first plus 24 times _Newsize.
				int byteCount = (int)_Newsize * 24;
				int newLast = first + byteCount;
				CopyStreams(_First, (CRMSStreamFilter.CStreamData*)(byteCount + (int)(nint)_First), (CRMSStreamFilter.CStreamData*)first);
				*(int*)((nint)d + 4) = newLast;
			}
		}
	}

	/// <summary>
	/// Empty body: releasing a stream buffer runs no code here.
	/// </summary>
	internal unsafe static void ReleaseStreamBuffer(std.bm* d)
	{
	}

	/// <summary>
	/// Growth rule for 24-byte stream entries: capacity plus half, at least _Newsize, capped at
	/// StreamVectorMaxSize. Example: capacity 6 asked for 7 gives 9.
	/// </summary>
	internal unsafe static uint StreamVectorCalculateGrowth(std.j* d, uint _Newsize)
	{
		uint capacity = (uint)((*(int*)((nint)d + 8) - *(int*)d) / 24);
		uint maximum = StreamVectorMaxSize(d);
		uint half;
		uint result;
		if (capacity > maximum - (half = capacity >> 1))
		{
			result = maximum;
		}
		else
		{
			uint grown = half + capacity;
			result = ((grown >= _Newsize) ? grown : _Newsize);
		}
		return result;
	}

	/// <summary>
	/// 178956970 is uint.MaxValue divided by 24 and rounded down, the most 24-byte entries whose
	/// byte size fits in 32 bits.
	/// </summary>
	internal unsafe static uint StreamVectorMaxSize(std.j* d)
	{
		return 178956970u;
	}

	/// <summary>
	/// Allocates room for exactly _Newcapacity entries, points first and last at the new block, and
	/// sets capacity end to first plus 24 times _Newcapacity, leaving the vector empty. The
	/// previous three words are overwritten without any copy or release.
	/// </summary>
	internal unsafe static void StreamVectorReserveExact(std.j* d, uint _Newcapacity)
	{
		CRMSStreamFilter.CStreamData* newVec = AllocateStreams(
			(std.m*)d, _Newcapacity);
		*(int*)d = (int)newVec;
		*(int*)((nint)d + 4) = (int)newVec;
		*(int*)((nint)d + 8) = (int)((int)_Newcapacity * 24 + (nint)newVec);
	}

	/// <summary>
	/// Prepares a walk over one channel of an 8-bit buffer: setup stores format, channel and
	/// stride, the current pointer starts at Data, and the count is Size divided by stride. Start
	/// and count are also copied to offsets 28 and 32. Example: stereo, Size 400, channel 1 gives
	/// stride 2, 200 frames, start Data plus 1.
	/// </summary>
	internal unsafe static void ByteSampleIteratorInit(bg* d, CPixAudioFormat* Format, void* Data, int Size, int Channel)
	{
		ByteSampleIteratorSetup((bl*)d, Format, Channel);
		*(int*)((nint)d + 4) = (int)(nint)Data;
		*(int*)((nint)d + 8) = Size / *(int*)((nint)d + 12);
		int channelOffset;
		// Only channel value 1 moves the start; channel 0 starts at Data, and channel 2 uses
		// stride 1 so every sample is visited. A mono format never gets the offset.
		if (*(int*)((nint)d + 20) == 1 && AudioFormatGetChannels(*(CPixAudioFormat**)d) > 1)
		{
			channelOffset = 1;
		}
		else
		{
			channelOffset = 0;
		}
		*(int*)((nint)d + 4) = *(int*)((nint)d + 4) + channelOffset;
		int start = *(int*)((nint)d + 4);
		*(int*)((nint)d + 28) = start;
		*(int*)((nint)d + 32) = *(int*)((nint)d + 8);
	}

	/// <summary>
	/// Same as the byte version with 2-byte samples: Size is halved into a sample count before
	/// dividing by stride, and the channel 1 offset is 2 bytes. Example: stereo, Size 800, channel
	/// 1 gives 400 samples, 200 frames, start Data plus 2.
	/// </summary>
	internal unsafe static void ShortSampleIteratorInit(bh* d, CPixAudioFormat* Format, void* Data, int Size, int Channel)
	{
		ShortSampleIteratorSetup((bk*)d, Format, Channel);
		*(int*)((nint)d + 4) = (int)(nint)Data;
		*(int*)((nint)d + 8) = (Size >>> 1) / *(int*)((nint)d + 12);
		int channelOffset;
		if (*(int*)((nint)d + 20) == 1 && AudioFormatGetChannels(*(CPixAudioFormat**)d) > 1)
		{
			channelOffset = 1;
		}
		else
		{
			channelOffset = 0;
		}
		*(int*)((nint)d + 4) = *(int*)((nint)d + 4) + (channelOffset << 1);
		int start = *(int*)((nint)d + 4);
		*(int*)((nint)d + 28) = start;
		*(int*)((nint)d + 32) = *(int*)((nint)d + 8);
	}

	/// <summary>
	/// Same walk with 4-byte samples. This layout keeps the channel at offset 24 and the saved
	/// start and count at 32 and 36, because min and max take 4 bytes each at 16 and 20. Example:
	/// stereo, Size 800, channel 1 gives 100 frames, start Data plus 4.
	/// </summary>
	internal unsafe static void IntSampleIteratorInit(bi* d, CPixAudioFormat* Format, void* Data, int Size, int Channel)
	{
		IntSampleIteratorSetup((bj*)d, Format, Channel);
		*(int*)((nint)d + 4) = (int)(nint)Data;
		*(int*)((nint)d + 8) = (Size >>> 2) / *(int*)((nint)d + 12);
		int channelOffset;
		if (*(int*)((nint)d + 24) == 1 && AudioFormatGetChannels(*(CPixAudioFormat**)d) > 1)
		{
			channelOffset = 1;
		}
		else
		{
			channelOffset = 0;
		}
		*(int*)((nint)d + 4) = *(int*)((nint)d + 4) + (channelOffset << 2);
		int start = *(int*)((nint)d + 4);
		*(int*)((nint)d + 32) = start;
		*(int*)((nint)d + 36) = *(int*)((nint)d + 8);
	}

	/// <summary>
	/// Copies _Count entries of 24 bytes from _First to _Dest and returns the end of the
	/// destination range. Example: 3 entries copy 72 bytes and return _Dest plus 72.
	/// </summary>
	internal unsafe static CRMSStreamFilter.CStreamData* CopyStreamsCount(CRMSStreamFilter.CStreamData* _First, uint _Count, CRMSStreamFilter.CStreamData* _Dest, std.m* _Al)
	{
		int byteCount = (int)_Count * 24;
		CopyStreams(_First, (CRMSStreamFilter.CStreamData*)(byteCount + (int)(nint)_First), _Dest);
		return (CRMSStreamFilter.CStreamData*)(byteCount + (int)(nint)_Dest);
	}

	/// <summary>
	/// The returned end divides the byte span by 24 and multiplies back, so a span that is not a
	/// whole number of entries is rounded down in the result, while memmove still copies every
	/// byte.
	/// </summary>
	internal unsafe static CRMSStreamFilter.CStreamData* CopyStreamsRange(CRMSStreamFilter.CStreamData* _First, CRMSStreamFilter.CStreamData* _Last, CRMSStreamFilter.CStreamData* _Dest, std.m* _Al)
	{
		CopyStreams(_First, _Last, _Dest);
		return (CRMSStreamFilter.CStreamData*)(((nint)_Last - (nint)_First) / 24 * 24 + (nint)_Dest);
	}

	internal unsafe static CRMSStreamFilter.CStreamData* AllocateStreams(std.m* d, uint _Count)
	{
		if (_Count > 178956970)
		{
			ki();
		}
		uint size = _Count * 24;
		void* result;
		if (size == 0)
		{
			result = null;
		}
		else
		{
			result = ((size >= 4096) ? AllocateAligned(size) : @new(size));
		}
		return (CRMSStreamFilter.CStreamData*)result;
	}

	/// <summary>
	/// Stores the format at offset 0 and the channel at 20. Channel 2 walks every sample with
	/// stride 1; any other value strides by the format's channel count. The flag at 24 is 1 only
	/// for an interleaved format with channel 2 or more, and min and max samples are narrowed to
	/// bytes at 16 and 17.
	/// </summary>
	internal unsafe static void ByteSampleIteratorSetup(bl* d, CPixAudioFormat* Format, int Channel)
	{
		*(int*)d = (int)(nint)Format;
		*(int*)((nint)d + 20) = Channel;
		int stride;
		if (Channel == 2)
		{
			stride = 1;
		}
		else
		{
			stride = AudioFormatGetChannels(Format);
		}
		*(int*)((nint)d + 12) = stride;
		int interleaved = ((AudioFormatIsInterleaved(*(CPixAudioFormat**)d) && Channel >= 2) ? 1 : 0);
		*(byte*)((nint)d + 24) = (byte)interleaved;
		*(byte*)((nint)d + 16) = (byte)AudioFormatGetMinSample(*(CPixAudioFormat**)d);
		*(byte*)((nint)d + 17) = (byte)AudioFormatGetMaxSample(*(CPixAudioFormat**)d);
	}

	/// <summary>
	/// Short layout: same channel and stride rule, flag at 24, and min and max narrowed to shorts
	/// at 16 and 18.
	/// </summary>
	internal unsafe static void ShortSampleIteratorSetup(bk* d, CPixAudioFormat* Format, int Channel)
	{
		*(int*)d = (int)(nint)Format;
		*(int*)((nint)d + 20) = Channel;
		int stride;
		if (Channel == 2)
		{
			stride = 1;
		}
		else
		{
			stride = AudioFormatGetChannels(Format);
		}
		*(int*)((nint)d + 12) = stride;
		int interleaved = ((AudioFormatIsInterleaved(*(CPixAudioFormat**)d) && Channel >= 2) ? 1 : 0);
		*(byte*)((nint)d + 24) = (byte)interleaved;
		*(short*)((nint)d + 16) = (short)AudioFormatGetMinSample(*(CPixAudioFormat**)d);
		*(short*)((nint)d + 18) = (short)AudioFormatGetMaxSample(*(CPixAudioFormat**)d);
	}

	/// <summary>
	/// Int layout: channel moves to offset 24 and the flag to 28, because min and max are full ints
	/// at 16 and 20.
	/// </summary>
	internal unsafe static void IntSampleIteratorSetup(bj* d, CPixAudioFormat* Format, int Channel)
	{
		*(int*)d = (int)(nint)Format;
		*(int*)((nint)d + 24) = Channel;
		int stride;
		if (Channel == 2)
		{
			stride = 1;
		}
		else
		{
			stride = AudioFormatGetChannels(Format);
		}
		*(int*)((nint)d + 12) = stride;
		int interleaved = ((AudioFormatIsInterleaved(*(CPixAudioFormat**)d) && Channel >= 2) ? 1 : 0);
		*(byte*)((nint)d + 28) = (byte)interleaved;
		*(int*)((nint)d + 16) = AudioFormatGetMinSample(*(CPixAudioFormat**)d);
		*(int*)((nint)d + 20) = AudioFormatGetMaxSample(*(CPixAudioFormat**)d);
	}

	/// <summary>
	/// Copies the bytes between _First and _Last with memmove and returns _Dest plus that byte
	/// count; the count is cut to 32 bits.
	/// </summary>
	internal unsafe static CRMSStreamFilter.CStreamData* CopyStreams(CRMSStreamFilter.CStreamData* _First, CRMSStreamFilter.CStreamData* _Last, CRMSStreamFilter.CStreamData* _Dest)
	{
		uint size = (uint)(int)((nint)_Last - (nint)_First);
		memmove(_Dest, _First, size);
		int result = (int)((nint)size + (nint)_Dest);
		return (CRMSStreamFilter.CStreamData*)result;
	}

	/// <summary>
	/// Boxes the GCHandle rebuilt from lockHandle, or returns null when lockHandle is null;
	/// returning ValueType lets null stand for no handle.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static ValueType GetLockHandle()
	{
		ValueType result;
		if (lockHandle != null)
		{
			IntPtr value = new IntPtr(lockHandle);
			result = (ValueType)GCHandle.FromIntPtr(value);
		}
		else
		{
			result = null;
		}
		return result;
	}

	/// <summary>
	/// lockHandle is cleared before od receives the new object.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void SetLockObject(object value)
	{
		lockHandle = null;
		od(value);
	}

	/// <summary>
	/// The lock counts as present when oe returns non-null; EnterLock and ExitLock use that same
	/// object as the Monitor.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockInitialized()
	{
		return oe() != null;
	}

	/// <summary>
	/// The first caller creates a fresh object as the lock and restarts the count at zero before
	/// adding one, so after one call the count is 1 and after two it is 2.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void AddLockRef()
	{
		if (!IsLockInitialized())
		{
			SetLockObject(new object());
			lockRefCount = 0;
		}
		lockRefCount++;
	}

	/// <summary>
	/// Calls of only when the count becomes exactly zero.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ReleaseLockRef()
	{
		lockRefCount--;
		if (lockRefCount == 0)
		{
			of();
		}
	}

	/// <summary>
	/// Monitor.Enter throws ArgumentNullException for a null object, which is why the Try variants
	/// check IsLockInitialized first.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void EnterLock()
	{
		Monitor.Enter(oe());
	}

	/// <summary>
	/// Must follow an EnterLock on the same thread, since Monitor.Exit throws for an object the
	/// thread does not hold.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ExitLock()
	{
		Monitor.Exit(oe());
	}

	/// <summary>
	/// Returns false and takes no lock when no lock object exists; a true result means EnterLock
	/// ran and TryExitLock must follow.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterLock()
	{
		bool result = false;
		if (IsLockInitialized())
		{
			EnterLock();
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Releases the lock only when it exists; a false result means nothing was released.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryExitLock()
	{
		bool result = false;
		if (IsLockInitialized())
		{
			ExitLock();
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Adds a reference, creating the lock on first use, and reports whether a lock object now
	/// exists.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InitializeLock()
	{
		AddLockRef();
		return IsLockInitialized();
	}

	/// <summary>
	/// Removes one reference; the lock object is handed to of when the last reference goes.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void UninitializeLock()
	{
		ReleaseLockRef();
	}

	/// <summary>
	/// Appends func to an exit list whose begin and end are held encoded and whose capacity in
	/// slots is at *__pexit_list_size. Under the lock it decodes both bounds, grows the HGLOBAL
	/// block when full, stores func at end, and writes both bounds back encoded. Returns 0 on
	/// success and -1 for a null func or any failure.
	/// </summary>
	[SecurityCritical]
	internal unsafe static int _atexit_helper(delegate*<void> func, [In][Out] uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
	{
		int result = 0;
		delegate*<void> registered = null;
		if (func == null)
		{
			result = -1;
		}
		else
		{
			// Without an initialized lock nothing is appended, registered stays null, and the call
			// reports -1.
			if (TryEnterLock())
			{
				try
				{
					delegate*<void>* begin = (delegate*<void>*)DecodePointer(*__ponexitbegin_e);
					delegate*<void>* end = (delegate*<void>*)DecodePointer(*__ponexitend_e);
					// Bytes in use; shifted right by 2 this is the slot count, since each entry is
					// stored as a 4-byte int.
					int usedBytes = (int)((nint)end - (nint)begin);
					// Grows when capacity minus one is below the used slot count. With capacity 32
					// and 32 slots used, 31 is below 32 and the block grows; with 31 used it does
					// not.
					if ((uint)(*(int*)__pexit_list_size - 1) < (uint)(usedBytes >>> 2))
					{
						try
						{
							// The byte size doubles while it is below 2048 and gains 2048 once it
							// reaches that. Example: 32 slots is 128 bytes, reallocated to 256;
							// 600 slots is 2400 bytes, reallocated to 4448.
							uint byteSize = *__pexit_list_size * 4;
							uint growth;
							if (byteSize >= 2048)
							{
								growth = 2048;
							}
							else
							{
								growth = byteSize;
							}
							IntPtr size = new IntPtr((int)(byteSize + growth));
							IntPtr hglobal = new IntPtr((void*)begin);
							IntPtr reallocResult = Marshal.ReAllocHGlobal(hglobal, size);
							// end is rebuilt from the new base plus the saved byte count, because
							// ReAllocHGlobal may return a block at a different address.
							end = (delegate*<void>*)((nint)reallocResult.ToPointer() + usedBytes);
							begin = (delegate*<void>*)reallocResult.ToPointer();
							uint slotCount = *__pexit_list_size;
							uint slotGrowth;
							// Capacity in slots follows the same rule: doubled up to 512, then
							// plus 512, matching the byte growth at 4 bytes per slot. Example: 32
							// becomes 64; 600 becomes 1112.
							if (512 >= slotCount)
							{
								slotGrowth = slotCount;
							}
							else
							{
								slotGrowth = 512;
							}
							*__pexit_list_size = slotCount + slotGrowth;
						}
						catch (OutOfMemoryException)
						{
							// When the larger request runs out of memory, a second attempt asks
							// for only 16 more bytes, four more slots.
							IntPtr size = new IntPtr((int)(*__pexit_list_size * 4 + 16));
							IntPtr hglobal = new IntPtr((void*)begin);
							IntPtr reallocResult = Marshal.ReAllocHGlobal(hglobal, size);
							end = (delegate*<void>*)((nint)reallocResult.ToPointer() - (nint)begin + (nint)end);
							begin = (delegate*<void>*)reallocResult.ToPointer();
							*__pexit_list_size = *__pexit_list_size + 4;
						}
					}
					*(int*)end = (int)(nint)func;
					end++;
					// A non-null registered is the only signal of success. The outer catch swallows
					// OutOfMemoryException, leaving registered null so the call returns -1.
					registered = func;
					*(int*)__ponexitbegin_e = (int)(nint)EncodePointer(begin);
					*(int*)__ponexitend_e = (int)(nint)EncodePointer(end);
				}
				catch (OutOfMemoryException)
				{
				}
				finally
				{
					// Releases the lock on every path, including the swallowed
					// OutOfMemoryException.
					TryExitLock();
				}
			}
			// registered is set only after func is stored, so it decides the result.
			if (registered == null)
			{
				result = -1;
			}
			else
			{
				result = 0;
			}
		}
		return result;
	}

	/// <summary>
	/// Sets up the process-level list: 128 bytes from AllocHGlobal, 32 slots of 4 bytes, and begin
	/// and end both set to the encoded block address so the list starts empty. Returns 1 only when
	/// the lock could be set up; otherwise 0 with nothing allocated.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (InitializeLock())
		{
			IntPtr block = Marshal.AllocHGlobal(128);
			ip = (delegate*<void>*)(nint)EncodePointer(block.ToPointer());
			iu = ip;
			exitListSize = 32u;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Same setup for the app-domain list, but it returns 1 even when InitializeLock fails and
	/// nothing was allocated.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		if (InitializeLock())
		{
			IntPtr block = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)(nint)EncodePointer(block.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	/// <summary>
	/// Exception filter. When the first word of the exception record equals the one code it checks,
	/// it stores the record and context pointers into the native current exception slots and calls
	/// terminate; any other exception gets 0. The first word of pExPtrs is the record pointer and
	/// the word 4 bytes in is the context.
	/// </summary>
	[SecurityPermission(SecurityAction.Assert, UnmanagedCode = true)]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static int FilterCxxException([In] _EXCEPTION_POINTERS* pExPtrs)
	{
		int exceptionRecord = *(int*)pExPtrs;
		if (*(int*)exceptionRecord != -529697949)
		{
			return 0;
		}
		*(int*)__current_exception() = exceptionRecord;
		int context = *(int*)((nint)pExPtrs + 4);
		*(int*)__current_exception_context() = context;
		terminate();
		return 0;
	}

	/// <summary>
	/// Wraps both exceptions in a ModuleLoadExceptionHandlerException marked
	/// ModuleLoadException.Nested; nestedException may be null.
	/// </summary>
	internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
	{
		throw new ModuleLoadExceptionHandlerException(ModuleLoadException.Nested, innerException, nestedException);
	}

	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	/// <summary>
	/// Adds handler to the module uninitializer's list.
	/// </summary>
	internal static void RegisterModuleUninitializer(EventHandler handler)
	{
		ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	/// <summary>
	/// Builds a System.Guid from the native GUID layout: a 4-byte first field, two 2-byte fields at
	/// 4 and 6, then eight single bytes at offsets 8 to 15.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static Guid ToGuid([In] _GUID* guid)
	{
		return new Guid((uint)(*(int*)guid), *(ushort*)((nint)guid + 4), *(ushort*)((nint)guid + 6), *(byte*)((nint)guid + 8), *(byte*)((nint)guid + 9), *(byte*)((nint)guid + 10), *(byte*)((nint)guid + 11), *(byte*)((nint)guid + 12), *(byte*)((nint)guid + 13), *(byte*)((nint)guid + 14), *(byte*)((nint)guid + 15));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		// Values 0 and 1 of __scrt_native_dllmain_reason give false; every other value gives true.
		uint reason = __scrt_native_dllmain_reason;
		return reason switch
		{
			0u or 1u => false,
			_ => true,
		};
	}

	/// <summary>
	/// Does no work and returns 0; the KeepAlive call on a boxed constant is the only statement,
	/// and cookie is never read.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static int EmptyDomainCallback(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsNativeInitRequired()
	{
		// True when oz holds and jb is clear, or when pa holds, ji is clear and native startup is
		// still uninitialized.
		return (oz() && !jb) || (pa() && !ji && __scrt_current_native_startup_state == __scrt_native_startup_state.__scrt_native_startup_uninitialized);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsModuleFlagSet()
	{
		return iz;
	}

	/// <summary>
	/// The Reset methods each put one load-state field back to its starting value: zero, false or
	/// Progress.NotStarted.
	/// </summary>
	internal static void ResetDomainInitialized()
	{
		domainInitialized = 0;
	}

	internal static void ResetExitInProgress()
	{
		exitInProgress = 0;
	}

	internal static void ResetInitialized()
	{
		initialized = false;
	}

	internal static void ResetAppDomainProgress()
	{
		appDomainProgress = Progress.NotStarted;
	}

	internal static void ResetProcessProgress()
	{
		processProgress = Progress.NotStarted;
	}

	internal static void ResetVtablesProgress()
	{
		vtablesProgress = Progress.NotStarted;
	}

	internal static void ResetNativeProgress()
	{
		nativeProgress = Progress.NotStarted;
	}

	/// <summary>
	/// Each stage writes its own failure text into the loader-state handle before doing its work,
	/// so the text held when something throws names the stage that was running; this one then calls
	/// pd.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static void InitializeDefaultAppDomainStep([In][Out] LanguageSupport* pManagedLoaderTryState)
	{
		SetHandleString((bn*)pManagedLoaderTryState, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		pd();
	}

	/// <summary>
	/// Sets the stage text, then registers OnDomainUnload with the module uninitializer.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void RegisterUnloadEvents([In][Out] LanguageSupport* pManagedLoaderTryState)
	{
		SetHandleString((bn*)pManagedLoaderTryState, "The C++ module failed to load during registration for the unload events.\n");
		RegisterModuleUninitializer(OnDomainUnload);
	}

	/// <summary>
	/// Runs _app_exit_callback; OnDomainUnload and CleanupAfterFailedLoad call this before deciding
	/// on pu.
	/// </summary>
	[SecurityCritical]
	internal static void RunAppExitCallback()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs _exit_callback, then clears jb and ji. _cexit runs only while jf is set, after which
	/// startup state returns to uninitialized and jf is cleared, so a second call skips _cexit.
	/// cookie is never read; the result is always 0.
	/// </summary>
	[SecurityCritical]
	internal unsafe static int RunExitCallback([In] void* cookie)
	{
		_exit_callback();
		jb = false;
		if (jf)
		{
			_cexit();
			__scrt_current_native_startup_state = __scrt_native_startup_state.__scrt_native_startup_uninitialized;
			jf = false;
		}
		ji = false;
		return 0;
	}

	/// <summary>
	/// Needs domainInitialized nonzero and must win the swap of exitInProgress from 0 to 1; any
	/// later call does nothing.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	[SecurityCritical]
	internal static void OnDomainUnload(object source, EventArgs arguments)
	{
		if (domainInitialized != 0 && Interlocked.Exchange(ref exitInProgress, 1) == 0)
		{
			// Only the caller that brings loadedInstanceCount to zero runs pu, after the app exit
			// callbacks have run.
			bool lastInstance = Interlocked.Decrement(ref loadedInstanceCount) == 0;
			RunAppExitCallback();
			if (lastInstance)
			{
				pu();
			}
		}
	}

	/// <summary>
	/// Reverses the instance count taken in InitializeModule and runs the app exit callbacks. An
	/// exception during this cleanup is thrown as a nested ModuleLoadException carrying the
	/// original failure; the second catch handles thrown objects that are not System.Exception,
	/// passing null as the nested one.
	/// </summary>
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal unsafe static void CleanupAfterFailedLoad([In][Out] LanguageSupport* pManagedLoaderTryState, Exception innerException)
	{
		try
		{
			bool lastInstance = Interlocked.Decrement(ref loadedInstanceCount) == 0;
			RunAppExitCallback();
			if (lastInstance)
			{
				pu();
			}
		}
		catch (Exception ex)
		{
			ThrowNestedModuleLoadException(innerException, ex);
		}
		catch
		{
			ThrowNestedModuleLoadException(innerException, null);
		}
	}

	/// <summary>
	/// Allocates an empty GCHandle into the first word of the loader state and returns the same
	/// pointer. SetHandleString and GetHandleString need this to have run first;
	/// DestructLoaderState frees it.
	/// </summary>
	[SecurityCritical]
	internal unsafe static LanguageSupport* ConstructLoaderState([In][Out] LanguageSupport* pManagedLoaderTryState)
	{
		AllocHandle((bn*)pManagedLoaderTryState);
		return pManagedLoaderTryState;
	}

	/// <summary>
	/// Frees the handle made by ConstructLoaderState and zeroes its word.
	/// </summary>
	[SecurityCritical]
	internal unsafe static void DestructLoaderState([In][Out] LanguageSupport* pManagedLoaderTryState)
	{
		FreeHandle((bn*)pManagedLoaderTryState);
	}

	/// <summary>
	/// Sets a generic failure text, counts this instance, then runs pr. On any throw it reverses
	/// the count through CleanupAfterFailedLoad when counted is set, and rethrows as
	/// ModuleLoadException with whatever text the handle holds, so a stage that wrote its own text
	/// is named instead of the generic one.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void InitializeModule([In][Out] LanguageSupport* pManagedLoaderTryState)
	{
		bool counted = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetHandleString((bn*)pManagedLoaderTryState, "The C++ module failed to load.\n");
			// The increment of loadedInstanceCount and the setting of counted sit in the finally
			// of an empty constrained try. A thread abort therefore cannot fall between them, and
			// cleanup decrements loadedInstanceCount only when it was really incremented.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref loadedInstanceCount);
				counted = true;
			}
			pr(pManagedLoaderTryState);
		}
		catch (Exception innerException)
		{
			// counted false means the throw came before the increment, so there is nothing to
			// undo.
			if (counted)
			{
				CleanupAfterFailedLoad(pManagedLoaderTryState, innerException);
			}
			ThrowModuleLoadException(GetHandleString((bn*)pManagedLoaderTryState), innerException);
		}
		catch
		{
			if (counted)
			{
				CleanupAfterFailedLoad(pManagedLoaderTryState, null);
			}
			// Thrown objects that are not System.Exception take the same path with a null inner
			// exception.
			ThrowModuleLoadException(GetHandleString((bn*)pManagedLoaderTryState), null);
		}
	}

	/// <summary>
	/// Rebuilds the GCHandle from the first int of pDestructor and returns its target as a string;
	/// the cast throws if the target is some other type.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static string GetHandleString([In][Out] bn* pDestructor)
	{
		GCHandle handle = (GCHandle)(nint)new IntPtr(*(int*)pDestructor);
		return (string)handle.Target;
	}

	/// <summary>
	/// Replaces the handle's target, so only the text set last survives; the same pointer is
	/// returned.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static bn* SetHandleString([In][Out] bn* pDestructor, string text)
	{
		GCHandle handle = (GCHandle)(nint)new IntPtr(*(int*)pDestructor);
		handle.Target = text;
		return pDestructor;
	}

	/// <summary>
	/// Frees the handle and zeroes the stored word, so the state no longer holds the value of a
	/// freed handle.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeHandle([In][Out] bn* pDestructor)
	{
		GCHandle handle = (GCHandle)(nint)new IntPtr(*(int*)pDestructor);
		handle.Free();
		*(int*)pDestructor = 0;
	}

	/// <summary>
	/// GCHandle.Alloc(null) makes a normal handle with no target; only its 32-bit value is kept in
	/// the first word.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static bn* AllocHandle(bn* pDestructor)
	{
		IntPtr handle = (nint)GCHandle.Alloc(null);
		*(int*)pDestructor = (int)(nint)handle.ToPointer();
		return pDestructor;
	}

	/// <summary>
	/// Module handle of the module that defines ThisModule; ResolveFunctionPointer resolves method
	/// tokens against it.
	/// </summary>
	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// Treats the incoming pointer value as a metadata method token, resolves it in this module,
	/// and returns that method's native entry address as a function pointer.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static delegate*<void*> ResolveFunctionPointer([In] delegate*<void*> methodToken)
	{
		nint functionPointer = GetThisModuleHandle().ResolveMethodHandle((int)(void*)methodToken).GetFunctionPointer();
		return (delegate*<void*>)(void*)functionPointer;
	}
}
