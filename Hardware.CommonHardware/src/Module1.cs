/*
 * Gathers the native side of the hardware layer: P/Invoke entry points into CommonHardware.dll and
 * KERNEL32, plus managed helpers that read and write native objects by raw byte offset. Containers
 * share one three-pointer layout (first, last, end) whose pointers are stored as 32-bit ints, so
 * these layouts hold for a 32-bit process. Their allocation runs through CharAllocate or
 * ByteAllocate, which choose between null, @new and a 32-byte aligned path. Device attach and
 * error events reach managed code through GCHandle slots inside a native object and are posted to
 * a stored Dispatcher. Module start and stop share the agj reference count, an error message
 * updated stage by stage, and a lock object that guards the encoded exit lists.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Threading;
using Common.Interfaces.Enums;

internal partial class Module1
{
	/// <summary>
	/// FixedAddressValueType gives each of these statics one address for its whole lifetime, so
	/// native code can keep pointers to them. Each progress field is put back to
	/// Progress.NotStarted by its matching Reset method.
	/// </summary>
	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress initVtablesProgress;

	/// <summary>
	/// Holds 0 until the first DomainUnload claims it; ResetUnloadStarted writes 0 back.
	/// </summary>
	[FixedAddressValueType]
	internal static int domainUnloadStarted;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress initNativeProgress;

	/// <summary>
	/// DomainUnload does nothing while this is 0; ResetModuleInitialized sets it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int moduleInitialized;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress initPerProcessProgress;

	[FixedAddressValueType]
	internal static bool defaultDomainInitialized;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress initPerAppDomainProgress;

	/// <summary>
	/// Begin and end of the app-domain exit list, kept in EncodePointer form.
	/// _initatexit_app_domain points both at one fresh 128-byte block, so an equal pair means an
	/// empty list.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Raw GCHandle value behind GetLockHandle; null makes GetLockHandle return null. SetLockObject
	/// clears it before storing a new lock object.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* lockHandle;

	/// <summary>
	/// Number of InitializeLock references still held. AddLockRef restarts it at 0 whenever it
	/// creates a new lock object, and RemoveLockRef calls avj once it falls to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int lockRefCount;

	/// <summary>
	/// Capacity of the app-domain exit list counted in 4-byte entries, not bytes; it starts at 32
	/// for the 128-byte block.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// Imported from KERNEL32 with a success reliability contract, so they may be called inside
	/// constrained execution regions. A value produced by EncodePointer becomes a usable pointer
	/// again only after DecodePointer.
	/// </summary>
	[DllImport("KERNEL32.dll")]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public unsafe static extern void* DecodePointer(void* _Ptr);

	[DllImport("KERNEL32.dll")]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SuppressUnmanagedCodeSecurity]
	[SecurityCritical]
	public unsafe static extern void* EncodePointer(void* _Ptr);

	/// <summary>
	/// Every CommonHardware.dll import sets SetLastError, so the Win32 error of the native call is
	/// kept for Marshal.GetLastWin32Error. ThisCall imports take the native object as p0, the this
	/// pointer, followed by the method's own arguments.
	/// </summary>
	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ATL.ch* StringAssign(ATL.ch* p0, char* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ATL.IAtlStringMgr* AfxGetStringManager();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ATL.ci* BufferConstruct(ATL.ci* p0, ATL.IAtlStringMgr* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern char* BufferGetString(ATL.ci* p0);

	/// <summary>
	/// Native allocator taking a byte count, paired with delete, which takes the size too.
	/// ProductInfo.Initialize uses the pair for its signature block, and the allocation helpers
	/// below call it for small requests.
	/// </summary>
	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* @new(uint p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void delete(void* p0, uint p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void StringRelease(ATL.ch* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void BufferRelease(ATL.ci* p0);

	/// <summary>
	/// U1 marshals the native one-byte bool; the default for bool would read a four-byte BOOL, so
	/// the attribute must match the native return type. The two EnumerateDevices overloads differ
	/// only in their leading arguments: two ints, or a character string.
	/// </summary>
	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool EnumerateDevices(int p0, int p1, ATL.ch* p2, std.cl* p3);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool PixCheckDevicePresent(char* p0, _GUID* p1, char* p2);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool EnumerateDevices(char* p0, ATL.ch* p1, std.cl* p2);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DeleteArray(void* p0, uint p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __std_exception_destroy(__std_exception_data* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void RaiseError(sbyte* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _invalid_parameter_noinfo_noreturn();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CCriticalSection* GetHidLock(CHidSwitch* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void StringWDestruct(ATL.di* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* StringAGetString(ATL.dj* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void StringADestruct(ATL.dj* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ATL.di* StringWConstruct(ATL.di* p0, char* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ATL.dj* StringAConstruct(ATL.dj* p0, ATL.IAtlStringMgr* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* memmove(void* p0, void* p1, uint p2);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxQueryExceptionSize();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxDetectRethrow(void* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	/// <summary>
	/// ModeSwitchRead and ModeSwitchWrite take the mode switch as this, then a buffer and two int
	/// arguments, and report success as a one-byte bool.
	/// </summary>
	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool ModeSwitchRead(CModeSwitch* p0, void* p1, int p2, int p3);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int strncpy_s(sbyte* p0, uint p1, sbyte* p2, uint p3);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int strncmp(sbyte* p0, sbyte* p1, uint p2);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int CalcCRC32(void* p0, int p1, int p2);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool ModeSwitchWrite(CModeSwitch* p0, void* p1, int p2, int p3);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool HidRead(CHidSwitch* p0, byte p1, ushort p2, int p3, byte* p4, int p5, int* p6);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool HidReadVector(CHidSwitch* p0, byte p1, ushort p2, int p3, byte* p4, int p5, std.dd* p6);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool HidRead(CHidSwitch* p0, byte p1, byte* p2, int p3, int* p4);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool HidIsOpen(CHidSwitch* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool HidWrite(CHidSwitch* p0, byte p1, byte* p2, int p3, [MarshalAs(UnmanagedType.U1)] bool p4);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int SingleLockUnlock(CSingleLock* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSingleLock* SingleLockConstruct(CSingleLock* p0, CSyncObject* p1, int p2);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ATL.di* StringWAssign(ATL.di* p0, char* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void CryptoEncrypt(CPixCrypto* p0, void* p1, int p2, [MarshalAs(UnmanagedType.U1)] bool p3);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void CryptoDecrypt(CPixCrypto* p0, void* p1, int p2, [MarshalAs(UnmanagedType.U1)] bool p3);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void CryptoDestruct(CPixCrypto* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CPixCrypto* CryptoConstruct(CPixCrypto* p0, sbyte* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool CalEnvironmentIsValidA(CAudCalEnvironment* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int CalEnvironmentGetA(CAudCalEnvironment* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool CalEnvironmentIsValidB(CAudCalEnvironment* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int CalEnvironmentGetB(CAudCalEnvironment* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool CalEnvironmentIsValidC(CAudCalEnvironment* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int CalEnvironmentGetC(CAudCalEnvironment* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool BufferIsEmpty(ATL.ci* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ATL.IAtlStringMgr* StringGetManager(ATL.ch* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ATL.ch* StringConstruct(ATL.ch* p0, ATL.IAtlStringMgr* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void BufferConcat(ATL.ci* p0, char* p1, int p2, char* p3, int p4);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ExceptionDelete(CException* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool ProductDataIsValid(CAudProductData* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CAudProductData* ProductDataConstruct(CAudProductData* p0, CModeSwitch* p1, int p2);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern short GetAsyncKeyState(int p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int ModeSwitchGetStatus(CModeSwitch* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int AfxMessageBox(char* p0, uint p1, uint p2);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int BufferGetLength(ATL.ci* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ATL.ch* StringConstruct(ATL.ch* p0, sbyte* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CProductDataHeader* ProductDataHeaderConstruct(CProductDataHeader* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CMemoryObject* MemoryObjectConstruct(CMemoryObject* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void MemoryObjectDestruct(CMemoryObject* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool MemoryObjectIsEmpty(CMemoryObject* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* MemoryObjectGetData(CMemoryObject* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* MemoryObjectGetBuffer(CMemoryObject* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int MemoryObjectGetSize(CMemoryObject* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int froundi(double p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CMemoryObject* MemoryObjectConstructFrom(CMemoryObject* p0, void* p1, int p2);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CMemoryObject* MemoryObjectCopy(CMemoryObject* p0, CMemoryObject* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* MemoryObjectAllocate(CMemoryObject* p0, uint p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CModeSwitch* ModeSwitchConstruct(CModeSwitch* p0, int p1, int p2);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void ModeSwitchDestruct(CModeSwitch* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CModeSwitch* ModeSwitchConstruct(CModeSwitch* p0, char* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool LicenseCheck(CProductInfoLicense* p0, char* p1, char* p2);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CProductInfoLicense* LicenseConstruct(CProductInfoLicense* p0, CProductSignature* p1, CModeSwitch* p2);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ATL.ch* LicenseGetText(CProductInfoLicense* p0, ATL.ch* p1, int p2);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CRemProductData* RemProductDataConstruct(CRemProductData* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int _localtime64_s(tm* p0, long* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void AfxThrowMemoryException();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void AfxThrowOleException(int p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int SystemTimeToVariantTime(_SYSTEMTIME* p0, double* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int VariantTimeToSystemTime(double p0, _SYSTEMTIME* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern long _time64(long* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ProductSignatureDestruct(CProductSignature* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ATL.ch* StringNormalize(ATL.ch* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int StringFind(ATL.ch* p0, [MarshalAs(UnmanagedType.U2)] char p1, int p2);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ATL.ch* StringAssignFrom(ATL.ch* p0, ATL.ci* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U2)]
	internal unsafe static extern char BufferGetAt(ATL.ci* p0, int p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern std.gu* ParseStr(std.gu* p0, char* p1, char* p2, int p3);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern std.gu* ParseStr(std.gu* p0, char* p1, [MarshalAs(UnmanagedType.U2)] char p2, int p3);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ProductInfoDialogDestruct(CDlgProductInfo* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SysFreeString(char* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int VarBstrFromDate(double p0, uint p1, uint p2, char** p3);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ATL.ch* StringConstruct(ATL.ch* p0, char* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int StringLoad(ATL.ch* p0, uint p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool ModeSwitchReadSignature(CModeSwitch* p0, CProductSignature* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int _strnicmp(sbyte* p0, sbyte* p1, uint p2);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool ModeSwitchWriteSignature(CModeSwitch* p0, CProductSignature* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ATL.ch* StringConstruct(ATL.ch* p0, ATL.ch* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ATL.ch* StringAssign(ATL.ch* p0, ATL.ch* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ATL.ch* StringConstruct(ATL.ch* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int InitializeCriticalSectionEx(_RTL_CRITICAL_SECTION* p0, uint p1, uint p2);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ATL.CAtlComModule* ComModuleConstruct(ATL.CAtlComModule* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ComModuleTerm(ATL.CAtlComModule* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ComModuleDestruct(ATL.CAtlComModule* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* GetProcessHeap();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void free(void* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int UnregisterClassW(char* p0, HINSTANCE__* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int HeapDestroy(void* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* HeapAlloc(void* p0, uint p1, uint p2);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* HeapReAlloc(void* p0, uint p1, void* p2, uint p3);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint SysStringByteLen(char* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern char* SysAllocStringByteLen(sbyte* p0, uint p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint GetLastError();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __ExceptionPtrDestroy(void* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int VariantCopy(tagVARIANT* p0, tagVARIANT* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint HeapSize(void* p0, uint p1, void* p2);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __ExceptionPtrCopy(void* p0, void* p1);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int HeapFree(void* p0, uint p1, void* p2);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* _getFiberPtrId();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void abort();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void** __current_exception_context();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void terminate();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void** __current_exception();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _Init_thread_wait_v2();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _Init_thread_notify();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _Init_thread_unlock();

	[DllImport("CommonHardware.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _Init_thread_lock();

	/// <summary>
	/// Returns the AfxGetStringManager result unchanged, as GetDefaultStringManager does.
	/// </summary>
	internal unsafe static ATL.IAtlStringMgr* GetStringManager()
	{
		return AfxGetStringManager();
	}

	/// <summary>
	/// _Pos is scaled by 2 and added to the first pointer with no check against the size, so
	/// callers keep it below CharVectorSize. For example, first 0x2000 and _Pos 3 give 0x2006.
	/// </summary>
	internal unsafe static ushort* CharVectorAt(std.cm* h, uint _Pos)
	{
		// The vectors store first, last and end pointers as three 32-bit ints at offsets 0, 4 and
		// 8. Elements are 2 bytes apart here.
		return (ushort*)((int)(_Pos * 2) + *(int*)h);
	}

	/// <summary>
	/// In C# a shift binds more loosely than a subtraction, so this is (last - first) &gt;&gt; 1,
	/// the byte span counted in 2-byte elements: first 0x2000 and last 0x200A give 5.
	/// </summary>
	internal unsafe static uint CharVectorSize(std.cm* h)
	{
		return (uint)(*(int*)((nint)h + 4) - *(int*)h >> 1);
	}

	/// <summary>
	/// Release goes through aho, the same call CharHolderRelease makes for a held vector.
	/// </summary>
	internal unsafe static void CharVectorDestruct(std.cm* h)
	{
		aho(h);
	}

	/// <summary>
	/// All three pointers are zeroed before aht runs with _Count, so aht always starts from an
	/// empty vector.
	/// </summary>
	internal unsafe static std.cm* CharVectorConstruct(std.cm* h, uint _Count, std.cn* _Al)
	{
		*(int*)h = 0;
		*(int*)((nint)h + 4) = 0;
		*(int*)((nint)h + 8) = 0;
		aht(h, _Count);
		return h;
	}

	internal unsafe static std.cn* CharAllocatorConstruct(std.cn* h)
	{
		return h;
	}

	/// <summary>
	/// The allocator has no storage of its own and is taken to sit at the container's address;
	/// every GetAllocator and AllocatorRef helper here returns the same pointer cast to the
	/// allocator type.
	/// </summary>
	internal unsafe static std.cn* CharVectorGetAllocator(std.cm* h)
	{
		return (std.cn*)h;
	}

	internal unsafe static std.cn* CharPairGetAllocator(std.co* h)
	{
		return (std.cn*)h;
	}

	/// <summary>
	/// Zeroes the first, last and end slots, the same empty state that CharVectorConstruct sets
	/// before aht.
	/// </summary>
	internal unsafe static std.co* CharPairConstruct(std.co* h, std._One_then_variadic_args_t tag, std.cn* _Val1)
	{
		*(int*)h = 0;
		*(int*)((nint)h + 4) = 0;
		*(int*)((nint)h + 8) = 0;
		return h;
	}

	/// <summary>
	/// 2-byte characters have no destructor, so destroying a range touches no memory.
	/// </summary>
	internal unsafe static void CharDestroyRange(ushort* _First, ushort* _Last, std.cn* _Al)
	{
	}

	[SpecialName]
	internal unsafe static std.cn* CharAllocatorConstruct(std.cn* h, std.cn* other)
	{
		return h;
	}

	/// <summary>
	/// The holder's first int is read as the address of a held vector; 0 means nothing is held and
	/// aho is not called.
	/// </summary>
	internal unsafe static void CharHolderRelease(std.cq* h)
	{
		uint held = *(uint*)h;
		if (held != 0)
		{
			aho((std.cm*)held);
		}
	}

	/// <summary>
	/// Zeroing the 12 bytes leaves the holder with nothing held, which CharHolderRelease then
	/// treats as nothing to release.
	/// </summary>
	internal unsafe static std.cr* CharHolderConstruct(std.cr* h)
	{
		*(int*)h = 0;
		*(int*)((nint)h + 4) = 0;
		*(int*)((nint)h + 8) = 0;
		return h;
	}

	/// <summary>
	/// Capacities above CharVectorMaxSize go to ahz first. CharVectorAllocate then sets first and
	/// last to the new buffer without copying, so the vector holds no characters afterwards.
	/// </summary>
	internal unsafe static void CharVectorReserve(std.cm* h, uint _Newcapacity)
	{
		if (_Newcapacity > CharVectorMaxSize(h))
		{
			ahz();
		}
		CharVectorAllocate(h, _Newcapacity);
	}

	internal unsafe static void CharVectorAllocate(std.cm* h, uint _Newcapacity)
	{
		// First and last both take the new buffer, giving size 0, and end is the buffer plus twice
		// the capacity: 10 characters at 0x3000 put end at 0x3014.
		ushort* buffer = CharAllocate((std.cn*)h, _Newcapacity);
		*(int*)h = (int)buffer;
		*(int*)((nint)h + 4) = (int)buffer;
		*(int*)((nint)h + 8) = (int)((int)_Newcapacity * 2 + (nint)buffer);
	}

	/// <summary>
	/// Element limit. CharAllocate and CharByteCount refuse counts above the same int.MaxValue, so
	/// doubling into bytes stays within 32 bits.
	/// </summary>
	internal unsafe static uint CharVectorMaxSize(std.cm* h)
	{
		return 2147483647u;
	}

	internal unsafe static std.cn* CharVectorAllocatorRef(std.cm* h)
	{
		return (std.cn*)h;
	}

	internal unsafe static uint CharAllocatorMaxSize(std.cn* allocator)
	{
		return 2147483647u;
	}

	internal unsafe static std.cn* CharPairAllocatorRef(std.co* h)
	{
		return (std.cn*)h;
	}

	internal unsafe static std.cn* CharAllocatorForward(std.cn* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Reads the count through the pointer and passes it on to CharAllocate with its size rules.
	/// </summary>
	internal unsafe static ushort* CharAllocateCount(std.cn* _Al, uint* _Count)
	{
		return CharAllocate(_Al, (uint)(*(int*)_Count));
	}

	/// <summary>
	/// The largest pointer difference allowed, int.MaxValue, the same bound as the element limits.
	/// </summary>
	internal static int MaxPtrDiff()
	{
		return int.MaxValue;
	}

	/// <summary>
	/// Returns a pointer to the smaller value. On a tie it returns _Left.
	/// </summary>
	internal unsafe static uint* MinCount(uint* _Left, uint* _Right)
	{
		uint* result;
		// Both values are compared as unsigned, so a stored -1 counts as 4294967295. With 5 on the
		// left and 3 on the right, the pointer to 3 is returned.
		if ((uint)(*(int*)_Right) >= (uint)(*(int*)_Left))
		{
			result = _Left;
		}
		else
		{
			result = _Right;
		}
		return result;
	}

	/// <summary>
	/// The start slot takes the current position from offset 4, and that position is returned, so
	/// the tracked range becomes empty and nothing is left for the backout to undo.
	/// </summary>
	internal unsafe static ushort* CharBackoutRelease(std.ct* h)
	{
		int num = *(int*)((nint)h + 4);
		*(int*)h = num;
		return (ushort*)num;
	}

	internal unsafe static void CharBackoutDestruct(std.ct* h)
	{
	}

	/// <summary>
	/// Start and current both begin at _Dest and offset 8 holds the allocator; CharBackoutRelease
	/// later closes the range.
	/// </summary>
	internal unsafe static std.ct* CharBackoutConstruct(std.ct* h, ushort* _Dest, std.cn* _Al_)
	{
		*(int*)h = (int)_Dest;
		*(int*)((nint)h + 4) = (int)_Dest;
		*(int*)((nint)h + 8) = (int)_Al_;
		return h;
	}

	/// <summary>
	/// Counts are in 2-byte characters. Zero returns null, requests of 4096 bytes or more take the
	/// aligned path, and smaller ones use plain new. Counts above int.MaxValue fail through ajf
	/// before the shift can overflow.
	/// </summary>
	internal unsafe static ushort* CharAllocate(std.cn* h, uint _Count)
	{
		if (_Count > 2147483647u)
		{
			ajf();
		}
		// For example, 3000 characters are 6000 bytes and take the aligned path, while 1000
		// characters are 2000 bytes and use @new.
		uint byteCount = _Count << 1;
		void* result;
		if (byteCount == 0)
		{
			result = null;
		}
		else if (byteCount >= 4096)
		{
			result = AllocateAligned(byteCount);
		}
		else
		{
			result = @new(byteCount);
		}
		return (ushort*)result;
	}

	internal unsafe static ushort* CharPointerIdentity(ushort* _Ptr)
	{
		return _Ptr;
	}

	/// <summary>
	/// Reads the pointer as a 32-bit int, like every pointer slot in these helpers.
	/// </summary>
	internal unsafe static ushort* CharPointerLoad(ushort** _Val)
	{
		return (ushort*)(*(int*)_Val);
	}

	/// <summary>
	/// The same guard as CharAllocate, so any count that passes doubles to at most 4294967294 bytes
	/// without wrapping.
	/// </summary>
	internal static uint CharByteCount(uint _Count)
	{
		if (_Count > 2147483647u)
		{
			ajf();
		}
		return _Count << 1;
	}

	internal unsafe static void* AllocateBytes(uint _Bytes)
	{
		if (_Bytes == 0)
		{
			return null;
		}
		if (_Bytes >= 4096)
		{
			return AllocateAligned(_Bytes);
		}
		return @new(_Bytes);
	}

	/// <summary>
	/// Over-allocates by 35 bytes and rounds the address up to a 32-byte boundary. The raw pointer
	/// is stored in the 4 bytes just before the returned address, so the matching release can find
	/// it. For example, raw 0x1004 gives 0x1020, with 0x1004 stored at 0x101C.
	/// </summary>
	internal unsafe static void* AllocateAligned(uint _Bytes)
	{
		uint paddedSize = _Bytes + 35;
		// If adding 35 wraps around the 32-bit range, the request fails through ajf instead of
		// allocating too little.
		if (paddedSize <= _Bytes)
		{
			ajf();
		}
		uint block = (uint)@new(paddedSize);
		if (block != 0)
		{
			// Adding 35 and clearing the low five bits gives an address between block + 4 and
			// block + 35, so the 4 bytes for the raw pointer always lie inside the block and
			// _Bytes still fit before its end.
			void* result = (void*)(block + 35 & 4294967264u);
			*(int*)((nint)result - 4) = (int)block;
			return result;
		}
		// A null result from new is reported through the invalid-parameter handler.
		_invalid_parameter_noinfo_noreturn();
		return null;
	}

	/// <summary>
	/// Placement form: no memory is taken and _Where is returned as the object's address. The
	/// overload with a tag parameter further down does the same.
	/// </summary>
	internal unsafe static void* @new(uint _Size, void* _Where)
	{
		return _Where;
	}

	internal unsafe static void* AllocateRaw(uint _Bytes)
	{
		return @new(_Bytes);
	}

	/// <summary>
	/// The fake proxy and base container hold nothing, so constructing returns h and destroying or
	/// orphaning writes nothing.
	/// </summary>
	internal unsafe static void FakeProxyDestruct(std._Fake_proxy_ptr_impl* h)
	{
	}

	internal unsafe static std._Fake_proxy_ptr_impl* FakeProxyConstruct(std._Fake_proxy_ptr_impl* h, std._Fake_allocator* allocator, std._Container_base0* container)
	{
		return h;
	}

	internal unsafe static void ContainerBaseOrphanAll(std._Container_base0* h)
	{
	}

	/// <summary>
	/// Bytes need no scaling: first 0x4000 and _Pos 7 give 0x4007. As with CharVectorAt, _Pos is
	/// not checked against the size.
	/// </summary>
	internal unsafe static byte* ByteVectorAt(std.dd* h, uint _Pos)
	{
		return (byte*)(*(int*)h + (int)_Pos);
	}

	/// <summary>
	/// Shrinking only moves the end pointer. Growing within capacity value-initialises the new tail
	/// through ajv. Growing beyond capacity reallocates through aju.
	/// </summary>
	internal unsafe static void ByteVectorResize(std.dd* h, uint _Newsize, std._Value_init_tag* _Val)
	{
		uint last = (uint)(*(int*)((nint)h + 4));
		uint first = (uint)(*(int*)h);
		uint size = last - first;
		if (_Newsize < size)
		{
			*(int*)((nint)h + 4) = (int)(first + _Newsize);
		}
		else if (_Newsize > size)
		{
			// Capacity is end minus first. With first 0x5000, last 0x5008 and end 0x5010, size is
			// 8 and capacity 16, so resizing to 12 fills 4 bytes through ajv and resizing to 20
			// goes to aju.
			if (_Newsize > (uint)(*(int*)((nint)h + 8) - (int)first))
			{
				aju(h, _Newsize, _Val);
			}
			else
			{
				// ajv returns the address after the last filled byte, which becomes the new last
				// pointer.
				byte* end = (byte*)last;
				*(int*)((nint)h + 4) = (int)ajv(end, _Newsize - size, (std.dl*)h);
			}
		}
	}

	internal unsafe static ATL.IAtlStringMgr* GetDefaultStringManager()
	{
		return AfxGetStringManager();
	}

	internal unsafe static std.dl* ByteVectorGetAllocator(std.dd* h)
	{
		return (std.dl*)h;
	}

	/// <summary>
	/// There are no iterators to orphan, so the range is left alone.
	/// </summary>
	internal unsafe static void ByteVectorOrphanRange(std.dd* h, byte* first, byte* last)
	{
	}

	internal unsafe static std.dl* BytePairGetAllocator(std.dn* h)
	{
		return (std.dl*)h;
	}

	/// <summary>
	/// Bytes have no destructor, so nothing is touched.
	/// </summary>
	internal unsafe static void ByteDestroyRange(byte* _First, byte* _Last, std.dl* _Al)
	{
	}

	/// <summary>
	/// Same layout and release rule as the character backout: start takes the current position from
	/// offset 4.
	/// </summary>
	internal unsafe static byte* ByteBackoutRelease(std.dp* h)
	{
		int num = *(int*)((nint)h + 4);
		*(int*)h = num;
		return (byte*)num;
	}

	internal unsafe static void ByteBackoutDestruct(std.dp* h)
	{
	}

	internal unsafe static std.dp* ByteBackoutConstruct(std.dp* h, byte* _Dest, std.dl* _Al_)
	{
		*(int*)h = (int)_Dest;
		*(int*)((nint)h + 4) = (int)_Dest;
		*(int*)((nint)h + 8) = (int)_Al_;
		return h;
	}

	/// <summary>
	/// Capacity grows by half. For example, 100 becomes 150, or becomes the requested size if that
	/// is larger. When growing by half would pass the maximum, the maximum is returned.
	/// </summary>
	internal unsafe static uint ByteVectorCalculateGrowth(std.dd* h, uint _Newsize)
	{
		uint capacity = (uint)(*(int*)((nint)h + 8) - *(int*)h);
		uint maxSize = ByteVectorMaxSize(h);
		uint half = capacity >> 1;
		// Written as capacity > max - half so the sum is never formed when it would pass the
		// maximum. For capacity 2,000,000,000, half is 1,000,000,000 and max - half is
		// 1,147,483,647, so the maximum is returned.
		if (capacity > maxSize - half)
		{
			return maxSize;
		}
		uint grown = half + capacity;
		uint result;
		if (grown >= _Newsize)
		{
			result = grown;
		}
		else
		{
			result = _Newsize;
		}
		return result;
	}

	/// <summary>
	/// ByteVectorCalculateGrowth caps at this int.MaxValue, which is lower than the uint.MaxValue
	/// that ByteAllocatorMaxSize reports.
	/// </summary>
	internal unsafe static uint ByteVectorMaxSize(std.dd* h)
	{
		return 2147483647u;
	}

	internal unsafe static std.dl* ByteVectorAllocatorRef(std.dd* h)
	{
		return (std.dl*)h;
	}

	/// <summary>
	/// The same end-minus-first span that ByteVectorCalculateGrowth reads as the current capacity.
	/// </summary>
	internal unsafe static uint ByteVectorCapacity(std.dd* h)
	{
		return (uint)(*(int*)((nint)h + 8) - *(int*)h);
	}

	internal unsafe static uint ByteAllocatorMaxSize(std.dl* allocator)
	{
		return uint.MaxValue;
	}

	internal unsafe static std.dl* BytePairAllocatorRef(std.dn* h)
	{
		return (std.dl*)h;
	}

	internal unsafe static byte* ByteAllocateCount(std.dl* _Al, uint* _Count)
	{
		return ByteAllocate(_Al, (uint)(*(int*)_Count));
	}

	internal unsafe static byte* ByteUninitializedMove(byte* _First, byte* _Last, byte* _Dest, std.dl* _Al)
	{
		// Bytes need no construction, so the move is a memmove. The return is _Dest advanced by
		// the range length, so 10 bytes moved to 0x6000 return 0x600A.
		ByteCopyMemmove(_First, _Last, _Dest);
		return (byte*)((nint)_Last - (nint)_First + (nint)_Dest);
	}

	internal unsafe static byte* BytePointerLoad(byte** _It)
	{
		return (byte*)(*(int*)_It);
	}

	internal unsafe static byte* BytePointerIdentity(byte* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static byte* BytePointerDeref(byte** _Val)
	{
		return (byte*)(*(int*)_Val);
	}

	/// <summary>
	/// The same size rules as CharAllocate, but the count is in bytes.
	/// </summary>
	internal unsafe static byte* ByteAllocate(std.dl* h, uint _Count)
	{
		void* result;
		if (_Count == 0)
		{
			result = null;
		}
		else if (_Count >= 4096)
		{
			result = AllocateAligned(_Count);
		}
		else
		{
			result = @new(_Count);
		}
		return (byte*)result;
	}

	internal unsafe static byte* ByteForward(byte* _Arg)
	{
		return _Arg;
	}

	internal unsafe static byte* ByteCopyMemmove(byte* _First, byte* _Last, byte* _Dest)
	{
		// memmove handles overlapping source and destination. The span is taken as a 32-bit byte
		// count, and the end of the written range is returned.
		uint byteCount = (uint)(int)((nint)_Last - (nint)_First);
		memmove((void*)_Dest, (void*)_First, byteCount);
		return (byte*)((int)byteCount + (nint)_Dest);
	}

	/// <summary>
	/// Elements are single bytes, so the element count is already the byte count.
	/// </summary>
	internal static uint ByteCount(uint _Count)
	{
		return _Count;
	}

	internal unsafe static byte* ByteArgument(byte* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Copies one byte from h to _Ptr; the allocator plays no part.
	/// </summary>
	internal unsafe static void ByteConstruct(std.dl* allocator, byte* _Ptr, byte* h)
	{
		*(byte*)_Ptr = *(byte*)h;
	}

	/// <summary>
	/// Destroying a CSingleLock unlocks it through SingleLockUnlock, so a lock taken for a scope is
	/// given up when its object is destroyed.
	/// </summary>
	internal unsafe static void SingleLockDestruct(CSingleLock* h)
	{
		SingleLockUnlock(h);
	}

	internal unsafe static CAudProductData.CCalData* CalDataVectorAt(std.eh* h, uint _Pos)
	{
		// Calibration-data elements are 228 bytes, so size is the byte span divided by 228.
		return (CAudProductData.CCalData*)((int)(_Pos * 228) + *(int*)h);
	}

	/// <summary>
	/// The byte span divided by 228: a span of 684 bytes holds 3 elements.
	/// </summary>
	internal unsafe static uint CalDataVectorSize(std.eh* h)
	{
		return (uint)((*(int*)((nint)h + 4) - *(int*)h) / 228);
	}

	internal unsafe static CAudTransducerCalData.CCalEntry* CalEntryVectorAt(std.ek* h, uint _Pos)
	{
		// Calibration entries are 8 bytes each.
		return (CAudTransducerCalData.CCalEntry*)((int)(_Pos * 8) + *(int*)h);
	}

	/// <summary>
	/// Shifting the span right by 3 divides by the 8-byte entry size: 40 bytes are 5 entries.
	/// </summary>
	internal unsafe static uint CalEntryVectorSize(std.ek* h)
	{
		return (uint)(*(int*)((nint)h + 4) - *(int*)h >> 3);
	}

	/// <summary>
	/// Zeroes the two 16-bit halves of a 4-byte point, the stride that both box-calibration
	/// constructors step by.
	/// </summary>
	internal unsafe static CCalPoint* CalPointConstruct(CCalPoint* h)
	{
		*(ushort*)h = 0;
		*(ushort*)((nint)h + 2) = 0;
		return h;
	}

	/// <summary>
	/// Initialises 145 calibration points of 4 bytes each, starting at offset 10. This is the same
	/// upper bound that ConvertBoxCal accepts.
	/// </summary>
	internal unsafe static CProductDataV3.CBoxFreqCal* BoxFreqCalConstruct(CProductDataV3.CBoxFreqCal* h)
	{
		// The count is decremented before each point and tested after, so exactly 145 points are
		// set; the last one starts at offset 10 + 144 × 4 = 586.
		uint remaining = 145u;
		void* point = (void*)((nint)h + 10);
		do
		{
			remaining--;
			CalPointConstruct((CCalPoint*)point);
			point = (void*)((nint)point + 4);
		}
		while (remaining > 0);
		return h;
	}

	/// <summary>
	/// The level table has 52 points, with the same 4-byte stride from offset 10.
	/// </summary>
	internal unsafe static CProductDataV3.CBoxLevelCal* BoxLevelCalConstruct(CProductDataV3.CBoxLevelCal* h)
	{
		// Same loop with 52 points; the last starts at offset 10 + 51 × 4 = 214.
		uint remaining = 52u;
		void* point = (void*)((nint)h + 10);
		do
		{
			remaining--;
			CalPointConstruct((CCalPoint*)point);
			point = (void*)((nint)point + 4);
		}
		while (remaining > 0);
		return h;
	}

	/// <summary>
	/// Copies a V3 box calibration into the older layout, but only when the point count at offset 8
	/// lies in 0..145. Out-of-range counts leave Data untouched.
	/// </summary>
	internal unsafe static void ConvertBoxCal(CProductDataV3.CBoxCalBase* Data3, fm.CBoxCalBase* Data)
	{
		CProductDataV3.CBoxCalBase* source;
		fm.CBoxCalBase* target;
		int index;
		short pointCount = *(short*)((nint)Data3 + 8);
		// When the count passes, the target's first 14 bytes come from the source: the double at
		// 0, the shorts at 8 and 10, and at 12 the short found at source offset count × 4 + 6,
		// which for a count of 3 is offset 18.
		if (pointCount >= 0 && pointCount <= 145)
		{
			*(double*)Data = *(double*)Data3;
			*(short*)((nint)Data + 8) = *(short*)((nint)Data3 + 8);
			*(short*)((nint)Data + 10) = *(short*)((nint)Data3 + 10);
			*(short*)((nint)Data + 12) = *(short*)(*(short*)((nint)Data3 + 8) * 4 + (nint)Data3 + 6);
			index = 0;
			// A count of 0 still copies those header fields but runs no loop.
			if (0 < *(short*)((nint)Data3 + 8))
			{
				target = (fm.CBoxCalBase*)((nint)Data + 14);
				// The source points are 4 bytes apart starting at offset 12. Only their first
				// short is copied, into packed 2-byte slots starting at offset 14 of the target.
				source = (CProductDataV3.CBoxCalBase*)((nint)Data3 + 12);
				do
				{
					*(short*)target = *(short*)source;
					index++;
					source = (CProductDataV3.CBoxCalBase*)((nint)source + 4);
					// With a count of 3, source offsets 12, 16 and 20 go to target offsets 14, 16
					// and 18.
					target = (fm.CBoxCalBase*)((nint)target + 2);
				}
				while (index < *(short*)((nint)Data3 + 8));
			}
		}
	}

	/// <summary>
	/// Computes the centre frequency of a band as start × 2^(index / bandsPerOctave), rounded by
	/// froundi. For example, with index 3, start 125 and 3 bands per octave, the result is 250. A
	/// bandsPerOctave of 0 gives an infinite or NaN exponent.
	/// </summary>
	internal static int BandFrequency(int index, int startFrequency, int bandsPerOctave)
	{
		// index may be negative: index -3, start 1000 and 3 bands per octave give 1000 × 2^-1 =
		// 500.
		return froundi(Math.Pow(2.0, (double)index / (double)bandsPerOctave) * (double)startFrequency);
	}

	/// <summary>
	/// The date value starts at 0.0 and the status field at offset 8 at 0, the field that
	/// OleDateTimeGetStatus later reads.
	/// </summary>
	internal unsafe static ATL.COleDateTime* OleDateTimeConstruct(ATL.COleDateTime* h)
	{
		*(double*)h = 0.0;
		*(int*)((nint)h + 8) = 0;
		return h;
	}

	internal unsafe static double OleDateTimeToDouble(ATL.COleDateTime* h)
	{
		return *(double*)h;
	}

	/// <summary>
	/// Posts the attach/detach notification asynchronously to the stored dispatcher, so the handler
	/// runs on that dispatcher's thread. If no change handler is set, nothing is posted.
	/// </summary>
	internal unsafe static void RaiseDeviceChange(Hardware.CommonHardware.CModeSwitchEx* h, [MarshalAs(UnmanagedType.U1)] bool addedOrRemoved)
	{
		Hardware.CommonHardware.CModeSwitchEx* changeHandlerSlot = (Hardware.CommonHardware.CModeSwitchEx*)((nint)h + 152);
		// The dispatcher slot has to hold a Dispatcher whenever a change handler is set, since
		// only the handler slot is tested before BeginInvoke.
		if (GetChangeHandler((fz*)changeHandlerSlot) != null)
		{
			// The dispatcher handle sits at offset 148 of the object, the change handler at 152
			// and the error handler at 156. These offsets must match the native layout.
			Dispatcher dispatcher = GetDispatcher((fx*)((nint)h + 148));
			// Dispatcher.BeginInvoke(Delegate, object[]) passes the array elements as the
			// delegate's arguments, so the bool is boxed into a one-element array matching
			// DeviceChangeDelegate.
			object[] args = new object[1];
			args[0] = addedOrRemoved;
			Hardware.CommonHardware.DeviceChangeDelegate method = GetChangeHandler((fz*)changeHandlerSlot);
			// BeginInvoke queues the call and returns at once, so the caller does not wait for the
			// handler.
			dispatcher.BeginInvoke(method, args);
		}
	}

	/// <summary>
	/// Posts the error code to the error handler on the dispatcher thread. The second argument is
	/// always null. Nothing is sent when no handler is set.
	/// </summary>
	internal unsafe static void RaiseDeviceError(Hardware.CommonHardware.CModeSwitchEx* h, uint code)
	{
		Hardware.CommonHardware.CModeSwitchEx* errorHandlerSlot = (Hardware.CommonHardware.CModeSwitchEx*)((nint)h + 156);
		if (GetErrorHandler((fy*)errorHandlerSlot) != null)
		{
			Dispatcher dispatcher = GetDispatcher((fx*)((nint)h + 148));
			// Two elements match DeviceErrorDelegate(uint, string): the code boxed as uint, and
			// null for the message.
			object[] args = new object[2];
			args[0] = code;
			args[1] = null;
			Hardware.CommonHardware.DeviceErrorDelegate method = GetErrorHandler((fy*)errorHandlerSlot);
			dispatcher.BeginInvoke(method, args);
		}
	}

	/// <summary>
	/// Each of these fields holds a GCHandle stored as a 32-bit int. Getters and setters go through
	/// the handle's Target, so the stored int itself stays the same across Set calls.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static Dispatcher GetDispatcher(fx* h)
	{
		// The slot's int is turned back into a GCHandle through IntPtr, so it must hold a value
		// written by DispatcherHandleConstruct; a slot holding 0 is not a live handle.
		nint handleValue = new IntPtr(*(int*)h);
		GCHandle handle = (GCHandle)handleValue;
		return (Dispatcher)handle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static fx* SetDispatcher(fx* h, Dispatcher t)
	{
		nint handleValue = new IntPtr(*(int*)h);
		GCHandle handle = (GCHandle)handleValue;
		handle.Target = t;
		return h;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static fx* DispatcherHandleConstruct(fx* h)
	{
		// The handle is allocated empty. SetDispatcher fills in its Target later, so this must run
		// before any Get or Set call.
		IntPtr handlePointer = (IntPtr)GCHandle.Alloc(null);
		*(int*)h = (int)handlePointer.ToPointer();
		return h;
	}

	/// <summary>
	/// Same lookup as GetDispatcher. The handle's Target is cast to DeviceErrorDelegate, so an
	/// empty Target yields a null handler, which RaiseDeviceError tests for.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static Hardware.CommonHardware.DeviceErrorDelegate GetErrorHandler(fy* h)
	{
		nint handleValue = new IntPtr(*(int*)h);
		GCHandle handle = (GCHandle)handleValue;
		return (Hardware.CommonHardware.DeviceErrorDelegate)handle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static fy* SetErrorHandler(fy* h, Hardware.CommonHardware.DeviceErrorDelegate t)
	{
		nint handleValue = new IntPtr(*(int*)h);
		GCHandle handle = (GCHandle)handleValue;
		handle.Target = t;
		return h;
	}

	/// <summary>
	/// Free ends the handle and the slot is zeroed. After this, the Get and Set helpers need a new
	/// ErrorHandlerConstruct on the slot before use.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void ErrorHandlerRelease(fy* h)
	{
		nint handleValue = new IntPtr(*(int*)h);
		GCHandle handle = (GCHandle)handleValue;
		handle.Free();
		*(int*)h = 0;
	}

	/// <summary>
	/// Allocates a strong handle that keeps the delegate alive until ErrorHandlerRelease runs.
	/// </summary>
	internal unsafe static fy* ErrorHandlerConstruct(fy* h, Hardware.CommonHardware.DeviceErrorDelegate t)
	{
		IntPtr handlePointer = (IntPtr)GCHandle.Alloc(t);
		*(int*)h = (int)handlePointer.ToPointer();
		return h;
	}

	/// <summary>
	/// Same handle read as GetErrorHandler; RaiseDeviceChange tests the result for null before
	/// posting.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static Hardware.CommonHardware.DeviceChangeDelegate GetChangeHandler(fz* h)
	{
		nint handleValue = new IntPtr(*(int*)h);
		GCHandle handle = (GCHandle)handleValue;
		return (Hardware.CommonHardware.DeviceChangeDelegate)handle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static fz* SetChangeHandler(fz* h, Hardware.CommonHardware.DeviceChangeDelegate t)
	{
		nint handleValue = new IntPtr(*(int*)h);
		GCHandle handle = (GCHandle)handleValue;
		handle.Target = t;
		return h;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void ChangeHandlerRelease(fz* h)
	{
		nint handleValue = new IntPtr(*(int*)h);
		GCHandle handle = (GCHandle)handleValue;
		handle.Free();
		*(int*)h = 0;
	}

	/// <summary>
	/// Unlike DispatcherHandleConstruct, the handle starts with the delegate as its Target, and the
	/// delegate stays alive until ChangeHandlerRelease frees the handle.
	/// </summary>
	internal unsafe static fz* ChangeHandlerConstruct(fz* h, Hardware.CommonHardware.DeviceChangeDelegate t)
	{
		IntPtr handlePointer = (IntPtr)GCHandle.Alloc(t);
		*(int*)h = (int)handlePointer.ToPointer();
		return h;
	}

	/// <summary>
	/// Each side's record is 140 bytes. Side 0 starts at offset 0 and side 1 at offset 140. The
	/// fields sit at side*140 + 4 (date), +12 and +14 (shorts), +16 (serial), and +48 (second
	/// serial).
	/// </summary>
	internal unsafe static int GetSideFieldA(CRemProductData3* h, int side)
	{
		// The short at the side's offset 12 is sign-extended to int; for side 1 this reads offset
		// 152.
		return *(short*)((nint)h + side * 140 + 12);
	}

	internal unsafe static int GetSideFieldB(CRemProductData3* h, int side)
	{
		return *(short*)((nint)h + side * 140 + 14);
	}

	/// <summary>
	/// The cast to short keeps only the low 16 bits: 70000 is stored as 4464 and read back as 4464.
	/// </summary>
	internal unsafe static void SetSideFieldA(CRemProductData3* h, int side, int value)
	{
		*(short*)((nint)h + side * 140 + 12) = (short)value;
	}

	internal unsafe static void SetSideFieldB(CRemProductData3* h, int side, int value)
	{
		*(short*)((nint)h + side * 140 + 14) = (short)value;
	}

	/// <summary>
	/// Returns a pointer into the record, not a copy. Side 1's serial starts at offset 156, and its
	/// 32-byte slot ends where the second serial begins at 188.
	/// </summary>
	internal unsafe static sbyte* GetSideSerial(CRemProductData3* h, int side)
	{
		return (sbyte*)((nint)h + side * 140 + 16);
	}

	internal unsafe static void SetSideSerial(CRemProductData3* h, int side, sbyte* serial)
	{
		// The copy is limited to a 32-byte buffer. The count of uint.MaxValue asks strncpy_s to
		// copy the whole source, which must then fit in 31 characters plus the terminator.
		strncpy_s((sbyte*)((nint)h + side * 140 + 16), 32u, serial, uint.MaxValue);
	}

	internal unsafe static sbyte* GetSideSecondSerial(CRemProductData3* h, int side)
	{
		return (sbyte*)((nint)h + side * 140 + 48);
	}

	/// <summary>
	/// The same 32-byte limit as SetSideSerial, for the slot at side × 140 + 48.
	/// </summary>
	internal unsafe static void SetSideSecondSerial(CRemProductData3* h, int side, sbyte* serial)
	{
		strncpy_s((sbyte*)((nint)h + side * 140 + 48), 32u, serial, uint.MaxValue);
	}

	/// <summary>
	/// Side 1's date double is read from offset 144.
	/// </summary>
	internal unsafe static double GetSideDate(CRemProductData3* h, int side)
	{
		return *(double*)((nint)h + side * 140 + 4);
	}

	/// <summary>
	/// Runs the CRemProductData constructor on the same address, so a CRemProductData3 starts with
	/// that object's layout.
	/// </summary>
	internal unsafe static CRemProductData3* RemProductData3Construct(CRemProductData3* h)
	{
		RemProductDataConstruct((CRemProductData*)h);
		return h;
	}

	/// <summary>
	/// Like the default constructor, but with the given date value and status 0.
	/// </summary>
	internal unsafe static ATL.COleDateTime* OleDateTimeConstruct(ATL.COleDateTime* h, double dtSrc)
	{
		*(double*)h = dtSrc;
		*(int*)((nint)h + 8) = 0;
		return h;
	}

	/// <summary>
	/// Stores the 64-bit time value as the whole object.
	/// </summary>
	internal unsafe static ATL.CTime* TimeConstruct(ATL.CTime* h, long time)
	{
		*(long*)h = time;
		return h;
	}

	/// <summary>
	/// One specific code is turned into a memory exception. Every other code is thrown as an OLE
	/// exception. Neither call returns, so the second line runs only for other codes.
	/// </summary>
	internal static void AtlThrow(int hr)
	{
		if (hr == -2147024882)
		{
			AfxThrowMemoryException();
		}
		AfxThrowOleException(hr);
	}

	/// <summary>
	/// amx writes the double at the start of h; the status at offset 8 is left as it was.
	/// </summary>
	internal unsafe static int OleDateTimeFromSystemTime(ATL.COleDateTime* h, _SYSTEMTIME* systimeSrc)
	{
		return amx(systimeSrc, (double*)h);
	}

	/// <summary>
	/// Denies every module whose HardwareNeeded() equals moduleId. When USOnly is true, this
	/// happens only if the suite region code is exactly "US". Otherwise the method returns without
	/// denying anything.
	/// </summary>
	internal static void _DenyModules(Common.Interfaces.Core.Common.IFeatureControl fc, Common.Interfaces.Enums.ModuleId moduleId, [MarshalAs(UnmanagedType.U1)] bool USOnly)
    {
        if (USOnly)
        {
            // The comparison is ordinal and case-sensitive, so a region code of "us" leaves every
            // module undenied.
            string regionCode = Common.SuiteTools.CultureProps.RegionCode;
            if (regionCode != "US")
            {
                return;
            }
        }
        // All enum values are scanned, so several modules that share one piece of hardware are all
        // denied. An enum with no match changes nothing.
        foreach (object value in Enum.GetValues(typeof(Common.Interfaces.Enums.ModuleId)))
        {
            Common.Interfaces.Enums.ModuleId dependentModule = (Common.Interfaces.Enums.ModuleId)value;
            if (dependentModule.HardwareNeeded() == moduleId)
            {
                fc.Deny(dependentModule);
            }
        }
    }

	internal unsafe static ATL.ch* StringVectorAt(std.gu* h, uint _Pos)
	{
		// The string vector holds 4-byte string handles. The size is the byte span shifted right
		// by 2.
		return (ATL.ch*)((int)(_Pos * 4) + *(int*)h);
	}

	/// <summary>
	/// The byte span shifted right by 2: a span of 12 bytes holds 3 string handles.
	/// </summary>
	internal unsafe static uint StringVectorSize(std.gu* h)
	{
		return (uint)(*(int*)((nint)h + 4) - *(int*)h >> 2);
	}

	/// <summary>
	/// ani is also what StringVectorMoveAssign calls on its target before taking over another
	/// vector's pointers.
	/// </summary>
	internal unsafe static void StringVectorDestruct(std.gu* h)
	{
		ani(h);
	}

	/// <summary>
	/// Self-move is a no-op. Otherwise the current contents are released, then the three pointers
	/// are taken and the source is left empty.
	/// </summary>
	internal unsafe static std.gu* StringVectorMoveAssign(std.gu* h, std.gu* _Right)
	{
		if ((nint)h == (nint)_Right)
		{
			return h;
		}
		// The target's own contents go through ani before its pointers are overwritten, so they
		// are not left without an owner.
		ani(h);
		*(int*)h = *(int*)_Right;
		*(int*)((nint)h + 4) = *(int*)((nint)_Right + 4);
		*(int*)((nint)h + 8) = *(int*)((nint)_Right + 8);
		*(int*)_Right = 0;
		*(int*)((nint)_Right + 4) = 0;
		*(int*)((nint)_Right + 8) = 0;
		return h;
	}

	/// <summary>
	/// Unlike StringVectorMoveAssign, nothing is released and a self-move is not checked, so the
	/// target is expected to be empty; the source is left zeroed.
	/// </summary>
	internal unsafe static void StringVectorTakeContents(std.gv* h, std.gv* _Right)
	{
		*(int*)h = *(int*)_Right;
		*(int*)((nint)h + 4) = *(int*)((nint)_Right + 4);
		*(int*)((nint)h + 8) = *(int*)((nint)_Right + 8);
		*(int*)_Right = 0;
		*(int*)((nint)_Right + 4) = 0;
		*(int*)((nint)_Right + 8) = 0;
	}

	internal unsafe static std.gw* StringVectorGetAllocator(std.gu* h)
	{
		return (std.gw*)h;
	}

	internal unsafe static std.gw* StringPairGetAllocator(std.gx* h)
	{
		return (std.gw*)h;
	}

	/// <summary>
	/// The destination holds 30 bytes, and _Count limits how much of the source is copied.
	/// </summary>
	internal unsafe static int CopyFixedString(a.gy* _Destination, sbyte* _Source, uint _Count)
	{
		// The strncpy_s result, 0 on success, is returned as is.
		return strncpy_s((sbyte*)_Destination, 30u, _Source, _Count);
	}

	/// <summary>
	/// Returns the same pointer; it only marks the vector as the source of a move.
	/// </summary>
	internal unsafe static std.gu* StringVectorMove(std.gu* _Val)
	{
		return _Val;
	}

	internal unsafe static void StringAllocatorPropagate(std.gw* _Left, std.gw* _Right)
	{
	}

	/// <summary>
	/// Releases every string in [_First, _Last). An empty range does nothing.
	/// </summary>
	internal unsafe static void StringDestroyRange(ATL.ch* _First, ATL.ch* _Last, std.gw* _Al)
	{
		if ((nint)_First != (nint)_Last)
		{
			do
			{
				StringRelease(_First);
				// Each element is a 4-byte string handle, the same stride that StringVectorAt
				// uses.
				_First = (ATL.ch*)((nint)_First + 4);
			}
			while ((nint)_First != (nint)_Last);
		}
	}

	internal unsafe static std.gw* StringAllocatorForward(std.gw* _Arg)
	{
		return _Arg;
	}

	internal unsafe static ATL.ch* StringPointerIdentity(ATL.ch* _Ptr)
	{
		return _Ptr;
	}

	/// <summary>
	/// Releases one string; the allocator argument takes no part.
	/// </summary>
	internal unsafe static void StringDestroy(std.gw* allocator, ATL.ch* _Ptr)
	{
		StringRelease(_Ptr);
	}

	/// <summary>
	/// The string is always released. The 4-byte block itself is freed only when bit 0 of flags is
	/// set.
	/// </summary>
	internal unsafe static void* StringScalarDelete(ATL.ch* h, uint flags)
	{
		// With flags 1 the string is released and its 4-byte block freed. With flags 0 only the
		// string is released, and the block stays with its owner.
		StringRelease(h);
		if ((flags & 1) != 0)
		{
			delete(h, 4u);
		}
		return h;
	}

	internal unsafe static void ContainerBaseSwap(std._Container_base0* h, std._Container_base0* other)
	{
	}

	/// <summary>
	/// Reads the status at offset 8, which both OleDateTimeConstruct overloads set to 0.
	/// </summary>
	internal unsafe static ATL.COleDateTime.DateTimeStatus OleDateTimeGetStatus(ATL.COleDateTime* h)
	{
		return (ATL.COleDateTime.DateTimeStatus)(*(int*)((nint)h + 8));
	}

	/// <summary>
	/// A zero pointer is the empty BSTR that BstrIsNull and BstrCopy test for.
	/// </summary>
	internal unsafe static ATL.CComBSTR* BstrConstruct(ATL.CComBSTR* h)
	{
		*(int*)h = 0;
		return h;
	}

	/// <summary>
	/// SysFreeString accepts a null BSTR, so a BstrConstruct result that was never filled can still
	/// be released.
	/// </summary>
	internal unsafe static void BstrRelease(ATL.CComBSTR* h)
	{
		SysFreeString((char*)(*(int*)h));
	}

	/// <summary>
	/// Returns the slot itself, so a native call with a char** output can store a new BSTR in it.
	/// </summary>
	internal unsafe static char** BstrAddress(ATL.CComBSTR* h)
	{
		return (char**)h;
	}

	internal unsafe static char* BstrGet(ATL.CComBSTR* h)
	{
		return (char*)(*(int*)h);
	}

	internal unsafe static void* @new(uint size, void* _Where, e.__clr_placement_new_t tag)
	{
		return _Where;
	}

	/// <summary>
	/// Values that are zero or negative as an int pass through unchanged. Positive Win32 codes keep
	/// their low 16 bits and are tagged as a Win32-facility failure.
	/// </summary>
	internal static int HRESULT_FROM_WIN32(uint x)
	{
		// For example, 5 becomes 2147942405 (0x80070005), 0 stays 0, and any value with the top
		// bit set, which is negative as an int, is returned unchanged.
		uint hresult;
		if ((int)x <= 0)
		{
			hresult = x;
		}
		else
		{
			hresult = (x & 65535U) | 2147942400u;
		}
		return (int)hresult;
	}

	internal unsafe static int MultiplyUInt(uint* piResult, uint iLeft, uint iRight)
	{
		// The product is computed in 64 bits. Anything above uint.MaxValue returns the overflow
		// error code and leaves *piResult unchanged.
		ulong product = (ulong)iLeft * (ulong)iRight;
		// For example, 70000 × 70000 = 4,900,000,000 passes 4,294,967,295 and fails, while 65535 ×
		// 65537 = 4,294,967,295 fits exactly.
		if (product > (ulong)uint.MaxValue)
		{
			return -2147024362;
		}
		*piResult = (uint)product;
		return 0;
	}

	/// <summary>
	/// Same check and error code as MultiplyUInt; 65536 × 65536 = 4,294,967,296 is one past the
	/// limit and fails.
	/// </summary>
	internal unsafe static int MultiplySize(uint* piResult, uint iLeft, uint iRight)
	{
		ulong product = (ulong)iLeft * (ulong)iRight;
		if (product > (ulong)uint.MaxValue)
		{
			return -2147024362;
		}
		*piResult = (uint)product;
		return 0;
	}

	/// <summary>
	/// Every TraitConstruct overload returns h and writes nothing to it; these types carry no data
	/// to set up.
	/// </summary>
	internal unsafe static ATL.hc* TraitConstruct(ATL.hc* h, char* A_0)
	{
		return h;
	}

	internal unsafe static ATL.he* TraitConstruct(ATL.he* h, char* A_0)
	{
		return h;
	}

	internal unsafe static ATL.hg* TraitConstruct(ATL.hg* h, char* A_0)
	{
		return h;
	}

	internal unsafe static ATL.hi* TraitConstruct(ATL.hi* h, char* A_0)
	{
		return h;
	}

	internal unsafe static ATL.hk* TraitConstruct(ATL.hk* h, char* A_0)
	{
		return h;
	}

	internal unsafe static ATL.hm* TraitConstruct(ATL.hm* h, char* A_0)
	{
		return h;
	}

	internal unsafe static ATL.ho* TraitConstruct(ATL.ho* h, char* A_0)
	{
		return h;
	}

	internal unsafe static ATL.hq* TraitConstruct(ATL.hq* h, char* A_0)
	{
		return h;
	}

	internal unsafe static ATL.ht* TraitConstruct(ATL.ht* h, char* A_0)
	{
		return h;
	}

	internal unsafe static ATL.hv* TraitConstruct(ATL.hv* h, char* A_0)
	{
		return h;
	}

	internal unsafe static ATL.hx* TraitConstruct(ATL.hx* h, char* A_0)
	{
		return h;
	}

	internal unsafe static ATL.hz* TraitConstruct(ATL.hz* h, char* A_0)
	{
		return h;
	}

	internal unsafe static ATL.ib* TraitConstruct(ATL.ib* h, char* A_0)
	{
		return h;
	}

	internal unsafe static ATL.id* TraitConstruct(ATL.id* h, char* A_0)
	{
		return h;
	}

	internal unsafe static ATL.ig* TraitConstruct(ATL.ig* h, char* A_0)
	{
		return h;
	}

	internal unsafe static ATL.ii* TraitConstruct(ATL.ii* h, char* A_0)
	{
		return h;
	}

	internal unsafe static ATL.ik* TraitConstruct(ATL.ik* h, char* A_0)
	{
		return h;
	}

	internal unsafe static ATL.im* TraitConstruct(ATL.im* h, char* A_0)
	{
		return h;
	}

	internal unsafe static ATL.ip* TraitConstruct(ATL.ip* h, char* A_0)
	{
		return h;
	}

	internal unsafe static ATL.ir* TraitConstruct(ATL.ir* h, char* A_0)
	{
		return h;
	}

	internal unsafe static ATL.iu* TraitConstruct(ATL.iu* h, char* A_0)
	{
		return h;
	}

	internal unsafe static ATL.iw* TraitConstruct(ATL.iw* h, char* A_0)
	{
		return h;
	}

	internal unsafe static ATL.iy* TraitConstruct(ATL.iy* h, char* A_0)
	{
		return h;
	}

	/// <summary>
	/// Deleting the critical section belongs to CriticalSectionTerm; destruction writes nothing.
	/// </summary>
	internal unsafe static void CriticalSectionDestruct(ATL.CComCriticalSection* h)
	{
	}

	/// <summary>
	/// WinModuleInit calls this for the critical section at offset 4 of its structure and returns
	/// its result.
	/// </summary>
	internal unsafe static int CriticalSectionInit(ATL.CComCriticalSection* h)
	{
		int result = 0;
		// On failure, the last Win32 error is converted to an HRESULT in the same way as
		// HRESULT_FROM_WIN32. On success it returns 0.
		if (InitializeCriticalSectionEx((_RTL_CRITICAL_SECTION*)h, 0u, 0u) == 0)
		{
			uint lastError = GetLastError();
			uint hresult;
			if ((int)lastError <= 0)
			{
				hresult = lastError;
			}
			else
			{
				hresult = (lastError & 65535U) | 2147942400u;
			}
			result = (int)hresult;
		}
		return result;
	}

	/// <summary>
	/// DeleteCriticalSection returns nothing, so this always reports 0.
	/// </summary>
	internal unsafe static int CriticalSectionTerm(ATL.CComCriticalSection* h)
	{
		DeleteCriticalSection((_RTL_CRITICAL_SECTION*)h);
		return 0;
	}

	/// <summary>
	/// The resource instance handle is read from offset 8 of the module object.
	/// </summary>
	internal unsafe static HINSTANCE__* GetResourceInstance(ATL.CAtlBaseModule* h)
	{
		return (HINSTANCE__*)(*(int*)((nint)h + 8));
	}

	/// <summary>
	/// The heap handle is read from offset 4. With flags 0, HeapAlloc returns null on failure
	/// instead of raising an exception.
	/// </summary>
	internal unsafe static void* HeapAllocate(ATL.CWin32Heap* h, uint nBytes)
	{
		return HeapAlloc((void*)(*(int*)((nint)h + 4)), 0u, nBytes);
	}

	internal unsafe static void HeapRelease(ATL.CWin32Heap* h, void* p)
	{
		// Null pointers are ignored. The heap handle sits at offset 4.
		if (p != null)
		{
			HeapFree((void*)(*(int*)((nint)h + 4)), 0u, p);
		}
	}

	/// <summary>
	/// Size of a block in the same heap at offset 4, as HeapSize reports it.
	/// </summary>
	internal unsafe static uint HeapGetSize(ATL.CWin32Heap* h, void* p)
	{
		return HeapSize((void*)(*(int*)((nint)h + 4)), 0u, p);
	}

	[SpecialName]
	internal unsafe static ATL.CComBSTR* BstrConstruct(ATL.CComBSTR* h, ATL.CComBSTR* src)
	{
		// A null source copies to null without error. A non-null source that fails to copy throws
		// out of memory.
		char* copy = BstrCopy(src);
		*(int*)h = (int)copy;
		if (*(int*)src != 0 && copy == null)
		{
			AtlThrow(-2147024882);
		}
		return h;
	}

	internal unsafe static char* BstrCopy(ATL.CComBSTR* h)
	{
		uint bstr = (uint)(*(int*)h);
		if (bstr == 0)
		{
			return null;
		}
		// The copy preserves the byte length, so embedded nulls and odd byte counts survive.
		uint byteLength = SysStringByteLen((char*)bstr);
		return SysAllocStringByteLen((sbyte*)(*(int*)h), byteLength);
	}

	/// <summary>
	/// True when the slot holds no BSTR.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BstrIsNull(ATL.CComBSTR* h)
	{
		return *(int*)h == 0;
	}

	/// <summary>
	/// The type field is zeroed first, so VariantCopy sees an empty destination and has nothing to
	/// clear.
	/// </summary>
	[SpecialName]
	internal unsafe static ATL.CComVariant* VariantConstruct(ATL.CComVariant* h, ATL.CComVariant* varSrc)
	{
		*(ushort*)h = 0;
		int result = VariantCopy((tagVARIANT*)h, (tagVARIANT*)varSrc);
		// On failure the type field becomes 10 and the HRESULT is kept at offset 8 before
		// AtlThrow, so the variant holds the failure code rather than a partly copied value.
		if (result < 0)
		{
			*(ushort*)h = 10;
			*(int*)((nint)h + 8) = result;
			AtlThrow(result);
		}
		return h;
	}

	/// <summary>
	/// Returns the VariantCopy HRESULT without throwing, unlike VariantInternalCopy, which throws
	/// through AtlThrow on a negative result.
	/// </summary>
	internal unsafe static int VariantCopyFrom(ATL.CComVariant* h, tagVARIANT* pSrc)
	{
		return VariantCopy((tagVARIANT*)h, pSrc);
	}

	internal unsafe static void VariantInternalCopy(ATL.CComVariant* h, tagVARIANT* pSrc)
	{
		int result = VariantCopy((tagVARIANT*)h, pSrc);
		if (result < 0)
		{
			*(ushort*)h = 10;
			*(int*)((nint)h + 8) = result;
			AtlThrow(result);
		}
	}

	/// <summary>
	/// Offset 12 is set to 2 and every other field, including the two 16-bit slots at 16 and 18, to
	/// zero; NilStringDataSetManager later fills offset 0.
	/// </summary>
	internal unsafe static ATL.CNilStringData* NilStringDataConstruct(ATL.CNilStringData* h)
	{
		*(int*)h = 0;
		*(int*)((nint)h + 12) = 2;
		*(int*)((nint)h + 4) = 0;
		*(int*)((nint)h + 8) = 0;
		*(ushort*)((nint)h + 16) = 0;
		*(ushort*)((nint)h + 18) = 0;
		return h;
	}

	internal unsafe static void NilStringDataSetManager(ATL.CNilStringData* h, ATL.IAtlStringMgr* pMgr)
	{
		*(int*)h = (int)pMgr;
	}

	/// <summary>
	/// Copies the 64-bit span value as the whole object.
	/// </summary>
	[SpecialName]
	internal unsafe static ATL.CFileTimeSpan* FileTimeSpanCopy(ATL.CFileTimeSpan* h, ATL.CFileTimeSpan* span)
	{
		*(long*)h = *(long*)span;
		return h;
	}

	/// <summary>
	/// Always reports 0.
	/// </summary>
	internal static int _AfxInitManaged()
	{
		return 0;
	}

	[SpecialName]
	internal unsafe static CArchive* ArchiveCopy(CArchive* h, CArchive* arSrc)
	{
		// Only the string at offset 20 is constructed. No other state is copied from arSrc.
		StringConstruct((ATL.ch*)((nint)h + 20));
		return h;
	}

	/// <summary>
	/// Copies nothing from dcSrc and returns h.
	/// </summary>
	[SpecialName]
	internal unsafe static CDumpContext* DumpContextCopy(CDumpContext* h, CDumpContext* dcSrc)
	{
		return h;
	}

	/// <summary>
	/// n is the destination: the source handle is read, the source slot zeroed and the value stored
	/// in n, so only n owns the handle afterwards.
	/// </summary>
	[SpecialName]
	internal unsafe static ATL.CHandle* HandleMove(ATL.CHandle* n, ATL.CHandle* h)
	{
		void* handle = (void*)(*(int*)h);
		*(int*)h = 0;
		*(int*)n = (int)handle;
		return n;
	}

	/// <summary>
	/// Stores h as the owned handle, writing over whatever n held.
	/// </summary>
	internal unsafe static void HandleAttach(ATL.CHandle* n, void* h)
	{
		*(int*)n = (int)h;
	}

	internal unsafe static void* HandleDetach(ATL.CHandle* h)
	{
		// Returns the handle and clears it, so the object no longer owns it.
		int handle = *(int*)h;
		*(int*)h = 0;
		return (void*)handle;
	}

	internal unsafe static ATL.CAtlReleaseManagedClassFactories* ReleaseFactoriesConstruct(ATL.CAtlReleaseManagedClassFactories* h)
	{
		return h;
	}

	internal unsafe static void RegisterReleaseFactories()
	{
		_atexit_m((delegate*<void>)(&aru));
	}

	[SpecialName]
	internal unsafe static ATL.CRegKey* RegKeyMove(ATL.CRegKey* h, ATL.CRegKey* key)
	{
		// Takes the key handle, access mask and transaction pointer, and zeroes the source so only
		// one owner closes the key.
		uint samDesired = (uint)(*(int*)((nint)key + 4));
		ATL.CAtlTransactionManager* transactionManager = (ATL.CAtlTransactionManager*)(*(int*)((nint)key + 8));
		HKEY__* hKey = (HKEY__*)(*(int*)key);
		*(int*)key = 0;
		*(int*)((nint)key + 4) = 0;
		*(int*)((nint)key + 8) = 0;
		*(int*)h = (int)hKey;
		*(int*)((nint)h + 4) = (int)samDesired;
		*(int*)((nint)h + 8) = (int)transactionManager;
		return h;
	}

	/// <summary>
	/// Returns the key and zeroes the handle, access mask and transaction pointer, so this object
	/// no longer closes the key.
	/// </summary>
	internal unsafe static HKEY__* RegKeyDetach(ATL.CRegKey* h)
	{
		int hKey = *(int*)h;
		*(int*)h = 0;
		*(int*)((nint)h + 4) = 0;
		*(int*)((nint)h + 8) = 0;
		return (HKEY__*)hKey;
	}

	/// <summary>
	/// A newly attached key gets an access mask and transaction pointer of 0.
	/// </summary>
	internal unsafe static void RegKeyAttach(ATL.CRegKey* h, HKEY__* hKey)
	{
		*(int*)h = (int)hKey;
		*(int*)((nint)h + 4) = 0;
		*(int*)((nint)h + 8) = 0;
	}

	/// <summary>
	/// Rejects a null pointer, or a structure whose first field is not 44 (its size), with an error
	/// code. Otherwise it clears the field at offset 28 and sets up the critical section.
	/// </summary>
	internal unsafe static int WinModuleInit(ATL._ATL_WIN_MODULE70* pWinModule)
	{
		// For example, a structure whose first int is 44 and whose critical section starts returns
		// 0, with offset 28 cleared.
		if (pWinModule == null)
		{
			return -2147024809;
		}
		if (*(int*)pWinModule != 44)
		{
			return -2147024809;
		}
		*(int*)((nint)pWinModule + 28) = 0;
		return CriticalSectionInit((ATL.CComCriticalSection*)((nint)pWinModule + 4));
	}

	internal unsafe static ATL.IAtlStringMgr* StringMgrInterface(ATL.CAtlStringMgr* h)
	{
		return (ATL.IAtlStringMgr*)h;
	}

	internal unsafe static ATL.ATLImplementationDetails.CAtlStringMgrStaticInitializer* StringMgrInitializerConstruct(ATL.ATLImplementationDetails.CAtlStringMgrStaticInitializer* h)
	{
		// Calls asc, the same call InitStringMgr makes.
		asc();
		return h;
	}

	internal unsafe static void* StringMgrInitializerDestruct(ATL.ATLImplementationDetails.CAtlStringMgrStaticInitializer* h)
	{
		return h;
	}

	internal unsafe static void InitStringMgr()
	{
		asc();
	}

	/// <summary>
	/// Hands the exception pointer to __ExceptionPtrDestroy.
	/// </summary>
	internal unsafe static void ExceptionPtrDestruct(std.exception_ptr* h)
	{
		__ExceptionPtrDestroy(h);
	}

	/// <summary>
	/// Both 4-byte halves are zeroed before __ExceptionPtrCopy, so the copy starts from an empty
	/// exception pointer.
	/// </summary>
	[SpecialName]
	internal unsafe static std.exception_ptr* ExceptionPtrCopy(std.exception_ptr* h, std.exception_ptr* _Rhs)
	{
		*(int*)h = 0;
		*(int*)((nint)h + 4) = 0;
		__ExceptionPtrCopy(h, _Rhs);
		return h;
	}

	/// <summary>
	/// A copy takes only the first field and clears offset 4, while IteratorBaseAssign copies the
	/// first field and leaves offset 4 as it was.
	/// </summary>
	[SpecialName]
	internal unsafe static std._Iterator_base12* IteratorBaseCopy(std._Iterator_base12* h, std._Iterator_base12* _Right)
	{
		*(int*)((nint)h + 4) = 0;
		*(int*)h = *(int*)_Right;
		return h;
	}

	internal unsafe static std._Iterator_base12* IteratorBaseAssign(std._Iterator_base12* h, std._Iterator_base12* _Right)
	{
		*(int*)h = *(int*)_Right;
		return h;
	}

	/// <summary>
	/// Copies nothing and returns h.
	/// </summary>
	[SpecialName]
	internal unsafe static std.lg* LockCopy(std.lg* h, std.lg* other)
	{
		return h;
	}

	/// <summary>
	/// With a count of 3, index 2 returns first + 4 and index 3 throws.
	/// </summary>
	internal unsafe static ushort* ShortArrayAt(ATL.mm* h, int nIndex)
	{
		// Indexes outside [0, count) throw through AtlThrow. The null return after it is not
		// reached.
		if (nIndex >= 0 && nIndex < *(int*)((nint)h + 4))
		{
			return (ushort*)(nIndex * 2 + *(int*)h);
		}
		AtlThrow(-2147483637);
		return null;
	}

	internal unsafe static void ShortArrayRemoveAll(ATL.mm* h)
	{
		// Frees the buffer only if one exists, and always resets count and capacity to zero.
		uint buffer = (uint)(*(int*)h);
		if (buffer != 0)
		{
			free((void*)buffer);
			*(int*)h = 0;
		}
		*(int*)((nint)h + 4) = 0;
		*(int*)((nint)h + 8) = 0;
	}

	/// <summary>
	/// The count sits at offset 4, between the buffer pointer at 0 and the capacity at 8.
	/// </summary>
	internal unsafe static int ShortArrayGetCount(ATL.mm* h)
	{
		return *(int*)((nint)h + 4);
	}

	/// <summary>
	/// Buffer, count and capacity all start at 0, the same state ShortArrayRemoveAll leaves.
	/// </summary>
	internal unsafe static ATL.mm* ShortArrayConstruct(ATL.mm* h)
	{
		*(int*)h = 0;
		*(int*)((nint)h + 4) = 0;
		*(int*)((nint)h + 8) = 0;
		return h;
	}

	/// <summary>
	/// For example, 4,000,000,000 + 300,000,000: uint.MaxValue - 4,000,000,000 is 294,967,295, less
	/// than 300,000,000, so the error code returns and *ptResult keeps its old value.
	/// </summary>
	internal unsafe static int AddUInt(uint* ptResult, uint tLeft, uint tRight)
	{
		// Overflow is checked before adding, so the result is written only when it fits.
		if (uint.MaxValue - tLeft < tRight)
		{
			return -2147024362;
		}
		*(int*)ptResult = (int)(tLeft + tRight);
		return 0;
	}

	/// <summary>
	/// Same check and error code as AddUInt.
	/// </summary>
	internal unsafe static int AddSize(uint* ptResult, uint tLeft, uint tRight)
	{
		if (uint.MaxValue - tLeft < tRight)
		{
			return -2147024362;
		}
		*(int*)ptResult = (int)(tLeft + tRight);
		return 0;
	}

	/// <summary>
	/// For example, 2,000,000,000 + 200,000,000: int.MaxValue - 2,000,000,000 is 147,483,647, below
	/// 200,000,000, so the error code is returned.
	/// </summary>
	internal unsafe static int AddInt(int* ptResult, int tLeft, int tRight)
	{
		// The check uses int.MaxValue - tLeft. It is meant for non-negative tLeft.
		if (int.MaxValue - tLeft < tRight)
		{
			return -2147024362;
		}
		*ptResult = tLeft + tRight;
		return 0;
	}

	internal unsafe static void ShortArrayDestruct(ATL.mm* h)
	{
		ShortArrayRemoveAll(h);
	}

	/// <summary>
	/// A value that is already aligned stays put: AlignUp(16, 8) is 16.
	/// </summary>
	internal static int AlignUp(int n, uint nAlign)
	{
		// Rounds n up to a multiple of nAlign, which must be a power of two. For example,
		// AlignUp(13, 8) is 16.
		return (int)nAlign + n - 1 & ~((int)nAlign - 1);
	}

	/// <summary>
	/// Cleanup calls this with the exception that failed the load and the one thrown while cleaning
	/// up; either can be null when the thrown object was not an Exception.
	/// </summary>
	internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
	{
		throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
	}

	/// <summary>
	/// LanguageSupportInitialize throws this with the last stage message from GetErrorMessage and
	/// the failure as the inner exception.
	/// </summary>
	internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
	{
		throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
	}

	/// <summary>
	/// RegisterUnloadEvents uses this to subscribe DomainUnload.
	/// </summary>
	internal static void RegisterModuleUninitializer(EventHandler handler)
	{
		CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	[SecuritySafeCritical]
	internal unsafe static Guid ToGuid(_GUID* guid)
	{
		// Builds the managed Guid field by field from the native 16-byte layout: 4 + 2 + 2 bytes,
		// then 8 single bytes.
		return new Guid((uint)(*(int*)guid), *(ushort*)((nint)guid + 4), *(ushort*)((nint)guid + 6), *(byte*)((nint)guid + 8), *(byte*)((nint)guid + 9), *(byte*)((nint)guid + 10), *(byte*)((nint)guid + 11), *(byte*)((nint)guid + 12), *(byte*)((nint)guid + 13), *(byte*)((nint)guid + 14), *(byte*)((nint)guid + 15));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		// Returns false while __scrt_native_dllmain_reason is 0 or 1, and true for any other
		// value.
		switch (__scrt_native_dllmain_reason)
		{
		case 0u:
		case 1u:
			return false;
		}
		return true;
	}

	[SecuritySafeCritical]
	internal unsafe static int DefaultDomainCallback(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsInitialization()
	{
		// Initialisation is needed either when atz reports true and agi is not yet set, or when
		// aua reports true, agp is not set and native startup has not begun.
		return (atz() && !agi) || (aua() && !agp && __scrt_current_native_startup_state == __scrt_native_startup_state.__scrt_native_startup_uninitialized);
	}

	/// <summary>
	/// Returns agg as stored.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool GetInitFlag()
	{
		return agg;
	}

	/// <summary>
	/// Each of these Reset methods puts one static back to its starting value: 0, false or
	/// Progress.NotStarted.
	/// </summary>
	internal static void ResetModuleInitialized()
	{
		moduleInitialized = 0;
	}

	internal static void ResetUnloadStarted()
	{
		domainUnloadStarted = 0;
	}

	internal static void ResetDefaultDomainInitialized()
	{
		defaultDomainInitialized = false;
	}

	internal static void ResetPerAppDomainProgress()
	{
		initPerAppDomainProgress = CrtImplementationDetails.Progress.NotStarted;
	}

	internal static void ResetPerProcessProgress()
	{
		initPerProcessProgress = CrtImplementationDetails.Progress.NotStarted;
	}

	internal static void ResetVtablesProgress()
	{
		initVtablesProgress = CrtImplementationDetails.Progress.NotStarted;
	}

	internal static void ResetNativeProgress()
	{
		initNativeProgress = CrtImplementationDetails.Progress.NotStarted;
	}

	/// <summary>
	/// The message is set before aud runs, so if aud fails, GetErrorMessage names this stage.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static void InitializeDefaultDomain(CrtImplementationDetails.LanguageSupport* h)
	{
		SetErrorMessage((uf*)h, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		aud();
	}

	/// <summary>
	/// The stage message is set before DomainUnload is subscribed, so a failure here is reported
	/// with it.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void RegisterUnloadEvents(CrtImplementationDetails.LanguageSupport* h)
	{
		SetErrorMessage((uf*)h, "The C++ module failed to load during registration for the unload events.\n");
		RegisterModuleUninitializer(DomainUnload);
	}

	/// <summary>
	/// Runs _app_exit_callback; DomainUnload and Cleanup call this before acting on the
	/// last-reference check.
	/// </summary>
	[SecurityCritical]
	internal static void RunAppExitCallbacks()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Tears down the default domain. The C runtime is exited only if agm shows it was started
	/// here. The native startup state is then reset so that a later load would initialise again.
	/// </summary>
	[SecurityCritical]
	internal unsafe static int DefaultDomainExit(void* cookie)
	{
		// _exit_callback runs before any flag is cleared.
		_exit_callback();
		agi = false;
		if (agm)
		{
			_cexit();
			__scrt_current_native_startup_state = __scrt_native_startup_state.__scrt_native_startup_uninitialized;
			agm = false;
		}
		// agi and agp are cleared whether or not the runtime was exited here, so
		// NeedsInitialization can report true again.
		agp = false;
		return 0;
	}

	[SecurityCritical]
	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void DomainUnload(object sender, EventArgs e)
	{
		// Interlocked.Exchange returns the old value, so only the first unload event after
		// initialisation reads 0 and enters; later ones find 1 and return.
		if (moduleInitialized != 0 && Interlocked.Exchange(ref domainUnloadStarted, 1) == 0)
		{
			// The native shutdown in auu runs only for the last reference, when agj drops to zero.
			// The app-domain callbacks always run.
			bool lastReference = Interlocked.Decrement(ref agj) == 0;
			RunAppExitCallbacks();
			if (lastReference)
			{
				auu();
			}
		}
	}

	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	internal unsafe static void Cleanup(CrtImplementationDetails.LanguageSupport* h, Exception innerException)
	{
		// Gives back the reference LanguageSupportInitialize took, with the same last-reference
		// rule as DomainUnload. A failure here is rethrown as a nested load exception that keeps
		// innerException as the first cause.
		try
		{
			bool lastReference = Interlocked.Decrement(ref agj) == 0;
			RunAppExitCallbacks();
			if (lastReference)
			{
				auu();
			}
		}
		catch (Exception nestedException)
		{
			ThrowNestedModuleLoadException(innerException, nestedException);
		}
		catch
		{
			ThrowNestedModuleLoadException(innerException, null);
		}
	}

	/// <summary>
	/// The error-message slot gets its empty GCHandle here, so SetErrorMessage in
	/// LanguageSupportInitialize has a handle to write to; LanguageSupportDestruct frees it.
	/// </summary>
	[SecurityCritical]
	internal unsafe static CrtImplementationDetails.LanguageSupport* LanguageSupportConstruct(CrtImplementationDetails.LanguageSupport* h)
	{
		ErrorMessageConstruct((uf*)h);
		return h;
	}

	[SecurityCritical]
	internal unsafe static void LanguageSupportDestruct(CrtImplementationDetails.LanguageSupport* h)
	{
		ErrorMessageRelease((uf*)h);
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void LanguageSupportInitialize(CrtImplementationDetails.LanguageSupport* h)
	{
		bool referenceTaken = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// This message is overwritten step by step by later stages, so the final exception
			// names the stage that failed.
			SetErrorMessage((uf*)h, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			// The increment sits in the finally of an empty try inside a constrained region, so a
			// thread abort cannot land between Interlocked.Increment and setting referenceTaken;
			// Cleanup then runs only when the count was really raised.
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref agj);
				referenceTaken = true;
			}
			// The rest of initialisation runs in aur; any exception from it reaches the catch
			// blocks below.
			aur(h);
		}
		catch (Exception e)
		{
			if (referenceTaken)
			{
				Cleanup(h, e);
			}
			// The load exception carries whichever stage message was set last.
			ThrowModuleLoadException(GetErrorMessage((uf*)h), e);
		}
		catch
		{
			if (referenceTaken)
			{
				Cleanup(h, null);
			}
			ThrowModuleLoadException(GetErrorMessage((uf*)h), null);
		}
	}

	/// <summary>
	/// Returns the last string passed to SetErrorMessage, or null if none has been set since
	/// ErrorMessageConstruct.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static string GetErrorMessage(uf* h)
	{
		nint handleValue = new IntPtr(*(int*)h);
		GCHandle handle = (GCHandle)handleValue;
		return (string)handle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static uf* SetErrorMessage(uf* h, string t)
	{
		nint handleValue = new IntPtr(*(int*)h);
		GCHandle handle = (GCHandle)handleValue;
		handle.Target = t;
		return h;
	}

	/// <summary>
	/// Frees the handle and zeroes the slot; GetErrorMessage and SetErrorMessage need a new
	/// ErrorMessageConstruct afterwards.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void ErrorMessageRelease(uf* h)
	{
		nint handleValue = new IntPtr(*(int*)h);
		GCHandle handle = (GCHandle)handleValue;
		handle.Free();
		*(int*)h = 0;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static uf* ErrorMessageConstruct(uf* h)
	{
		IntPtr handlePointer = (IntPtr)GCHandle.Alloc(null);
		*(int*)h = (int)handlePointer.ToPointer();
		return h;
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[SecurityPermission(SecurityAction.Assert, UnmanagedCode = true)]
	internal unsafe static int ExceptionFilter(_EXCEPTION_POINTERS* pExPtrs)
	{
		// pExPtrs holds the exception record pointer at offset 0 and the context pointer at offset
		// 4. A record whose first int is not the one code tested here returns 0, so the filter
		// does not handle it.
		EHExceptionRecord* record = (EHExceptionRecord*)(*(int*)pExPtrs);
		if (*(int*)record != -529697949)
		{
			return 0;
		}
		*(int*)__current_exception() = (int)record;
		// The context pointer is stored after the record was stored as the current exception;
		// terminate follows, and the return after it is not reached.
		int contextRecord = *(int*)((nint)pExPtrs + 4);
		*(int*)__current_exception_context() = contextRecord;
		terminate();
		return 0;
	}

	/// <summary>
	/// Forwards to the overload that takes the count as uint.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	internal unsafe static void __ehvec_dtor(void* ptr, uint size, int count, delegate*<void*, void> destructor)
	{
		__ehvec_dtor(ptr, size, (uint)count, destructor);
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static ValueType GetLockHandle()
	{
		// The stored pointer is turned back into a GCHandle and boxed as ValueType; with no handle
		// stored, null is returned instead.
		if (lockHandle != null)
		{
			nint handlePointer = new IntPtr(lockHandle);
			return (ValueType)GCHandle.FromIntPtr(handlePointer);
		}
		return null;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void SetLockObject(object value)
	{
		// The raw handle is cleared before avh stores the new object, so GetLockHandle never sees
		// a stale value.
		lockHandle = null;
		avh(value);
	}

	/// <summary>
	/// The lock counts as created while avi returns an object.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockInitialized()
	{
		return avi() != null;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void AddLockRef()
	{
		// When no lock object exists, a new one is stored and the count restarts from 0, so the
		// first caller leaves it at 1; later callers only add one.
		if (!IsLockInitialized())
		{
			SetLockObject(new object());
			lockRefCount = 0;
		}
		lockRefCount++;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void RemoveLockRef()
	{
		// Each InitializeLock must be matched by one ReleaseLock; the call that brings the count
		// to 0 runs avj.
		lockRefCount--;
		if (lockRefCount == 0)
		{
			avj();
		}
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void EnterLock()
	{
		// Monitor.Enter throws on a null object, so callers unsure whether the lock exists go
		// through TryEnterLock.
		Monitor.Enter(avi());
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ExitLock()
	{
		Monitor.Exit(avi());
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterLock()
	{
		// Returns true only after the lock was actually entered, so the caller knows it must exit.
		bool result = false;
		if (IsLockInitialized())
		{
			EnterLock();
			result = true;
		}
		return result;
	}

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

	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InitializeLock()
	{
		// Adds a reference and reports whether the lock object now exists; the exit-list setup
		// methods allocate only when this is true.
		AddLockRef();
		return IsLockInitialized();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ReleaseLock()
	{
		RemoveLockRef();
	}

	/// <summary>
	/// Appends func to the exit list described by the three pointers, under the module lock. It
	/// returns 0 when the entry was stored. It returns -1 when func is null, when the lock has not
	/// been created, or when the list could not grow.
	/// </summary>
	[SecurityCritical]
	internal unsafe static int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
	{
		bool expected = true;
		delegate*<void> added = null;
		if (func == null)
		{
			return -1;
		}
		if (TryEnterLock() == expected)
		{
			try
			{
				try
				{
					// The stored begin and end pointers are kept encoded. They must be decoded
					// before any arithmetic and encoded again before being written back.
					delegate*<void>* begin = (delegate*<void>*)DecodePointer(*__ponexitbegin_e);
					delegate*<void>* end = (delegate*<void>*)DecodePointer(*__ponexitend_e);
					// usedBytes is measured between the decoded pointers; with 31 entries stored
					// it is 124.
					int usedBytes = (int)((nint)end - (nint)begin);
					// The list is full when the number of stored entries (byte distance / 4)
					// reaches the capacity minus one. For example, with capacity 32 and 31 entries
					// stored, this branch grows the list.
					if (*__pexit_list_size - 1 < (uint)usedBytes >> 2)
					{
						try
						{
							// The new byte size is the old byte size plus at most 2048 more bytes.
							// For example, 32 entries gives 128 + 128 = 256 bytes, and 1000
							// entries gives 4000 + 2048 = 6048 bytes.
							uint byteSize = *__pexit_list_size * 4;
							int growth;
							if (byteSize >= 2048)
							{
								growth = 2048;
							}
							else
							{
								growth = (int)byteSize;
							}
							uint addedBytes = (uint)growth;
							IntPtr newSize = new IntPtr((int)(byteSize + addedBytes));
							IntPtr oldBlock = new IntPtr((void*)begin);
							IntPtr movedBlock = Marshal.ReAllocHGlobal(oldBlock, newSize);
							// The end pointer is rebuilt from the saved byte offset, because
							// ReAllocHGlobal may move the block.
							end = (delegate*<void>*)((nint)movedBlock.ToPointer() + usedBytes);
							begin = (delegate*<void>*)movedBlock.ToPointer();
							uint addedEntries;
							// The capacity grows by the same rule as the byte size, by min(size,
							// 512) entries. This keeps the count in step with the bytes just
							// allocated.
							uint entries = *__pexit_list_size;
							if (512 >= entries)
							{
								addedEntries = entries;
							}
							else
							{
								addedEntries = 512u;
							}
							*__pexit_list_size = entries + addedEntries;
						}
						catch (OutOfMemoryException)
						{
							// As a fallback after an out-of-memory failure, the list grows by just
							// 4 entries.
							IntPtr newSize = new IntPtr((int)(*__pexit_list_size * 4 + 16));
							IntPtr oldBlock = new IntPtr((void*)begin);
							IntPtr movedBlock = Marshal.ReAllocHGlobal(oldBlock, newSize);
							// The end pointer is shifted by the distance the block moved, so it
							// still points just past the last stored entry.
							end = (delegate*<void>*)((nint)movedBlock.ToPointer() - (nint)begin + (nint)end);
							begin = (delegate*<void>*)movedBlock.ToPointer();
							*__pexit_list_size += 4;
						}
					}
					*end = func;
					// end moves past the new 4-byte entry; begin and end are then written back in
					// encoded form.
					end = (delegate*<void>*)((nint)end + 4);
					// This records success only after the entry is written. If growth throws
					// out-of-memory, the inner catch swallows it, added stays null, and the method
					// returns -1.
					added = func;
					*__ponexitbegin_e = (delegate*<void>*)EncodePointer(begin);
					*__ponexitend_e = (delegate*<void>*)EncodePointer(end);
				}
				catch (OutOfMemoryException)
				{
				}
			}
			finally
			{
				// The lock is released even if growth fails. TryExitLock exits only when the lock
				// object exists, which mirrors TryEnterLock.
				TryExitLock();
			}
			// added is set only after the entry was written, so a non-null value marks success.
			if (added != null)
			{
				return 0;
			}
		}
		return -1;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		bool expected = true;
		int result = 0;
		if (InitializeLock() == expected)
		{
			// The 128-byte block holds 32 four-byte entries, and begin and end start equal,
			// meaning an empty list. The method returns 1 only when the lock exists, and 0 without
			// allocating otherwise.
			IntPtr list = Marshal.AllocHGlobal(128);
			__onexitbegin_m = (delegate*<void>*)EncodePointer(list.ToPointer());
			__onexitend_m = __onexitbegin_m;
			__exit_list_size_m = 32u;
			result = 1;
		}
		return result;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		bool expected = true;
		if (InitializeLock() == expected)
		{
			// Same setup for the app-domain list, but this method returns 1 whether or not
			// InitializeLock succeeded.
			IntPtr list = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(list.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	/// <summary>
	/// The handle of the module that defines ThisModule, which ResolveMethod resolves tokens
	/// against.
	/// </summary>
	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveMethod(delegate*<void*> methodToken)
	{
		// The token is resolved against this module's handle to get a callable native entry point.
		IntPtr functionPointer = GetThisModuleHandle().ResolveMethodHandle((int)(void*)methodToken).GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
