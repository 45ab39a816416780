/*
 * Tests for the hardware manager, run either on the descriptors shipped in the configuration's
 * protected data folder or on a temporary descriptor folder built by the helpers below.
 * Constructing a manager registers it with the service provider, which is why Dispose unregisters
 * it and deletes the temporary folder. The tests check which devices are offered for a module, how
 * the simulated and demo devices are chosen, and how a missing assembly or an unreadable list is
 * handled.
 */
using System;
using System.IO;
using System.Linq;
using Common.Config.Suite;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Seldavex.MvvmTools.Services;
using Tests.CommonConfig;
using Xunit;

namespace Tests.HardwareHardwareManager
{
    public class HardwareManagerTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name gives each test instance a root of its own, so parallel runs
        /// do not share files.
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "HardwareManager_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            SeldavexServiceProvider.UnRegister<IHardwareManager>();
            if (Directory.Exists(m_root))
                Directory.Delete(m_root, true);
        }

        // A descriptor folder of its own, with Hardware.dat and the given *.hw lists.
        private string DescriptorDir(params (string file, string json)[] lists)
        {
            // The folder sits under the per-test root, and Dispose deletes it together with that
            // root.
            var dir = Path.Combine(m_root, "Protected");
            Directory.CreateDirectory(dir);
            // An empty JSON object is written as Hardware.dat, so that this file is present next
            // to the given lists.
            File.WriteAllText(Path.Combine(dir, "Hardware.dat"), "{}");
            foreach (var (file, json) in lists)
                File.WriteAllText(Path.Combine(dir, file), json);
            return dir;
        }

        /// <summary>
        /// Builds one descriptor object as JSON, and every descriptor names the simulated device
        /// class. For example, Descriptor("Sim", "HardwareSimulatedHardware", "Aud") gives
        /// {"Id":"Sim","Name":"Sim","DllName":"HardwareSimulatedHardware","ClassName":"Hardware.SimulatedHardware.Simulated","SupportedModules":["Aud"]}.
        /// </summary>
        private static string Descriptor(string id, string dllName, params string[] modules) =>
            $"{{\"Id\":\"{id}\",\"Name\":\"{id}\",\"DllName\":\"{dllName}\",\"ClassName\":\"Hardware.SimulatedHardware.Simulated\",\"SupportedModules\":[{string.Join(",", modules.Select(m => "\"" + m + "\""))}]}}";

        // The program's way: the configuration's ProtectedDataPath (the program folder) holds the
        // shipped Hardware.dat, Simulated.hw and Demo.hw, and the settings come from its settings
        // manager. Only the demo device is given where a simulated one is not allowed.
        [Fact]
        public void ShippedDescriptorsGiveTheSimulatedAndTheDemoDeviceForAudiometry()
        {
            var manager = new Hardware.HardwareManager.HardwareManager(new TestConfiguration(m_root), ModuleId.Aud);

            var hardware = manager.AvailableDevices.Single(h => h.Device.IsSimulated);
            Assert.Equal("Simulated", hardware.Id);
            Assert.Same(manager, SeldavexServiceProvider.Resolve<IHardwareManager>());
            // No hardware is active until a device is opened. Opening the simulated device on the
            // next lines makes it the active one.
            Assert.Null(manager.GetActiveHardware());

            Assert.True(hardware.Device.Open());
            Assert.Same(hardware, manager.GetActiveHardware());
            // The simulated device reports a maximum level of 125 for a 1000 Hz tone on the Left
            // output.
            Assert.Equal(125, ((IRoutedHardwareDevice)hardware.Device).GetMaxLevel(OutputType.Left, SignalType.Tone, 1000));
            Assert.Equal("Demo", manager.GetHardware(ModuleId.Aud, allowSimulated: false).Id);
        }

        // The user made the plugged-in simulated device the audiometry default: a caller that
        // allows no simulated device gets the demo device, with or without auto-assign.
        [Fact]
        public void ASimulatedDefaultDeviceIsNotGivenWhereASimulatedOneIsNotAllowed()
        {
            var configuration = new TestConfiguration(m_root);
            var manager = new Hardware.HardwareManager.HardwareManager(configuration, ModuleId.Aud);
            var settings = configuration.SettingsManager.GetSetting<HardwareSettings>();
            // The default is stored in the settings the manager reads, so the choices below see it
            // without rebuilding the manager.
            settings.SetDefaultHardware(ModuleId.Aud, manager.AvailableDevices.Single(h => h.Device.IsSimulated));

            foreach (var autoAssign in new[] { true, false })
            {
                settings.AutoAssignHardware = autoAssign;
                Assert.Equal("Demo", manager.GetHardware(ModuleId.Aud, allowSimulated: false).Id);
            }
            // Once simulated devices are allowed again, the stored default is returned.
            Assert.Equal("Simulated", manager.GetHardware(ModuleId.Aud).Id);
        }

        [Fact]
        public void ADescriptorNamingAMissingAssemblyIsLoggedAndSkipped()
        {
            // The configuration is made here only for its ErrorLogPath. The manager itself is
            // given the descriptor folder path.
            var configuration = new TestConfiguration(m_root);
            var dir = DescriptorDir(("Devices.hw", "[" + Descriptor("Gone", "NoSuchDriver", "Aud") + "," + Descriptor("Sim", "HardwareSimulatedHardware", "Aud") + "]"));

            var manager = new Hardware.HardwareManager.HardwareManager(dir, ModuleId.Aud);

            // Devices keeps every descriptor that was read, including the one whose assembly
            // failed to load. AvailableDevices holds only the device that did load.
            Assert.Equal(new[] { "Gone", "Sim" }, manager.Devices.Select(d => d.Id));
            Assert.Equal("Sim", manager.AvailableDevices.Single().Id);
            // The failure is written to a log named after the descriptor Id, and that log contains
            // the missing DllName.
            Assert.Contains("NoSuchDriver", File.ReadAllText(Path.Combine(configuration.ErrorLogPath, "HardwareManager_Gone.log")));
        }

        [Fact]
        public void OnlyDevicesServingTheModulesAreOfferedAndAnUnreadableListIsSkipped()
        {
            new TestConfiguration(m_root);
            // Bad.hw holds truncated JSON, so that list is skipped, and the only descriptor left
            // serves Rem alone.
            var dir = DescriptorDir(("Rem.hw", "[" + Descriptor("RemOnly", "HardwareSimulatedHardware", "Rem") + "]"), ("Bad.hw", "[{"));

            var manager = new Hardware.HardwareManager.HardwareManager(dir, ModuleId.Aud);
            Assert.Empty(manager.AvailableDevices);
            Assert.Null(manager.GetHardware(ModuleId.Aud));

            // Recomputing for Lsm and Rem makes the Rem-only device available. GetHardware for Lsm
            // then returns it even though Lsm is not among its SupportedModules.
            manager.UpdateAvailableDevices(ModuleId.Lsm, ModuleId.Rem);
            Assert.Equal("RemOnly", manager.GetHardware(ModuleId.Lsm).Id);
        }
    }
}
