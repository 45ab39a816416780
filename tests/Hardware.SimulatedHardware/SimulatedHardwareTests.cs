/*
 * Tests for the simulated device, reached through the hardware manager and the shipped descriptors
 * of a temporary configuration. The constructor registers the configuration and builds the
 * manager, which registers itself. Dispose undoes both registrations and clears the static
 * SuiteProps.Configuration, so no state leaks into later tests. The tests cover which modules are
 * served, the interfaces the device exposes, how open and close affect cached objects, and the
 * transducer and REM calibrations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.SuiteTools;
using Cores.Core.Aud;
using Seldavex.MvvmTools.Services;
using Tests.CommonConfig;
using Xunit;
using HardwareManager = Hardware.HardwareManager.HardwareManager;

namespace Tests.HardwareSimulatedHardware
{
    /// <summary>
    /// The simulated device as the Studio gets it: Hardware.HardwareManager's hardware manager on the shipped
    /// descriptors of the configuration's protected data folder (the program folder).
    /// </summary>
    public class SimulatedHardwareTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "SimulatedHw_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The manager is built once per test instance, and every test reaches the device through
        /// it.
        /// </summary>
        private readonly HardwareManager m_manager;

        public SimulatedHardwareTests()
        {
            Directory.CreateDirectory(m_dir);
            var configuration = new TestConfiguration(m_dir);
            SeldavexServiceProvider.Register<IConfiguration>(configuration);
            m_manager = new HardwareManager(configuration);
        }

        public void Dispose()
        {
            SeldavexServiceProvider.UnRegister<IHardwareManager>();
            SeldavexServiceProvider.UnRegister<IConfiguration>();
            // The configuration is also held in a static suite property, which is reset here
            // alongside the provider registrations.
            SuiteProps.Configuration = null;
            Directory.Delete(m_dir, true);
        }

        private IHardwareDevice OpenShippedDevice()
        {
            // The shipped descriptor serves Aud, so this always returns the simulated hardware
            // entry, and its device is opened before the test uses it.
            var device = m_manager.GetHardware(ModuleId.Aud).Device;
            Assert.True(device.Open(false));
            return device;
        }

        // The calibrations of the simulated storage, as the audiometry core's transducer manager
        // reads them.
        private static List<ITransducerCalibration> SimulatedTransducers(IHardwareDevice device)
        {
            // The transducer manager reads the calibrations from the simulated storage, as it
            // would from a real device, and only the calibration of each transducer is kept.
            return new TransducerManager { Hardware = device.Hardware }.Transducers.Select(t => t.Calibration).ToList();
        }

        [Fact]
        public void ShippedDescriptorOpensTheSimulatedDeviceForAudRemAndHit()
        {
            var hardware = m_manager.GetHardware(ModuleId.Aud);
            Assert.Equal(new[] { ModuleId.Aud, ModuleId.Rem, ModuleId.Hit }, hardware.SupportedModules);
            Assert.Same(hardware, m_manager.GetHardware(ModuleId.Rem));
            // Lsm is not among the supported modules, yet it gets the same hardware entry.
            Assert.Same(hardware, m_manager.GetHardware(ModuleId.Lsm));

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
            // Output and playback are served by one object, so both interface requests return the
            // same instance.
            Assert.Same(output, device.GetInterface<IPlaybackControl>());
        }

        [Fact]
        public void CloseDropsTheMeterAndCachedCalibrationsAndOpenIsIdempotent()
        {
            var device = OpenShippedDevice();
            var meter = ((IRoutedHardwareDevice)device).VuMeterValues;
            var storage = device.GetInterface<IAudiometerCalibrationStorage>();
            var hitCalibration = device.GetInterface<IHitCalibration>();

            // A second Open keeps the meter dictionary and the calibration storage as they were,
            // so opening is idempotent.
            Assert.True(device.Open(false));
            Assert.Same(meter, ((IRoutedHardwareDevice)device).VuMeterValues);
            Assert.Same(storage, device.GetInterface<IAudiometerCalibrationStorage>());

            device.Close();
            Assert.False(device.IsOpen);
            // Close drops the meter values to null, and the storage is rebuilt on the next
            // request. The HIT calibration object survives the close and is returned unchanged.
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
            // BC71 is calibrated for warble from 250 Hz to 8000 Hz only.
            Assert.Equal(new[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 }, bc71.GetCalibratedFrequencies(Earside.Left, SignalType.Warble));
            // The first transducer's tone range runs higher, up to 12500 Hz.
            Assert.Equal(12500, calibrations[0].GetCalibratedFrequencies(Earside.Right, SignalType.Tone).Last());
            // A noise signal has a single entry, frequency 0, rather than a list of frequencies.
            Assert.Equal(new[] { 0 }, bc71.GetCalibratedFrequencies(Earside.Left, SignalType.WhiteNoise));
            // The level of a BC71 tone at 1000 Hz on the right side reads 0.0.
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
            // The import overwrites the target completely. Its transducer id, standard and
            // impedance all become the source's.
            Assert.True(target.Import(path));
            Assert.Equal("DD45", target.TransducerId);
            Assert.Equal(AudStandard.ANSI, target.Standard);
            Assert.Equal(10, target.Impedance);
            // A missing file makes Import return false instead of throwing.
            Assert.False(target.Import(Path.Combine(m_dir, "missing.json")));
        }

        [Fact]
        public void RemCalibrationIsValidWithoutDataAndItsValuesSurviveAReopen()
        {
            var device = OpenShippedDevice();
            var rem = device.GetInterface<IRemHitCalibration>();
            Assert.IsAssignableFrom<IRemCalibration>(rem);
            // With no data set, the simulated REM calibration still reports a side as valid, and
            // saving both sides returns null.
            Assert.True(rem.IsValid(Earside.Left));
            Assert.Null(rem.Save(Earside.Both));

            Assert.True(rem.SetCalValue(Earside.Right, RemHitCalibrationType.Probe, -3.5));
            var data = rem.ToBinary();
            device.Close();
            device.Open(false);
            var reopened = device.GetInterface<IRemHitCalibration>();

            // Reopening creates a new calibration object with the probe value back at 0, so only
            // the binary data carries the earlier value of -3.5 across the close.
            Assert.NotSame(rem, reopened);
            Assert.Equal(0, reopened.GetCalValue(Earside.Right, RemHitCalibrationType.Probe));
            Assert.True(reopened.FromBinary(data));
            Assert.Equal(-3.5, reopened.GetCalValue(Earside.Right, RemHitCalibrationType.Probe));
        }
    }
}
