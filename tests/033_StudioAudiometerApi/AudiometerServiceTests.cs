using System;
using System.IO;
using Common.Interfaces.Enums;
using AudiometryCore = global::Cores.Core.Aud.AudCore;
using Api = global::StudioAudiometerApi;
using Tests.CommonSuiteTools;
using Tests.Shims;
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
            // An audiometer whose device refuses to open.
            var hardware = new FakeHardware { Name = "Closed audiometer", IsConnected = false, IsOpen = false, IsSimulated = false, SupportedModules = { ModuleId.Aud } };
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
    }
}
