/*
 * Connects managed code to a native VROA test engine in both directions. Setters store the
 * transducer type, maximum levels and available frequencies in fields and in two unmanaged int
 * buffers, which the report methods hand back by pointer. Other setters pass their values straight
 * to native calls. The InternalOn* methods take raw integers and pointers, turn them into typed
 * values and raise the matching events. The constructor allocates both buffers and
 * ReleaseNativeResources frees them, and Dispose reaches it; after that the report methods return
 * null.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Modules.VROA.VROAWrapper;

public delegate int VROAEventDelegate(VROAEventType e, int param);

/// <summary>
/// Members take values 0 upward in declaration order, so VROA_EVENT_TEST_PAUSED is ModeEntry (6)
/// plus one, which is 7, a value no other member has.
/// </summary>
public enum VROAEventType
{
	Undefined,
	HandshakeOK,
	ClientAppCloseConnection,
	NetworkError,
	EnterTest,
	ClientAppQuitTest,
	ModeEntry,
	// The name the module reads a pause under.
	VROA_EVENT_TEST_PAUSED = ModeEntry + 1
}

public delegate void VROAPresentReward2MonitorsDelegate(int rewardId, int msDuration, int nFlag);

public delegate void VROAPresentRewardDelegate(int rewardId, int msDuration);

public delegate void VROAPresentStimulusDelegate(VROAStimulusType stimulusType, int ear, int frequency, int level, int msDuration);

public delegate void VROASaveResultsDelegate(int[] leftThresholds, int[] rightThresholds, string log);

public enum VROAStimulusType
{
	PureTone,
	Warble,
	NBN
}

/// <summary>
/// Values run from 0 to 3, and the alias shares BC's value 2, so the TransducerType setter's range
/// check accepts it.
/// </summary>
public enum VROATransducerType
{
	Inserts,
	FF,
	BC,
	Headphone,
	// The module's name for an Oticon bone conductor: the engine knows one bone type.
	VROA_TRANSDUCER_BONE_OTICON = BC
}

public enum VROAModeType
{
	Manual,
	Screening,
	Automatic
}

public partial class VROAWrapper : IDisposable
{
	/// <summary>
	/// These hold the multicast handler lists behind the five events. Each raise method copies its
	/// field into a local first, so a concurrent remove cannot null it between the check and the
	/// call.
	/// </summary>
	private VROAEventDelegate vroaEventHandlers;
	private VROAPresentStimulusDelegate presentStimulusHandlers;
	private VROAPresentRewardDelegate presentRewardHandlers;
	private VROAPresentReward2MonitorsDelegate presentReward2MonitorsHandlers;
	private VROASaveResultsDelegate saveResultsHandlers;
	private bool m_isOpen;
	/// <summary>
	/// Frequency table indexed by the frequency IDs that InternalOnPresentStimulus receives.
	/// </summary>
	private int[] m_frequencies;
	private VROATransducerType m_transducerType;
	/// <summary>
	/// Unmanaged int buffers handed out by pointer; each is null once released.
	/// </summary>
	private unsafe int* m_maxLevels;
	private unsafe int* m_testFrequencies;
	private IntPtr m_hWnd;

	public virtual event VROAEventDelegate VROAEvent
	{
		// Synchronized locks on the instance, so concurrent subscriptions cannot lose each other's
		// Delegate.Combine results. KeepAlive keeps the wrapper reachable until the call finishes.
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			vroaEventHandlers = (VROAEventDelegate)Delegate.Combine(vroaEventHandlers, value);
			GC.KeepAlive(this);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			vroaEventHandlers = (VROAEventDelegate)Delegate.Remove(vroaEventHandlers, value);
			GC.KeepAlive(this);
		}
	}

	[SpecialName]
	protected virtual int raise_VROAEvent(VROAEventType e, int param)
	{
		// With several handlers, the result is the value returned by the last one invoked; with
		// none, it is 0.
		VROAEventDelegate handlers = vroaEventHandlers;
		if (handlers != null)
		{
			int result = handlers(e, param);
			GC.KeepAlive(this);
			return result;
		}
		GC.KeepAlive(this);
		return 0;
	}

	public virtual event VROAPresentStimulusDelegate VROAPresentStimulus
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			presentStimulusHandlers = (VROAPresentStimulusDelegate)Delegate.Combine(presentStimulusHandlers, value);
			GC.KeepAlive(this);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			presentStimulusHandlers = (VROAPresentStimulusDelegate)Delegate.Remove(presentStimulusHandlers, value);
			GC.KeepAlive(this);
		}
	}

	[SpecialName]
	protected virtual void raise_VROAPresentStimulus(VROAStimulusType stimulusType, int ear, int frequency, int level, int msDuration)
	{
		VROAPresentStimulusDelegate handlers = presentStimulusHandlers;
		if (handlers != null)
		{
			handlers(stimulusType, ear, frequency, level, msDuration);
		}
	}

	public virtual event VROAPresentRewardDelegate VROAPresentReward
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			presentRewardHandlers = (VROAPresentRewardDelegate)Delegate.Combine(presentRewardHandlers, value);
			GC.KeepAlive(this);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			presentRewardHandlers = (VROAPresentRewardDelegate)Delegate.Remove(presentRewardHandlers, value);
			GC.KeepAlive(this);
		}
	}

	[SpecialName]
	protected virtual void raise_VROAPresentReward(int rewardId, int msDuration)
	{
		VROAPresentRewardDelegate handlers = presentRewardHandlers;
		if (handlers != null)
		{
			handlers(rewardId, msDuration);
		}
	}

	public virtual event VROAPresentReward2MonitorsDelegate VROAPresentReward2Monitors
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			presentReward2MonitorsHandlers = (VROAPresentReward2MonitorsDelegate)Delegate.Combine(presentReward2MonitorsHandlers, value);
			GC.KeepAlive(this);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			presentReward2MonitorsHandlers = (VROAPresentReward2MonitorsDelegate)Delegate.Remove(presentReward2MonitorsHandlers, value);
			GC.KeepAlive(this);
		}
	}

	[SpecialName]
	protected virtual void raise_VROAPresentReward2Monitors(int rewardId, int msDuration, int nFlag)
	{
		VROAPresentReward2MonitorsDelegate handlers = presentReward2MonitorsHandlers;
		if (handlers != null)
		{
			handlers(rewardId, msDuration, nFlag);
		}
	}

	public virtual event VROASaveResultsDelegate VROASaveResults
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			saveResultsHandlers = (VROASaveResultsDelegate)Delegate.Combine(saveResultsHandlers, value);
			GC.KeepAlive(this);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			saveResultsHandlers = (VROASaveResultsDelegate)Delegate.Remove(saveResultsHandlers, value);
			GC.KeepAlive(this);
		}
	}

	[SpecialName]
	protected virtual void raise_VROASaveResults(int[] leftThresholds, int[] rightThresholds, string log)
	{
		VROASaveResultsDelegate handlers = saveResultsHandlers;
		if (handlers != null)
		{
			handlers(leftThresholds, rightThresholds, log);
		}
	}

	public unsafe VROAWrapper()
	{
		// Starts closed, so SaveResults throws until m_isOpen is set.
		m_isOpen = false;
		// The 32 bytes hold 8 ints, the same count as m_frequencies, and the 64 bytes hold the 16
		// availability flags.
		m_maxLevels = (int*)NativeMethods.AllocateBuffer(32u);
		m_testFrequencies = (int*)NativeMethods.AllocateBuffer(64u);
		m_frequencies = new int[8] { 250, 500, 1000, 1500, 2000, 3000, 4000, 8000 };
	}

	public bool IsOpen
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return m_isOpen;
		}
	}

	public void QuitTest()
	{
		// Unlike SaveResults, quitting while closed is silently ignored rather than treated as an
		// error.
		if (m_isOpen)
		{
			NativeMethods.QuitTestByHost();
		}
		GC.KeepAlive(this);
	}

	public void SaveResults()
	{
		AssertIsOpen();
		NativeMethods.SaveVROAResults();
		GC.KeepAlive(this);
	}

	public int[] Frequencies => m_frequencies;

	public VROATransducerType TransducerType
	{
		set
		{
			// The uint cast turns negative values into large ones, so only 0 through 3 pass. For
			// example, (VROATransducerType)(-1) becomes 4294967295 and throws.
			if ((uint)value <= 3u)
			{
				m_transducerType = value;
				return;
			}
			throw new Exception("Invalid Transducer type");
		}
	}

	public unsafe int[] MaxTestLevels
	{
		set
		{
			// Exactly 8 values are required, matching the length of Frequencies. Null or any other
			// length throws and leaves the buffer unchanged.
			if (value != null && value.Length == 8)
			{
				int index = 0;
				do
				{
					m_maxLevels[index] = value[index];
					index++;
				}
				while (index < value.Length);
				return;
			}
			throw new Exception("Invalid Maximium Test Levels");
		}
	}

	public unsafe bool[] AvailableTestFrequencies
	{
		set
		{
			// Needs exactly 16 flags; each is stored as 1 or 0 in the int buffer that
			// InternalOnReportAvailableTestFrequencies returns.
			if (value != null && value.Length == 16)
			{
				int index = 0;
				do
				{
					m_testFrequencies[index] = (value[index] ? 1 : 0);
					index++;
				}
				while (index < value.Length);
				return;
			}
			throw new Exception("Invalid Available Test Frequencies");
		}
	}

	public bool BinauralFFConvention
	{
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			NativeMethods.SetFFConvention(value ? 1 : 0);
			GC.KeepAlive(this);
		}
	}

	public bool PatientStatus
	{
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			NativeMethods.SetPatientStatus(value ? 1 : 0);
			GC.KeepAlive(this);
		}
	}

	public int StimulusOnsetDelay
	{
		set
		{
			NativeMethods.SetStimOnsetDelay(value);
			GC.KeepAlive(this);
		}
	}

	private unsafe void RegisterCallbacks()
	{
		// Each registration passes a NativeMethods callback to the native side as a raw pointer.
		// Together they cover the handshake, connection, test, mode, stimulus, reward and save
		// notifications, plus the three settings reports.
		NativeMethods.RegisterCallbackOnHandshakeOK((void*)NativeMethods.HandshakeOKCallback);
		NativeMethods.RegisterCallbackOnClientAppCloseConnection((void*)NativeMethods.ClientAppCloseConnectionCallback);
		NativeMethods.RegisterCallbackOnNetworkError((void*)NativeMethods.NetworkErrorCallback);
		NativeMethods.RegisterCallbackOnEnterTest((void*)NativeMethods.EnterTestCallback);
		NativeMethods.RegisterCallbackOnClientAppQuitTest((void*)NativeMethods.ClientAppQuitTestCallback);
		NativeMethods.RegisterCallbackOnReportMaxTestLevels((void*)NativeMethods.ReportMaxTestLevelsCallback);
		NativeMethods.RegisterCallbackOnReportAvailableTestFrequencies((void*)NativeMethods.ReportAvailableTestFrequenciesCallback);
		NativeMethods.RegisterCallbackOnReportTestTransducerType((void*)NativeMethods.ReportTestTransducerTypeCallback);
		NativeMethods.RegisterCallbackOnModeEntry((void*)NativeMethods.ModeEntryCallback);
		NativeMethods.RegisterCallbackOnPresentStimulus((void*)NativeMethods.PresentStimulusCallback);
		NativeMethods.RegisterCallbackOnPresentReward((void*)NativeMethods.PresentRewardCallback);
		NativeMethods.RegisterCallbackOnPresentReward2Monitors((void*)NativeMethods.PresentReward2MonitorsCallback);
		NativeMethods.RegisterCallbackOnSaveResults((void*)NativeMethods.SaveResultsCallback);
		GC.KeepAlive(this);
	}

	private void AssertIsOpen()
	{
		if (!m_isOpen)
		{
			throw new Exception("VROA is not initialized");
		}
	}

	private unsafe void DestroyHostWindow()
	{
		IntPtr hWnd = m_hWnd;
		// Zeroing the handle after destroying the window makes a second call do nothing.
		if (hWnd.ToInt32() != 0)
		{
			NativeMethods.DestroyWindow(hWnd.ToInt32());
			m_hWnd = new IntPtr(0);
		}
	}

	private void Destroy()
	{
		ReleaseNativeResources();
	}

	private unsafe void ReleaseNativeResources()
	{
		// Close runs before the buffers are freed. Each pointer is nulled after deletion, so a
		// repeated call skips what is already released.
		Close();
		int* buffer = m_maxLevels;
		if (buffer != null)
		{
			NativeMethods.delete(buffer, 4u);
			m_maxLevels = null;
		}
		buffer = m_testFrequencies;
		if (buffer != null)
		{
			NativeMethods.delete(buffer, 4u);
			m_testFrequencies = null;
		}
	}

	/// <summary>
	/// These notifications carry no value of their own, so handlers receive 0 as param, and the
	/// handlers' result is returned to the caller.
	/// </summary>
	public int InternalOnVroaEvent(VROAEventType vroaEvent)
	{
		return raise_VROAEvent(vroaEvent, 0);
	}

	public unsafe int* InternalOnReportMaxTestLevels()
	{
		// Returns the live buffer, not a copy, so the caller sees whatever MaxTestLevels last
		// wrote.
		return m_maxLevels;
	}

	public unsafe int* InternalOnReportAvailableTestFrequencies()
	{
		return m_testFrequencies;
	}

	public int InternalOnReportTestTransducerType()
	{
		return (int)m_transducerType;
	}

	public void InternalOnModeEntry(int mode)
	{
		// The mode number travels as the event's param, and the handlers' return value is
		// discarded.
		raise_VROAEvent(VROAEventType.ModeEntry, mode);
	}

	public void InternalOnPresentStimulus(int nStimulusType, int nEar, int freqID, int nLevel, int msLen)
	{
		// freqID is an index into m_frequencies: for example, 2 gives 1000 and 7 gives 8000.
		// Values outside 0 to 7 throw IndexOutOfRangeException.
		raise_VROAPresentStimulus((VROAStimulusType)nStimulusType, nEar, m_frequencies[freqID], nLevel, msLen);
	}

	public void InternalOnPresentReward(int rewardId, int msDuration)
	{
		raise_VROAPresentReward(rewardId, msDuration);
	}

	public void InternalOnPresentReward2Monitors(int rewardId, int msDuration, int nFlag)
	{
		raise_VROAPresentReward2Monitors(rewardId, msDuration, nFlag);
	}

	public unsafe void InternalOnSaveResults(int* pLTH, int* pRTH, char* pTLog)
	{
		int[] leftThresholds = new int[8];
		int[] rightThresholds = new int[8];
		int index = 0;
		int* right = pRTH;
		// leftOffset is the byte distance from the right buffer to the left one, so adding it to
		// right reaches the same index in the left buffer. For example, if pLTH sits 64 bytes
		// after pRTH, index 3 reads right at byte 12 and left at byte 76.
		int leftOffset = (int)((byte*)pLTH - (byte*)pRTH);
		do
		{
			leftThresholds[index] = *(int*)((byte*)right + leftOffset);
			rightThresholds[index] = *right;
			index++;
			right++;
		}
		while (index < 8);
		// pTLog is read as a null-terminated UTF-16 string and copied, so handlers hold no pointer
		// into native memory.
		raise_VROASaveResults(leftThresholds, rightThresholds, new string(pTLog));
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		// Both paths release the same unmanaged buffers, since this object owns that memory
		// whichever way disposal is reached.
		if (disposing)
		{
			ReleaseNativeResources();
			return;
		}
		ReleaseNativeResources();
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		// SuppressFinalize keeps any finalizer from running for this object after the release has
		// already been done here.
		GC.SuppressFinalize(this);
		GC.KeepAlive(this);
	}
}
