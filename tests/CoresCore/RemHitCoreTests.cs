using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.Core.Rem;
using Xunit;

namespace Tests.CoresCore
{
    public class RemHitCoreTests
    {
        [Fact]
        public void CoreRegulatesThenAveragesAStableResultAndStops()
        {
            var fft = new FakeFft();
            var core = new RemCore(2) { Hardware = new FakeHardware(fft), Level = 70 };
            core.Activate();
            core.Start(true, Earside.Left);

            // Reference reads the signal level less 5 dB, the probe 10 dB above the reference.
            for (int i = 0; i < 40 && core.IsRunning; i++)
            {
                var reference = core.TestSignal.Level - 5 + (i % 2 == 0 ? 0.2 : -0.2);
                fft.Left.Raise(Earside.Left, new[] { new ProbePoint(1000, reference, reference + 10) });
            }

            Assert.False(core.IsRunning);
            Assert.True(core.IsResultReady);
            var result = core.GetResult(Earside.Left);
            Assert.Equal(10.0, result.Points[0].Gain, 1);
            Assert.InRange(result.ReferenceLevel, 69, 71);
            Assert.Equal(70, result.TargetLevel);
        }

        private class FakeMeasurement : IMeasurement
        {
            public event NewMeasurementDataDelegate NewDataAvailable;
            public void Raise(Earside earside, ProbePoint[] points) => NewDataAvailable?.Invoke(earside, points);
        }

        private class FakeFft : IFftControl
        {
            public FakeMeasurement Left = new FakeMeasurement();
            public FakeMeasurement Right = new FakeMeasurement();
            public event PropertyChangedEventHandler PropertyChanged;
            public int CoreNumber => 2;
            public IMeasurement[] Measurement => new IMeasurement[] { Left, Right };
            public IRmsStreamMeasurement[] RmsStreamMeasurement => new IRmsStreamMeasurement[0];
            public ISampleStreamControl SampleStreamControl => null;
            public MicrophoneSystem MicrophoneSystem => MicrophoneSystem.RemProbe;
            public bool Activate() => true;
            public void Deactivate() { }
            public void Start(Earside earside = Earside.Both) => IsRunning = true;
            public void Stop() => IsRunning = false;
            public bool IsRunning { get; private set; }
            public GainControlMode ProbeGainControlMode { get; set; }
            public GainControlMode ReferenceGainControlMode { get; set; }
            public void SetProbeGain(int channel, double gain) { }
            public double GetProbeGain(int channel) => 0;
            public void AddFilter(FilterType filter, int frequency, double gain, double bandwidthOrQ = 1, bool isQ = false) { }
            public IHardware Hardware => null;
            public double Latency => 0;
            public int MinFrequency { get; set; }
            public int MaxFrequency { get; set; }
            public int OctaveDivider { get; set; }
            public bool FillEmptyBins { get; set; }
            public int TransformsPerSecond { get; set; }
            public int Channel { get; set; }
            public Dispatcher Dispatcher { get; set; }
            public void Dispose() { }
        }

        private class FakeHardware : IHardware, IHardwareDevice
        {
            private readonly IFftControl m_fft;
            public FakeHardware(IFftControl fft) => m_fft = fft;
            public string Id => "fake";
            public string Name => "fake";
            public Guid? DeviceClass => null;
            public string HardwareId => "fake";
            public string[] HardwareIds => new string[0];
            public string AudioDevice => null;
            public string[] AudioDevices => new string[0];
            public string DllName => null;
            public string ClassName => null;
            public IList<ModuleId> SupportedModules => new List<ModuleId>();
            public IHardwareDevice Device => this;
            public IDictionary<string, string> Options => new Dictionary<string, string>();
            public HardwareCaps Capabilities => HardwareCaps.Undefined;
            public IHardware Hardware => this;
            public bool IsConnected => true;
            public bool Open(bool quickOpen = false) => true;
            public void Close() { }
            public bool IsOpen => true;
            public string Serial => null;
            public object DeviceData => null;
            public string LongSerial => null;
            public void SetLed(LedColors ledColor) { }
            public bool IsSimulated => true;
            public IList<OutputType> Outputs => new List<OutputType>();
            public Dictionary<InputType, double> VuMeterValues => null;
            public event Action<uint, string> DeviceError;
            public void InvokeDeviceError(uint code = 0, string message = null) { }
            public double LevelLatency => 0;
            public string GetText(bool longFormat = true) => Name;
            public T GetInterface<T>() => m_fft is T fft ? fft : default;
            public void Dispose() { }
        }
    }
}
