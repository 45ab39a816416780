/*
 * Declares the AudCore.dll native entry points used by the audio classes, and implements in
 * managed code a set of native helpers that work on raw memory through pointer casts and fixed
 * byte offsets. The container helpers share one layout: three 4-byte pointers, first, last and
 * end, at int offsets 0, 1 and 2. The Init and Clear methods set or reset them, the growth methods
 * compute a 1.5× capacity capped at a maximum count, and the allocation methods take storage from
 * @new or, from 4096 bytes up, from AllocateAligned. GetLevel and ConfigureNotch compute equalizer
 * and filter values before native code receives them. The rest is module startup and shutdown.
 * InitializeLanguageSupport keeps its failure text behind a GCHandle stored in the LanguageSupport
 * block and counts loaded instances, and DomainUnload and Cleanup undo that count. The
 * exit-callback lists are kept as encoded pointers, which _atexit_helper extends while holding a
 * reference-counted lock.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Threading;

internal unsafe partial class Module1
{
    /// <summary>
    /// These statics track how far loading and unloading have got. [FixedAddressValueType] keeps
    /// each one at a single address for the life of the domain, so a pointer taken to it stays
    /// valid. Each field has a matching Reset method further down that stores its zero value.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress moduleProgress;
    /// <summary>
    /// DomainUnload sets this to 1 with Interlocked.Exchange. Only the call that sees the old value
    /// 0 runs the teardown, so a second unload signal does nothing. ResetUninitialized puts it back
    /// to 0, which lets a later DomainUnload win the exchange again.
    /// </summary>
    [FixedAddressValueType]
    internal static int uninitialized;
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress nativeProgress;
    /// <summary>
    /// DomainUnload checks that this is nonzero before it touches uninitialized or
    /// loadedInstanceCount. A module that never set it therefore skips teardown entirely on unload.
    /// ResetInitialized stores 0 here.
    /// </summary>
    [FixedAddressValueType]
    internal static int initialized;
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress processProgress;
    /// <summary>
    /// ResetDomainInitialized clears this flag. It is a bool rather than a Progress value, so it
    /// records only whether the domain stage happened, not how far it got.
    /// </summary>
    [FixedAddressValueType]
    internal static bool domainInitialized;
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress domainProgress;
    /// <summary>
    /// End pointer of the per-domain exit list. It is stored only in the form EncodePointer
    /// returns. _initatexit_app_domain sets it equal to the begin pointer, which is an empty list.
    /// _atexit_helper, when given this list, decodes it, advances it past each added callback and
    /// encodes it again.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitend_app_domain;
    /// <summary>
    /// Holds a GCHandle value as a raw pointer. GetLockHandle turns it back into a GCHandle with
    /// GCHandle.FromIntPtr and returns null while it is null. SetLock clears it before passing the
    /// new lock object on.
    /// </summary>
    [FixedAddressValueType]
    internal static void* lockHandle;
    /// <summary>
    /// Counts outstanding references to the shared lock. AddLockRef sets it to 0 whenever it has to
    /// create the lock object, and then adds one. ReleaseLockRef subtracts one and acts when the
    /// count reaches 0 again.
    /// </summary>
    [FixedAddressValueType]
    internal static int lockRefCount;
    /// <summary>
    /// Capacity of the per-domain exit list in 4-byte slots, not bytes. The initial 128-byte block
    /// is recorded as 32. _atexit_helper compares this count with the used byte count divided by 4
    /// to decide when to grow.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;
    /// <summary>
    /// Begin pointer of the per-domain list, encoded like the end pointer. The block it decodes to
    /// comes from Marshal.AllocHGlobal and is grown with Marshal.ReAllocHGlobal, which needs a
    /// block from that same allocator.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitbegin_app_domain;
    /// <summary>
    /// Kernel32's inverse of EncodePointer: decoding a value encoded earlier in the same process
    /// returns the original pointer. The exit lists keep begin and end only in encoded form, so
    /// _atexit_helper decodes both before doing any pointer arithmetic.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint="DecodePointer")]
    [SuppressUnmanagedCodeSecurityAttribute()]
    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    [ReliabilityContractAttribute(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern void* DecodePointer(void* _Ptr);

    /// <summary>
    /// Applied to begin and end after every change to an exit list. Storing a raw pointer instead
    /// would make the next DecodePointer call turn it into a different address.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint="EncodePointer")]
    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    [ReliabilityContractAttribute(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    public static extern void* EncodePointer(void* _Ptr);

    [DllImport("AudCore.dll", EntryPoint="ASC__IIRFilter_New", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CIIRFilter* CreateIirFilter(CIIRFilter* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

    /// <summary>
    /// Returns the sync object that belongs to the filter. A caller can wrap it in a single-lock
    /// object with CreateSingleLock and take it through EnterSingleLock before it reprograms
    /// sections with SetIirFilter.
    /// </summary>
    [DllImport("AudCore.dll", EntryPoint="ASC__DataCriticalSection", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CSyncObject* GetIirFilterLock(CIIRFilter* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__IIRFilter_Delete", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void DeleteIirFilter(CIIRFilter* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__Lock", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern int LockSingleLock(CSingleLock* p0);

    /// <summary>
    /// Constructs a single-lock object in the storage p0, around the sync object p1. p2 is passed
    /// through unchanged as an int. The result is what LockSingleLock and EnterSingleLock expect.
    /// </summary>
    [DllImport("AudCore.dll", EntryPoint="ASC__SingleLock_New", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CSingleLock* CreateSingleLock(CSingleLock* p0, CSyncObject* p1, int p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__PixAudio_Implant", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void ImplantAudioFilter(CPixAudio* p0, CPixAudioFilter* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__PixRMSFilter_New", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixRMSFilter* CreateRmsFilter(CPixRMSFilter* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__PixAudioReader_Delete", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixAudioReader* DeleteAudioReader(CPixAudioReader* p0);

    /// <summary>
    /// Native allocation operator, imported by its decorated name and taking a 32-bit size.
    /// AllocateInts, AllocateEqPoints and AllocateAligned draw their blocks from it, and Enumerate
    /// reserves device-list storage with it. Because the size is a uint, the allocation helpers cap
    /// their element counts so that the byte size cannot wrap.
    /// </summary>
    [DllImport("AudCore.dll", EntryPoint="??2@YAPAXI@Z", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void* @new(uint p0);

    /// <summary>
    /// Unlike the constructor-style entry points, this one is cdecl and takes no storage pointer.
    /// The producer object therefore comes back only as the return value.
    /// </summary>
    [DllImport("AudCore.dll", EntryPoint="ASC__PixInputProducer_New", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixInputProducer* CreateInputProducer(CPixAudio.CPixAudioAPI p0, CPixAudio.__CPixDeviceData* p1, CPixAudioFormat* p2, int p3, int p4);

    /// <summary>
    /// Programs one section of an IIR filter. p1 is the section index and p2 the section frequency
    /// in Hz, which ConfigureNotch computes and rounds to an int. p4 is the Q. ConfigureNotch
    /// passes 0 for both p3 and p5.
    /// </summary>
    [DllImport("AudCore.dll", EntryPoint="ASC__IIRFilter_SetFilter", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void SetIirFilter(CIIRFilter* p0, int p1, int p2, double p3, double p4, int p5);

    /// <summary>
    /// Takes the caller's CPixAudioFormat storage as p1 and returns a CPixAudioFormat pointer.
    /// GetNullProducerFormat and GetMuxFormat use the same out-parameter shape, and there the
    /// result is the storage pointer itself.
    /// </summary>
    [DllImport("AudCore.dll", EntryPoint="ASC__PixAudio_Format", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixAudioFormat* GetAudioFormat(CPixAudio* p0, CPixAudioFormat* p1);

    [DllImport("AudCore.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void delete(void* p0, uint p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__PixAudioFormat_Set", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void SetAudioFormat(CPixAudioFormat* p0, int p1, int p2, int p3, [MarshalAs(UnmanagedType.U1)] bool p4);

    [DllImport("AudCore.dll", EntryPoint="ASC__PixAudioFormat_New", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixAudioFormat* ConstructAudioFormat(CPixAudioFormat* p0);

    [DllImport("AudCore.dll", EntryPoint="__CxxUnregisterExceptionObject", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("AudCore.dll", EntryPoint="__CxxQueryExceptionSize", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("AudCore.dll", EntryPoint="__CxxDetectRethrow", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern int __CxxDetectRethrow(void* p0);

    [DllImport("AudCore.dll", EntryPoint="__CxxRegisterExceptionObject", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport("AudCore.dll", EntryPoint="__CxxExceptionFilter", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    /// <summary>
    /// Constructs a device list in storage the caller allocated. Enumerate passes a block of
    /// exactly sizeof(CPixAudioDevices) bytes and keeps the returned pointer in a static field.
    /// Every later GetDeviceCount and GetDevice call works on that one list.
    /// </summary>
    [DllImport("AudCore.dll", EntryPoint="ASC__PixAudioDevices_New", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixAudioDevices* CreateAudioDevices(CPixAudioDevices* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__PixAudioDevices_Delete", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void DeleteAudioDevices(CPixAudioDevices* p0);

    [DllImport("AudCore.dll", EntryPoint="__std_exception_destroy", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void __std_exception_destroy(__std_exception_data* p0);

    [DllImport("AudCore.dll", EntryPoint="__std_exception_copy", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

    [DllImport("AudCore.dll", EntryPoint="_CxxThrowException", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    /// <summary>
    /// Takes a narrow 8-bit character string as sbyte*. The char* parameters elsewhere in this
    /// class are UTF-16 strings, because a C# char is a UTF-16 code unit.
    /// </summary>
    [DllImport("AudCore.dll", EntryPoint="ASC__Error", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void RaiseError(sbyte* p0);

    [DllImport("AudCore.dll", EntryPoint="_invoke_watson", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void _invoke_watson(char* p0, char* p1, char* p2, uint p3, uint p4);

    [DllImport("AudCore.dll", EntryPoint="ASC__CString_Assign", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern ATL.ab* AssignStringBuffer(ATL.ab* p0, char* p1);

    /// <summary>
    /// [return: MarshalAs(UnmanagedType.U1)] reads the result as a one-byte native bool. The
    /// default four-byte BOOL marshalling would read three more bytes than the native code returns.
    /// The same attribute on bool parameters passes a single byte.
    /// </summary>
    [DllImport("AudCore.dll", EntryPoint="ASC__Equalizer_Evaluate", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool EvaluateEqualizer(CPixEqualizer* p0, int p1, std.ak* p2, std.aj* p3);

    /// <summary>
    /// Returns the character buffer inside a native string object. PixAudLib.GetText wraps this
    /// call. The HardwareId getter copies the result into a managed string straight away, since the
    /// buffer stays inside the device record that the device list owns.
    /// </summary>
    [DllImport("AudCore.dll", EntryPoint="ASC__CString_data", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern char* GetStringData(ATL.ac* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__MediaFileProducer_New", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixMediaFileProducer* CreateMediaFileProducer(CPixMediaFileProducer* p0, char* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__FFTProducer_New", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixFFTProducer* CreateFftProducer(CPixFFTProducer* p0, CPixAudioFormat* p1, int p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__SoundProducer_Color", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void SetSoundColor(CPixSoundProducer* p0, double p1, double p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__SoundProducer_New", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixSoundProducer* CreateSoundProducer(CPixSoundProducer* p0, int p1, CPixAudioFormat* p2, int p3);

    [DllImport("AudCore.dll", EntryPoint="ASC__SoundProducer_Configure", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void ConfigureSoundProducer(CPixSoundProducer* p0, CPixSoundProducer* p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__SoundProducer_Intensity", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void SetSoundIntensity(CPixSoundProducer* p0, double p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__AudioProducer_GetTypeIndex", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern int GetProducerTypeIndex(CPixAudioProducer* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__CompressorFilter_New", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void InitCompressorFilter(CPixCompressorFilter* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__Equalizer_Set", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void SetEqualizer(CPixEqualizer* p0, int p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__CompressorFilter_Threshold", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void SetCompressorThreshold(CPixCompressorFilter* p0, double p1, int p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__CompressorFilter_Make", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void MakeCompressor(CPixCompressorFilter* p0, double p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__CompressorFilter_AutoMake", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void AutoMakeCompressor(CPixCompressorFilter* p0, double p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__CompressorFilter_RT", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void SetCompressorTimes(CPixCompressorFilter* p0, double p1, double p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__Equalizer_GetFilter", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixCompressorFilter* GetEqualizerFilter(CPixEqualizer* p0, int p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__Equalizer_Init", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void InitEqualizer(CPixEqualizer* p0, CPixEqualizer.CEqData* p1, int p2, [MarshalAs(UnmanagedType.U1)] bool p3);

    [DllImport("AudCore.dll", EntryPoint="ASC__PulseFilter_Open", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void OpenPulseFilter(CPixPulseFilter* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__GainFilter_Make", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool MakeGain(CPixGainFilter* p0, double p1, double p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__AudioMux_OpenSession", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void OpenMuxSession(CPixAudioMux* p0, int p1, int p2, int p3, int p4);

    [DllImport("AudCore.dll", EntryPoint="ASC__AudioMux_Latch", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern int LatchMux(CPixAudioMux* p0, CPixAudioProducer* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__AudioMux_CloseSession", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern int CloseMuxSession(CPixAudioMux* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__AudioMux_Lock", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CSyncObject* GetMuxLock(CPixAudioMux* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__ConvertProducer_New", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void InitConvertProducer(CPixConvertProducer* p0, CPixAudioProducer* p1, CPixAudioFormat* p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__Equalizer_Reset", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern int SetEvent(void* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__JACK_Driver", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixAudio* CreateAudioDriver(CPixAudio.CPixAudioAPI p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__PixAudioMixer_GetLine", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixMixerLine* GetMixerLine(CPixAudioMixer* p0, int p1, int p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__PixAudioMixer_Update", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void UpdateMixer(CPixAudioMixer* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__PixAudioBaseDevice_IsRunning", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IsDeviceRunning(CPixAudioDevice* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__PixAudioMixer_Destroy", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void DestroyMixer(CPixAudioMixer* p0);

    [DllImport("AudCore.dll", EntryPoint="CloseHandle", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern int CloseHandle(void* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__FilteredProducer_Implant", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void ImplantProducerFilter(CPixFilteredProducer* p0, CPixAudioFilter* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__FilteredProducer_SetSource", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void SetProducerSource(CPixFilteredProducer* p0, CPixAudioProducer* p1, CPixAudioFilter* p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__PixAudio_Pimple", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool CheckAudio(CPixAudio* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__PulseFilter_GetChannels", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern int GetPulseChannels(CPixPulseFilter* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__PulseFilter_Close", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ClosePulseFilter(CPixPulseFilter* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__Equalizer_Abort", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern int ResetEvent(void* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__PulseFilter_GetInfo", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void* GetPulseInfo(CPixPulseFilter* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__AudioMixer_Disconnect", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void DisconnectMixer(CPixAudioMixer* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__JACKMixer_Connect", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixAudioMixer* ConnectMixer(CPixAudioMixer* p0, CPixAudio.__CPixDeviceData* p1, HWND__* p2, int p3, [MarshalAs(UnmanagedType.U1)] bool p4);

    [DllImport("AudCore.dll", EntryPoint="ASC__PixAudioDevices_Select", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool SelectDevices(CPixAudioDevices* p0, CPixAudio.CPixAudioAPI p1, CPixAudio.__CPixDeviceData* p2, CPixAudio.__CPixDeviceData* p3, [MarshalAs(UnmanagedType.U1)] bool p4);

    /// <summary>
    /// Copies p2 bytes and handles overlapping source and destination ranges correctly. That lets
    /// CopyRange and MoveRange shift elements within a single buffer. The size parameter is 32
    /// bits.
    /// </summary>
    [DllImport("AudCore.dll", EntryPoint="memmove", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void* memmove(void* p0, void* p1, uint p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__CString_Assign@@QAEAAV0@ABV0@@Z", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern ATL.ab* AssignStringBuffer(ATL.ab* p0, ATL.ab* p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__FilteredProducer_SetSource", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern int LatchMux(CPixAudioMux* p0, CPixAudioProducer* p1, int p2, int p3, [MarshalAs(UnmanagedType.U1)] bool p4);

    [DllImport("AudCore.dll", EntryPoint="ASC__Equalizer_Discard", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void DiscardEqualizer(CPixEqualizer* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__Equalizer_Open", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixEqualizer* OpenEqualizer(CPixEqualizer* p0, char* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__GainFilter_IsBypassed", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IsGainBypassed(CPixGainFilter* p0, [MarshalAs(UnmanagedType.U1)] bool p1, int p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__GainFilter_Level", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void SetGainLevel(CPixGainFilter* p0, [MarshalAs(UnmanagedType.U1)] bool p1, double p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__GainFilter_Open", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixGainFilter* CreateGainFilter(CPixGainFilter* p0, char* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

    [DllImport("AudCore.dll", EntryPoint="CreateEventW", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void* CreateEventW(_SECURITY_ATTRIBUTES* p0, int p1, int p2, char* p3);

    [DllImport("AudCore.dll", EntryPoint="ASC__PulseFilter_SetInfo", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void SetPulseInfo(CPixPulseFilter* p0, void* p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__PulseFilter_Write", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void WritePulse(CPixPulseFilter* p0, int p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__PulseFilter_SetTiming", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void SetPulseTiming(CPixPulseFilter* p0, int p1, int p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__PulseFilter_SetChannels", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void SetPulseChannels(CPixPulseFilter* p0, int p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__PulseFilter_SetBufferSize", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void SetPulseBufferSize(CPixPulseFilter* p0, int p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__PulseFilter_New", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixPulseFilter* CreatePulseFilter(CPixPulseFilter* p0, int p1, [MarshalAs(UnmanagedType.U1)] bool p2, int p3);

    [DllImport("AudCore.dll", EntryPoint="ASC__FilteredProducer_Open", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixFilteredProducer* CreateFilteredProducer(CPixFilteredProducer* p0, char* p1, CPixAudioProducer* p2, CPixAudioFilter* p3, [MarshalAs(UnmanagedType.U1)] bool p4);

    [DllImport("AudCore.dll", EntryPoint="ASC__FilteredProducer_Open", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixFilteredProducer* CreateFilteredProducer(CPixFilteredProducer* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__AudioMux_Latch", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern int LatchMuxAt(CPixAudioMux* p0, CPixAudioProducer* p1, int p2, int p3, int p4, [MarshalAs(UnmanagedType.U1)] bool p5);

    [DllImport("AudCore.dll", EntryPoint="ASC__AudioMux_OpenFile", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixAudioMux* OpenMuxFile(CPixAudioMux* p0, char* p1);

    [DllImport("AudCore.dll", EntryPoint="WaitForSingleObject", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern uint WaitForSingleObject(void* p0, uint p1);

    [DllImport("AudCore.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void DeleteSized(void* p0, uint p1);

    /// <summary>
    /// p1 is a string manager of the type AfxGetStringManager returns. p0 is the storage in which
    /// the string object is constructed, following the same storage-first pattern as the other New
    /// entry points.
    /// </summary>
    [DllImport("AudCore.dll", EntryPoint="ASC__CString_New", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern ATL.ac* ConstructString(ATL.ac* p0, ATL.IAtlStringMgr* p1);

    [DllImport("AudCore.dll", EntryPoint="AfxGetStringManager", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern ATL.IAtlStringMgr* AfxGetStringManager();

    [DllImport("AudCore.dll", EntryPoint="ASC__PixAudioDevice_Destroy", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern ATL.ab* ConstructStringBuffer(ATL.ab* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__CString_Release", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void DestroyString(ATL.ac* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__PixAudioFilter_Destroy", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void DestroyStringBuffer(ATL.ab* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__FilteredProducer_Lock", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void LockFilteredProducer(CPixFilteredProducer* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__GainFilter_Bypass", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void BypassGain(CPixGainFilter* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__GainFilter_Level", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool MakeGain(CPixGainFilter* p0, double p1, int p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__ConvertProducer_Close", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixConvertProducer* OpenConvertProducer(CPixConvertProducer* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__FilteredProducer_Detach", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void DetachProducer(CPixFilteredProducer* p0, CPixAudioProducer* p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__LoopbackProducerWASAPI_New", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixLoopbackProducerWASAPI* CreateLoopbackProducer(CPixLoopbackProducerWASAPI* p0, CPixAudio.__CPixDeviceData* p1, CPixAudioFormat* p2, double p3, double p4);

    [DllImport("AudCore.dll", EntryPoint="AllowSetForegroundWindow", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool AllowForeground();

    [DllImport("AudCore.dll", EntryPoint="?PX@@YAX_N0@Z", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void SignalError([MarshalAs(UnmanagedType.U1)] bool p0, [MarshalAs(UnmanagedType.U1)] bool p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__AudioProducer_Purge", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void PurgeProducer(CPixAudioProducer* p0, int p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__AudioProducer_Implant", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void FinalizeProducer(CPixAudioProducer* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__AudioProducer_Delete", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixAudioProducer* DeleteProducer(CPixAudioProducer* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

    /// <summary>
    /// Copy overload used by GetNullProducerFormat and GetMuxFormat. p0 is the caller's destination
    /// and p1 the format embedded inside the producer or mux object at a fixed offset.
    /// </summary>
    [DllImport("AudCore.dll", EntryPoint="ASC__PixAudioFormat_Assign", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixAudioFormat* ConstructAudioFormat(CPixAudioFormat* p0, CPixAudioFormat* p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__Equalizer_CEqData_Delete", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void DeleteEqData(CPixEqualizer.CEqData* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__Equalizer_CEqPoint_Assign", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixEqualizer.CEqPoint* ConstructEqPoint(CPixEqualizer.CEqPoint* p0, CPixEqualizer.CEqPoint* p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__Equalizer_CEqPoint_Delete", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixEqualizer.CEqPoint* ConstructEqPoint(CPixEqualizer.CEqPoint* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__Equalizer_CEqData_New", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixEqualizer.CEqData* CreateEqData(CPixEqualizer.CEqData* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__Equalizer_CEqData_Assign", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void ResetEqData(CPixEqualizer.CEqData* p0);

    [DllImport("AudCore.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern ATL.CAtlComModule* ConstructComModule(ATL.CAtlComModule* p0);

    [DllImport("AudCore.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void TermComModule(ATL.CAtlComModule* p0);

    [DllImport("AudCore.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void ReleaseComModule(ATL.CAtlComModule* p0);

    [DllImport("AudCore.dll", EntryPoint="free", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void free(void* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__AudioMux_OpenFile", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixAudioMux* OpenMuxFile(CPixAudioMux* p0, char* p1, CPixAudioFormat* p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__AudioMux_CloseFile", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void CloseMuxFile(CPixAudioMux* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__SoundProducer_Filter", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CBiQuadIIR* GetSoundFilter(CPixSoundProducer* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__AudioMux_Write", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern uint WriteMux(CPixAudioMux* p0, void* p1, uint p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__AudioMux_Unlock", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void UnlockMux(CPixAudioMux* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__AudioMux_Interrupt", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void InterruptMux(CPixAudioMux* p0);

    /// <summary>
    /// Takes the range as raw pointers plus a one-byte flag. FindMaxElement passes false for that
    /// flag and hands its range over unchanged.
    /// </summary>
    [DllImport("AudCore.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void* __std_max_element_d(void* p0, void* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

    [DllImport("AudCore.dll", EntryPoint="GetAsyncKeyState", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern short GetAsyncKeyState(int p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__BiQuadIIR_AddNotch", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool AddNotch(CBiQuadIIR* p0, std.ak* p1, std.aj* p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__BiQuadIIR_Q", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void SetBiQuadQ(CBiQuadIIR* p0, double p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__BiQuadIIR_Discontinuity", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool HasDiscontinuity(CBiQuadIIR* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__BiQuadIIR_Configure", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void ConfigureBiQuad(CBiQuadIIR* p0, int p1, double p2, double p3, double p4, int p5);

    [DllImport("AudCore.dll", EntryPoint="ASC__BiQuadIIR_Bypass", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void BypassBiQuad(CBiQuadIIR* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__BiQuadIIR_Reset", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void ResetBiQuad(CBiQuadIIR* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__PixAudioFormat_GetWaveFormatEx", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern tWAVEFORMATEX* GetWaveFormat(CPixAudioFormat* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__BiQuadIIR_SetSamplingRate", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void SetBiQuadSamplingRate(CBiQuadIIR* p0, tWAVEFORMATEX* p1, int p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__FilteredProducer_Open", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixFilteredProducer* CreateFilteredProducer(CPixFilteredProducer* p0, char* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__GainFilter_Open", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixGainFilter* CreateGainFilter(CPixGainFilter* p0, double p1, int p2, [MarshalAs(UnmanagedType.U1)] bool p3);

    [DllImport("AudCore.dll", EntryPoint="ASC__GainFilter_Open", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixGainFilter* CreateGainFilter(CPixGainFilter* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__ConvertProducer_Open", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixConvertProducer* OpenConvertProducer(CPixConvertProducer* p0, CPixAudioProducer* p1, CPixAudioFormat* p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__SoundProducer_Filter", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void SetSoundFilter(CPixSoundProducer* p0, CPixAudioFilter* p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__CompressorFilter_Make", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixCompressorFilter* CreateCompressorFilter(CPixCompressorFilter* p0, double p1, double p2, [MarshalAs(UnmanagedType.U1)] bool p3);

    [DllImport("AudCore.dll", EntryPoint="ASC__PixAudioFormat_ByteRate", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern int GetByteRate(CPixAudioFormat* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__PixAudioFormat_BlockAlignment", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern int GetBlockAlignment(CPixAudioFormat* p0);

    [DllImport("AudCore.dll", EntryPoint="ASC__PixAudioFormat_Set", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern CPixAudioFormat* ConstructAudioFormat(CPixAudioFormat* p0, int p1, int p2, int p3, [MarshalAs(UnmanagedType.U1)] bool p4);

    [DllImport("AudCore.dll", EntryPoint="ASC__SoundProducer_Bias", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void SetSoundBias(CPixSoundProducer* p0, double p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__CompressorFilter_AutoMake", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void SetCompressorAuto(CPixCompressorFilter* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__SoundProducer_Duty", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void SetSoundDuty(CPixSoundProducer* p0, int p1);

    [DllImport("AudCore.dll", EntryPoint="ASC__AudioMux_OpenSession", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void OpenMuxSession(CPixAudioMux* p0, int p1, int p2, int p3);

    [DllImport("AudCore.dll", EntryPoint="ASC__GainFilter_Level", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ApplyGainLevel(CPixGainFilter* p0, double p1, int p2);

    [DllImport("AudCore.dll", EntryPoint="ASC__BiQuadIIR_Structure", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void SetBiQuadStructure(CBiQuadIIR* p0, int p1);

    [DllImport("AudCore.dll", EntryPoint="__FrameUnwindFilter", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [DllImport("AudCore.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void* _getFiberPtrId();

    [DllImport("AudCore.dll", EntryPoint="_cexit", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void _cexit();

    [DllImport("AudCore.dll", EntryPoint="Sleep", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void Sleep(uint p0);

    [DllImport("AudCore.dll", EntryPoint="abort", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void abort();

    [DllImport("AudCore.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void __security_init_cookie();

    [DllImport("AudCore.dll", EntryPoint="__current_exception_context", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void** __current_exception_context();

    [DllImport("AudCore.dll", EntryPoint="terminate", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void terminate();

    [DllImport("AudCore.dll", EntryPoint="__current_exception", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void** __current_exception();

    /// <summary>
    /// Programs four IIR sections around the notch frequency: an inner pair at about ×1.111 and
    /// ×0.9, and an outer pair at ×1.25 and ×0.8. The inner pair's Q narrows as frequency rises.
    /// For example, at 4000 Hz the inner Q is 0.885 − 0.5×0.04 = 0.865, and the sections sit at
    /// 4444, 3600, 5000 and 3200 Hz.
    /// </summary>
    internal static unsafe void ConfigureNotch(CIIRFilter* iir, int frequency) {
        // The frequency is widened to double so the products and the Q formula use floating-point
        // arithmetic. With int arithmetic, width / 8000 would truncate to 0 for every frequency
        // below 8000 Hz, and Q would stay at 0.885.
        double width = frequency;
        // Q falls by 0.04 for every 8000 Hz. That gives 0.885 at 0 Hz, 0.865 at 4000 Hz and 0.845
        // at 8000 Hz, and Q reaches 0 only at 177000 Hz.
        double q = 0.885 - (width / 8000) * 0.040000000000000002;
        // Each section frequency is rounded with MidpointRounding.AwayFromZero, so an exact .5
        // goes up. For example, 1002 × 1.25 = 1252.5 becomes 1253 in the outer call, not the 1252
        // that banker's rounding gives. For 1000 Hz this inner call gives 1111.11…, which rounds
        // to 1111. Convert.ToInt32 throws OverflowException when a product is outside the int
        // range.
        SetIirFilter(iir, 1, Convert.ToInt32(System.Math.Round(width * 1.1111111111111112, MidpointRounding.AwayFromZero), CultureInfo.InvariantCulture), 0, q, 0);
        // The constant is the double nearest 0.9. A product such as 4000 × it still rounds to
        // 3600, and at 1000 Hz the result is 900.
        SetIirFilter(iir, 2, Convert.ToInt32(System.Math.Round(width * 0.89999999999999991, MidpointRounding.AwayFromZero), CultureInfo.InvariantCulture), 0, q, 0);
        // These calls reuse indices 1 and 2 from the two calls above with a fixed Q of 0.9, so the
        // wider pair is applied after the narrower one. Reordering these calls changes which
        // settings remain in effect.
        SetIirFilter(iir, 1, Convert.ToInt32(System.Math.Round(width * 1.25, MidpointRounding.AwayFromZero), CultureInfo.InvariantCulture), 0, 0.90000000000000002, 0);
        // At 1000 Hz this call lands on 800 Hz and the call before it on 1250 Hz. Both pass 0 for
        // the same two arguments as the inner pair.
        SetIirFilter(iir, 2, Convert.ToInt32(System.Math.Round(width * 0.80000000000000004, MidpointRounding.AwayFromZero), CultureInfo.InvariantCulture), 0, 0.90000000000000002, 0);
    }

    /// <summary>
    /// LockSingleLock's int result is discarded here, so a caller of this wrapper cannot see
    /// whether the lock was taken.
    /// </summary>
    internal static unsafe void EnterSingleLock(CSingleLock* l) {
        LockSingleLock(l);
        return;
    }
    /// <summary>
    /// Looks up the level stored for a frequency in a table of 16-byte entries: an int frequency at
    /// offset 0 and a double level at offset 8. When approximate is false, only an exact match
    /// counts. When no entry matches, the result is double.MinValue's positive counterpart, the
    /// smallest normal double, which callers can treat as "not found".
    /// </summary>
    internal static unsafe double GetLevel(CLevelPoint* points, int size, int frequency, [MarshalAs(UnmanagedType.U1)] bool approximate) {
        // Entries are addressed as raw bytes so that the 16-byte stride and the offsets 0 and 8
        // apply directly, whatever fields CLevelPoint declares.
        byte* entries = (byte*)points;
        if (!approximate) 
        {
            // The exact-match scan visits entries in order and does not depend on sort order. When
            // a frequency appears twice, the first entry wins.
            for (int i = 0; i < size; i++)
            {
                if (*(int*)(entries + i * 16) == frequency) 
                {
                    return *(double*)(entries + i * 16 + 8);
                }
            }
            return 2.2250738585072014e-308;
        }
        double result;
        result = 2.2250738585072014e-308;
        int index;
        index = 0;
        // In approximate mode the scan assumes entries are sorted by ascending frequency. It stops
        // at the first entry above the requested frequency and interpolates between that entry and
        // the one before it.
        for (; index < size; index++)
        {
            // current is the entry's frequency. With size 0 the loop body never runs, so index
            // stays 0, equal to size, and the check after the loop handles the empty table.
            int current = *(int*)(entries + index * 16);
            if (current == frequency) 
            {
                return *(double*)(entries + index * 16 + 8);
            }
            // Because the entries are sorted, the first entry above the request brackets it
            // together with the entry before. For example, with a table of 500, 1000 and 2000 Hz,
            // a request for 1414 Hz stops at index 2, the 2000 Hz entry, and pairs it with 1000
            // Hz.
            if (current > frequency) 
            {
                // A frequency below the first entry takes the first entry's level, so there is no
                // extrapolation below the table.
                if (index == 0) 
                {
                    result = *(double*)(entries + 8);
                }
                else 
                {
                    byte* upper = entries + index * 16;
                    // upper − 16 is the previous entry's frequency field. This branch runs only
                    // when index is at least 1, so that entry exists.
                    int previous = *(int*)(upper - 16);
                    // A previous frequency of 0 would make Math.Log return negative infinity, so
                    // in that case the upper entry's level is used as is.
                    if (previous == 0) 
                    {
                        result = *(double*)(upper + 8);
                    }
                    else 
                    {
                        double logPrevious = Math.Log((double)previous);
                        // upper − 8 is the previous entry's level field, 8 bytes into the entry
                        // that starts 16 bytes before upper.
                        double previousLevel = *(double*)(upper - 8);
                        // This interpolates linearly in log-frequency. For example, with 1000 Hz
                        // at 10 and 2000 Hz at 20, a request for 1414 Hz gives about 15, since
                        // log(1414) lies roughly halfway between log(1000) and log(2000).
                        result = (*(double*)(upper + 8) - previousLevel) / (Math.Log((double)current) - logPrevious) * (Math.Log((double)frequency) - logPrevious) + previousLevel;
                    }
                }
                // Leaving through break keeps index below size, so the check after the loop does
                // not overwrite a result set here with the last entry's level.
                break;
            }
        }
        // A frequency above every entry takes the last entry's level. An empty table keeps the
        // smallest-normal sentinel.
        if (index == size) 
        {
            if (size != 0) 
            {
                // size × 16 − 8 is the offset of the last entry's level field. With 3 entries it
                // is 40, which is 8 bytes into the entry at offset 32.
                result = *(double*)(entries + size * 16 - 8);
            }
        }
        return result;
    }

    internal static unsafe void ReleaseOutputVector(std.aj* e) {
        kc(e);
    }

    internal static unsafe std.aj* InitOutputVector(std.aj* e) {
        ((int*)e)[0] = 0;
        ((int*)e)[1] = 0;
        ((int*)e)[2] = 0;
        // First, last and end are all zero, which the arithmetic in ResizeInputVector and
        // CalculateGrowth reads as 0 elements and 0 capacity. The pointer is returned so the call
        // can be used in constructor fashion.
        return e;
    }

    internal static unsafe void ReleaseInputVector(std.ak* e) {
        kd(e);
    }

    internal static unsafe std.ak* InitInputVector(std.ak* e) {
        ((int*)e)[0] = 0;
        ((int*)e)[1] = 0;
        ((int*)e)[2] = 0;
        // The same empty state as InitOutputVector, applied to the input vector type.
        return e;
    }

    /// <summary>
    /// Resizes a vector of 4-byte elements stored as first/last/end pointers at int offsets 0, 1
    /// and 2. Shrinking only moves last back. Growing within capacity fills the new tail in place.
    /// Growing past capacity reallocates.
    /// </summary>
    internal static unsafe void ResizeInputVector(std.ak* e, uint _Newsize, std._Value_init_tag* _Val) {
        uint count;
        // first, last and end are read as 4-byte ints, matching the three-int layout that the Init
        // methods write.
        int last = ((int*)e)[1];
        int first = ((int*)e)[0];
        // Element count is the byte distance divided by 4, because each element is 4 bytes.
        count = (uint)(last - first >> 2);
        // Shrinking: with first at 1000, 10 elements and _Newsize 4, last becomes 4 × 4 + 1000 =
        // 1016. Nothing is freed and end stays where it was.
        if (_Newsize < count) 
        {
            ((int*)e)[1] = (int)_Newsize * 4 + first;
        }
        else if (_Newsize > count) 
        {
            // Capacity in elements is (end − first) / 4, so a 40-byte block holds 10. With 5
            // elements, growing to 11 goes through ke, while growing to 8 stays in place and kf
            // extends last by 3 elements.
            if (_Newsize > (uint)(((int*)e)[2] - first >> 2)) 
            {
                ke(e, _Newsize, _Val);
            }
            else 
            {
                ((int*)e)[1] = (int)kf((int*)last, _Newsize - count, (std.al*)e);
            }
        }
        return;
    }

    /// <summary>
    /// The return value is _Dest advanced by the element count. For example, 3 ints copied from
    /// 0x100 to 0x200 return 0x20C.
    /// </summary>
    internal static unsafe int* MoveRange(int* _First, int* _Last, int* _Dest, std.al* _Al) {
        CopyRange(_First, _Last, _Dest);
        return (int*)((((nint)_Last - (nint)_First) >> 2) * 4 + (nint)_Dest);
    }

    /// <summary>
    /// Growth rule: the new capacity is 1.5 times the old one, but at least the requested size and
    /// never above MaxSize. For example, a capacity of 10 with a request for 11 gives 15, and a
    /// request for 20 gives 20.
    /// </summary>
    internal static unsafe uint CalculateGrowth(std.ak* e, uint _Newsize) {
        uint capacity;
        uint maximum;
        // Capacity is counted from end, not last. A vector with 6 elements in a 40-byte block has
        // capacity 10.
        capacity = (uint)(((int*)e)[2] - ((int*)e)[0] >> 2);
        maximum = MaxSize(e);
        // half rounds down, so capacity 15 gives 7 and a geometric size of 22.
        uint half = capacity >> 1;
        // This is written as capacity > maximum − half rather than capacity + half > maximum, so
        // the sum cannot overflow uint.
        if (capacity > maximum - half) return maximum;
        uint geometric = half + capacity;
        // With capacity 0, geometric is also 0, so the first growth takes exactly _Newsize. For
        // example, a request for 1 allocates room for 1.
        if (geometric >= _Newsize) return geometric;
        return _Newsize;
    }

    internal static unsafe uint MaxSize(std.ak* e) {
        // 1073741823 is the largest count whose ×4 byte size fits in 32 bits (4294967292 bytes).
        // CalculateGrowth caps at this count and AllocateInts refuses anything above it.
        return 1073741823;
    }

    internal static unsafe int* CopyRange(int* _First, int* _Last, int* _Dest) {
        uint byteCount;
        // The byte count is the pointer difference, so an empty range copies 0 bytes and the
        // function returns _Dest unchanged.
        byteCount = (uint)((nint)_Last - (nint)_First);
        memmove((void*)_Dest, (void*)_First, byteCount);
        return (int*)((byte*)_Dest + byteCount);
    }

    /// <summary>
    /// Requests of 4096 bytes or more go through AllocateAligned, and the matching release must
    /// undo that offset. Smaller requests use plain operator new. A count of zero returns null
    /// without allocating.
    /// </summary>
    internal static unsafe int* AllocateInts(std.al* e, uint _Count) {
        uint byteCount;
        void* result;
        // Above 1073741823 elements, the ×4 byte count would overflow 32 bits, so the allocation
        // is refused.
        if (_Count > 1073741823) kw();
        // After the check the shift cannot wrap: the largest allowed count, 1073741823 << 2, is
        // 4294967292.
        byteCount = _Count << 2;
        if (byteCount == 0) 
        {
            result = null;
        }
        else if (byteCount >= 4096) 
        {
            // 4096 bytes is 1024 ints, so a request for 1024 ints goes to the aligned path, while
            // 1023 ints (4092 bytes) go to @new.
            result = AllocateAligned(byteCount);
        }
        else 
        {
            result = @new(byteCount);
        }
        return (int*)result;
    }

    /// <summary>
    /// Over-allocates by 35 bytes, rounds the returned pointer up to a 32-byte boundary, and stores
    /// the raw block address in the int just before it so the block can be found again when freed.
    /// </summary>
    internal static unsafe void* AllocateAligned(uint _Bytes) {
        // The 35 extra bytes are 31 bytes of slack for rounding up to 32, plus 4 bytes for the
        // stored block address.
        uint total = _Bytes + 35u;
        // If adding 35 wraps around, the size is rejected instead of allocating a block that is
        // too small.
        if (total <= _Bytes) kw();
        nint block = (nint)@new(total);
        // A null block goes to _invoke_watson instead of being aligned and written through.
        if (block == 0) _invoke_watson(null, null, null, 0u, 0u);
        // Adding 35 before masking leaves at least 4 bytes in front of the aligned pointer for the
        // stored raw address. For example, block 0x1000 gives 0x1020, and the raw address is
        // stored at 0x101C.
        void* result = (void*)((block + 35) & ~(nint)31);
        *((int*)result - 1) = (int)block;
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsNullProducerActive(CPixNullProducer* e) {
        // The result is false for every e; the pointer is not read.
        return false;
    }

    internal static unsafe void ResetNullProducer(CPixNullProducer* e) {
    }

    /// <summary>
    /// The null producer never has data. It returns the same 4294967294 code that ReadTinnitusMux
    /// returns while its flag byte is set.
    /// </summary>
    internal static unsafe uint ReadNullProducer(CPixNullProducer* e, void* Buffer, uint Size) {
        return 4294967294;
    }

    internal static unsafe CPixAudioFormat* GetNullProducerFormat(CPixNullProducer* e, CPixAudioFormat* p) {
        // The null producer's format is stored inline, 28 bytes into the object.
        // ConstructAudioFormat assigns it into the caller's p, and p is then returned.
        ConstructAudioFormat(p, (CPixAudioFormat*)((byte*)e + 28));
        return p;
    }

    internal static unsafe void DestroyNullProducer(CPixNullProducer* e) {
        FinalizeProducer((CPixAudioProducer*)e);
        return;
    }

    internal static unsafe void RaiseErrorEvent(CAudioException.CErrorEvent* e) {
        // Only the first byte of the event is read, as a flag: nonzero becomes true for
        // SignalError's first argument. The second argument is false in every case.
        SignalError(*(sbyte*)((byte*)e) != 0, false);
    }

    /// <summary>
    /// When there is spare capacity, the point is copied into place at last. Otherwise it goes
    /// through the reallocating path.
    /// </summary>
    internal static unsafe CPixEqualizer.CEqPoint* AppendEqPoint(std.bf* e, CPixEqualizer.CEqPoint* p) {
        int last = ((int*)e)[1];
        // last equal to end means there is no spare capacity. The two pointers are compared as
        // plain ints.
        if (last != ((int*)e)[2]) 
        {
            return ConstructEqPointAtEnd(e, p);
        }
        return lj(e, last, p);
    }

    /// <summary>
    /// Copy-constructs the point at last and then advances last by one 56-byte element. The caller
    /// must already have made sure there is room.
    /// </summary>
    internal static unsafe CPixEqualizer.CEqPoint* ConstructEqPointAtEnd(std.bf* e, CPixEqualizer.CEqPoint* p) {
        // Each CEqPoint takes 56 bytes. With last at 0x2000, the new point is built at 0x2000 and
        // last moves to 0x2038.
        CPixEqualizer.CEqPoint* last = (CPixEqualizer.CEqPoint*)((int*)e)[1];
        ConstructEqPoint(last, p);
        ((int*)e)[1] = (int)last + 56;
        return last;
    }

    /// <summary>
    /// Same 1.5× growth rule as CalculateGrowth, applied to 56-byte equalizer points.
    /// </summary>
    internal static unsafe uint CalculateEqPointGrowth(std.bf* e, uint _Newsize) {
        uint capacity;
        uint maximum;
        // Capacity divides by 56 instead of shifting, because 56 is not a power of two. A 560-byte
        // block holds 10 points.
        capacity = (uint)((((int*)e)[2] - ((int*)e)[0]) / 56);
        maximum = MaxEqPoints(e);
        uint half = capacity >> 1;
        if (capacity > maximum - half) return maximum;
        uint geometric = half + capacity;
        if (geometric >= _Newsize) return geometric;
        return _Newsize;
    }

    internal static unsafe uint MaxEqPoints(std.bf* e) {
        // 76695844 × 56 = 4294967264, which still fits in 32 bits. One more point would need
        // 4294967320 bytes and wrap.
        return 76695844;
    }

    /// <summary>
    /// Like ConstructEqPointAtEnd, this writes at last without comparing it to end, so the caller
    /// must already know there is room for one more 56-byte point.
    /// </summary>
    internal static unsafe void EmplaceEqPoint(std.bh* e, CPixEqualizer.CEqPoint* p) {
        CPixEqualizer.CEqPoint* last = (CPixEqualizer.CEqPoint*)((int*)e)[1];
        ConstructEqPoint(last, p);
        ((int*)e)[1] = (int)last + 56;
        return;
    }

    /// <summary>
    /// Same steps as EmplaceEqPoint: copy-construct at last, then advance last by 56 bytes. The
    /// same precondition applies: there must be capacity left.
    /// </summary>
    internal static unsafe void PushEqPoint(std.bh* e, CPixEqualizer.CEqPoint* p) {
        CPixEqualizer.CEqPoint* last = (CPixEqualizer.CEqPoint*)((int*)e)[1];
        ConstructEqPoint(last, p);
        ((int*)e)[1] = (int)last + 56;
        return;
    }

    internal static unsafe void TidyEqPoints(std.bh* e) {
    }

    /// <summary>
    /// The limit of 76695844 points keeps the ×56 byte count within 32 bits. Large blocks use the
    /// same aligned path as AllocateInts.
    /// </summary>
    internal static unsafe CPixEqualizer.CEqPoint* AllocateEqPoints(std.bg* e, uint _Count) {
        uint byteCount;
        void* result;
        if (_Count > 76695844) kw();
        // Given the check above, the largest product is 4294967264 bytes, so the multiplication
        // does not wrap.
        byteCount = _Count * 56;
        if (byteCount == 0) 
        {
            result = null;
        }
        else if (byteCount >= 4096) 
        {
            // The 4096-byte threshold starts at 74 points (4144 bytes). 73 points (4088 bytes) go
            // to @new instead.
            result = AllocateAligned(byteCount);
        }
        else 
        {
            result = @new(byteCount);
        }
        return (CPixEqualizer.CEqPoint*)result;
    }

    internal static unsafe void RegisterExitHandler() {
        _atexit_m(&ly);
        return;
    }

    internal static unsafe CPixAudioFormat* GetMuxFormat(CTinnitusMux* e, CPixAudioFormat* p) {
        // The mux keeps its format inline, 96 bytes into the object, and it is assigned into the
        // caller's storage just as GetNullProducerFormat does at offset 28.
        ConstructAudioFormat(p, (CPixAudioFormat*)((byte*)e + 96));
        return p;
    }

    internal static unsafe void UnlockTinnitusMux(CTinnitusMux* e) {
        UnlockMux((CPixAudioMux*)e);
        return;
    }

    /// <summary>
    /// A nonzero byte at offset 136 blocks reads and returns the 4294967294 code instead of pulling
    /// data from the mux.
    /// </summary>
    internal static unsafe uint ReadTinnitusMux(CTinnitusMux* e, void* Buffer, uint Size) {
        if (*((byte*)e + 136) != 0) return 4294967294;
        return WriteMux((CPixAudioMux*)e, Buffer, Size);
    }

    /// <summary>
    /// Empties the vector by setting last back to first. Capacity and storage are kept.
    /// </summary>
    internal static unsafe void ClearOutputVector(std.aj* e) {
        int first = ((int*)e)[0];
        // The write is skipped when the vector is already empty. In either case end is left alone,
        // so the next pushes reuse the existing block.
        if (first != ((int*)e)[1]) ((int*)e)[1] = first;
        return;
    }

    internal static unsafe void ClearInputVector(std.ak* e) {
        int first = ((int*)e)[0];
        if (first != ((int*)e)[1]) ((int*)e)[1] = first;
        return;
    }

    /// <summary>
    /// Uses the same spare-capacity test as AppendEqPoint, but on 4-byte elements: ml when last
    /// differs from end, otherwise mm with last.
    /// </summary>
    internal static unsafe int* PushBackDouble(std.ak* e, int* p) {
        int last = ((int*)e)[1];
        if (last != ((int*)e)[2]) 
        {
            return ml(e, p);
        }
        return mm(e, last, p);
    }

    internal static unsafe double* FindMaxElement(double* _First, double* _Last, std.bk _Pred) {
        // The range is passed through as raw pointers. An empty range, where _First equals _Last,
        // is handed to the native helper as it is.
        return (double*)__std_max_element_d((void*)_First, (void*)_Last, false);
    }

    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException) {
        // Both exceptions are kept: innerException as the failure that stopped the load and
        // nestedException as the one raised while cleaning up. Cleanup passes null as the second
        // one when the thrown object is not an Exception.
        throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage) {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException) {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
    }

    internal static void RegisterModuleUninitializer(EventHandler handler) {
        // InitializeUninitializer attaches DomainUnload through this call, which is how the
        // teardown in DomainUnload gets to run on unload.
        CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Rebuilds a managed Guid field by field from the native 16-byte layout: a 4-byte value, two
    /// 2-byte values, then eight single bytes.
    /// </summary>
    [SecuritySafeCriticalAttribute()]
    internal static unsafe Guid ToGuid(_GUID* guid) {
        Guid result;
        byte* bytes = (byte*)guid;
        // Reading the first field as a uint and the next two as ushorts matches Guid's own field
        // order. A native GUID whose first field is 0x12345678 therefore gives a Guid whose string
        // form starts with 12345678.
        result = new Guid(*(uint*)bytes, *(ushort*)(bytes + 4), *(ushort*)(bytes + 6), bytes[8], bytes[9], bytes[10], bytes[11], bytes[12], bytes[13], bytes[14], bytes[15]);
        return result;
    }

    /// <summary>
    /// Managed code is not run while the native DllMain reason is 0 or 1, that is, while the
    /// process is attaching or detaching.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code() {
        uint reason;
        reason = __scrt_native_dllmain_reason;
        if (reason == 0 || reason == 1) 
        {
            return false;
        }
        return true;
    }

    [SecuritySafeCriticalAttribute()]
    internal static unsafe int DefaultDomainCallback(void* cookie) {
        // The cookie is not read; the callback reports 0 after the KeepAlive call.
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [SecuritySafeCriticalAttribute()]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CanInitializeNative() {
        // && binds tighter than ||, so this reads (mu() && !iv) || (mv() && !jc && startup state
        // is uninitialized). Only the second branch depends on the native startup state.
        return mu() && !iv || mv() && !jc && __scrt_current_native_startup_state == __scrt_native_startup_state.__scrt_native_startup_uninitialized;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ReadStartupFlag() {
        return it;
    }

    internal static void ResetInitialized() {
        // With initialized back at 0, DomainUnload skips its whole teardown, including the
        // decrement of loadedInstanceCount.
        initialized = 0;
    }

    internal static void ResetUninitialized() {
        // With uninitialized back at 0, a later DomainUnload can win the Interlocked.Exchange and
        // run the teardown again.
        uninitialized = 0;
    }

    internal static void ResetDomainInitialized() {
        domainInitialized = false;
    }

    internal static void ResetDomainProgress() {
        domainProgress = (CrtImplementationDetails.Progress)0;
    }

    internal static void ResetProcessProgress() {
        processProgress = (CrtImplementationDetails.Progress)0;
    }

    internal static void ResetModuleProgress() {
        moduleProgress = (CrtImplementationDetails.Progress)0;
    }

    internal static void ResetNativeProgress() {
        nativeProgress = (CrtImplementationDetails.Progress)0;
    }

    [SecuritySafeCriticalAttribute()]
    internal static unsafe void InitializeDefaultDomain(CrtImplementationDetails.LanguageSupport* e) {
        // The message is stored before my() runs, so that if my() throws, GetErrorMessage returns
        // this text rather than the generic load message.
        SetErrorMessage((bl*)e, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        my();
    }

    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    [DebuggerStepThroughAttribute()]
    internal static unsafe void InitializeUninitializer(CrtImplementationDetails.LanguageSupport* e) {
        SetErrorMessage((bl*)e, "The C++ module failed to load during registration for the unload events.\n");
        // If registering DomainUnload throws, this text is the message GetErrorMessage returns.
        RegisterModuleUninitializer(new EventHandler(DomainUnload));
    }

    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    internal static void RunAppExitCallbacks() {
        _app_exit_callback();
    }

    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    internal static unsafe int RunExitCallbacks(void* cookie) {
        // _exit_callback runs before any flag is cleared. _cexit and the startup-state reset run
        // only while iz is set, and iz is cleared with them, so a repeated call skips that part.
        _exit_callback();
        iv = false;
        if (iz) {
            _cexit();
            // Putting the native startup state back to uninitialized satisfies one of the
            // conditions CanInitializeNative tests, so native initialization can pass that check
            // again afterwards.
            __scrt_current_native_startup_state = __scrt_native_startup_state.__scrt_native_startup_uninitialized;
            iz = false;
        }
        jc = false;
        return 0;
    }

    /// <summary>
    /// Interlocked.Exchange makes sure the teardown runs only once per domain, even if unload is
    /// signalled more than once. The exit callbacks always run, but np runs only when the shared
    /// counter loadedInstanceCount drops to zero.
    /// </summary>
    [ReliabilityContractAttribute(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethodAttribute()]
    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    internal static void DomainUnload(object source, EventArgs arguments) {
        // && short-circuits, so the exchange is tried only when initialized is nonzero. An unload
        // that arrives before initialization therefore leaves uninitialized at 0.
        if (initialized != 0 && Interlocked.Exchange(ref uninitialized, 1) == 0) {
            // With two loaded instances, the first unload brings the count to 1 and skips np. The
            // second brings it to 0 and runs np.
            var available = Interlocked.Decrement(ref loadedInstanceCount) == 0;
            RunAppExitCallbacks();
            if (available) np();
        }
    }

    /// <summary>
    /// Undoes the loadedInstanceCount increment from InitializeLanguageSupport after a failed
    /// load. Any second exception is wrapped together with the original one, so neither cause is
    /// lost.
    /// </summary>
    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    [DebuggerStepThroughAttribute()]
    [ReliabilityContractAttribute(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void Cleanup(CrtImplementationDetails.LanguageSupport* e, Exception innerException) {
        try {
            // This repeats DomainUnload's teardown without checking initialized and uninitialized,
            // because it runs straight from InitializeLanguageSupport's handler after the count
            // was raised.
            var available = Interlocked.Decrement(ref loadedInstanceCount) == 0;
            RunAppExitCallbacks();
            if (available) np();
        } catch (Exception nestedException) {
            ThrowNestedModuleLoadException(innerException, nestedException);
        } catch {
            // This handler catches thrown objects that are not Exception instances, so there is no
            // nested exception to pass on.
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    internal static unsafe CrtImplementationDetails.LanguageSupport* ConstructLanguageSupport(CrtImplementationDetails.LanguageSupport* e) {
        // The handle has to exist before SetErrorMessage or GetErrorMessage runs, because both
        // read the first int of the block as a GCHandle.
        AllocHandle((bl*)e);
        return e;
    }

    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    internal static unsafe void DestroyLanguageSupport(CrtImplementationDetails.LanguageSupport* e) {
        // After this call the first int is 0. GetErrorMessage and SetErrorMessage would then throw
        // InvalidOperationException, because a zero GCHandle is not allocated.
        FreeHandle((bl*)e);
    }

    /// <summary>
    /// The increment of loadedInstanceCount sits in a finally block inside a constrained region,
    /// so it cannot be cut off by a thread abort. callSucceeded then tells the catch handlers
    /// whether Cleanup has a count to undo.
    /// </summary>
    [ReliabilityContractAttribute(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    [DebuggerStepThroughAttribute()]
    internal static unsafe void InitializeLanguageSupport(CrtImplementationDetails.LanguageSupport* e) {
        var callSucceeded = false;
        // Prepares the try below as a constrained region, so its handlers are compiled before the
        // protected code runs.
        RuntimeHelpers.PrepareConstrainedRegions();
        try {
            // The stored message is what the thrown ModuleLoadException reports. Later stages
            // overwrite it so that the report names the step that failed.
            SetErrorMessage((bl*)e, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            // The empty try exists only so that the finally runs as a constrained region. The
            // increment in the finally is the code that must not be interrupted.
            try {
            } finally {
                Interlocked.Increment(ref loadedInstanceCount);
                callSucceeded = true;
            }
            // This runs only after the count has been raised, so any failure from here on reaches
            // a handler with callSucceeded true.
            nm(e);
        } catch (Exception ex) {
            if (callSucceeded) Cleanup(e, ex);
            // The exception carries whatever message was last stored through SetErrorMessage, with
            // the original exception as its inner exception.
            ThrowModuleLoadException(GetErrorMessage((bl*)e), ex);
        } catch {
            if (callSucceeded) Cleanup(e, null);
            // Same handling for thrown objects that are not Exception instances, with no inner
            // exception attached.
            ThrowModuleLoadException(GetErrorMessage((bl*)e), null);
        }
    }

    /// <summary>
    /// The first int of e holds a GCHandle created by AllocHandle. The message is read through that
    /// handle.
    /// </summary>
    [SecuritySafeCriticalAttribute()]
    internal static unsafe string GetErrorMessage(bl* e) {
        // The stored int is widened to IntPtr and cast back to a GCHandle. The string comes from
        // Target, so it is whatever SetErrorMessage last assigned, or null after AllocHandle.
        var targetHandle = (GCHandle)(IntPtr)(*(int*)e);
        return (string)targetHandle.Target;
    }

    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    [DebuggerStepThroughAttribute()]
    internal static unsafe bl* SetErrorMessage(bl* e, string t) {
        var targetHandle = (GCHandle)(IntPtr)(*(int*)e);
        // Setting Target replaces the referenced string but keeps the same handle, so the int
        // stored in e does not change.
        targetHandle.Target = t;
        return e;
    }

    /// <summary>
    /// The stored handle is zeroed after Free so that a stale handle value is not kept in e.
    /// </summary>
    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    [DebuggerStepThroughAttribute()]
    internal static unsafe void FreeHandle(bl* e) {
        var targetHandle = (GCHandle)(IntPtr)(*(int*)e);
        targetHandle.Free();
        *(int*)e = 0;
    }

    [SecuritySafeCriticalAttribute()]
    [DebuggerStepThroughAttribute()]
    internal static unsafe bl* AllocHandle(bl* e) {
        // GCHandle.Alloc(null) creates a normal handle with no target yet. Its value goes into the
        // first int of e, where SetErrorMessage and GetErrorMessage look for it.
        IntPtr handle = (IntPtr)GCHandle.Alloc(null);
        *((int*)e) = (int)handle;
        return e;
    }

    /// <summary>
    /// Acts only on exceptions whose code is the C++ exception code; any other code returns 0, so
    /// the search continues. For a C++ exception it records the exception and its context as the
    /// current ones and then calls terminate.
    /// </summary>
    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    [SecurityPermissionAttribute(SecurityAction.Assert, UnmanagedCode=true)]
    [ReliabilityContractAttribute(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe int FilterException(_EXCEPTION_POINTERS* pExPtrs) {
        // EXCEPTION_POINTERS holds the exception record pointer first and the context record
        // pointer second. The record's first int is the exception code that the next check tests.
        var pExcept = *(EHExceptionRecord**)pExPtrs;
        if (*(int*)pExcept != -529697949) return 0;
        *((EHExceptionRecord**)__current_exception()) = pExcept;
        var context = ((void**)pExPtrs)[1];
        *__current_exception_context() = context;
        terminate();
        return 0;
    }

    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    [DebuggerStepThroughAttribute()]
    internal static unsafe ValueType GetLockHandle() {
        // A null lockHandle gives null rather than a default GCHandle. Otherwise the handle is
        // boxed as a ValueType.
        if (lockHandle != null) {
            var targetHandle = (IntPtr)lockHandle;
            return (ValueType)GCHandle.FromIntPtr(targetHandle);
        }
        return null;
    }

    [DebuggerStepThroughAttribute()]
    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    internal static unsafe void SetLock(object value) {
        lockHandle = null;
        oc(value);
    }

    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    [DebuggerStepThroughAttribute()]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockAvailable() {
        // Availability depends only on whether od() returns a non-null object.
        if (od() == null) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Reference-counts the shared lock. The first user creates the lock object and resets the
    /// count, and ReleaseLockRef releases the lock when the count returns to zero.
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    internal static void AddLockRef() {
        // Creating a new lock object also sets the count to 0, so a count left over from an
        // earlier lock does not carry over. The first AcquireLock then leaves the count at 1.
        if (!IsLockAvailable()) {
            SetLock(new object());
            lockRefCount = 0;
        }
        lockRefCount = lockRefCount + 1;
    }

    [DebuggerStepThroughAttribute()]
    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    internal static void ReleaseLockRef() {
        lockRefCount = lockRefCount - 1;
        // With two references, the first release leaves 1 and the second reaches 0 and calls oe.
        if (lockRefCount == 0) {
            oe();
        }
    }

    [DebuggerStepThroughAttribute()]
    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    internal static void EnterLock() {
        // Monitor.Enter throws ArgumentNullException for a null object, which is why TryEnterLock
        // checks IsLockAvailable before calling this.
        Monitor.Enter(od());
    }

    [DebuggerStepThroughAttribute()]
    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    internal static void ExitLock() {
        // Monitor.Exit throws SynchronizationLockException if the current thread does not hold the
        // monitor, so this must follow a matching EnterLock on the same thread.
        Monitor.Exit(od());
    }

    /// <summary>
    /// Enters the lock only if it exists. TryExitLock mirrors this check, so the enter and exit
    /// calls stay paired.
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock() {
        var result = false;
        if (IsLockAvailable()) {
            EnterLock();
            result = true;
        }
        return result;
    }

    [DebuggerStepThroughAttribute()]
    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock() {
        var result = false;
        if (IsLockAvailable()) {
            ExitLock();
            result = true;
        }
        return result;
    }

    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    [DebuggerStepThroughAttribute()]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AcquireLock() {
        AddLockRef();
        // The reference is counted before the check, so it is counted even when this returns
        // false.
        return IsLockAvailable();
    }

    [DebuggerStepThroughAttribute()]
    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    internal static void RemoveLockRef() {
        ReleaseLockRef();
    }

    /// <summary>
    /// Appends func to an exit list whose begin and end pointers are stored encoded. The function
    /// returns 0 on success and −1 if func is null, the lock is unavailable, or memory runs out.
    /// </summary>
    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    internal static unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e) {
        delegate*<void> result = null;
        // A null func returns −1 before the lock is touched, so no reference or monitor is taken.
        if (func == null) return -1;
        // If no lock exists, result stays null and −1 comes back without reading or writing the
        // list.
        if (TryEnterLock()) {
            try {
                try {
                    var begin = (delegate*<void>*)DecodePointer(*__ponexitbegin_e);
                    var end = (delegate*<void>*)DecodePointer(*__ponexitend_e);
                    // For a 32-slot list holding 31 callbacks, usedBytes is 124 and the test 31 <
                    // 31 fails, so the 32nd callback goes in without growing. At 32 callbacks, 31
                    // < 32 triggers growth.
                    var usedBytes = (int)((nint)end - (nint)begin);
                    // Grows the list when it is full. The list grows by its current size, capped
                    // at 512 entries. For example, 32 slots become 64, and 1024 slots become 1536.
                    if (*__pexit_list_size - 1 < ((uint)usedBytes >> 2)) {
                        try {
                            var oldBytes = *__pexit_list_size * 4;
                            var growBytes = 2048u;
                            if (oldBytes < 2048u) growBytes = oldBytes;
                            var grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(oldBytes + growBytes)));
                            // ReAllocHGlobal may move the block, so end is rebuilt from the new
                            // base plus usedBytes instead of keeping the old address.
                            end = (delegate*<void>*)((nint)grown.ToPointer() + usedBytes);
                            begin = (delegate*<void>*)grown.ToPointer();
                            var oldSize = *__pexit_list_size;
                            var growSize = 512u;
                            // The slot count uses the same cap as the byte count, since 512 slots
                            // are 2048 bytes, so the recorded size stays in step with the bytes
                            // allocated.
                            if (512u >= oldSize) growSize = oldSize;
                            *__pexit_list_size = oldSize + growSize;
                        } catch (OutOfMemoryException) {
                            // After OutOfMemoryException the fallback asks for only 4 more slots
                            // (16 bytes). end is moved by the same distance the block moved.
                            var grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(*__pexit_list_size * 4 + 16)));
                            end = (delegate*<void>*)((nint)grown.ToPointer() - (nint)begin + (nint)end);
                            begin = (delegate*<void>*)grown.ToPointer();
                            *__pexit_list_size = *__pexit_list_size + 4;
                        }
                    }
                    *end = func;
                    end++;
                    // Setting result here is what makes the return value 0. An
                    // OutOfMemoryException caught by the outer handler before this point leaves it
                    // null, and the return value is −1.
                    result = func;
                    *__ponexitbegin_e = (delegate*<void>*)EncodePointer(begin);
                    *__ponexitend_e = (delegate*<void>*)EncodePointer(end);
                } catch (OutOfMemoryException) {
                }
            } finally {
                // TryExitLock repeats the IsLockAvailable check, matching the TryEnterLock that
                // succeeded above, so the monitor is released on every path, including the
                // OutOfMemoryException path.
                TryExitLock();
            }
        }
        return result == null ? -1 : 0;
    }

    [DebuggerStepThroughAttribute()]
    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    internal static unsafe int _initatexit_m() {
        var result = 0;
        if (AcquireLock()) {
            // 128 bytes hold 32 four-byte slots, which matches the size of 32 recorded below.
            var block = Marshal.AllocHGlobal(128);
            var encoded = (delegate*<void>*)(EncodePointer(block.ToPointer()));
            // Both fields receive the same encoded value, which is an empty list. Neither field
            // holds the raw pointer.
            jm = encoded;
            jq = encoded;
            exitListSize = 32;
            result = 1;
        }
        // Returns 1 only when AcquireLock found a lock. Otherwise it returns 0 and no block is
        // allocated.
        return result;
    }

    /// <summary>
    /// Same setup as _initatexit_m, but for the per-domain list. It returns 1 even when the lock
    /// could not be acquired.
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    internal static unsafe int _initatexit_app_domain() {
        if (AcquireLock()) {
            var block = Marshal.AllocHGlobal(128);
            delegate*<void>* encoded = (delegate*<void>*)((EncodePointer(block.ToPointer())));
            __onexitend_app_domain = encoded;
            __onexitbegin_app_domain = encoded;
            __exit_list_size_app_domain = 32;
        }
        return 1;
    }

    [DebuggerStepThroughAttribute()]
    internal static ModuleHandle GetThisModuleHandle() {
        // typeof(ThisModule).Module is the module that defines that type, so the handle belongs to
        // this assembly's module.
        var thisModule = typeof(CrtImplementationDetails.ThisModule).Module;
        return thisModule.ModuleHandle;
    }

    /// <summary>
    /// Treats the pointer value as a metadata method token of this module and resolves it to a
    /// callable native entry point.
    /// </summary>
    [SecurityCriticalAttribute(SecurityCriticalScope.Everything)]
    [DebuggerStepThroughAttribute()]
    internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken) {
        var moduleHandle = GetThisModuleHandle();
        // The pointer value is narrowed to an int token. ResolveMethodHandle throws if the token
        // does not name a method in this module.
        var methodHandle = moduleHandle.ResolveMethodHandle((int)(void*)methodToken);
        // GetFunctionPointer returns an address that native code can call for the resolved method,
        // and it is returned as an unmanaged function pointer.
        var address = methodHandle.GetFunctionPointer();
        return (delegate*<void*>)(address.ToPointer());
    }
}
