using System;
using System.IO;
using Common.Interfaces.Configuration;
using Common.Interfaces.Hardware;
using Seldavex.MvvmTools.Services;
using Tests.CommonConfig;
using Xunit;

namespace Tests.HardwareEnvSensors
{
    /// <summary>
    /// The resolvers of Common.Interfaces load EnvSensorManager and SplMeterManager by name from the program
    /// folder and build them on the registered configuration.
    /// </summary>
    public class ManagerResolverTests : IDisposable
    {
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "Managers_" + Guid.NewGuid().ToString("N"));

        public ManagerResolverTests()
        {
            SeldavexServiceProvider.Register<IConfiguration>(new TestConfiguration(m_root));
        }

        public void Dispose()
        {
            SeldavexServiceProvider.UnRegister<IEnvSensorManager>();
            SeldavexServiceProvider.UnRegister<ISplMeterManager>();
            SeldavexServiceProvider.UnRegister<IConfiguration>();
            if (Directory.Exists(m_root))
                Directory.Delete(m_root, true);
        }

        // No *.ens.dll lies beside the program: only the "(none)" entry is offered, and it is chosen.
        [Fact]
        public void EnvSensorManagerIsFoundByNameAndFallsBackToTheNoneSensor()
        {
            var manager = EnvSensorManagerResolver.Resolve();

            Assert.Equal("Hardware.EnvSensors.EnvSensorManager", manager.GetType().FullName);
            Assert.Same(manager, EnvSensorManagerResolver.Resolve());
            Assert.Equal("(none)", Assert.Single(manager.EnvSensors).Name);
            Assert.Same(manager.EnvSensors[0], manager.EnvSensor);
        }

        [Fact]
        public void SplMeterManagerIsFoundByNameWithNoMeterSelected()
        {
            var manager = SplMeterManagerResolver.Resolve();

            Assert.Equal("Hardware.SplMeters.SplMeterManager", manager.GetType().FullName);
            Assert.Same(manager, SplMeterManagerResolver.Resolve());
            Assert.Empty(manager.SplMeters);
            Assert.Null(manager.SplMeter);
        }
    }
}
