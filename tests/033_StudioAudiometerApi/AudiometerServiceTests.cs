using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Hardware;
using Common.SuiteTools;
using Cores.AudCore;
using Hardware.SimulatedHardware;
using Seldavex.MvvmTools.Services;
using Tests.Shims;
using Api = global::StudioAudiometerApi;
using Xunit;

namespace Tests.StudioAudiometerApi
{
    /// <summary>
    /// An audiometer plugged in for the test (the host): the simulated device's outputs and
    /// calibrations, but no simulated device, and an audiometer whose channels are the core's
    /// signal channels (the device's own audio engine is native and not here).
    /// </summary>
    internal class PluggedAudiometer : Simulated
    {
        private readonly FakeAudiometer m_audiometer = new FakeAudiometer { IsSimulated = false, PatientResponse = new Switch() };

        public PluggedAudiometer(IHardware hardware) : base(hardware)
        {
            m_audiometer.Channels = new ISignalChannel[] { new BaseSignalChannel(m_audiometer, 0), new BaseSignalChannel(m_audiometer, 1) };
        }

        public override bool IsSimulated => false;

        public override T GetInterface<T>() => typeof(T) == typeof(IAudiometer) ? (T)(object)m_audiometer : base.GetInterface<T>();

        private sealed class Switch : IPatientResponse
        {
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
            public bool IsPushed => false;
            public bool IsEnabled { get; set; }
        }
    }

    /// <summary>
    /// An outside program's use of the audiometer API, which makes its own configuration (in the
    /// machine's data folder) and reads the device descriptors beside the program, where the test
    /// plugs its audiometer in (the shipped demo device set aside meanwhile: its audiometer needs
    /// the native engine).
    /// </summary>
    public class AudiometerServiceTests : IDisposable
    {
        private readonly string m_descriptor = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugged.hw");
        private readonly string m_demo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Demo.hw");
        private readonly string m_data = new ConfigurationNS.Configuration().CompanyDataPath;
        private readonly bool m_hadData;

        public AudiometerServiceTests()
        {
            m_hadData = Directory.Exists(m_data);
            File.Move(m_demo, m_demo + ".aside");
            File.WriteAllText(m_descriptor, "[ { \"Id\": \"Plugged\", \"Name\": \"Plugged audiometer\", \"DllName\": \"Tests\", " +
                "\"ClassName\": \"Tests.StudioAudiometerApi.PluggedAudiometer\", \"SupportedModules\": [ \"Aud\" ] } ]");
        }

        public void Dispose()
        {
            File.Delete(m_descriptor);
            File.Move(m_demo + ".aside", m_demo);
            SeldavexServiceProvider.UnRegister<IConfiguration>();
            SeldavexServiceProvider.UnRegister<IHardwareManager>();
            SuiteProps.Configuration = null;
            if (!m_hadData && Directory.Exists(m_data))
                Directory.Delete(m_data, true);
        }

        [Fact]
        public void AnOutsideProgramActivatesTheAudiometerAndPlaysAToneOnAChannel()
        {
            using (var api = new Api.AudiometerApi())
            {
                Assert.True(api.IsHardwareAvailable);
                Assert.Equal("Plugged audiometer", api.HardwareName);

                var service = api.CreateAudiometerService();
                service.IsActive = true;

                Assert.True(service.IsActive);
                Assert.DoesNotContain(Api.SignalType.Undefined, service.Signals);
                Assert.Contains(Api.SignalType.Tone, service.Signals);
                var channel = service.Channels.First();
                Assert.Equal((Api.SignalType.Tone, 1000), (channel.Signal, channel.Frequency));
                channel.Level = 40;
                channel.IsPlaying = true;
                Assert.True(channel.IsPlaying);
                channel.IsPlaying = false;
                service.IsActive = false;
            }
        }
    }
}
