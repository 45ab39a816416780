using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Interfaces.AudLibrary;
using ToolsClr.Players;

namespace Cores.AudCore;

// The control half of the audiometer: set-up, activation, the update of levels, limits and
// routing, muting, the tinnitus control and the audio engine of the PC side. A simulated device
// has no PC audio device to stream to, so the engine is built only for a real one.
public partial class BaseAudiometer
{
	private const int c_channelCount = 2;

	// Flags that change the level of an output or the routing into it.
	private const SignalUpdateFlags c_levelFlags = SignalUpdateFlags.Level | SignalUpdateFlags.IsSignalPresented | SignalUpdateFlags.OutputChannel | SignalUpdateFlags.Frequency | SignalUpdateFlags.SignalType | SignalUpdateFlags.Weighting | SignalUpdateFlags.SignalSuspended | SignalUpdateFlags.MinMaxLevels;

	private bool m_updating;

	public BaseAudiometer(IHardware hardware, IntPtr hwnd, CPixAudio.CPixAudioAPI audioApi)
	{
		m_hardware = hardware;
		m_hwnd = hwnd;
		m_audioApi = audioApi;
		IHardwareDevice device = hardware.Device;
		m_device = device as IRoutedHardwareDevice;
		m_audDevice = device.GetInterface<IAudHardwareDevice>();
		m_hardwarePowerMonitor = device.GetInterface<IHardwarePowerMonitor>();
		m_audioMode = AudioMode.HL;
		m_mutedOutputs = new List<OutputType>();
		m_channels = new List<ISignalChannel>();
		for (int i = 0; i < c_channelCount; i++)
		{
			m_channels.Add(new SignalChannel(this, i));
		}
		m_patientResponse = new PatientResponse(device);
		m_wavePlayer = new WavePlayer();
		m_wavePlayer.PropertyChanged += OnPlayerPropertyChanged;
		m_cdPlayer = new CDPlayer();
		m_cdPlayer.PropertyChanged += OnPlayerPropertyChanged;
		m_rmsReader = new AudiometerRmsReader(this);
		m_unmuteTimer = new Timer(OnUnmuteTimerCallback, null, -1, -1);
		m_onPowerChangedAction = OnPowerChanged;
	}

	~BaseAudiometer()
	{
		Dispose(disposing: false);
	}

	public virtual double PlaybackLatency => ((IHardwareDevice)m_device).LevelLatency;

	public virtual unsafe IStreamingDeviceInfo? StreamingDeviceInfo
	{
		get
		{
			if (m_pixAudioDevices == null)
			{
				return null;
			}
			return new StreamingDeviceInformation((CPixAudioDevice*)((byte*)m_pixAudioDevices + 4));
		}
	}

	internal unsafe bool HasAudioEngine => m_pixAudio != null;

	internal unsafe CPixEqualizer* EqualizerFilter => m_equalizerFilter;

	internal unsafe CPixAudio* PixAudio => m_pixAudio;

	private void SetMode(AudiometerMode mode)
	{
		if (m_mode == mode)
		{
			return;
		}
		m_mode = mode;
		// The mode decides which outputs are offered and how the signals are produced.
		m_availableOutputs = null;
		m_globalUpdateFlags |= SignalUpdateFlags.SignalType | SignalUpdateFlags.OutputChannel | SignalUpdateFlags.Level | SignalUpdateFlags.MinMaxLevels;
		Update();
	}

	public virtual void Activate()
	{
		if (m_isActive)
		{
			return;
		}
		// A device in demo mode, like a simulated one, plays through no audio engine.
		if (!((IHardwareDevice)m_device).IsSimulated && !((IHardwareDevice)m_device).IsDemoMode)
		{
			CreateEngine();
		}
		if (m_hardwarePowerMonitor != null)
		{
			m_hardwarePowerMonitor.PowerChanged += m_onPowerChangedAction;
		}
		m_isActive = true;
		m_internalMute = false;
		StartPulseListener();
		// Every setting is applied once when the channels have been switched on.
		m_globalUpdateFlags = SignalUpdateFlags.All;
		using (new SuspendUpdate(this))
		{
			foreach (ISignalChannel channel in m_channels)
			{
				channel.IsActive = true;
			}
		}
	}

	public virtual void Deactivate()
	{
		if (!m_isActive)
		{
			return;
		}
		ActivateTinnitusControl(activate: false);
		using (new SuspendUpdate(this))
		{
			foreach (ISignalChannel channel in m_channels)
			{
				channel.IsSignalPresented = false;
			}
		}
		foreach (ISignalChannel channel in m_channels)
		{
			channel.IsActive = false;
		}
		m_isActive = false;
		m_unmuteTimer?.Change(-1, -1);
		if (m_hardwarePowerMonitor != null)
		{
			m_hardwarePowerMonitor.PowerChanged -= m_onPowerChangedAction;
		}
		StopPulseListener();
		ReleaseNative();
	}

	public virtual void Update()
	{
		if (!m_isActive || IsUpdateSuspended || m_updating)
		{
			return;
		}
		lock (this)
		{
			m_updating = true;
			try
			{
				// A change made while applying the flags adds flags of its own, which the next
				// pass applies.
				SignalUpdateFlags all;
				while ((all = CollectUpdateFlags()) != SignalUpdateFlags.None)
				{
					ApplyUpdate(all);
				}
			}
			finally
			{
				m_updating = false;
			}
		}
	}

	private SignalUpdateFlags CollectUpdateFlags()
	{
		SignalUpdateFlags all = m_globalUpdateFlags;
		foreach (ISignalChannel channel in m_channels)
		{
			all |= ((SignalChannel)channel).UpdateFlags;
		}
		return all;
	}

	private void ApplyUpdate(SignalUpdateFlags all)
	{
		SignalUpdateFlags global = m_globalUpdateFlags;
		m_globalUpdateFlags = SignalUpdateFlags.None;
		bool reroute = (all & SignalUpdateFlags.OutputChannel) != 0;
		if (reroute)
		{
			// The outputs are muted while the routing is rebuilt, so the switch is not heard.
			MuteHwOutputs(mute: true);
			foreach (OutputType outputType in ((IHardwareDevice)m_device).Outputs)
			{
				m_device.ClearRoutingValues(outputType);
			}
		}
		foreach (ISignalChannel item in m_channels)
		{
			SignalChannel channel = (SignalChannel)item;
			SignalUpdateFlags flags = channel.UpdateFlags | global;
			channel.UpdateFlags = SignalUpdateFlags.None;
			if ((flags & SignalUpdateFlags.MinMaxLevels) != 0)
			{
				UpdateMinMaxLevels(channel);
			}
			if ((flags & (SignalUpdateFlags.SignalType | SignalUpdateFlags.InputType | SignalUpdateFlags.InputChannel)) != 0)
			{
				UpdateSignalProducer(channel);
			}
			if ((flags & SignalUpdateFlags.InputGain) != 0 && channel.SignalType.IsMicrophone())
			{
				m_device.SetInputGain(channel.InputType, channel.InputGain);
			}
		}
		if ((all & c_levelFlags) != 0)
		{
			foreach (ISignalChannel channel in m_channels)
			{
				UpdateOutputLevels(channel);
			}
		}
		if ((global & SignalUpdateFlags.PulseTiming) != 0)
		{
			unsafe
			{
				if (m_pulseFilter != null)
				{
					CPixPulseFilter.LoadParameters(m_pulseFilter, m_pulseOnTime, m_pulseOffTime);
				}
			}
		}
		m_device.Frequency = m_channels[0].Frequency;
		m_device.Apply();
		if (reroute)
		{
			MuteHwOutputs(mute: false);
		}
	}

	private static void UpdateMinMaxLevels(SignalChannel channel)
	{
		channel.MaxLevel = channel.GetMaxLevel(channel.Frequency, SignalType.Undefined, null);
		// Setting the level again clamps it into the new range.
		channel.Level = channel.Level;
	}

	public virtual double CalculateTargetOffset(ISignalChannel signalChannel, Earside earside, ITransducer? transducer, int? frequency, SignalType? signalType, AudioMode? audioMode)
	{
		// The offset turns a channel level into the output level the device is set to: in HL
		// the transducer's reference threshold (RETSPL) of the standard in use is added, in HL
		// and SPL the transducer's correction for the signal. An absolute level is passed as it
		// is.
		if (transducer == null)
		{
			return 0.0;
		}
		SignalType signal = signalType ?? signalChannel.ProxySignalType ?? signalChannel.SignalType;
		int freq = signal.IsFrequencyDependent() ? (frequency ?? signalChannel.Frequency) : 0;
		AudioMode mode = audioMode ?? m_audioMode;
		double offset = 0.0;
		if (mode.IsHL())
		{
			offset += (m_standard == AudStandard.Undefined) ? transducer.GetRETSPL(signal, freq) : transducer.GetRETSPL(m_standard, transducer.Coupler?.Id, signal, freq);
		}
		if (!mode.IsAbsolute())
		{
			offset += transducer.GetSignalCorrection(signal, freq);
		}
		return offset;
	}

	private void SetHardwareRouting(OutputType outputType, SignalChannel signalChannel, double damping)
	{
		// A signal that is not presented, or all signals while suspended, reach the output with
		// the mute damping.
		if (!signalChannel.IsSignalPresented || m_isSignalSuspended)
		{
			damping = (double)IRoutedHardwareDevice.MuteDamping.MuteDamping;
		}
		m_device.SetRoutingValue(outputType, signalChannel.InputType, damping);
	}

	private void MuteHwOutputs(bool mute, bool timedMute)
	{
		lock (this)
		{
			m_unmuteTimer?.Change(-1, -1);
			if (mute)
			{
				if (!m_internalMute)
				{
					m_mutedOutputs.Clear();
					foreach (ISignalChannel channel in m_channels)
					{
						foreach (IOutputChannel outputChannel in channel.OutputChannels)
						{
							if (outputChannel != null)
							{
								m_mutedOutputs.Add(outputChannel.FullOutputType());
							}
						}
					}
					m_internalMute = true;
					m_device.MuteOutputs(m_mutedOutputs, mute: true, timedMute);
				}
			}
			else if (m_internalMute && !m_externalMute)
			{
				// The outputs are unmuted when the new levels have reached the device.
				m_unmuteTimer?.Change(Math.Max(1, (int)((IHardwareDevice)m_device).LevelLatency), -1);
			}
		}
	}

	private void OnPowerChanged(IList<OutputType> outputs)
	{
		// An output that gains or loses power is offered again or no longer.
		m_availableOutputs = null;
		m_globalUpdateFlags |= SignalUpdateFlags.OutputChannel;
		Update();
	}

	public virtual ITinnitusControl? ActivateTinnitusControl([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool activate, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool softReset = false)
	{
		if (activate)
		{
			if (m_tinnitusControl == null)
			{
				m_tinnitusControl = new TinnitusControl(this);
			}
			Mode = AudiometerMode.Tinnitus;
			m_tinnitusControl.Activate(softReset);
		}
		else if (m_tinnitusControl != null)
		{
			m_tinnitusControl.Deactivate(softReset);
			if (!softReset)
			{
				m_tinnitusControl.Dispose();
				m_tinnitusControl = null;
			}
			Mode = AudiometerMode.Normal;
		}
		return m_tinnitusControl;
	}

	public virtual unsafe bool GetEqualizerResponse(Earside earside, ref IList<Point> response)
	{
		if (m_equalizerFilter == null)
		{
			return false;
		}
		IList<Point> points = EvaluateEqualizer(m_equalizerFilter, earside.Index());
		if (points == null)
		{
			return false;
		}
		response = points;
		return true;
	}

	// The frequencies a response is evaluated at: third octaves from 125 Hz to 12.5 kHz.
	internal static IList<int> ResponseFrequencies
	{
		get
		{
			List<int> frequencies = new List<int>();
			for (int i = -9; i <= 11; i++)
			{
				frequencies.Add((int)Math.Round(1000.0 * Math.Pow(2.0, i / 3.0)));
			}
			return frequencies;
		}
	}

	internal static unsafe IList<Point>? EvaluateEqualizer(CPixEqualizer* equalizer, int channel)
	{
		IList<int> frequencies = ResponseFrequencies;
		std.ak input;
		std.aj output;
		Module1.InitInputVector(&input);
		Module1.InitOutputVector(&output);
		try
		{
			foreach (int frequency in frequencies)
			{
				int value = frequency;
				Module1.PushBackDouble(&input, &value);
			}
			if (!Module1.EvaluateEqualizer(equalizer, channel, &input, &output))
			{
				return null;
			}
			return ReadResponse(frequencies, &output);
		}
		finally
		{
			Module1.ReleaseInputVector(&input);
			Module1.ReleaseOutputVector(&output);
		}
	}

	// Pairs each frequency with the level the engine gave for it (a vector is first/last pointers).
	internal static unsafe IList<Point> ReadResponse(IList<int> frequencies, std.aj* levels)
	{
		double* first = (double*)((int*)levels)[0];
		double* last = (double*)((int*)levels)[1];
		List<Point> points = new List<Point>();
		for (int i = 0; i < frequencies.Count && first + i < last; i++)
		{
			points.Add(new Point(frequencies[i], first[i]));
		}
		return points;
	}

	internal unsafe void UpdateProducer()
	{
		// A player's new producer is fed to the channels that play it.
		foreach (ISignalChannel channel in m_channels)
		{
			SignalType signalType = channel.SignalType;
			if (signalType == SignalType.Wave || signalType == SignalType.Cd || signalType == SignalType.Tinnitus)
			{
				((SignalChannel)channel).UpdateFlags |= SignalUpdateFlags.SignalType;
			}
		}
	}

	// The producer a channel plays: the players, the tinnitus mix (all of tinnitus mode) and the
	// microphone input come from their owners; a custom noise is read from its file; other signals are generated.
	private unsafe void UpdateSignalProducer(SignalChannel channel)
	{
		SignalType signalType = channel.ProxySignalType ?? channel.SignalType;
		if (!HasAudioEngine)
		{
			// Nothing is played, but the wave player still opens the file its channel plays.
			if (signalType == SignalType.Wave && m_mode != AudiometerMode.Tinnitus)
			{
				_ = m_wavePlayer?.Producer;
			}
			return;
		}
		CPixAudioProducer* producer;
		bool own = false;
		switch (m_mode == AudiometerMode.Tinnitus ? SignalType.Tinnitus : signalType)
		{
		case SignalType.Wave:
			producer = m_wavePlayer.Producer;
			break;
		case SignalType.Cd:
			producer = m_cdPlayer.Producer;
			break;
		case SignalType.Tinnitus:
			producer = (m_tinnitusControl as TinnitusControl)?.GetProducer();
			break;
		default:
			if (signalType.IsMicrophone())
			{
				producer = (CPixAudioProducer*)m_filteredInputProducer;
				break;
			}
			string? file = m_customSignalManager?.GetFile(signalType);
			if (file != null)
			{
				fixed (char* fileName = file)
				{
					producer = (CPixAudioProducer*)Module1.CreateMediaFileProducer((CPixMediaFileProducer*)Module1.@new((uint)sizeof(CPixMediaFileProducer)), fileName, true);
				}
			}
			else
			{
				CPixAudioFormat format;
				Module1.GetAudioFormat(m_pixAudio, &format);
				producer = (CPixAudioProducer*)Module1.CreateSoundProducer((CPixSoundProducer*)Module1.@new((uint)sizeof(CPixSoundProducer)), (int)signalType, &format, channel.Frequency);
				CPixSoundProducer.SetWarble((CPixSoundProducer*)producer, m_warbleFrequency, m_warbleDeviation);
			}
			own = true;
			break;
		}
		CPixAudioProducer* old = channel.m_ownProducer ? channel.Producer : null;
		channel.Producer = producer;
		channel.m_ownProducer = own;
		if (old != null)
		{
			Module1.DeleteProducer(old, true);
		}
		UpdateOutputMux(m_outputMux);
	}

	private unsafe void CreateEngine()
	{
		m_pixAudio = Module1.CreateAudioDriver(m_audioApi);
		m_pixAudioDevices = Module1.CreateAudioDevices((CPixAudioDevices*)Module1.@new((uint)sizeof(CPixAudioDevices)));
		m_deviceFound = Module1.SelectDevices(m_pixAudioDevices, m_audioApi, null, null, m_mode != AudiometerMode.Router);
		ValidateDevices();
		fixed (char* name = "Output")
		{
			m_outputMux = Module1.OpenMuxFile((CPixAudioMux*)Module1.@new((uint)sizeof(CPixAudioMux)), name);
		}
		fixed (char* name = "Input")
		{
			m_inputMux = Module1.OpenMuxFile((CPixAudioMux*)Module1.@new((uint)sizeof(CPixAudioMux)), name);
		}
		m_pulseFilter = Module1.CreatePulseFilter((CPixPulseFilter*)Module1.@new((uint)sizeof(CPixPulseFilter)), c_channelCount, true, 0);
		m_inputMuteFilter = Module1.CreateGainFilter((CPixGainFilter*)Module1.@new((uint)sizeof(CPixGainFilter)), false);
		m_rmsFilter = Module1.CreateRmsFilter((CPixRMSFilter*)Module1.@new((uint)sizeof(CPixRMSFilter)), false);
		m_equalizerFilter = Module1.OpenEqualizer((CPixEqualizer*)Module1.@new((uint)sizeof(CPixEqualizer)), null, false);
		m_filteredInputProducer = Module1.CreateFilteredProducer((CPixFilteredProducer*)Module1.@new((uint)sizeof(CPixFilteredProducer)), false);
		m_filteredOutputProducer = Module1.CreateFilteredProducer((CPixFilteredProducer*)Module1.@new((uint)sizeof(CPixFilteredProducer)), null, (CPixAudioProducer*)m_outputMux, (CPixAudioFilter*)m_pulseFilter, true);
		foreach (ISignalChannel channel in m_channels)
		{
			((SignalChannel)channel).CreateAudio();
		}
		UpdateInputProducerFilters();
		UpdateOutputProducerFilters(m_filteredOutputProducer);
		CPixPulseFilter.LoadParameters(m_pulseFilter, m_pulseOnTime, m_pulseOffTime);
	}

	private unsafe void StartPulseListener()
	{
		if (m_pulseFilter != null)
		{
			m_pulseListenerThread = new Thread(PulseListenerThreadProc)
			{
				IsBackground = true,
				Name = "Audiometer pulse listener"
			};
			m_pulseListenerThread.Start(this);
		}
	}

	private unsafe void StopPulseListener()
	{
		// The listener waits on the pulse event; waking it while inactive ends it.
		if (m_pulseListenerThread != null)
		{
			Module1.SetEvent(CPixPulseFilter.GetPulseEvent(m_pulseFilter));
			m_pulseListenerThread.Join();
			m_pulseListenerThread = null;
		}
	}

	private unsafe void ReleaseNative()
	{
		foreach (ISignalChannel channel in m_channels)
		{
			((SignalChannel)channel).ReleaseAudio();
		}
		// The filtered producers own the filters implanted in them.
		if (m_filteredOutputProducer != null)
		{
			Module1.DeleteProducer((CPixAudioProducer*)m_filteredOutputProducer, true);
			m_filteredOutputProducer = null;
			m_pulseFilter = null;
		}
		if (m_filteredInputProducer != null)
		{
			Module1.DeleteProducer((CPixAudioProducer*)m_filteredInputProducer, true);
			m_filteredInputProducer = null;
		}
		if (m_inputMux != null)
		{
			Module1.CloseMuxFile(m_inputMux);
			Module1.DeleteProducer((CPixAudioProducer*)m_inputMux, true);
			m_inputMux = null;
		}
		if (m_outputMux != null)
		{
			Module1.CloseMuxFile(m_outputMux);
			Module1.DeleteProducer((CPixAudioProducer*)m_outputMux, true);
			m_outputMux = null;
		}
		if (m_outputMixer != null)
		{
			Module1.DisconnectMixer(m_outputMixer);
			Module1.DestroyMixer(m_outputMixer);
			m_outputMixer = null;
		}
		if (m_pixAudioDevices != null)
		{
			Module1.DeleteAudioDevices(m_pixAudioDevices);
			m_pixAudioDevices = null;
		}
		m_pulseFilter = null;
		m_inputMuteFilter = null;
		m_equalizerFilter = null;
		m_rmsFilter = null;
		m_pixAudio = null;
	}
}
