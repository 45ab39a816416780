using System;
using System.Collections.Generic;
using System.IO;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using AudiometryCore = global::Cores.Core.Aud.AudCore;
using Api = global::StudioAudiometerApi;
using Tests.CommonSuiteTools;
using Xunit;

namespace Tests.StudioAudiometerApi
{
    public class AudiometerServiceTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "AudiometerApi_" + Guid.NewGuid().ToString("N"));

        public AudiometerServiceTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void StandardIsSetAndReadThroughTheAudiometryCore()
        {
            var core = AudiometryCore.Register();
            var before = core.Standard;
            try
            {
                using (var service = new Api.AudiometerService(null, new FakeConfiguration(m_dir)))
                {
                    service.Standard = Api.StandardType.IEC;
                    Assert.Equal(AudStandard.IEC, core.Standard);

                    core.Standard = AudStandard.ANSI;
                    Assert.Equal(Api.StandardType.ANSI, service.Standard);
                }
            }
            finally
            {
                core.Standard = before;
            }
        }

        [Fact]
        public void DeviceThatCannotBeOpenedLeavesTheServiceInactive()
        {
            var hardware = new ClosedHardware();
            using (var service = new Api.AudiometerService(hardware, new FakeConfiguration(m_dir)))
            {
                service.IsActive = true;

                Assert.False(service.IsActive);
                Assert.Equal(1, hardware.OpenCalls);
                Assert.Null(service.Channels);
                using (var log = new StreamReader(new FileStream(Path.Combine(m_dir, "Logs", "AudiometerService.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    Assert.Contains("Cannot open hardware device Closed audiometer", log.ReadToEnd());
            }
        }

        // An audiometer whose device refuses to open.
        private class ClosedHardware : IHardware, IHardwareDevice
        {
            public int OpenCalls;

            public bool Open(bool quickOpen = false) { OpenCalls++; return false; }
            public string Name => "Closed audiometer";
            public IHardwareDevice Device => this;
            public event Action<uint, string> DeviceError;

            public string Id => "Closed";
            public Guid? DeviceClass => null;
            public string HardwareId => null;
            public string[] HardwareIds => null;
            public string AudioDevice => null;
            public string[] AudioDevices => null;
            public string DllName => null;
            public string ClassName => null;
            public IList<ModuleId> SupportedModules { get; } = new List<ModuleId> { ModuleId.Aud };
            public IDictionary<string, string> Options => null;
            public HardwareCaps Capabilities => HardwareCaps.Undefined;
            public IHardware Hardware => this;
            public bool IsConnected => false;
            public void Close() { }
            public bool IsOpen => false;
            public string Serial => null;
            public object DeviceData => null;
            public string LongSerial => null;
            public void SetLed(LedColors ledColor) { }
            public bool IsSimulated => false;
            public IList<OutputType> Outputs => null;
            public Dictionary<InputType, double> VuMeterValues => null;
            public void InvokeDeviceError(uint code = 0, string message = null) => DeviceError?.Invoke(code, message);
            public double LevelLatency => 0;
            public string GetText(bool longFormat = true) => null;
            public T GetInterface<T>() => default;
            public void Dispose() { }
        }
    }
}
