/*
 * Tests of the suite's NoahHelper against the host's module API, each run in its own host folder.
 * The constructor creates that folder and names it in the NOAH_HOST environment variable. Dispose
 * clears the variable, resets SuiteProps.Configuration and deletes the folder. Install,
 * PickPatient and StoreForeignRecord prepare the host as another program would: they register
 * modules, pick a patient through a module of manufacturer 12, and store a record for that
 * patient. Each test then registers the suite's module, connects a database made by the helper and
 * checks the selected client and its sessions.
 */
using System;
using System.IO;
using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Speech;
using Common.Data.Aud.WordRecognition;
using Common.Data.Common;
using Common.Data.Hit.Common;
using Common.Data.Hit.HarmonicDistortion;
using Common.Data.Impedance.Tympanometry;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Himsa.Noah.Modules;
using Noah;
using Xunit;

using Action = Himsa.Noah.Modules.Action;
using DataSetConverter = NoahData.DataSetConverter;

namespace Tests.Noah
{
    public class NoahTests : IDisposable
    {
        /// <summary>
        /// This is the suite's manufacturer id in every registration and helper below, while the
        /// other vendor's modules use 12.
        /// </summary>
        private const short VendorId = 31;
        /// <summary>
        /// Each test instance gets a fresh host folder, so no registration or record carries over
        /// between tests.
        /// </summary>
        private readonly string m_host = Path.Combine(Path.GetTempPath(), "NoahHost_" + Guid.NewGuid().ToString("N"));

        /// <summary>Noah is installed while the test runs: the stand-in's host folder is named.</summary>
        public NoahTests()
        {
            Directory.CreateDirectory(m_host);
            // The variable is process-wide. It is set before any registration or connection in the
            // test, and Dispose clears it.
            Environment.SetEnvironmentVariable("NOAH_HOST", m_host);
        }

        public void Dispose()
        {
            // The environment variable and the static configuration are both reset before the
            // folder is deleted.
            Environment.SetEnvironmentVariable("NOAH_HOST", null);
            SuiteProps.Configuration = null;
            Directory.Delete(m_host, true);
        }

        /// <summary>The module's installation registers it with the host (NoahHelper.RegisterModule
        /// needs the program's entry assembly, which the test host has not).</summary>
        internal static void Install(short manufacturer, short module)
        {
            // The registration object is disposed right after it registers the single manufacturer
            // and module pair.
            using (var registration = new Registration())
                registration.RegisterModule(new RegistrationData { ManufacturerId = manufacturer, ManufacturerModuleId = module });
        }

        /// <summary>The host's user picks a patient (here through another vendor's module).</summary>
        internal static void PickPatient(string firstName, string lastName)
        {
            Install(12, 2);
            using (var other = new ModuleAPI())
            {
                // The connection id packs the manufacturer into the high 16 bits and the module
                // into the low ones: 12 << 16 | 2 is 786432 + 2 = 786434.
                other.Connect(12 << 16 | 2, null, false, true);
                // The patient found or made is not needed here, so the out value is discarded.
                // Disposing the API ends this connection.
                other.SetPatientByInfo(new Patient { FirstName = firstName, LastName = lastName }, out _);
            }
        }

        /// <summary>Another vendor's module, as the host holds it, stores a record for a patient.</summary>
        private static Patient StoreForeignRecord(short foreignModule, Action action)
        {
            Install(12, foreignModule);
            var other = new ModuleAPI();
            // The connection must succeed before a record can be stored. The action joins the
            // current session, Disconnect closes it, and the patient is returned so the test can
            // compare ids.
            Assert.Equal(ConnectRes.Success, other.Connect(12 << 16 | foreignModule, null, false, true));
            other.SetPatientByInfo(new Patient { FirstName = "Ada", LastName = "Berg", Number = "P-17", City = "Lund", Gender = 2 }, out var patient);
            other.CurrentSession.Actions.Add(action);
            other.Disconnect();
            return patient;
        }

        [Fact]
        public void PatientAndItsActionAreReadIntoTheSuitesClient()
        {
            // A right-ear tympanogram in the host's public format.
            var stored = new SimpleSession(ModuleId.Imp, Earside.Right);
            var tymp = new TympDataSet();
            // The curve has five pressures, with a compliance of 0.7 at -20 to match the curve's
            // EarPressure and Compliance, and 0.2 at the others.
            var measured = new TympCurveData { ProbeFrequency = 226, Compliance = 0.7, Volume = 1.1, EarPressure = -20 };
            foreach (var pressure in new[] { -200, -100, -20, 100, 200 })
                measured.Add(new TympDataPoint(pressure, pressure == -20 ? 0.7 : 0.2));
            tymp.Add(measured);
            stored.Add(tymp);
            // The session is converted to the public XML form, and the action below names the Imp
            // module's compatible format for it.
            var xml = (MemoryStream)DataSetConverter.ConvertToXML(stored, out _, null);
            var action = new Action { DataType = new DataType { Code = 16, Format = DataSetConverter.GetCompatibleFormat(ModuleId.Imp) } };
            action.SetPublicData(xml.ToArray());
            // The record is stored by manufacturer 12's module 1, a different registration from
            // the suite's module 1 under VendorId.
            var patient = StoreForeignRecord(1, action);

            INoahHelper helper = new NoahHelper { VendorId = VendorId, ModuleId = 1, ModuleName = "Suite" };
            // The module is installed before the database connects. An unregistered module gets
            // NotRegistered instead, as the last test shows.
            Install(VendorId, 1);
            var database = helper.CreateDatabase();
            Assert.Equal(ConnectionResult.Ok, database.Connect());

            var client = database.SelectedClient;
            Assert.Equal(patient.Guid, client.Guid);
            Assert.Equal(patient.Id, client.ClientId);
            // Gender 2 in the host's record is read as Female.
            Assert.Equal(("Ada", "Berg", "P-17", "Lund", Gender.Female), (client.FirstName, client.LastName, client.Number, client.City, client.Gender));

            var session = Assert.Single(client.Sessions);
            Assert.Equal((ModuleId.Imp, Earside.Right), (session.ModuleId, session.Earside));
            // The session already lives in the host's database, and because another vendor wrote
            // it, it comes back read-only.
            Assert.True(session.IsInDatabase);
            // Another vendor's record is shown, not changed.
            Assert.True(session.IsReadOnly);
            var curve = Assert.Single(Assert.IsType<TympDataSet>(Assert.Single(session)));
            // All five tympanogram points and the curve's values return unchanged.
            Assert.Equal((226, 0.7, 1.1, -20.0, 5), (curve.ProbeFrequency, curve.Compliance, curve.Volume, curve.EarPressure, curve.Count));
            Assert.False(session.IsModified);
            // The database is closed before the helper is disposed.
            DatabaseManager.Close();
            helper.Dispose();
        }

        [Fact]
        public void AudiometryAndHitSessionsSavedThroughNoahAreReadBackFromThePatientsRecords()
        {
            // The patient is picked before the suite connects, so the database opens on that
            // patient.
            PickPatient("Eva", "Lind");
            Install(VendorId, 3);
            INoahHelper helper = new NoahHelper { VendorId = VendorId, ModuleId = 3, ModuleName = "Suite" };
            var database = helper.CreateDatabase();
            Assert.Equal(ConnectionResult.Ok, database.Connect());
            var session = database.CreateSession(ModuleId.Aud, Earside.Both);
            // A narrow-band noise stimulus, masked by the tone test's default narrow-band masking at 2 kHz.
            var curve = new AudiometryCurveData { Earside = Earside.Right, AudioMode = AudioMode.HL, ThresholdType = ThresholdType.Threshold, Signal = SignalType.Narrowband, MaskingSignal = SignalType.NarrowbandMasking };
            curve.Add(new AudiometryDataPoint(1000, 35));
            // The masking level of 70 is set only on the 2 kHz point. It is checked again when
            // module 4 reads the records.
            curve.Add(new AudiometryDataPoint(2000, 50) { MaskingLevel = 70 });
            session.Add(new AudiometryDataSet { curve });
            // A word recognition MCL, its point stored as the WR test stores it.
            var mcl = new WordRecognitionCurveData { Earside = Earside.Right, AudioMode = AudioMode.HL, ThresholdType = ThresholdType.MCL };
            mcl.Add(new SpeechDataPoint { Level = 55, Status = AudStatus.Heard });
            // The WR test's scored curve, of its threshold type (Threshold): two words at 80 dB, one repeated.
            var scored = new WordRecognitionCurveData { Earside = Earside.Right, AudioMode = AudioMode.HL, ThresholdType = ThresholdType.Threshold, Signal = SignalType.Speech };
            scored.Add(new SpeechDataPoint { Level = 80 });
            scored[0].Add(new SpeechWord("house", 1));
            scored[0].Add(new SpeechWord("tree", 0));
            session.Add(new WordRecognitionDataSet { mcl, scored });
            // SaveSession reports success with true.
            Assert.True(DatabaseManager.SaveSession(session));
            // A HIT session with OSPL90 and a harmonic distortion curve, under the ids the HIT module stores
            // (its conditions name the configuration's Noah vendor).
            new Tests.CommonConfig.TestConfiguration(Path.Combine(m_host, "data"));
            var hit = database.CreateSession(ModuleId.Hit, Earside.Right);
            hit.Add(new HitDataSet<IHitCurveData>(TestId.Ospl90) { new HitProbeCurveData(new[] { new ProbePoint(1000, 90, 110), new ProbePoint(2000, 90, 115) }) });
            hit.Add(new HitDataSet<IHitCurveData>(TestId.HarmonicDistortion) { new HarmonicDistortionCurveData(500, 70, new[] { new ProbePoint(500, 0, 95), new ProbePoint(1000, 0, 60), new ProbePoint(1500, 0, 50) }, 2.5) });
            Assert.True(DatabaseManager.SaveSession(hit));
            // The database is closed and the helper disposed, so the next helper connects afresh.
            DatabaseManager.Close();
            helper.Dispose();

            // The next start finds it among the patient's records, as this module's own audiometry.
            helper = new NoahHelper { VendorId = VendorId, ModuleId = 3, ModuleName = "Suite" };
            database = helper.CreateDatabase();
            Assert.Equal(ConnectionResult.Ok, database.Connect());
            var read = database.SelectedClient.Sessions.First();
            // The saved audiometry session comes back editable, unlike the other vendor's
            // tympanogram.
            Assert.Equal((ModuleId.Aud, Earside.Both, false), (read.ModuleId, read.Earside, read.IsReadOnly));
            var readCurve = Assert.Single(read.OfType<AudiometryDataSet>().Single());
            Assert.Equal((Earside.Right, ThresholdType.Threshold), (readCurve.Earside, readCurve.ThresholdType));
            // Both points keep their frequency and level.
            Assert.Equal(new[] { (1000, 35.0), (2000, 50.0) }, readCurve.Select(p => (p.Frequency, p.Level)));
            DatabaseManager.Close();
            helper.Dispose();

            // Another of the vendor's modules reads the records' public data, the Noah format, and finds the same ids and
            // signals (the audiogram's transducers through the audiometry core, as the program registers it).
            global::Cores.Core.Aud.AudCore.Register();
            // This is a further module id of the same vendor, installed and connected like the
            // others.
            Install(VendorId, 4);
            helper = new NoahHelper { VendorId = VendorId, ModuleId = 4, ModuleName = "Suite" };
            database = helper.CreateDatabase();
            Assert.Equal(ConnectionResult.Ok, database.Connect());
            var sessions = database.SelectedClient.Sessions;
            var aud = sessions.Single(s => s.ModuleId == ModuleId.Aud);
            readCurve = Assert.Single(aud.OfType<AudiometryDataSet>().Single());
            // The signal, the masking signal and the 2 kHz point's masking level of 70 all come
            // back.
            Assert.Equal((SignalType.Narrowband, SignalType.NarrowbandMasking, 70.0), (readCurve.Signal, readCurve.MaskingSignal, readCurve[1].MaskingLevel));
            var readWr = aud.OfType<WordRecognitionDataSet>().Single();
            var readMcl = Assert.Single(readWr, c => c.ThresholdType == ThresholdType.MCL);
            Assert.Equal((55.0, AudStatus.Heard), (readMcl.Single().Level, readMcl.Single().Status));
            var readScored = Assert.Single(readWr, c => c.ThresholdType == ThresholdType.Threshold);
            // The scored point's two words, scored 1 and 0, come back as a score of 50 at its
            // level of 80.
            Assert.Equal((80.0, 50.0), (readScored.Single().Level, readScored.Single().Score));
            // The HIT data sets come back in the order they were added, OSPL90 first.
            Assert.Equal(new[] { TestId.Ospl90, TestId.HarmonicDistortion }, sessions.Single(s => s.ModuleId == ModuleId.Hit).Select(d => d.TestId).ToArray());
            DatabaseManager.Close();
            helper.Dispose();
        }

        [Fact]
        public void APatientPickedInTheHostWhileConnectedBecomesTheSelectedClient()
        {
            PickPatient("Eva", "Lind");
            INoahHelper helper = new NoahHelper { VendorId = VendorId, ModuleId = 5, ModuleName = "Suite" };
            Install(VendorId, 5);
            var database = helper.CreateDatabase();
            Assert.Equal(ConnectionResult.Ok, database.Connect());
            Assert.Equal("Eva", database.SelectedClient.FirstName);
            // The database alone: the suite's data manager (which takes a client change on the
            // application's dispatcher) lets it go.
            DatabaseManager.Database = null;

            PickPatient("Ida", "Holm");

            // The second pick happens while the database is connected, and its selected client
            // follows it without a new Connect.
            Assert.Equal("Ida", database.SelectedClient.FirstName);
            database.Disconnect();
            helper.Dispose();
        }

        [Fact]
        public void UnregisteredModuleIsNotConnected()
        {
            INoahHelper helper = new NoahHelper { VendorId = VendorId, ModuleId = 2, ModuleName = "Suite" };
            Install(VendorId, 2);
            // Unregistering right after installing leaves the module unknown to the host.
            helper.UnRegisterModule(VendorId, 2);
            var database = helper.CreateDatabase();

            // An unregistered module gets NotRegistered, stays disconnected and can select no
            // client.
            Assert.Equal(ConnectionResult.NotRegistered, database.Connect());
            Assert.False(database.IsConnected);
            Assert.False(database.SelectClient());
            Assert.Null(database.SelectedClient);
        }
    }
}
