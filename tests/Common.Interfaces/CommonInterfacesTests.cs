/*
 * Unit tests of the shared enum extensions, audiometry frequency tables, the number precision JSON
 * converter, address formatting and the two manager resolvers. Most tests are single assertions on
 * static helpers. The resolver test works differently: it copies three assemblies into a fresh
 * temporary folder, opens an AppDomain based there, and runs a MarshalByRefObject probe inside it.
 * That way the resolvers search a folder that holds neither manager assembly, and the domain is
 * unloaded before the folder is removed.
 */
using System;
using System.IO;
using System.Linq;
using Common.Data.Shared;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.JsonConverters;
using Newtonsoft.Json;
using Xunit;

namespace Tests.CommonInterfaces
{
    public class CommonInterfacesTests
    {
        [Fact]
        public void TestIdMapsToItsModuleByRangeAndByName()
        {
            // The ReserveLast values check that the top of each module's range still maps to that
            // module, while Target, MPO, Percentiles, Mha and TraditionalVRA check values mapped
            // by name; Undefined maps to Undefined.
            Assert.Equal(ModuleId.Aud, TestId.AudReserveLast.ToModuleId());
            Assert.Equal(ModuleId.Rem, TestId.Target.ToModuleId());
            Assert.Equal(ModuleId.Lsm, TestId.Percentiles.ToModuleId());
            Assert.Equal(ModuleId.Rem, TestId.MPO.ToModuleId());
            Assert.Equal(ModuleId.Imp, TestId.TympReserveLast.ToModuleId());
            Assert.Equal(ModuleId.HlsMha, TestId.Mha.ToModuleId());
            Assert.Equal(ModuleId.Hit, TestId.HitReserveLast.ToModuleId());
            Assert.Equal(ModuleId.VROA, TestId.TraditionalVRA.ToModuleId());
            Assert.Equal(ModuleId.Undefined, TestId.Undefined.ToModuleId());
        }

        [Fact]
        public void AudFrequenciesStopAt8kHzExceptTheHighAudOnes()
        {
            // Frequencies tops out at 8000, but AllAudFrequencies also holds 12500, and neither
            // 9000 nor 8000 is counted in HighFrequencies.
            Assert.Equal(8000, AudConstants.Frequencies.Max());
            Assert.Contains(12500, AudConstants.AllAudFrequencies);
            Assert.DoesNotContain(9000, AudConstants.AllAudFrequencies);
            Assert.DoesNotContain(8000, AudConstants.HighFrequencies);
        }

        private class Precise
        {
            /// <summary>
            /// The argument 1 is the number of decimals written; the extra true on Whole makes a
            /// zero decimal optional, and Points shows that the converter also rounds each element
            /// of an array.
            /// </summary>
            [JsonConverter(typeof(NumberPrecisionConverter), 1)] public double Level { get; set; }
            [JsonConverter(typeof(NumberPrecisionConverter), 1, true)] public double Whole { get; set; }
            [JsonConverter(typeof(NumberPrecisionConverter), 1)] public double[] Points { get; set; }
        }

        [Fact]
        public void NumberPrecisionConverterRoundsAwayFromZeroAndDropsWholeDecimalsWhenOptional()
        {
            // Worked through: -2.25 gives -2.3 (away from zero, not -2.2), 23.04 gives 23.0 and is
            // written as 23 because its decimal is optional, 1.26 gives 1.3, and 2.0 stays 2.0
            // because Points has no optional flag.
            string json = JsonConvert.SerializeObject(new Precise { Level = -2.25, Whole = 23.04, Points = new[] { 1.26, 2.0 } });
            Assert.Equal("{\"Level\":-2.3,\"Whole\":23,\"Points\":[1.3,2.0]}", json);
        }

        [Fact]
        public void TheFullAddressJoinsBothStreetLinesWithACommaAndPutsTheTownOnTheNextLine()
        {
            var address = new Address { Address1 = "12 Main Street", Address2 = "Flat 3", City = "Springfield", ZipCode = "12345" };

            // Address1 and Address2 are joined with ", ", then Environment.NewLine, then City and
            // ZipCode separated by one space.
            Assert.Equal("12 Main Street, Flat 3" + Environment.NewLine + "Springfield 12345", address.GetFullAddress());
        }

        [Fact]
        public void PrescriptionRulesSeparateReigAndRearFittings()
        {
            // NalR is allowed for REIG only and MSS for REAR only; CustomStatic counts for REIG
            // only when includeCustom is passed.
            Assert.True(FittingPrescriptionType.NalR.IsReigFittingSupported());
            Assert.False(FittingPrescriptionType.NalR.IsRearFittingSupported());
            Assert.True(FittingPrescriptionType.MSS.IsRearFittingSupported());
            Assert.False(FittingPrescriptionType.MSS.IsReigFittingSupported());
            Assert.False(FittingPrescriptionType.CustomStatic.IsReigFittingSupported());
            Assert.True(FittingPrescriptionType.CustomStatic.IsReigFittingSupported(includeCustom: true));
        }

        [Fact]
        public void OnlyCalibratorLevelMayCalibrate()
        {
            // Technician may load a calibration but not calibrate, User may not even load one, and
            // Calibrator may calibrate.
            Assert.True(AccessLevel.Technician.CanLoadCalibration());
            Assert.False(AccessLevel.Technician.CanCalibrate());
            Assert.True(AccessLevel.Calibrator.CanCalibrate());
            Assert.False(AccessLevel.User.CanLoadCalibration());
        }

        [Fact]
        public void CustomSignalsShareTheCalibrationOfTheirKind()
        {
            // Custom noises calibrate as SpeechNoise and custom speech as Tone, while Microphone
            // shares the Speech calibration.
            Assert.True(SignalType.CustomNoise10.IsCustomNoise());
            Assert.False(SignalType.CustomSpeech1.IsCustomNoise());
            Assert.Equal(SignalType.SpeechNoise, SignalType.CustomNoise10.ToCalibrationSignal());
            Assert.Equal(SignalType.Tone, SignalType.CustomSpeech.ToCalibrationSignal());
            Assert.Equal(SignalType.Speech, SignalType.Microphone.ToCalibrationSignal());
        }

        /// <summary>
        /// The resolvers load EnvSensorManager and SplMeterManager by name; they run in a domain whose
        /// folder holds neither, since the shared bin/ may hold both.
        /// </summary>
        [Fact]
        public void ResolversGiveNullWhenTheManagerAssemblyIsMissing()
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string dir = Path.Combine(Path.GetTempPath(), "resolvers-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Only these three assemblies are copied, so the manager assemblies are absent from
            // the new domain's folder.
            foreach (string file in new[] { "CommonInterfaces.dll", "SeldavexMvvmTools.dll", "Tests.dll" })
                File.Copy(Path.Combine(baseDir, file), Path.Combine(dir, file));
            // ApplicationBase points assembly probing at the temporary folder instead of the
            // shared bin folder.
            AppDomain domain = AppDomain.CreateDomain("resolvers", null, new AppDomainSetup { ApplicationBase = dir });
            try
            {
                // The probe derives from MarshalByRefObject, so this returns a proxy and the
                // resolver calls run inside the new domain.
                var probe = (ResolverProbe)domain.CreateInstanceAndUnwrap(typeof(ResolverProbe).Assembly.FullName, typeof(ResolverProbe).FullName);
                Assert.True(probe.EnvSensorManagerIsNull());
                Assert.True(probe.SplMeterManagerIsNull());
            }
            finally
            {
                // Unloading first releases the assemblies the domain loaded from the folder, so
                // the folder can then be deleted together with its contents.
                AppDomain.Unload(domain);
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// The probe is public and marshalled by reference so that it can be created by type name
        /// in the other domain and called from this one.
        /// </summary>
        public class ResolverProbe : MarshalByRefObject
        {
            public bool EnvSensorManagerIsNull() => EnvSensorManagerResolver.Resolve() == null;
            public bool SplMeterManagerIsNull() => SplMeterManagerResolver.Resolve() == null;
        }
    }
}
