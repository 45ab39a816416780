using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Services;
using Tests.CommonSuiteTools;
using Xunit;

namespace Tests.HardwareSimulatedHardware
{
    /// <summary>
    /// One entry of the shipped Simulated.hw, read and turned into its device the way the hardware
    /// manager does it (assembly by DllName, type by ClassName, constructor taking the IHardware).
    /// </summary>
    internal class DescribedHardware : IHardware
    {
        private IHardwareDevice m_device;

        public static List<DescribedHardware> LoadShipped()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Simulated.hw");
            return JsonConvert.DeserializeObject<List<DescribedHardware>>(File.ReadAllText(path));
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public Guid? DeviceClass { get; set; }
        public string HardwareId { get; set; }
        public string[] HardwareIds { get; set; }
        public string AudioDevice { get; set; }
        public string[] AudioDevices { get; set; }
        public string DllName { get; set; }
        public string ClassName { get; set; }
        public IList<ModuleId> SupportedModules { get; } = new List<ModuleId>();
        public IDictionary<string, string> Options { get; set; }

        public IHardwareDevice Device =>
            m_device ??= (IHardwareDevice)Activator.CreateInstance(Assembly.Load(DllName).GetType(ClassName, true), this);

        public void Dispose() { }
    }

    public class SimulatedHardwareTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "SimulatedHw_" + Guid.NewGuid().ToString("N"));

        public SimulatedHardwareTests()
        {
            Directory.CreateDirectory(m_dir);
            SeldavexServiceProvider.Register<IConfiguration>(new FakeConfiguration(m_dir));
        }

        public void Dispose()
        {
            SeldavexServiceProvider.UnRegister<IConfiguration>();
            Directory.Delete(m_dir, true);
        }

        private static IHardwareDevice OpenShippedDevice()
        {
            var device = DescribedHardware.LoadShipped().Single().Device;
            Assert.True(device.Open(false));
            return device;
        }

        // The transducers of the simulated storage; the interface does not carry this method (its
        // caller, the transducer manager, is not in the tree), so it is reached by name.
        private static List<ITransducerCalibration> SimulatedTransducers(IHardwareDevice device)
        {
            var storage = device.GetInterface<IAudiometerCalibrationStorage>();
            return (List<ITransducerCalibration>)storage.GetType().GetMethod("GetLegacyCalibrationDatasFromEprom").Invoke(storage, new object[] { null });
        }

        [Fact]
        public void ShippedDescriptorOpensTheSimulatedDeviceForAudRemAndHit()
        {
            var hardware = DescribedHardware.LoadShipped().Single();
            Assert.Equal(new[] { ModuleId.Aud, ModuleId.Rem, ModuleId.Hit }, hardware.SupportedModules);
            Assert.Equal(ModuleId.Rem, ModuleId.Lsm.HardwareNeeded());
            Assert.Contains(ModuleId.Lsm.HardwareNeeded(), hardware.SupportedModules);

            var device = hardware.Device;
            Assert.Equal("Hardware.SimulatedHardware.Simulated", device.GetType().FullName);
            Assert.True(device.IsConnected);
            Assert.True(device.IsSimulated);
            Assert.Same(hardware, device.Hardware);
            Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Hardware.dat")));
        }

        [Fact]
        public void OneOutputControlServesOutputAndPlayback()
        {
            var device = OpenShippedDevice();
            var output = device.GetInterface<IOutputControl>();

            Assert.NotNull(output);
            Assert.Same(output, device.GetInterface<IPlaybackControl>());
        }

        [Fact]
        public void CloseDropsTheMeterAndCachedCalibrationsAndOpenIsIdempotent()
        {
            var device = OpenShippedDevice();
            var meter = ((IRoutedHardwareDevice)device).VuMeterValues;
            var storage = device.GetInterface<IAudiometerCalibrationStorage>();
            var hitCalibration = device.GetInterface<IHitCalibration>();

            Assert.True(device.Open(false));
            Assert.Same(meter, ((IRoutedHardwareDevice)device).VuMeterValues);
            Assert.Same(storage, device.GetInterface<IAudiometerCalibrationStorage>());

            device.Close();
            Assert.False(device.IsOpen);
            Assert.Null(((IRoutedHardwareDevice)device).VuMeterValues);
            Assert.NotSame(storage, device.GetInterface<IAudiometerCalibrationStorage>());
            Assert.Same(hitCalibration, device.GetInterface<IHitCalibration>());
        }

        [Fact]
        public void SimulatedTransducersCalibrateTonesOverTheirOwnRangeOnly()
        {
            var calibrations = SimulatedTransducers(OpenShippedDevice());
            var bc71 = calibrations.Single(c => c.TransducerId == "BC71");

            Assert.Equal(new[] { "DD45", "IP30", "BC71", "FF", "FFAmp" }, calibrations.Select(c => c.TransducerId));
            Assert.Equal(new[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 }, bc71.GetCalibratedFrequencies(Earside.Left, SignalType.Warble));
            Assert.Equal(12500, calibrations[0].GetCalibratedFrequencies(Earside.Right, SignalType.Tone).Last());
            Assert.Equal(new[] { 0 }, bc71.GetCalibratedFrequencies(Earside.Left, SignalType.WhiteNoise));
            Assert.Equal(0.0, bc71.GetLevel(Earside.Right, SignalType.Tone, 1000));
        }

        [Fact]
        public void TransducerCalibrationExportImportRoundTrip()
        {
            var calibrations = SimulatedTransducers(OpenShippedDevice());
            var source = calibrations[0];
            var target = calibrations[1];
            var path = Path.Combine(m_dir, "dd45.json");
            source.Standard = AudStandard.ANSI;
            source.Impedance = 10;

            source.Export(path);
            Assert.True(target.Import(path));
            Assert.Equal("DD45", target.TransducerId);
            Assert.Equal(AudStandard.ANSI, target.Standard);
            Assert.Equal(10, target.Impedance);
            Assert.False(target.Import(Path.Combine(m_dir, "missing.json")));
        }

        [Fact]
        public void RemCalibrationIsValidWithoutDataAndItsValuesSurviveAReopen()
        {
            var device = OpenShippedDevice();
            var rem = device.GetInterface<IRemHitCalibration>();
            Assert.IsAssignableFrom<IRemCalibration>(rem);
            Assert.True(rem.IsValid(Earside.Left));
            Assert.Null(rem.Save(Earside.Both));

            Assert.True(rem.SetCalValue(Earside.Right, RemHitCalibrationType.Probe, -3.5));
            var data = rem.ToBinary();
            device.Close();
            device.Open(false);
            var reopened = device.GetInterface<IRemHitCalibration>();

            Assert.NotSame(rem, reopened);
            Assert.Equal(0, reopened.GetCalValue(Earside.Right, RemHitCalibrationType.Probe));
            Assert.True(reopened.FromBinary(data));
            Assert.Equal(-3.5, reopened.GetCalValue(Earside.Right, RemHitCalibrationType.Probe));
        }
    }
}
