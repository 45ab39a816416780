/*
 * Runs the audiometry core's transducer manager against the Simulated device of a real
 * HardwareManager, with configuration redirected to a fresh temp folder. The constructor opens the
 * device, registers the fake configuration with the service provider and SuiteProps, and hands the
 * hardware to the core. Dispose detaches the hardware, resets the standard, unregisters the
 * configuration and deletes the folder. xUnit creates a new instance for every test, so this setup
 * and teardown wrap each test. The tests cover the transducer list and output map, ANSI and IEC
 * reference levels, interpolation and max levels, transducers made on demand, and calibration
 * export and import across a device reopen.
 */
using System;
using System.IO;
using System.Linq;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.SuiteTools;
using Cores.Core.Aud;
using Seldavex.MvvmTools.Services;
using Tests.CommonSuiteTools;
using Xunit;

namespace Tests.CoresCore
{
    /// <summary>
    /// The audiometry core's transducer manager on the shipped simulated device.
    /// </summary>
    public class TransducerManagerTests : IDisposable
    {
        /// <summary>
        /// A GUID per instance keeps the files of different tests and runs apart.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "Transducers_" + Guid.NewGuid().ToString("N"));
        private readonly FakeConfiguration m_configuration;
        private readonly IAudCore m_core = global::Cores.Core.Aud.AudCore.Register();
        private readonly IHardware m_hardware = new global::Hardware.HardwareManager.HardwareManager(AppDomain.CurrentDomain.BaseDirectory).Devices.Single(d => d.Id == "Simulated");

        public TransducerManagerTests()
        {
            Directory.CreateDirectory(m_dir);
            m_configuration = new FakeConfiguration(m_dir);
            // The same configuration goes to the service provider and to SuiteProps, and Dispose
            // undoes both.
            SeldavexServiceProvider.Register<IConfiguration>(m_configuration);
            SuiteProps.Configuration = m_configuration;
            // If the device fails to open, the test fails here at setup.
            Assert.True(m_hardware.Device.Open(false));
            // Standard is set to Undefined before the hardware is attached, and again in Dispose,
            // so every test starts with no standard chosen.
            m_core.Standard = AudStandard.Undefined;
            m_core.Hardware = m_hardware;
        }

        public void Dispose()
        {
            // Teardown runs roughly in reverse of the constructor. The folder, with everything
            // written into it, is deleted last.
            m_core.Hardware = null;
            m_core.Standard = AudStandard.Undefined;
            SuiteProps.Configuration = null;
            SeldavexServiceProvider.UnRegister<IConfiguration>();
            Directory.Delete(m_dir, true);
        }

        private ITransducerManager Manager => m_core.TransducerManager;

        [Fact]
        public void TheSimulatedTransducersAreListedAndMappedOnTheirOutputs()
        {
            // The order of this list is part of what is checked.
            Assert.Equal(new[] { "DD45", "IP30", "BC71", "FF", "FFAmp" }, Manager.Transducers.Select(t => t.Id));
            Assert.All(Manager.Transducers, t => Assert.True(t.IsCalibrated));
            // AC1Left resolves to DD45, the transducer mapped on AC1.
            Assert.Equal("DD45", Manager.GetTransducer(OutputType.AC1Left).Id);
            Assert.Equal("IP30", Manager.GetTransducer(OutputType.AC2).Id);
            Assert.Equal("BC71", Manager.GetTransducer(OutputType.BC).Id);
            Assert.Equal("FFAmp", Manager.GetTransducer(OutputType.FFAmp).Id);
            // Transducers can be looked up by type as well as by output.
            Assert.Equal("FF", Manager.GetTransducer(TransducerType.FF).Id);
            Assert.Equal(TransducerSubType.Inserts, Manager.FindTransducer("IP30").SubType);
            Assert.Equal(new[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 }, Manager.FindTransducer("BC71").Frequencies);
        }

        [Fact]
        public void TheStandardSwitchChangesTheReferenceLevelsAndTheAudiometersOffset()
        {
            var inserts = Manager.FindTransducer("IP30");
            var audiometer = m_hardware.Device.GetInterface<IAudiometer>();

            // The core's standard is passed down to each transducer.
            m_core.Standard = AudStandard.ANSI;
            Assert.Equal(AudStandard.ANSI, inserts.Standard);
            Assert.Equal("IEC60318-5", inserts.Coupler.Id);
            // Under ANSI, IP30 uses the IEC60318-5 coupler, and its reference for a 1000 Hz tone
            // is 0.0 dB.
            Assert.Equal(0.0, inserts.GetRETSPL(SignalType.Tone, 1000));

            m_core.Standard = AudStandard.IEC;
            // The audiometer's own standard is set on its own here.
            audiometer.Standard = AudStandard.IEC;
            Assert.Equal(5.5, inserts.GetRETSPL(SignalType.Warble, 1000));
            // In HL mode the target offset equals the 5.5 dB reference level. In SPL mode no
            // reference is added, so the offset is 0.
            Assert.Equal(5.5, audiometer.CalculateTargetOffset(null, Earside.Left, inserts, 1000, SignalType.Tone, AudioMode.HL));
            Assert.Equal(0.0, audiometer.CalculateTargetOffset(null, Earside.Left, inserts, 1000, SignalType.Tone, AudioMode.SPL));
        }

        [Fact]
        public void ReferenceLevelsAreInterpolatedAndBoundTheMaxLevel()
        {
            var earphone = Manager.FindTransducer("DD45");

            // 1000 Hz (6.0) and 1500 Hz (8.0) of ISO 389-1, interpolated over log frequency.
            Assert.Equal(7.0, earphone.GetRETSPL(SignalType.Tone, 1225), 1);
            // 1225 Hz has no table entry, so no standard calibration comes back, even though the
            // RETSPL there is interpolated.
            Assert.Null(earphone.GetStandardCalibraton(SignalType.Tone, 1225));
            // Speech has its own reference of 18.5 dB, while white noise gives 0.
            Assert.Equal(18.5, earphone.GetRETSPL(SignalType.Speech, 0, false));
            Assert.Equal(0.0, earphone.GetRETSPL(SignalType.WhiteNoise, 0));
            // The simulated device drives every output to 125 dB.
            Assert.Equal(119.0, earphone.GetMaxLevel(SignalType.Tone, 1000, AudioMode.HL));
            Assert.Equal(125.0, earphone.GetMaxLevel(SignalType.Tone, 1000, AudioMode.SPL));
        }

        [Fact]
        public void ATransducerMadeForOtherDataIsFoundButNotOfferedAndHasNoReference()
        {
            var made = Manager.CreateTransducer("TDH39", TransducerType.AC, TransducerSubType.SupraAural);

            Assert.Same(made, Manager.FindTransducer("TDH39"));
            // The made transducer can be found by id, yet it is kept out of the list the manager
            // offers.
            Assert.DoesNotContain(made, Manager.Transducers);
            // It has no reference data, so speech gives 0 and it is not calibrated.
            Assert.Equal(0.0, made.GetRETSPL(SignalType.Speech, 0, false));
            Assert.False(made.IsCalibrated);
        }

        [Fact]
        public void AnExportedCalibrationIsImportedAndSavedAfterTheDeviceIsOpenedAgain()
        {
            var earphone = Manager.FindTransducer("DD45");
            // The impedance is changed only in memory, and the export then writes it to
            // DataPath/Calibration/DD45.cal.
            earphone.Calibration.Impedance = 10;
            Assert.True(Manager.ExportCalibration(earphone));
            Assert.True(File.Exists(Path.Combine(m_configuration.DataPath, "Calibration", "DD45.cal")));

            // Detaching the hardware keeps the transducer objects listed.
            m_core.Hardware = null;
            Assert.Contains(earphone, Manager.Transducers);
            m_hardware.Device.Close();
            m_hardware.Device.Open(false);
            m_core.Hardware = m_hardware;
            // Reattaching keeps the same instance but reloads its data, so the exported impedance
            // is gone.
            Assert.Same(earphone, Manager.FindTransducer("DD45"));
            Assert.Null(earphone.Impedance);

            // Import reads the export back and also writes a cache file named after the device id.
            Assert.True(Manager.ImportCalibration());
            Assert.Equal(10, earphone.Impedance);
            Assert.True(File.Exists(Path.Combine(m_configuration.DataPath, @"Calibration\Cache", "Simulated.cal")));
            // Given a folder other than the export location, the import returns false.
            Assert.False(Manager.ImportCalibration(m_dir));
        }

        [Fact]
        public void TheOutputMapIsRestoredFromItsDataAndRefusesUnknownTransducers()
        {
            var map = Manager.OutputMap;
            // A snapshot of the current map, restored at the end.
            var data = map.ToBinary();
            var changed = 0;
            map.PropertyChanged += (s, e) => changed++;

            // An unknown transducer id makes FromBinary refuse the data and leaves AC1 on DD45.
            Assert.False(map.FromBinary(System.Text.Encoding.UTF8.GetBytes("AC1=XYZ")));
            Assert.Equal("DD45", map.OutputMap[OutputType.AC1].Id);
            Assert.True(map.FromBinary(System.Text.Encoding.UTF8.GetBytes("AC1=IP30")));
            Assert.Equal("IP30", Manager.GetTransducer(OutputType.AC1).Id);
            // The data replaces the whole map: BC is absent from "AC1=IP30", so it is now
            // unmapped.
            Assert.Null(Manager.GetTransducer(OutputType.BC));
            Assert.True(map.FromBinary(data));
            Assert.Equal("BC71", Manager.GetTransducer(OutputType.BC).Id);
            // There are two notifications, one per accepted load and none for the refused one.
            Assert.Equal(2, changed);
        }
    }
}
