using System;
using System.IO;
using System.Linq;
using Common.Interfaces.Configuration;
using Common.Interfaces.Hardware;
using Common.SuiteTools;
using Hardware.SimulatedHardware;
using Seldavex.MvvmTools.Services;
using Api = global::StudioAudiometerApi;
using Xunit;

namespace Tests.StudioAudiometerApi
{
    /// <summary>
    /// A device plugged in for the test: the simulated device's audiometer, but not simulated, so
    /// the API offers it. The hardware manager makes it from the descriptor the test writes.
    /// </summary>
    public class AttachedAudiometer : Simulated
    {
        public AttachedAudiometer(IHardware hardware) : base(hardware) { }

        public override bool IsSimulated => false;
    }

    /// <summary>
    /// An outside program's use of the audiometer API, which makes its own configuration (in the
    /// machine's data folder) and reads the device descriptors beside the program.
    /// </summary>
    public class AudiometerServiceTests : IDisposable
    {
        private readonly string m_descriptor = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AttachedAudiometer.hw");
        private readonly string m_data = new ConfigurationNS.Configuration().CompanyDataPath;
        private readonly bool m_hadData;

        public AudiometerServiceTests()
        {
            m_hadData = Directory.Exists(m_data);
            File.WriteAllText(m_descriptor, "[ { \"Id\": \"Attached\", \"Name\": \"Attached audiometer\", \"DllName\": \"Tests\", " +
                "\"ClassName\": \"Tests.StudioAudiometerApi.AttachedAudiometer\", \"SupportedModules\": [ \"Aud\" ] } ]");
        }

        public void Dispose()
        {
            File.Delete(m_descriptor);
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
                Assert.Equal("Attached audiometer", api.HardwareName);

                var service = api.CreateAudiometerService();
                service.IsActive = true;

                Assert.True(service.IsActive);
                Assert.DoesNotContain(Api.SignalType.Undefined, service.Signals);
                Assert.Contains(Api.SignalType.Tone, service.Signals);
                var channel = service.Channels.First();
                Assert.Equal(Api.SignalType.Tone, channel.Signal);
                channel.Level = 40;
                channel.IsPlaying = true;
                Assert.True(channel.IsPlaying);
                channel.IsPlaying = false;
                service.IsActive = false;
            }
        }
    }
}
