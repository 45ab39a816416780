/*
 * Drives an audiometer over a native audio engine and a routed hardware device, holding raw
 * pointers to native mixer, mux and filter objects next to the managed signal channels, media
 * players and mute state. Setters record what changed as SignalUpdateFlags in m_globalUpdateFlags
 * and then call Update. SuspendUpdate and ResumeUpdate keep a nesting depth that is mirrored on
 * every channel, and the outermost resume with doUpdate true runs a single Update. Each output's
 * level is built by combining the target levels of all channels that feed it and routing each
 * channel with a relative offset. Dispose deactivates, disposes the players and loopback control,
 * then releases native resources.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using ToolsClr;
using ToolsClr.Players;

namespace Cores.AudCore;

public partial class BaseAudiometer : IAudiometer, ISuspendUpdate, IDisposable
{
	protected unsafe CPixAudio* m_pixAudio;

	internal CPixAudio.CPixAudioAPI m_audioApi;

	internal IAudHardwareDevice m_audDevice;

	internal IRoutedHardwareDevice m_device;

	internal unsafe CPixAudioDevices* m_pixAudioDevices;

	/// <summary>
	/// Pending changes that apply to all channels; setters OR bits into it before calling Update.
	/// </summary>
	internal SignalUpdateFlags m_globalUpdateFlags;

	private AudStandard m_standard;

	private AudiometerMode m_mode;

	private AudioMode m_audioMode;

	private List<ISignalChannel> m_channels;

	private WavePlayer m_wavePlayer;

	private CDPlayer m_cdPlayer;

	private IVuMeter? m_vuMeter;

	private PatientResponse m_patientResponse;

	private ICustomSignalManager? m_customSignalManager;

	private bool m_isActive;

	private SpeechEqType m_speechEqType;

	/// <summary>
	/// Nesting count for SuspendUpdate and ResumeUpdate; above zero means updates are deferred.
	/// </summary>
	private int m_suspendUpdateDepth;

	private int m_warbleFrequency;

	private int m_warbleDeviation;

	private bool m_deviceFound;

	private bool m_isSignalSuspended;

	private int m_pulseOnTime;

	private int m_pulseOffTime;

	private IntPtr m_hwnd;

	/// <summary>
	/// Lifts a timed mute; its callback unmutes every output and clears m_mutedOutputs and
	/// m_internalMute.
	/// </summary>
	private Timer? m_unmuteTimer;

	private IList<OutputType> m_mutedOutputs;

	/// <summary>
	/// Mute state set by this class (internal) and by MuteOutputs callers (external), kept apart.
	/// </summary>
	private bool m_internalMute;

	private bool m_externalMute;

	private int m_microphoneIndex;

	/// <summary>
	/// Cached output list; while null, Outputs rebuilds it from the hardware on each read.
	/// </summary>
	private IList<OutputType>? m_availableOutputs;

	private ExternalAudioStreamWrapper? m_externalStream;

	private IHardware? m_hardware;

	private IHardwarePowerMonitor? m_hardwarePowerMonitor;

	private AudiometerRmsReader? m_rmsReader;

	private unsafe CPixAudioMixer* m_outputMixer;

	private unsafe CPixAudioMux* m_inputMux;

	private unsafe CPixAudioMux* m_outputMux;

	private unsafe CPixPulseFilter* m_pulseFilter;

	private unsafe CPixGainFilter* m_inputMuteFilter;

	private unsafe CPixEqualizer* m_equalizerFilter;

	private unsafe CPixRMSFilter* m_rmsFilter;

	private unsafe CPixFilteredProducer* m_filteredInputProducer;

	private unsafe CPixFilteredProducer* m_filteredOutputProducer;

	private int[] m_updateFlags;

	private ITinnitusControl? m_tinnitusControl;

	private ILoopbackControl? m_loopbackControl;

	/// <summary>
	/// Runs PulseListenerThreadProc, which reacts to pulse filter on/off changes while the
	/// audiometer is active.
	/// </summary>
	private Thread m_pulseListenerThread;

	private Action<IList<OutputType>> m_onPowerChangedAction;

	public virtual IHardware Hardware => m_hardware;

	public virtual IRoutedHardwareDevice AudHardwareDevice => m_device;

	public virtual bool IsSimulated
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			bool result;
			// A missing device counts as simulated, so code without hardware takes the simulated
			// path.
			if (m_device != null)
			{
				result = ((IHardwareDevice)m_device).IsSimulated;
			}
			else
			{
				result = true;
			}
			// Keeps this object reachable until the result is taken, so a finalizer cannot release
			// native state partway through the read; the same call follows native use throughout
			// the class.
			GC.KeepAlive(this);
			return result;
		}
	}

	public virtual bool IsActive
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return m_isActive;
		}
	}

	public virtual AudiometerMode Mode
	{
		get => m_mode;
		set => SetMode(value);
	}

	public IList<OutputType> Outputs => m_availableOutputs ?? UpdateAvailableOutputs();

	public IList<ISignalChannel> Channels => m_channels;

	public virtual AudStandard Standard
	{
		get
		{
			return m_standard;
		}
		set
		{
			if (m_standard != value)
			{
				m_standard = value;
				// A new standard changes calibration, so both the level and its allowed range are
				// flagged for recalculation.
				m_globalUpdateFlags |= SignalUpdateFlags.Level | SignalUpdateFlags.MinMaxLevels;
				Update();
			}
		}
	}

	public virtual AudioMode AudioMode
	{
		get
		{
			return m_audioMode;
		}
		set
		{
			if (m_audioMode != value)
			{
				m_audioMode = value;
				// The audio mode also affects weighting, so that bit is added to the level and
				// range bits.
				m_globalUpdateFlags |= SignalUpdateFlags.Level | SignalUpdateFlags.Weighting | SignalUpdateFlags.MinMaxLevels;
				Update();
			}
		}
	}

	public virtual int MicrophoneNumber
	{
		get
		{
			IAudHardwareDevice? audDevice = m_audDevice;
			// With no audiometer hardware interface, microphone number 0 is reported.
			int result = ((audDevice == null) ? 0 : audDevice.TalkMicrophoneNumber);
			GC.KeepAlive(this);
			return result;
		}
	}

	public virtual int MicrophoneIndex
	{
		get
		{
			return m_microphoneIndex;
		}
		set
		{
			if (m_microphoneIndex != value)
			{
				m_microphoneIndex = value;
				// Each channel is changed inside one suspension scope, so per-channel updates are
				// held back until the scope ends.
				using (new SuspendUpdate(this))
				{
					using List<ISignalChannel>.Enumerator enumerator = m_channels.GetEnumerator();
					while (enumerator.MoveNext())
					{
						((SignalChannel)enumerator.Current).MicrophoneIndex = m_microphoneIndex;
					}
				}
				GC.KeepAlive(this);
			}
		}
	}

	public virtual SpeechEqType SpeechEqType
	{
		get
		{
			return m_speechEqType;
		}
		set
		{
			if (m_speechEqType != value)
			{
				m_speechEqType = value;
				// Equalization and the reachable level range both depend on the speech EQ type.
				m_globalUpdateFlags |= SignalUpdateFlags.Equalization | SignalUpdateFlags.MinMaxLevels;
				Update();
			}
		}
	}

	public IHardwareMonitor? Monitor
	{
		get
		{
			IHardwareMonitor? monitor = ((IHardwareDevice)m_device).GetInterface<IHardwareMonitor>();
			GC.KeepAlive(this);
			return monitor;
		}
	}

	public IHardwareTalkForward? TalkForward
	{
		get
		{
			IHardwareTalkForward? talkForward = ((IHardwareDevice)m_device).GetInterface<IHardwareTalkForward>();
			GC.KeepAlive(this);
			return talkForward;
		}
	}

	public virtual IVuMeter? VuMeter
	{
		get
		{
			return m_vuMeter;
		}
		set
		{
			m_vuMeter = value;
		}
	}

	public IMediaPlayer WavePlayer => m_wavePlayer;

	public IMediaPlayer CdPlayer => m_cdPlayer;

	public virtual ICustomSignalManager? CustomSignalManager
	{
		get
		{
			return m_customSignalManager;
		}
		set
		{
			m_customSignalManager = value;
		}
	}

	public virtual IPatientResponse? PatientResponse => m_patientResponse;

	public virtual bool IsSignalSuspended
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return m_isSignalSuspended;
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			if (m_isSignalSuspended != value)
			{
				m_isSignalSuspended = value;
				m_globalUpdateFlags |= SignalUpdateFlags.SignalSuspended;
				// Suspending clears IsSignalPresented on every channel before Update; resuming
				// leaves it for the channels to set again.
				if (value)
				{
					using List<ISignalChannel>.Enumerator enumerator = m_channels.GetEnumerator();
					while (enumerator.MoveNext())
					{
						((SignalChannel)enumerator.Current).IsSignalPresented = false;
					}
				}
				Update();
			}
		}
	}

	public virtual unsafe int PulseOnTime
	{
		get
		{
			return m_pulseOnTime;
		}
		set
		{
			if (m_pulseOnTime != value)
			{
				m_pulseOnTime = value;
				// While updates are suspended, only the value and the PulseTiming flag are stored;
				// otherwise the value goes straight to the pulse filter, if one exists.
				if (IsUpdateSuspended)
				{
					m_globalUpdateFlags |= SignalUpdateFlags.PulseTiming;
				}
				else if (m_pulseFilter != null)
				{
					// Only the on-time is loaded here; the off-time slot gets -1, as PulseOffTime
					// does for the on-time slot.
					CPixPulseFilter.LoadParameters(m_pulseFilter, m_pulseOnTime, -1);
				}
			}
			GC.KeepAlive(this);
		}
	}

	public virtual unsafe int PulseOffTime
	{
		get
		{
			return m_pulseOffTime;
		}
		set
		{
			if (m_pulseOffTime != value)
			{
				m_pulseOffTime = value;
				if (IsUpdateSuspended)
				{
					m_globalUpdateFlags |= SignalUpdateFlags.PulseTiming;
				}
				else if (m_pulseFilter != null)
				{
					CPixPulseFilter.LoadParameters(m_pulseFilter, -1, m_pulseOffTime);
				}
			}
			GC.KeepAlive(this);
		}
	}

	public virtual unsafe int WarbleModulationFrequency
	{
		get
		{
			return m_warbleFrequency;
		}
		set
		{
			if (m_warbleFrequency != value)
			{
				m_warbleFrequency = value;
				// Warble is applied only to channels whose producer exists and is a Sound
				// producer; other signal types are left untouched.
				for (int i = 0; i < m_channels.Count; i++)
				{
					CPixAudioProducer* signalProducer = ((BaseSignalChannel)m_channels[i]).m_signalProducer;
					if (signalProducer != null && CPixAudioProducer.GetAudioType(signalProducer) == CPixAudioProducer.AudioType.Sound)
					{
						CPixSoundProducer.SetWarble((CPixSoundProducer*)signalProducer, m_warbleFrequency, m_warbleDeviation);
					}
				}
			}
			GC.KeepAlive(this);
		}
	}

	public virtual unsafe int WarbleDeviationPercent
	{
		get
		{
			return m_warbleDeviation;
		}
		set
		{
			if (m_warbleDeviation != value)
			{
				m_warbleDeviation = value;
				for (int i = 0; i < 2; i++)
				{
					CPixAudioProducer* signalProducer = ((BaseSignalChannel)m_channels[i]).m_signalProducer;
					if (signalProducer != null && CPixAudioProducer.GetAudioType(signalProducer) == CPixAudioProducer.AudioType.Sound)
					{
						// Frequency and deviation are always sent as a pair, so each call sets the
						// complete warble state.
						CPixSoundProducer.SetWarble((CPixSoundProducer*)signalProducer, m_warbleFrequency, m_warbleDeviation);
					}
				}
			}
			GC.KeepAlive(this);
		}
	}

	public bool IsUpdateSuspended
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			// Nested suspensions count up, so the flag stays true until every SuspendUpdate has a
			// matching ResumeUpdate.
			return m_suspendUpdateDepth > 0;
		}
	}

	public virtual IAudiometerRmsReader? RmsReader => m_rmsReader;

	public CPixAudio.CPixAudioAPI AudioApi => m_audioApi;

	public virtual ILoopbackControl? LoopbackControl
	{
		get
		{
			// The loopback control is created lazily and only for devices with the Streaming
			// capability; other devices get null.
			if (((IHardwareDevice)m_device).Capabilities.HasFlag(HardwareCaps.Streaming))
			{
				if (m_loopbackControl == null)
				{
					m_loopbackControl = new LoopbackControl(this);
				}
				return m_loopbackControl;
			}
			GC.KeepAlive(this);
			return null;
		}
	}

	[IndexerName("Format")]
	internal unsafe CPixAudioFormat* this[CPixAudioFormat* format]
	{
		get
		{
			// Setting the format on the native audio object is a side effect of the read; the same
			// pointer is returned unchanged.
			CPixAudio.SetFormat(m_pixAudio, format);
			GC.KeepAlive(this);
			return format;
		}
	}

	public BaseAudiometer(IHardware hardware, IntPtr hwnd)
		: this(hardware, hwnd, default(CPixAudio.CPixAudioAPI))
	{
	}

	private void DisposeManaged()
	{
		// Deactivation comes before the players are disposed, and native memory is freed last,
		// once nothing managed still refers to it.
		Deactivate();
		m_wavePlayer?.Dispose();
		m_wavePlayer = null;
		m_cdPlayer?.Dispose();
		m_cdPlayer = null;
		if (m_loopbackControl != null)
		{
			(m_loopbackControl as IDisposable)?.Dispose();
			m_loopbackControl = null;
		}
		ReleaseNative();
	}

	public virtual void MuteOutputs([MarshalAs(UnmanagedType.U1)] bool doMute)
	{
		// Repeated calls with the same value do nothing; a change applies a timed hardware mute.
		if (m_externalMute != doMute)
		{
			m_externalMute = doMute;
			MuteHwOutputs(doMute, timedMute: true);
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool NegotiateTransducers(IList<ITransducer> transducers)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool NegotiateFrequencies(IList<int> frequencies)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool NegotiateSignals(IList<SignalType> signalTypes)
	{
		return false;
	}

	public virtual double GetAbsMaxLevel(OutputType outputType, SignalType signalType, int frequency)
	{
		// A frequency-specific maximum is requested only for a frequency-dependent signal with a
		// positive frequency and an audiometer device; otherwise the frequency is passed as null.
		if (signalType.IsFrequencyDependent() && frequency > 0 && m_audDevice != null)
		{
			double result = m_device.GetMaxLevel(outputType, signalType, frequency);
			GC.KeepAlive(this);
			return result;
		}
		double maxLevel = m_device.GetMaxLevel(outputType, signalType, null);
		GC.KeepAlive(this);
		return maxLevel;
	}

	public virtual void SuspendUpdate()
	{
		// The depth rises before the channels are suspended, so each nested call adds one level
		// here and one on every channel.
		m_suspendUpdateDepth++;
		for (int i = 0; i < m_channels.Count; i++)
		{
			((ISuspendUpdate)m_channels[i]).SuspendUpdate();
		}
		GC.KeepAlive(this);
	}

	public virtual void ResumeUpdate([MarshalAs(UnmanagedType.U1)] bool doUpdate)
	{
		// An unmatched resume is ignored, and neither the counter nor the channels change.
		if (m_suspendUpdateDepth <= 0)
		{
			return;
		}
		for (int i = 0; i < m_channels.Count; i++)
		{
			((ISuspendUpdate)m_channels[i]).ResumeUpdate(doUpdate);
		}
		int depth = m_suspendUpdateDepth - 1;
		m_suspendUpdateDepth = depth;
		if (depth < 0)
		{
			throw new Exception("Resume called more times than suspend");
		}
		// Only the outermost resume with doUpdate true triggers Update; inner resumes just lower
		// the depth.
		if (depth == 0 && doUpdate)
		{
			Update();
		}
	}

	public double CalculateTargetOffset(ISignalChannel channel, Earside earside, ITransducer transducer)
	{
		int? frequency = null;
		SignalType? signalType = null;
		AudioMode? audioMode = null;
		// Frequency, signal type and audio mode are passed as null to the full overload.
		return CalculateTargetOffset(channel, earside, transducer, frequency, signalType, audioMode);
	}

	protected virtual unsafe void OnPulseFilterSoundChanged([MarshalAs(UnmanagedType.U1)] bool soundOn)
	{
		if (m_pulseFilter != null)
		{
			int i = 0;
			do
			{
				int channelBit = i + 1;
				// Bit tests on GetChannels()+1 choose the channels: channel 0 uses bit value 1 and
				// channel 1 uses bit value 2, so a result of 3 updates both. A channel is audible
				// only if sound is on and its signal is presented.
				if (((CPixPulseFilter.GetChannels(m_pulseFilter) + 1) & channelBit) != 0)
				{
					((SignalChannel)m_channels[i]).IsSoundAudible = soundOn && m_channels[i].IsSignalPresented;
				}
				i = channelBit;
			}
			while (i < 2);
			GC.KeepAlive(this);
		}
	}

	protected virtual unsafe void UpdateOutputMux(CPixAudioMux* outputMux)
	{
	}

	protected virtual unsafe void UpdateOutputProducerFilters(CPixFilteredProducer* filteredProducer)
	{
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private unsafe bool ValidateDevices()
	{
		if (((IHardwareDevice)m_device).IsSimulated)
		{
			GC.KeepAlive(this);
			return false;
		}
		// Output lines are checked in every mode except Router; a simulated device returns false
		// before any check is made.
		bool checkOutputLines = m_mode != AudiometerMode.Router;
		string error = null;
		if (checkOutputLines && !m_deviceFound && CPixAudioDevices.AreOutputLinesCapable((CPixAudioDevice*)((byte*)m_pixAudioDevices + 4)))
		{
			string name = m_hardware.Name;
			error = "Cannot connect to output line on " + name;
		}
		if (!string.IsNullOrEmpty(error))
		{
			throw new Exception(error);
		}
		GC.KeepAlive(this);
		return true;
	}

	private unsafe void UpdateInputProducerFilters()
	{
		// The input mux is fed through the filtered producer with the RMS, equalizer, pulse and
		// input mute filters all turned off.
		CPixFilteredProducer.SetInputProducer(m_filteredInputProducer, (CPixAudioProducer*)m_inputMux, 0);
		CPixFilteredProducer.SetFilterEnabled(m_filteredInputProducer, (CPixAudioFilter*)m_rmsFilter, _enable: false);
		CPixFilteredProducer.SetFilterEnabled(m_filteredInputProducer, (CPixAudioFilter*)m_equalizerFilter, _enable: false);
		CPixFilteredProducer.SetFilterEnabled(m_filteredInputProducer, (CPixAudioFilter*)m_pulseFilter, _enable: false);
		CPixFilteredProducer.SetFilterEnabled(m_filteredInputProducer, (CPixAudioFilter*)m_inputMuteFilter, _enable: false);
		GC.KeepAlive(this);
	}

	private void UpdateOutputLevels(IOutputChannel outputChannel, Earside earside)
	{
		OutputType outputType = outputChannel.FullOutputType(earside);
		// Collects every channel routed to this output and ear; a channel can appear more than
		// once if several of its outputs match.
		List<SignalChannel> feedingChannels = new List<SignalChannel>();
		foreach (ISignalChannel channel in m_channels)
		{
			foreach (IOutputChannel channelOutput in channel.OutputChannels)
			{
				if (channelOutput != null && channelOutput.Includes(outputChannel.OutputType, earside))
				{
					feedingChannels.Add((SignalChannel)channel);
				}
			}
		}
		// A single feeding channel gets its own target level on the device and a routing offset of
		// 0.
		if (feedingChannels.Count == 1)
		{
			SignalChannel signalChannel = feedingChannels[0];
			double level = CalculateTargetLevel(signalChannel, earside, outputChannel.Transducer);
			UpdateHighPassFilter(outputType, feedingChannels);
			m_device.SetLevel(outputType, level);
			SetHardwareRouting(outputType, signalChannel, 0.0);
			return;
		}
		UpdateHighPassFilter(outputType, feedingChannels);
		double amplitudeSum = 0.0;
		foreach (SignalChannel feedingChannel in feedingChannels)
		{
			double targetLevel = CalculateTargetLevel(feedingChannel, earside, outputChannel.Transducer);
			feedingChannel.m_targetLevel = targetLevel;
			// Levels are summed as amplitudes: two channels at 60 dB give 1000 + 1000 = 2000, so
			// the combined level is 20·log10(2000) ≈ 66.02 dB and each channel is routed 6.02 dB
			// below it.
			amplitudeSum += Math.Pow(10.0, targetLevel / 20.0);
		}
		// If no channel feeds the output, the sum is 0 and the level falls back to -120 dB, since
		// the logarithm of zero is undefined.
		double combinedLevel = ((!(amplitudeSum > 0.0)) ? (-120.0) : (Math.Log10(amplitudeSum) * 20.0));
		m_device.SetLevel(outputType, combinedLevel);
		foreach (SignalChannel feedingChannel in feedingChannels)
		{
			SetHardwareRouting(outputType, feedingChannel, combinedLevel - feedingChannel.m_targetLevel);
		}
	}

	private void UpdateOutputLevels(IOutputChannel outputChannel)
	{
		// Steps through the ear enum from Left to Right, handling each ear that this output's
		// earside includes.
		for (Earside earside = Earside.Left; earside <= Earside.Right; earside++)
		{
			if (outputChannel.Earside.Includes(earside))
			{
				UpdateOutputLevels(outputChannel, earside);
			}
		}
	}

	private void UpdateOutputLevels(ISignalChannel channel)
	{
		// Each output this channel feeds is recomputed in full, because its combined level depends
		// on all channels routed to it.
		foreach (IOutputChannel outputChannel in channel.OutputChannels)
		{
			if (outputChannel != null)
			{
				UpdateOutputLevels(outputChannel);
			}
		}
		GC.KeepAlive(this);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private bool UpdateHighPassFilter(OutputType outputType, IList<SignalChannel> signalChannels)
	{
		if (m_audDevice == null)
		{
			return false;
		}
		// The cutoff is the lowest frequency among the feeding channels, for example 500 for
		// channels at 500 and 1000. Any channel whose signal is not frequency dependent sets it to
		// 0, and with no channels int.MaxValue is sent.
		int cutoffFrequency = int.MaxValue;
		using (IEnumerator<SignalChannel> enumerator = signalChannels.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				SignalChannel current = enumerator.Current;
				if (!current.SignalType.IsFrequencyDependent())
				{
					cutoffFrequency = 0;
					break;
				}
				cutoffFrequency = Math.Min(cutoffFrequency, current.Frequency);
			}
		}
		bool result = m_audDevice.SetHighPassFilter(outputType, cutoffFrequency);
		GC.KeepAlive(this);
		return result;
	}

	private double CalculateTargetLevel(ISignalChannel channel, Earside earside, ITransducer? transducer)
	{
		double maxLevel = channel.MaxLevel;
		double level = channel.Level;
		AudioMode? audioMode = null;
		SignalType? signalType = null;
		int? frequency = null;
		double offset = CalculateTargetOffset(channel, earside, transducer, frequency, signalType, audioMode);
		// The channel level is capped at its maximum before the offset is added: level 90, maximum
		// 80 and offset 5 give 85.
		return Math.Min(level, maxLevel) + offset;
	}

	private void OnPlayerPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		// Only a change of the player's producer needs the audio graph rebuilt; other property
		// changes are ignored.
		if (e.PropertyName == "Producer")
		{
			UpdateProducer();
		}
	}

	private void MuteHwOutputs([MarshalAs(UnmanagedType.U1)] bool mute)
	{
		MuteHwOutputs(mute, timedMute: false);
	}

	private void OnUnmuteTimerCallback(object? sender)
	{
		if (!m_isActive)
		{
			return;
		}
		// The lock makes stopping the timer, unmuting the device and clearing mute state one step
		// with respect to other code that locks this object.
		lock (this)
		{
			Timer? unmuteTimer = m_unmuteTimer;
			if (unmuteTimer != null)
			{
				// Stops the timer from firing again by giving it infinite due and period times.
				unmuteTimer.Change(-1, -1);
				m_device.MuteOutputs(null, mute: false, wait: true);
				m_mutedOutputs.Clear();
				m_internalMute = false;
			}
		}
	}

	private IList<OutputType> UpdateAvailableOutputs()
	{
		IList<OutputType> outputs = m_hardware.Device.Outputs;
		List<OutputType> available = new List<OutputType>();
		foreach (OutputType output in outputs)
		{
			// Only transducer outputs are offered, except in Tinnitus mode, where every hardware
			// output is listed.
			if (output.IsTransducer() || m_mode == AudiometerMode.Tinnitus)
			{
				available.Add(output);
			}
		}
		GC.KeepAlive(this);
		return available;
	}

	private unsafe void PulseListenerThreadProc(object? audiometer)
	{
		void* pulseEvent = CPixPulseFilter.GetPulseEvent(m_pulseFilter);
		// The event is reset before the first wait, so a pulse left over from before this thread
		// started is not handled.
		CPixEvent.ResetEvent(pulseEvent);
		if (!m_isActive)
		{
			GC.KeepAlive(this);
			return;
		}
		do
		{
			// The wait has no timeout, so the thread notices m_isActive turning false only after
			// the pulse event is next signalled.
			CPixEvent.WaitForSingleObject(pulseEvent, uint.MaxValue);
			if (!m_isActive)
			{
				break;
			}
			// The pulse filter's enabled state is passed on as the sound-on flag, and the event is
			// reset only after the channels have been updated.
			OnPulseFilterSoundChanged(CPixGainFilter.IsEnabled((CPixGainFilter*)m_pulseFilter));
			CPixEvent.ResetEvent(pulseEvent);
		}
		while (m_isActive);
		GC.KeepAlive(this);
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		// Explicit disposal takes the managed path, which also releases native memory; the
		// finalizer path releases native memory only.
		if (disposing)
		{
			DisposeManaged();
			return;
		}
		ReleaseNative();
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		// Disposal has already freed the native resources, so finalization is suppressed.
		GC.SuppressFinalize(this);
		GC.KeepAlive(this);
	}
}
