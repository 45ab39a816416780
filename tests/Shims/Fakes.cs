/*
 * Fakes shared by several test classes. TempFolderTests gives each test class instance a uniquely
 * named folder under the temp path, deleted on Dispose. FakeHardware is a unit that is also its
 * own device. FakeFft holds one measurement per ear whose data the test raises. FakeAudiometer
 * extends FakeHardware, counts suspensions, updates and response reads, and answers from values
 * the test sets. Tests set these public fields and properties before the code under test runs and
 * read the counters afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Tests.Shims
{
    // Fakes that the tests of several parts share. Internal, like the shared FakeConfiguration:
    // xunit's discovery does not reflect on them.

    /// <summary>A test class working in a temporary folder of its own, removed after each test.</summary>
    public abstract class TempFolderTests : IDisposable
    {
        /// <summary>
        /// The folder is only named here, not created. The code under test or the test creates it.
        /// </summary>
        protected readonly string m_root;

        /// <summary>
        /// The "N" format writes the GUID as 32 hex digits without hyphens, so parallel or repeated
        /// runs never share a folder.
        /// </summary>
        protected TempFolderTests(string prefix) => m_root = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Deletes the whole tree, and does nothing if the folder was never created.
            if (Directory.Exists(m_root))
                Directory.Delete(m_root, true);
        }
    }

    /// <summary>
    /// A connected hardware unit that is its own open device. It hands out the interfaces it is
    /// given (an FFT control, an output control), or itself where it implements the one asked for.
    /// A unit that is not open refuses to open.
    /// </summary>
    internal class FakeHardware : IHardware, IHardwareDevice
    {
        /// <summary>
        /// GetInterface searches these objects by type.
        /// </summary>
        private readonly object[] m_interfaces;
        /// <summary>
        /// Counts each Open call, whether the open succeeds or not.
        /// </summary>
        public int OpenCalls;

        public FakeHardware(params object[] interfaces)
        {
            m_interfaces = interfaces;
            // Device is settable, so a test can replace the unit's own device with another.
            Device = this;
        }

        public string Id { get; set; } = "fake";
        public string Name { get; set; } = "fake";
        public Guid? DeviceClass => null;
        public string HardwareId => Id;
        public string[] HardwareIds => new string[0];
        public string AudioDevice => null;
        public string[] AudioDevices => new string[0];
        public string DllName => null;
        public string ClassName => null;
        public IList<ModuleId> SupportedModules { get; } = new List<ModuleId>();
        public IHardwareDevice Device { get; set; }
        public IDictionary<string, string> Options => new Dictionary<string, string>();
        public HardwareCaps Capabilities => HardwareCaps.Undefined;
        public IHardware Hardware => this;
        public bool IsConnected { get; set; } = true;
        /// <summary>
        /// Open returns IsOpen, so setting IsOpen to false makes every open fail while still being
        /// counted.
        /// </summary>
        public bool Open(bool quickOpen = false) { OpenCalls++; return IsOpen; }
        public void Close() { }
        public bool IsOpen { get; set; } = true;
        public string Serial => null;
        public object DeviceData => null;
        public string LongSerial => null;
        public void SetLed(LedColors ledColor) { }
        public bool IsSimulated { get; set; } = true;
        public bool IsDemoMode => false;
        public IList<OutputType> Outputs => new List<OutputType>();
        public Dictionary<InputType, double> VuMeterValues => null;
        public event Action<uint, string> DeviceError;
        /// <summary>
        /// Raises DeviceError with code 0 and a null message unless given others. It does nothing
        /// if no handler is attached.
        /// </summary>
        public void InvokeDeviceError(uint code = 0, string message = null) => DeviceError?.Invoke(code, message);
        public double LevelLatency => 0;
        public string GetText(bool longFormat = true) => Name;
        /// <summary>
        /// The unit itself is checked first. For example, GetInterface&lt;IAudiometer&gt; on a
        /// FakeAudiometer returns the fake itself even if an IAudiometer object was passed in.
        /// Otherwise it returns the first given object of type T, or default (null for a reference
        /// type).
        /// </summary>
        public T GetInterface<T>() => this is T self ? self : m_interfaces.OfType<T>().FirstOrDefault();
        public void Dispose() { }
    }

    /// <summary>A measurement of an FFT control, whose data the test raises.</summary>
    internal class FakeMeasurement : IMeasurement
    {
        public event NewMeasurementDataDelegate NewDataAvailable;
        /// <summary>
        /// Nothing happens if no handler is subscribed.
        /// </summary>
        public void Raise(Earside earside, ProbePoint[] points) => NewDataAvailable?.Invoke(earside, points);
    }

    /// <summary>The FFT control of a REM probe (unless set otherwise): a measurement for each ear.</summary>
    internal class FakeFft : IFftControl
    {
        /// <summary>
        /// Left is element 0 and Right element 1 of Measurement. Measurement is settable, so a test
        /// can swap the array.
        /// </summary>
        public readonly FakeMeasurement Left = new FakeMeasurement();
        public readonly FakeMeasurement Right = new FakeMeasurement();

        public FakeFft() => Measurement = new IMeasurement[] { Left, Right };

        /// <summary>
        /// The accessors discard every handler, so PropertyChanged is never raised.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
        public int CoreNumber { get; set; } = 2;
        public IMeasurement[] Measurement { get; set; }
        public IRmsStreamMeasurement[] RmsStreamMeasurement { get; set; } = new IRmsStreamMeasurement[0];
        public ISampleStreamControl SampleStreamControl => null;
        public MicrophoneSystem MicrophoneSystem { get; set; } = MicrophoneSystem.RemProbe;
        public bool Activate() => true;
        public void Deactivate() { }
        /// <summary>
        /// Start ignores the ear and only sets IsRunning. Stop clears it.
        /// </summary>
        public void Start(Earside earside = Earside.Both) => IsRunning = true;
        public void Stop() => IsRunning = false;
        public bool IsRunning { get; private set; }
        public GainControlMode ProbeGainControlMode { get; set; }
        public GainControlMode ReferenceGainControlMode { get; set; }
        public void SetProbeGain(int channel, double gain) { }
        public double GetProbeGain(int channel) => 0;
        public void AddFilter(FilterType filter, int frequency, double gain, double bandwidthOrQ = 1, bool isQ = false) { }
        public IHardware Hardware => null;
        public double Latency { get; set; }
        public int MinFrequency { get; set; }
        public int MaxFrequency { get; set; }
        public int OctaveDivider { get; set; }
        public bool FillEmptyBins { get; set; }
        public int TransformsPerSecond { get; set; }
        public int Channel { get; set; }
        public Dispatcher Dispatcher { get; set; }
        public void Dispose() { }
    }

    /// <summary>
    /// An audiometer that is its own hardware: counts updates and (nested) suspensions, and answers
    /// the limits, target offset and equalizer response it is given.
    /// </summary>
    internal class FakeAudiometer : FakeHardware, IAudiometer
    {
        /// <summary>
        /// Depth is the current nesting of suspensions. Suspends, Updates and ResponseReads are
        /// running totals of their calls.
        /// </summary>
        public int Depth, Suspends, Updates, ResponseReads;
        public double TargetOffset;
        public readonly Dictionary<OutputType, double> AbsMaxLevels = new Dictionary<OutputType, double>();
        /// <summary>
        /// Holds one point by default, 2.5 at 1000.
        /// </summary>
        public readonly IList<Point> Response = new List<Point> { new Point(1000, 2.5) };

        public void SuspendUpdate() { Depth++; Suspends++; }
        /// <summary>
        /// Two suspends and one resume leave Depth at 1, still suspended. A resume at 0 stays at 0.
        /// doUpdate is ignored, so resuming never adds to Updates.
        /// </summary>
        public void ResumeUpdate(bool doUpdate = true) { if (Depth > 0) Depth--; }
        public bool IsUpdateSuspended => Depth > 0;
        public void Update() => Updates++;
        /// <summary>
        /// The caller's list is replaced by this shared Response list, so changes the caller makes
        /// show up here. The read always succeeds.
        /// </summary>
        public bool GetEqualizerResponse(Earside earside, ref IList<Point> response) { ResponseReads++; response = Response; return true; }
        /// <summary>
        /// Only the output type is used. An output not added to AbsMaxLevels throws
        /// KeyNotFoundException.
        /// </summary>
        public double GetAbsMaxLevel(OutputType outputType, SignalType signalType, int frequency) => AbsMaxLevels[outputType];
        /// <summary>
        /// Returns TargetOffset whatever the arguments.
        /// </summary>
        public double CalculateTargetOffset(ISignalChannel signalChannel, Earside earsdie, ITransducer transducer, int? frequency = null, SignalType? signalType = null, AudioMode? audioMode = null) => TargetOffset;
        public AudioMode AudioMode { get; set; } = AudioMode.HL;
        public SpeechEqType SpeechEqType { get; set; } = SpeechEqType.Linear;

        public AudiometerMode Mode { get; set; }
        public bool NegotiateTransducers(IList<ITransducer> transducers) => false;
        public bool NegotiateFrequencies(IList<int> frequencies) => false;
        public bool NegotiateSignals(IList<SignalType> signalTypes) => false;
        public IList<ISignalChannel> Channels { get; set; }
        public AudStandard Standard { get; set; }
        public IHardwareMonitor Monitor => null;
        public IHardwareTalkForward TalkForward => null;
        public IVuMeter VuMeter => null;
        public int MicrophoneNumber => 0;
        public int MicrophoneIndex { get; set; }
        public IMediaPlayer WavePlayer => null;
        public IMediaPlayer CdPlayer => null;
        public IPatientResponse PatientResponse { get; set; }
        public ICustomSignalManager CustomSignalManager { get; set; }
        public void Activate() { }
        public void Deactivate() { }
        public bool IsActive => true;
        public void MuteOutputs(bool mute) { }
        public bool IsSignalSuspended { get; set; }
        public int PulseOnTime { get; set; }
        public int PulseOffTime { get; set; }
        public int WarbleModulationFrequency { get; set; }
        public int WarbleDeviationPercent { get; set; }
        public double PlaybackLatency => 0;
        public IStreamingDeviceInfo StreamingDeviceInfo => null;
        public ILoopbackControl LoopbackControl => null;
        public ITinnitusControl ActivateTinnitusControl(bool activate, bool softReset = false) => null;
    }
}
