/*
 * Binds the managed wrapper to the native engine library and to two Win32 window functions, and
 * supplies the function pointers the engine calls back through. The wrapper's Open sets Current
 * before it starts the engine, creates a hidden child window of the given parent, and passes that
 * handle and a port to OpenVROA. Close calls CloseVROA when the engine is open and then clears
 * Current. Every engine callback is a static delegate that forwards to Current, so engine events
 * reach only the one wrapper that is currently open. The int buffers the engine reads back live in
 * unmanaged memory allocated here and are released with delete.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Modules.VROA.VROAWrapper;

/// <summary>
/// The native side of this mixed assembly: the VROA engine (svroa.dll, beside the program; it is
/// not rebuilt), the Win32 window functions, the buffers the wrapper hands to the engine, and the
/// callbacks the engine calls, which forward to the open wrapper.
/// </summary>
internal static unsafe class NativeMethods
{
	/// <summary>
	/// Every engine import below uses this one name, so all of them bind to the same loaded
	/// library.
	/// </summary>
	private const string Engine = "svroa.dll";

	/// <summary>
	/// The wrapper the engine's callbacks go to; set by Open, cleared by Close.
	/// </summary>
	internal static VROAWrapper Current;

	#region Buffers

	/// <summary>
	/// The int buffers whose addresses the engine reads back through the report callbacks.
	/// </summary>
	internal static void* AllocateBuffer(uint size)
	{
		// The block is unmanaged and its contents are not initialised; the garbage collector does
		// not move it, so its address stays valid in native code until delete releases it.
		return (void*)Marshal.AllocHGlobal((int)size);
	}

	/// <summary>
	/// The size is not used; the pointer must come from AllocateBuffer, because FreeHGlobal only
	/// releases blocks from AllocHGlobal.
	/// </summary>
	internal static void delete(void* p, uint size)
	{
		Marshal.FreeHGlobal((IntPtr)p);
	}

	#endregion

	#region Engine

	/// <summary>
	/// The window handle crosses as a 32-bit int, and Open treats any nonzero result as a
	/// successful open.
	/// </summary>
	[DllImport(Engine, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int OpenVROA(int hWnd, int port);

	/// <summary>
	/// Close calls this only while the engine is open, and clears the open flag first.
	/// </summary>
	[DllImport(Engine, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void CloseVROA();

	/// <summary>
	/// This and the setters below are one-way commands into the engine: int arguments cross by
	/// value and nothing comes back, so the host learns nothing here of how the engine handled
	/// them.
	/// </summary>
	[DllImport(Engine, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void QuitTestByHost();

	[DllImport(Engine, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void SaveVROAResults();

	[DllImport(Engine, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void SetFFConvention(int binaural);

	[DllImport(Engine, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void SetPatientStatus(int status);

	[DllImport(Engine, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void SetStimOnsetDelay(int delay);

	/// <summary>
	/// The string crosses as a null-terminated UTF-16 pointer that is valid only for the duration
	/// of the call; the RewardsTitles setter replaces null with an empty string before calling.
	/// </summary>
	[DllImport(Engine, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void SetRewardsTitles(string titles);

	/// <summary>
	/// Each registration takes one of the pointer fields at the end of this class, cast to void*.
	/// The engine keeps the pointer and calls it later from native code, so its delegate has to
	/// outlive the registration.
	/// </summary>
	[DllImport(Engine, CallingConvention = CallingConvention.Cdecl)] internal static extern void RegisterCallbackOnHandshakeOK(void* callback);
	[DllImport(Engine, CallingConvention = CallingConvention.Cdecl)] internal static extern void RegisterCallbackOnClientAppCloseConnection(void* callback);
	[DllImport(Engine, CallingConvention = CallingConvention.Cdecl)] internal static extern void RegisterCallbackOnNetworkError(void* callback);
	[DllImport(Engine, CallingConvention = CallingConvention.Cdecl)] internal static extern void RegisterCallbackOnEnterTest(void* callback);
	[DllImport(Engine, CallingConvention = CallingConvention.Cdecl)] internal static extern void RegisterCallbackOnClientAppQuitTest(void* callback);
	[DllImport(Engine, CallingConvention = CallingConvention.Cdecl)] internal static extern void RegisterCallbackOnReportMaxTestLevels(void* callback);
	[DllImport(Engine, CallingConvention = CallingConvention.Cdecl)] internal static extern void RegisterCallbackOnReportAvailableTestFrequencies(void* callback);
	[DllImport(Engine, CallingConvention = CallingConvention.Cdecl)] internal static extern void RegisterCallbackOnReportTestTransducerType(void* callback);
	[DllImport(Engine, CallingConvention = CallingConvention.Cdecl)] internal static extern void RegisterCallbackOnModeEntry(void* callback);
	[DllImport(Engine, CallingConvention = CallingConvention.Cdecl)] internal static extern void RegisterCallbackOnPresentStimulus(void* callback);
	[DllImport(Engine, CallingConvention = CallingConvention.Cdecl)] internal static extern void RegisterCallbackOnPresentReward(void* callback);
	[DllImport(Engine, CallingConvention = CallingConvention.Cdecl)] internal static extern void RegisterCallbackOnPresentReward2Monitors(void* callback);
	[DllImport(Engine, CallingConvention = CallingConvention.Cdecl)] internal static extern void RegisterCallbackOnSaveResults(void* callback);

	#endregion

	#region Window

	/// <summary>
	/// Open calls this with the STATIC class, zero style and zero size, and the main window as
	/// parent. With SetLastError set, the Win32 error of a failed create can be read through
	/// Marshal.GetLastWin32Error.
	/// </summary>
	[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern IntPtr CreateWindowExW(int exStyle, string className, string windowName, int style, int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

	/// <summary>
	/// The handle is passed as an int, like the one given to OpenVROA; a nonzero result means the
	/// window was destroyed.
	/// </summary>
	[DllImport("user32.dll", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int DestroyWindow(int hWnd);

	#endregion

	#region Callbacks

	/// <summary>
	/// The Cdecl attribute makes the native thunks from GetFunctionPointerForDelegate use the same
	/// calling convention as the engine imports.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate void VoidCallback();
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int IntCallback();
	/// <summary>
	/// Answers with the address of an int buffer that the engine reads after the callback has
	/// returned.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int* BufferCallback();
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate void ModeCallback(int mode);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate void StimulusCallback(int stimulusType, int ear, int freqId, int level, int msLength);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate void RewardCallback(int rewardId, int msDuration);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate void Reward2MonitorsCallback(int rewardId, int msDuration, int flag);
	/// <summary>
	/// Because C# char is 16 bits wide, the log arrives as a pointer to UTF-16 characters, while
	/// the thresholds arrive as int pointers.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate void ResultsCallback(int* leftThresholds, int* rightThresholds, char* log);

	// The delegates stay referenced for the life of the process, so the pointers the engine holds
	// stay valid; they are declared before the pointers, which static initialisation reads in order.
	private static readonly VoidCallback s_handshakeOK = () => Current?.InternalOnVroaEvent(VROAEventType.HandshakeOK);
	/// <summary>
	/// When no wrapper is open, Current is null: the void callbacks then do nothing, the int
	/// callbacks answer 0 and the buffer callbacks return a null pointer, so an engine call made
	/// after Close reaches no wrapper.
	/// </summary>
	private static readonly VoidCallback s_clientAppCloseConnection = () => Current?.InternalOnVroaEvent(VROAEventType.ClientAppCloseConnection);
	private static readonly VoidCallback s_networkError = () => Current?.InternalOnVroaEvent(VROAEventType.NetworkError);
	/// <summary>
	/// The event handler returns an int, but only this event passes that answer back to the engine;
	/// for the other events it is discarded.
	/// </summary>
	private static readonly IntCallback s_enterTest = () => Current?.InternalOnVroaEvent(VROAEventType.EnterTest) ?? 0;
	private static readonly VoidCallback s_clientAppQuitTest = () => Current?.InternalOnVroaEvent(VROAEventType.ClientAppQuitTest);
	/// <summary>
	/// A conditional is used here instead of ?. because a pointer type cannot be lifted to a
	/// nullable type.
	/// </summary>
	private static readonly BufferCallback s_reportMaxTestLevels = () => Current != null ? Current.InternalOnReportMaxTestLevels() : null;
	private static readonly BufferCallback s_reportAvailableTestFrequencies = () => Current != null ? Current.InternalOnReportAvailableTestFrequencies() : null;
	private static readonly IntCallback s_reportTestTransducerType = () => Current?.InternalOnReportTestTransducerType() ?? 0;
	private static readonly ModeCallback s_modeEntry = mode => Current?.InternalOnModeEntry(mode);
	private static readonly StimulusCallback s_presentStimulus = (type, ear, freqId, level, length) => Current?.InternalOnPresentStimulus(type, ear, freqId, level, length);
	private static readonly RewardCallback s_presentReward = (id, duration) => Current?.InternalOnPresentReward(id, duration);
	private static readonly Reward2MonitorsCallback s_presentReward2Monitors = (id, duration, flag) => Current?.InternalOnPresentReward2Monitors(id, duration, flag);
	/// <summary>
	/// The thresholds and the log pointer belong to the engine and are handed to the wrapper
	/// exactly as they arrive.
	/// </summary>
	private static readonly ResultsCallback s_saveResults = (left, right, log) => Current?.InternalOnSaveResults(left, right, log);

	/// <summary>
	/// Each pointer is created once per process by static initialisation, so every Open registers
	/// the same addresses again.
	/// </summary>
	internal static readonly IntPtr HandshakeOKCallback = Marshal.GetFunctionPointerForDelegate(s_handshakeOK);
	internal static readonly IntPtr ClientAppCloseConnectionCallback = Marshal.GetFunctionPointerForDelegate(s_clientAppCloseConnection);
	internal static readonly IntPtr NetworkErrorCallback = Marshal.GetFunctionPointerForDelegate(s_networkError);
	internal static readonly IntPtr EnterTestCallback = Marshal.GetFunctionPointerForDelegate(s_enterTest);
	internal static readonly IntPtr ClientAppQuitTestCallback = Marshal.GetFunctionPointerForDelegate(s_clientAppQuitTest);
	internal static readonly IntPtr ReportMaxTestLevelsCallback = Marshal.GetFunctionPointerForDelegate(s_reportMaxTestLevels);
	internal static readonly IntPtr ReportAvailableTestFrequenciesCallback = Marshal.GetFunctionPointerForDelegate(s_reportAvailableTestFrequencies);
	internal static readonly IntPtr ReportTestTransducerTypeCallback = Marshal.GetFunctionPointerForDelegate(s_reportTestTransducerType);
	internal static readonly IntPtr ModeEntryCallback = Marshal.GetFunctionPointerForDelegate(s_modeEntry);
	internal static readonly IntPtr PresentStimulusCallback = Marshal.GetFunctionPointerForDelegate(s_presentStimulus);
	internal static readonly IntPtr PresentRewardCallback = Marshal.GetFunctionPointerForDelegate(s_presentReward);
	internal static readonly IntPtr PresentReward2MonitorsCallback = Marshal.GetFunctionPointerForDelegate(s_presentReward2Monitors);
	internal static readonly IntPtr SaveResultsCallback = Marshal.GetFunctionPointerForDelegate(s_saveResults);

	#endregion
}
