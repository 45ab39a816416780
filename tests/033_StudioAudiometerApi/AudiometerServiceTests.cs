using System;
using System.IO;
using System.Linq;
using Common.Interfaces.Configuration;
using Common.Interfaces.Hardware;
using Common.SuiteTools;
using Seldavex.MvvmTools.Services;
using Api = global::StudioAudiometerApi;
using Xunit;

namespace Tests.StudioAudiometerApi
{
    /// <summary>
    /// An outside program's use of the audiometer API, which makes its own configuration (in the
    /// machine's data folder) and reads the device descriptors beside the program: the shipped
    /// demo device (stubs/DemoHardware) is the device present, the simulated one is not offered.
    /// </summary>
    public class AudiometerServiceTests : IDisposable
    {
        private readonly string m_data = new ConfigurationNS.Configuration().CompanyDataPath;
        private readonly bool m_hadData;

        public AudiometerServiceTests()
        {
            m_hadData = Directory.Exists(m_data);
        }

        public void Dispose()
        {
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
                Assert.Equal("Demo", api.HardwareName);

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
