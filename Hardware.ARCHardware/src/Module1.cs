/*
 * Declares the static state and native entry points that Module1's lifecycle code relies on. Each
 * field is marked FixedAddressValueType, so it keeps one fixed address for the app domain's
 * lifetime and pointer-based helpers can refer to it. The imports bind Windows pointer encoding
 * from kernel32, plus HID switch, locking and runtime functions exported by ARCHardware.dll. Each
 * import sets SetLastError, so Marshal.GetLastWin32Error can be read right after a call.
 */
using Hardware.CommonHardware;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
    #region Variable Declarations

    /// <summary>
    /// There are four Progress fields, and each is returned to NotStarted by its own Reset method.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress firstProgress;

    /// <summary>
    /// The first OnModuleUninitialize sets this to 1 through Interlocked.Exchange, which blocks
    /// later runs until ResetUninitialized clears it.
    /// </summary>
    [FixedAddressValueType]
    internal static int uninitialized;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress secondProgress;

    /// <summary>
    /// OnModuleUninitialize does nothing while this is 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int initialized;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress thirdProgress;

    [FixedAddressValueType]
    internal static bool startupFlag;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress fourthProgress;

    /// <summary>
    /// End of the app-domain exit list, stored encoded like its begin pointer; right after
    /// _initatexit_app_domain it equals the begin pointer, meaning the list is empty.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Raw GCHandle value for the lock, which GetLockHandle turns back into a GCHandle;
    /// SetLockObject sets it to null.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* lockHandle;

    /// <summary>
    /// Counts references taken by AddLockRef and restarts at 0 whenever a new lock object is
    /// created.
    /// </summary>
    [FixedAddressValueType]
    internal static int lockRefCount;

    /// <summary>
    /// Capacity counted in entries, not bytes: 32 after setup of a 128-byte block.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;
    #endregion

    #region Method Declarations

    /// <summary>
    /// Reverses EncodePointer for this process; the exit-list pointers are decoded with it before
    /// any read or write.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer"), SuppressUnmanagedCodeSecurity, SecurityCritical, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern unsafe void* DecodePointer(void* _Ptr);

    /// <summary>
    /// Encodes a pointer with a per-process secret; both ends of each exit list are stored only in
    /// this form.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer"), SecurityCritical, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* EncodePointer(void* _Ptr);

    /// <summary>
    /// With ThisCall, p0 is the native object the call runs on. MixerLine.Write uses this overload,
    /// passing 0x44, the output index and 1 ahead of the data buffer and its length. U1 marshals
    /// the result and the last argument as one-byte bools.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe bool HidSwitchWrite(CHidSwitch* p0, byte p1, ushort p2, int p3, byte* p4, int p5, [MarshalAs(UnmanagedType.U1)] bool p6);

    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CAtlComModule* AtlComModuleCreate(ATL.CAtlComModule* p0);

    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void AtlComModuleTerm(ATL.CAtlComModule* p0);

    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void AtlComModuleDestroy(ATL.CAtlComModule* p0);

    /// <summary>
    /// free, Sleep, modf and abort are bound to exports of ARCHardware.dll rather than a system
    /// library.
    /// </summary>
    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void free(void* p0);

    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CCriticalSection* HidSwitchGetLock(CHidSwitch* p0);

    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);

    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    [return: MarshalAs(UnmanagedType.U1)]
    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe bool HidSwitchRead(CHidSwitch* p0, byte p1, byte* p2, int p3, int* p4);

    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe double modf(double p0, double* p1);

    [return: MarshalAs(UnmanagedType.U1)]
    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe bool HidSwitchIsConnected(CHidSwitch* p0);

    /// <summary>
    /// Shorter write overload without the ushort and int arguments that MixerLine passes.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe bool HidSwitchWrite(CHidSwitch* p0, byte p1, byte* p2, int p3, [MarshalAs(UnmanagedType.U1)] bool p4);

    /// <summary>
    /// Called by Module1.ReleaseSingleLock, which drops the int result.
    /// </summary>
    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SingleLockUnlock(CSingleLock* p0);

    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CSingleLock* SingleLockConstruct(CSingleLock* p0, CSyncObject* p1, int p2);

    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();

    /// <summary>
    /// Called from NativeExitCallback only when ad is set.
    /// </summary>
    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void abort();

    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    [DllImport("ARCHardware.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);
    #endregion
}
