using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Win32;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.Common;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;
using Cores.Core.Aud;

namespace StudioAudiometerApi
{
	/// <summary>
	/// Manage all of an audiometer's functionality by the following classes:
	/// AudiometerService - main interface to the device.
	/// AudiometerChannel - one per device channel (one for each ear). Provided within AudiometerService.Channels
	/// Transducer - all transducers used by the service provided in AllTransducers
	/// AudiometerTalkForward - provides talk forward functionality, provided by AudiometerService.TalkForward
	/// AudiometerMonitor - provides monitor functionality, provided by AudiometerService.Monitor
	/// AudiometerMediaPlayer - provides additional media player functionality, provided as AudiometerService.MediaPlayer
	/// </summary>
	internal class AudiometerService : PropertyChangeHelper, IAudiometerService, INotifyPropertyChanged, IDisposable
	{
		private Common.Interfaces.Core.Aud.IAudCore m_audCore;

		protected bool m_isActive;
		private readonly CustomSignalManager m_customSignals = new CustomSignalManager();

		/// <summary>
		/// Remember configuration from the device, this is a convenient place to store it since the device is opened now
		/// and this device has just been plugged
		/// </summary>
		protected readonly IConfiguration m_configuration;
		/// <summary>
		/// Allow testing the package in DEMO mode. If yes, the mode is converted to exclusive mode before activate.
		/// Exclusive mode is also simulating a DEMO package
		/// </summary>
		protected StreamingMode? m_streamingMode;

		/// <summary>
		/// Actual Audiometer main interface. All low level management is performed by this object
		/// </summary>
		readonly IHardware m_hardware;
		protected IAudiometer m_audiometer;
		private ITransducerManager m_transducerManager;

		private List<IAudiometerTransducer> m_transducers;
		private AudiometerChannel[] m_channels;
		private AudiometerTalkForward m_talkForward;
		internal readonly Dictionary<OutputType, IAudiometerTransducer> m_outputMap = new Dictionary<OutputType, IAudiometerTransducer>();
		private AudiometerMonitor m_monitor;
		private MonitorSettings m_monitorSettings;
		private IList<int> m_frequencies;
		private List<OutputType> m_outputs;
		private List<SignalType> m_signals;
		private IAudiometerMediaPlayer m_mediaPlayer;

		private LoggerService m_errorLogger;
		private bool m_isDebugging;
		private bool m_inError;

		/// <summary>
		/// Constructor to create the main interface object
		/// </summary>
		/// <param name="hardware"></param>
		/// <param name="configuration"></param>
		public AudiometerService(IHardware hardware, IConfiguration configuration)
		{
			m_hardware = hardware;
			m_configuration = configuration;
		}

		/// <summary>
		/// Get a reference to the audiometer configuration
		/// </summary>
		public IConfiguration Configuration { get { return m_configuration; } }

		private IAudCore AudCore
		{
			// Registers the core on first use. Activate also registers it when it is still null.
			get { return m_audCore ?? (m_audCore = Cores.Core.Aud.AudCore.Register()); }
		}

		#region Properties

		public StandardType Standard
		{
			get { return AudCore.Standard.ToApi(); }
			// SetProperty gets the current value and a setter action that writes the converted
			// standard to the core.
			set { SetProperty(value, Standard, () => AudCore.Standard = value.ToStudio()); }
		}

		public bool IsActive
		{
			get { return m_isActive; }
			set
			{
				// A no-op when the state does not change, so no change notification is raised.
				if (value == m_isActive)
					return;

				if (value)
					Activate();
				else
					Deactivate();

				// Raised after Deactivate as well. If Activate could not open the device, this
				// still fires while IsActive stays false.
				OnPropertyChanged(nameof(IsActive));
			}
		}

		#endregion

		#region Activate / Deactivate

		/// <summary>
		/// Activate or deactivate the audiometer.
		/// Activate must be called before any other method of this class.
		/// Deactivate should be called before disposing.
		/// </summary>
		protected virtual void Activate()
		{
			if (m_isActive)
				return;

			// Debug logging is on when DebugApi is a non-zero int under the machine key. The user
			// key is read only when the machine key did not enable it. A value that is missing or
			// not an int leaves debugging off.
			using (var keyApp = Registry.LocalMachine.OpenSubKey(@"Software\SelviTix", false))
				m_isDebugging = keyApp?.GetValue("DebugApi", 0) is int dbgValue && dbgValue != 0;

			if (!m_isDebugging)
				using (var keyApp = Registry.CurrentUser.OpenSubKey(@"Software\SelviTix", false))
					m_isDebugging = keyApp?.GetValue("DebugApi", 0) is int dbgValue && dbgValue != 0;

			// The logger is created before the try block, so the catch can always log. Deactivate
			// disposes it and sets it to null.
			m_errorLogger = new LoggerService("AudiometerService", false, true, System.IO.Path.Combine(Configuration.ErrorLogPath, "AudiometerService.log"));
			bool deviceOpened = false;
			try
			{
				if (m_isDebugging)
					LogDebug("Debugging enabled. Timeouts are extended.");

				if (m_audCore is null)
					m_audCore = Cores.Core.Aud.AudCore.Register();

				LogDebug("Hardware: " + m_hardware.Name);

				// Removing the handler before adding it keeps the handler from being attached
				// twice across repeated activations.
				m_hardware.Device.DeviceError -= OnDeviceError;
				m_hardware.Device.DeviceError += OnDeviceError;
				// If the device cannot be opened, Activate returns with m_isActive still false.
				// Channels, outputs and signals then stay null.
				if (m_hardware is null || !m_hardware.Device.Open(false))
				{
					m_errorLogger?.Log("Cannot open hardware device " + m_hardware.Name);
					return;
				}
				deviceOpened = true;
				m_audiometer = m_hardware.Device.GetInterface<IAudiometer>();

				m_audiometer.Mode = m_streamingMode switch
				{
					StreamingMode.Exclusive => AudiometerMode.ExternalStreaming,
					StreamingMode.Shared => AudiometerMode.SharedStreaming,
					_ => AudiometerMode.Normal,
				};

				m_transducerManager = SeldavexServiceProvider.Resolve<IAudCore>().TransducerManager;
				m_transducerManager.Hardware = m_hardware; // will init itself from device configured transducers
				// Only calibrated transducers are negotiated and exposed. AllTransducers therefore
				// never holds an uncalibrated one in this code.
				var transducers = m_transducerManager.Transducers.Where(n => n.Calibration.IsCalibrated()).ToList();
				m_audiometer.NegotiateTransducers(transducers);
				m_transducers = transducers.Select(n => new Transducer(n)).Cast<IAudiometerTransducer>().ToList();
				LogDebug("Transducers: " + string.Join(",", m_transducers));

				LogDebug("Activate mode: " + (m_streamingMode?.ToString() ?? "normal"));
				m_audiometer.Activate();
				// The channel array is sized after Activate, from the device's channel count.
				// ChannelNumber reads that same count later.
				m_channels = new AudiometerChannel[m_audiometer.Channels.Count];

				LogDebug($"Channels: {m_channels.Length}");

				m_signals = Enum.GetValues(typeof(SignalType)).Cast<SignalType>().Where(s => s != SignalType.Unknown).ToList();
				// Exclusive mode drops warble, microphone and both custom signals from the list it
				// offers.
				if (m_streamingMode == StreamingMode.Exclusive)
				{
					var remSignals = new List<SignalType>{
						SignalType.Warble,
						SignalType.Microphone,
						SignalType.Custom1,
						SignalType.Custom2};
					m_signals.RemoveAll(s => remSignals.Contains(s));
				}
				LogDebug("Signals: " + string.Join(",", m_signals));

				m_audiometer.CustomSignalManager = m_customSignals;

				m_outputs = m_hardware.Device.Outputs.Select(o => o.ToApi()).Where(o => o != OutputType.Undefined).ToList();
				LogDebug("Outputs: " + string.Join(",", m_outputs));
				// Outputs that map to Undefined are skipped. Add throws on a duplicate key, so
				// m_outputMap is cleared before it is filled.
				m_outputMap.Clear();
				foreach (var map in m_transducerManager.OutputMap.OutputMap)
				{
					var output = map.Key.ToApi();
					if (output != OutputType.Undefined)
						m_outputMap.Add(output, new Transducer(map.Value));
				}
				LogDebug("OutputMap: " + string.Join(",", m_outputMap));

				// Device updates are held back until the using block ends, so channel setup,
				// monitor flags and auto-play are applied together.
				using (new SuspendUpdate(m_audiometer))
				{
					m_monitorSettings = Configuration.SettingsManager.GetSetting<AudSettings>().GeneralAudSettings.MonitorSettings;
					m_monitorSettings.SetHardware(m_hardware);

					var monitor = m_audiometer?.Monitor;
					if (monitor != null)
					{
						// The monitor signal is enabled only when the device does not report the
						// HearDeviceCtrl capability.
						monitor.IsSignalEnabled = (monitor.Capabilities & MonitorCaps.HearDeviceCtrl) == 0;
						monitor.IsTalkBackEnabled = true;
					}

					for (int i = 0; i < ChannelNumber; i++)
						m_channels[i] = new AudiometerChannel(this, i, m_audiometer, m_streamingMode == StreamingMode.Exclusive)
						{
							Earside = i == 0 ? Earside.Left : Earside.Right,
							Output = m_outputs[0],
							Signal = SignalType.Tone,
							Frequency = 1000
						};
					UpdateOutputs();
					// Set before Exclusive auto-play and patient-response hookup, while updates
					// are still suspended.
					m_isActive = true;

					// In exclusive mode, we start the tone as soon as possible (as in a diagnostic)
					if (m_streamingMode == StreamingMode.Exclusive)
						for (int i = 0; i < ChannelNumber; i++)
							Channels[i].IsPlaying = true;

					m_audiometer.PatientResponse.PropertyChanged += OnPatientResponsePropertyChanged;
					m_audiometer.PatientResponse.IsEnabled = true;

					LogDebug("Activated");
				}
			}
			catch (Exception ex)
			{
				m_errorLogger.Log(ex.ToString());
				if (!m_isActive)
				{
					if (m_hardware != null)
						m_hardware.Device.DeviceError -= OnDeviceError;
					if (deviceOpened)
						m_hardware.Device.Close();
					m_errorLogger.Dispose();
					m_errorLogger = null;
				}
				throw;
			}
		}

		protected virtual void Deactivate()
		{
			if (!m_isActive)
				return;
			// Cleared first so the patient-response handler ignores events fired while shutting
			// down.
			m_isActive = false;

			m_audiometer.Hardware.Device.DeviceError -= OnDeviceError;

			foreach (var channel in Channels)
				channel.IsPlaying = false;

			m_audiometer.PatientResponse.IsEnabled = false;
			m_audiometer.PatientResponse.PropertyChanged -= OnPatientResponsePropertyChanged;

			m_audiometer.Deactivate();
			// The mode is reset after Deactivate, so the next Activate can set it from
			// m_streamingMode again.
			m_audiometer.Mode = AudiometerMode.Normal;

			m_outputMap.Clear();
			m_channels = null;
			m_transducers = null;
			m_outputs = null;
			m_signals = null;
			m_frequencies = null;
			m_talkForward = null;
			m_monitor = null;

			// The device is closed after all channel and object references are dropped. The logger
			// is disposed last so it can record the final debug line.
			m_hardware?.Device.Close();

			LogDebug("Dactivated");

			m_errorLogger.Dispose();
			m_errorLogger = null;
		}

		#endregion

		#region Misc

		public bool IsHandswitchDown => m_audiometer.PatientResponse.IsPushed;

		/// <summary>
		/// Watch for changes to the PropertyChanged event of IPropertyChanged interface
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void OnPatientResponsePropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(IPatientResponse.IsPushed))
			{
				// Handswitch changes are forwarded only while active, because Deactivate unhooks
				// the handler after disabling the switch.
				if (!m_isActive)
					return;
				OnPropertyChanged(nameof(IsHandswitchDown));
			}
		}

		#endregion

		#region Device information

		/// <summary>
		/// Get the attached hardware name
		/// </summary>
		public string HardwareName => m_hardware?.Name;

		/// <summary>
		/// Get the attached hardware serial number
		/// </summary>
		public string HardwareSerial => m_hardware?.Device?.GetInterface<IProductInfo>()?.Serial;

		/// <summary>
		/// Get a multiline text describing the attached device and main modules
		/// (CPU, sensor, transducers...)
		/// </summary>
		/// <returns></returns>
		public string GetHardwareText(bool shortFormat = false)
		{
			return m_hardware?.Device?.GetText(!shortFormat);
		}

		#endregion

		#region Configuration

		/// <summary>
		/// Change the way level is dispayed to user
		/// </summary>
		public LevelScaleType LevelScale
		{
			get { return m_audiometer.AudioMode.ToApi(); }
			set { SetProperty(value, LevelScale, () => m_audiometer.AudioMode = value.ToStudio()); }
		}

		public IList<SignalType> Signals { get { return m_signals; } }

		internal ITransducer FindTransducer(OutputType outputType)
		{
			// The indexer throws KeyNotFoundException when the output has no mapped transducer.
			return m_transducerManager.Transducers.FirstOrDefault(n => n.Id == m_outputMap[outputType].Id);
		}

		/// <summary>
		/// Get a list of all transducers usable by the service
		/// May be calibrated or not.
		/// </summary>
		public IList<IAudiometerTransducer> AllTransducers { get { return m_transducers; } }

		public IList<OutputType> Outputs { get { return m_outputs; } }
		public IList<int> Frequencies { get { return m_frequencies; } }

		#region Transducer management

		/// <summary>
		/// Provide a list of all transducers usable on a given output
		/// </summary>
		/// <param name="outputType"></param>
		/// <returns></returns>
		public IList<IAudiometerTransducer> GetTransducers(OutputType outputType)
		{
			var outType = outputType.ToStudio();
			return m_transducers.Where(t => outType.CanAssignTransducer(t.Type.ToStudio(), t.Flags.ToStudio())).ToList();
		}

		/// <summary>
		/// Set a transducer for a given output
		/// </summary>
		/// <param name="outputType"></param>
		/// <param name="transducer"></param>
		/// <returns></returns>
		public virtual bool SetTransducer(OutputType outputType, IAudiometerTransducer transducer)
		{
			LogDebug($"SetTransducer: {outputType}->{transducer}");
			if (transducer is null)
				return false;
			if (outputType.ToStudio() == Common.Interfaces.Enums.OutputType.Undefined)
				return false;
			// The transducer is accepted only when its Id matches one the manager knows. Only
			// channels using this output as Output or Output2 are refreshed.
			if (!m_transducerManager.Transducers.Any(t => t.Id == transducer.Id))
				return false;

			m_outputMap[outputType] = transducer;
			using (new SuspendUpdate(m_audiometer))
				foreach (AudiometerChannel channel in m_channels)
					if (channel.Output == outputType || channel.Output2 == outputType)
						channel.Update();
			return true;
		}

		/// <summary>
		/// Get the transducer assigned to the given output
		/// </summary>
		/// <param name="outputType"></param>
		/// <returns></returns>
		public IAudiometerTransducer GetTransducer(OutputType outputType)
		{
			return m_outputMap.TryGetValue(outputType, out IAudiometerTransducer transducer) ? transducer : null;
		}
		#endregion

		private void UpdateOutputs()
		{
			// Frequencies are set to the full constant list and then negotiated with the device.
			// Listeners are told after that.
			m_frequencies = AudConstants.AllFrequencies;
			m_audiometer.NegotiateFrequencies(m_frequencies);
			OnPropertyChanged(nameof(Frequencies));
		}

		#region Test

		/// <summary>
		/// Get the number of supported channels
		/// </summary>
		public int ChannelNumber => m_audiometer.Channels.Count;

		/// <summary>
		/// Get channels
		/// </summary>
		public IAudiometerChannel[] Channels => m_channels;

		/// <summary>
		/// Change device colors to match the given earside
		/// </summary>
		/// <param name="earside"></param>
		/// <returns></returns>
		public bool SetLed(Earside earside)
		{
			// Left and Right use their own colours, and Both uses the dual-ear colours.
			LedColors led = earside switch
			{
				Earside.Left => LedColors.Left,
				Earside.Right => LedColors.Right,
				Earside.Both => LedColors.DualEars,
				_ when earside < Earside.Left => LedColors.Off,
				_ => LedColors.DualEars,
			};
			m_hardware.Device.SetLed(led);
			return true;
		}
		#endregion

		/// <summary>
		/// Get a talkback object for client use
		/// </summary>
		public IAudiometerTalkForward TalkForward => m_talkForward ?? (m_talkForward = new AudiometerTalkForward(m_audiometer, m_monitorSettings));

		/// <summary>
		/// Get a monitor object for client use
		/// </summary>
		public IAudiometerMonitor Monitor => m_monitor ?? (m_monitor = new AudiometerMonitor(m_audiometer, m_monitorSettings));

		public void SetCustomSignal(SignalType signalType, string filePath, double levelOffset = 0)
		{
			m_customSignals.SetSignal(signalType, filePath, levelOffset);
		}

		/// <summary>
		/// Return a generic media player interface, you don't have to dispose it
		/// This player allows playing with Extra player of the audiometer in case you need it
		/// You can have only one media player IMedPlayer running at time (the last one).
		/// You should run the player as soon as possible after the audiometer module to
		/// permit this kind of scenario.
		/// Access to this player is prohibited when audiometer is running in exclusive mode.
		/// </summary>
		/// <returns></returns>
		public IAudiometerMediaPlayer MediaPlayer => m_mediaPlayer ?? 
			(m_mediaPlayer = m_streamingMode == StreamingMode.Exclusive ? null : new AudiometerMediaPlayer(this, m_audiometer));

		private void OnDeviceError(uint code, string message)
		{
			// Guards against re-entry when a DeviceError subscriber causes another device error on
			// the same thread. Any error raised while the flag is set is dropped.
			if (m_inError)
				return;
			m_inError = true;
			m_errorLogger?.Log($"Device error {code} {message}");
			DeviceError?.Invoke(code, message);
			m_inError = false;
		}

		public void SuspendUpdates()
		{
			m_audiometer?.SuspendUpdate();
		}

		public void ResumeUpdates()
		{
			m_audiometer?.ResumeUpdate(true);
		}

		#endregion

		#region IDisposable

		/// <summary>
		/// On device error
		/// </summary>
		public event Action<uint, string> DeviceError;

		public void Dispose()
		{
			if (m_isActive)
				Deactivate();
		}

		#endregion

		internal void LogDebug(string text)
		{
			if (m_isDebugging)
				m_errorLogger?.Log("[DEBUG] " + text);
		}
	}

	/// <summary>
	/// Apply the IAudiometerTalkForward interface to the base Studio object TalkForward
	/// </summary>
	internal class AudiometerTalkForward : TalkForward, IAudiometerTalkForward
	{
		bool IAudiometerTalkForward.HaveInputVuMeter => HaveInputVuMeter;

		bool IAudiometerTalkForward.HaveInputGain => HaveInputGain;

		public AudiometerTalkForward(IAudiometer audiometer, MonitorSettings monitorSettings)
			: base(audiometer, monitorSettings)
		{
		}
	}

	internal class CustomSignalManager : ICustomSignalManager
	{
		/// <summary>
		/// Exactly two slots, one per custom signal. GetFile and GetCalibrationOffset search by
		/// Signal, so they give null and 0 for any other signal type.
		/// </summary>
		private readonly CustomSignal[] m_signals = new[] { new CustomSignal { Signal = Common.Interfaces.Enums.SignalType.Custom1 }, new CustomSignal { Signal = Common.Interfaces.Enums.SignalType.Custom2 } };

		public void SetSignal(SignalType signalType, string filePath, double offset = 0)
		{
			// Custom1 and Custom2 map to index 12 minus the enum value, so only values 12 and 11
			// give index 0 or 1. Any other signal type throws before the array is touched.
			int index = 12 - (int)signalType;
			if (index < 0 || index > 1)
				throw new Exception("Invalid custom signal assignment, can be Custom1 or Custom2");

			// File name and offset are stored before the existence check, so a later throw still
			// leaves the new name and offset on this slot.
			m_signals[index].File = System.IO.Path.GetFileName(filePath);
			m_signals[index].Path = filePath;
			m_signals[index].CalibrationOffset = offset;

			// When the given path is missing, the bare file name is looked up next to the
			// executing assembly, then next to the entry assembly. Path is only replaced when one
			// of those files exists.
			if (!System.IO.File.Exists(filePath))
			{
				filePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), m_signals[index].File);
				if (!System.IO.File.Exists(filePath))
					filePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), m_signals[index].File);
				if (System.IO.File.Exists(filePath))
					m_signals[index].Path = filePath;
				else
					throw new Exception("Cannot find custom signal file " + filePath);
			}
		}

		public string GetFile(Common.Interfaces.Enums.SignalType signal)
		{
			return m_signals.FirstOrDefault(s => s.Signal == signal)?.Path;
		}

		public double GetCalibrationOffset(Common.Interfaces.Enums.SignalType signal)
		{
			return m_signals.FirstOrDefault(s => s.Signal == signal)?.CalibrationOffset ?? 0;
		}

		public IEnumerable<ICustomSignal> CustomSignals => m_signals;
	}

	public static class SignalTypeExtensions
	{
		// these signals depend on frequency
		public static bool IsFrequencyDependent(this SignalType type)
		{
			return type.IsIn(SignalType.Tone, SignalType.Warble, SignalType.PedN,
				SignalType.NarrowBand, SignalType.NarrowBandMasking);
		}
		// this device signals are generally input interfaces
		public static bool IsInput(this SignalType type)
		{
			return type.IsIn(SignalType.Microphone, SignalType.MediaFile);
		}
		private static bool IsIn(this SignalType signal, params SignalType[] signals)
		{
			return signals.Contains(signal);
		}
	}

	public static class EarsideExtensions
	{
		/// <summary>
		/// Check if an earside includes the given earside
		/// </summary>
		/// <param name="earside"></param>
		/// <param name="includesEarside"></param>
		/// <returns></returns>
		public static bool Includes(this Earside earside, Earside includesEarside) => earside == Earside.Both || earside == includesEarside;
		
		/// <summary>
		/// Check if an earside includes the given earside or is undefined
		/// </summary>
		/// <param name="earside"></param>
		/// <param name="includesEarside"></param>
		/// <returns></returns>
		public static bool IncludesOrUndefined(this Earside earside, Earside includesEarside) => earside.Includes(includesEarside) || earside == Earside.Undefined || includesEarside == Earside.Undefined;
		
		/// <summary>
		/// Get the intersection of two sets of earsides, this is <u>not</u> a logical AND.
		/// For example if one side includes Left and Right, this function returns the given Earside.
		/// </summary>
		/// <param name="earside"></param>
		/// <param name="addEarside"></param>
		/// <returns></returns>
		public static Earside Intersect(this Earside earside, Earside addEarside) => (Earside)(((int)earside + 1) | ((int)addEarside + 1)) - 1;
		
		/// <summary>
		/// Check if two sets of earsides have any matching member
		/// </summary>
		/// <param name="earside1"></param>
		/// <param name="earside2"></param>
		/// <returns></returns>
		public static bool IsIntersected(this Earside earside1, Earside earside2) => ((int)earside1 + 1 & (int)earside2 + 1) - 1 >= 0;

		/// <summary>
		/// Check if an earside is single sided (left or right)
		/// </summary>
		/// <param name="earSide"></param>
		/// <returns></returns>
		public static bool IsSingle(this Earside earSide) => earSide == Earside.Left || earSide == Earside.Right;
		
		/// <summary>
		/// Check if an earside is single sided (left or right) or undefined
		/// </summary>
		/// <param name="earSide"></param>
		/// <returns></returns>
		public static bool IsSingleOrDefault(this Earside earSide) => earSide.IsSingle() || earSide == Earside.Undefined;
		
		/// <summary>
		/// Check if an earside is dual (plural)
		/// </summary>
		/// <param name="earSide"></param>
		/// <returns></returns>
		public static bool IsDual(this Earside earSide) => earSide == Earside.Both;
		
		/// <summary>
		/// Check if an earside is dual (plural) or undefined
		/// </summary>
		/// <param name="earSide"></param>
		/// <returns></returns>
		public static bool IsDualOrDefault(this Earside earSide) => earSide.IsDual() || earSide == Earside.Undefined;
		
		/// <summary>
		/// Return left or right earside member if the given earside is single
		/// </summary>
		/// <param name="earSide"></param>
		/// <param name="defaultEarside"></param>
		/// <returns></returns>
		public static Earside SingleOrDefault(this Earside earSide, Earside defaultEarside = Earside.Left) => earSide.IsSingle() ? earSide : defaultEarside;

		/// <summary>
		/// Get the opposite to the given earside, Left->Right, Right->Left
		/// </summary>
		/// <param name="earSide"></param>
		/// <returns></returns>
		public static Earside Opposite(this Earside earSide) => earSide switch
		{
			Earside.Left => Earside.Right,
			Earside.Right => Earside.Left,
			Earside.Both => Earside.Both,
			_=> Earside.Undefined
		};
	}

	public static class OutputTypeExtensions
	{
		public static bool HaveOutput(this OutputType outputType) => outputType != OutputType.Undefined;

		public static OutputType BaseType(this OutputType outputType, bool strict = false) => outputType switch
		{
			OutputType.AC1 or OutputType.AC2 => OutputType.AC1,
			OutputType.BC or OutputType.FF => strict ? OutputType.FF : outputType,
			_ => outputType
		};
	}

}
