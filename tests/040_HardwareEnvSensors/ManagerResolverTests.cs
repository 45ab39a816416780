using System;
using System.Reflection;
using Common.Interfaces.Configuration;
using Common.Interfaces.Hardware;
using Xunit;

namespace Tests.HardwareEnvSensors
{
    /// <summary>
    /// EnvSensorManagerResolver and SplMeterManagerResolver (046) load the assembly by name from the
    /// program folder, take the type by name and build it on the configuration. The managers hold
    /// WPF elements and message boxes, which Mono lacks, so here the look-up is followed up to the
    /// constructor the resolvers call.
    /// </summary>
    public class ManagerResolverTests
    {
        [Theory]
        [InlineData("EnvSensorManager", "Hardware.EnvSensors.EnvSensorManager", typeof(IEnvSensorManager))]
        [InlineData("SplMeterManager", "Hardware.SplMeters.SplMeterManager", typeof(ISplMeterManager))]
        public void TheResolversFindTheManagerByNameInTheProgramFolder(string assemblyName, string typeName, Type contract)
        {
            var type = Assembly.Load(assemblyName).GetType(typeName);

            Assert.Contains(contract, type.GetInterfaces());
            Assert.NotNull(type.GetConstructor(new[] { typeof(IConfiguration) }));
        }
    }
}
