/*
 * Checks the OtoAccess client against patient records from the record system. Two tests build an
 * Atlas session for a patient row and fill it from an OtoAccessSession with one tympanometry curve
 * through DataSetConverter.PopulateAction. They attach it to a hand-built IPatient and wrap that
 * patient in an OtoAccessClient. The client's fields and sessions must match the record. A client
 * read a second time must still hold one session. The third test connects through OtoAccessHelper
 * when nobody is signed in and expects an unconnected database with no client selected. Each
 * database test first calls AtlasDatabase.CreateWithoutTerminating with the same application GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Impedance.Tympanometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using OtoAccess;
using OtoAccess.Common;
using OtoAccess.Dataset;
using Xunit;
using ZALNERO.Database.AtlasDatabase;

using AtlasSession = SELDAVEX.Common.DatabaseInterface.ISession;
using IPatient = SELDAVEX.Common.DatabaseInterface.IPatient;
using PatientRow = ZALNERO.Atlas.Adapter.DataService.Patient;

namespace Tests.OtoAccess
{
    public class OtoAccessTests
    {
        /// <summary>
        /// Application GUID handed to AtlasDatabase.CreateWithoutTerminating at the start of each
        /// database test.
        /// </summary>
        private const string ApplicationGuid = "8734BA7A-9F2C-43DD-A3F2-D1101A9B7DBA";

        /// <summary>A patient record as the record system hands it over.</summary>
        private sealed class PatientRecord : IPatient
        {
            public int Id { get; set; }
            public Guid UniqueId { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Middlename { get; set; }
            public Gender Gender { get; set; }
            public DateTime? BirthDate { get; set; }
            public string SocialSecurityNumber { get; set; }
            public DateTime CreateDate { get; set; }
            public bool? Active { get; set; }
            public string Physician { get; set; }
            public string Remarks { get; set; }
            public string Address { get; set; }
            public string Address2 { get; set; }
            public string City { get; set; }
            public string ZipCode { get; set; }
            public string State { get; set; }
            public string Country { get; set; }
            public int CountryId { get; set; }
            public string Phone { get; set; }
            public string Mobile { get; set; }
            public string Email { get; set; }
            /// <summary>
            /// The test fills this list before building the client; Sessions exposes the same list,
            /// so the client sees whatever was added.
            /// </summary>
            public List<AtlasSession> StoredSessions { get; } = new List<AtlasSession>();
            public IEnumerable<AtlasSession> Sessions => StoredSessions;
            /// <summary>
            /// Always null: this record provides no instances of any type.
            /// </summary>
            public T GetInstance<T>() where T : class => null;
        }

        [Fact]
        public void PatientAndItsStoredSessionAreReadIntoTheSuitesClient()
        {
            // The database is created before any Patient row is turned into an Atlas session.
            AtlasDatabase.CreateWithoutTerminating(ApplicationGuid);
            // An impedance session as the suite stores it in the record system.
            var atlasSession = new Patient(new PatientRow { Id = 7 }).GetInstance<AtlasSession>();
            // The assertions below expect a session with this module GUID to be read back as
            // ModuleId.Imp.
            atlasSession.ModuleId = new Guid("2B0A6A49-5B06-4E15-9F2D-AFC4E3F144C4");
            // The suite-side session holds one TympDataSet with one curve; PopulateAction then
            // writes it into the Atlas session.
            var stored = new OtoAccessSession(ModuleId.Imp, Earside.Right);
            var dataSet = new TympDataSet();
            dataSet.Add(new TympCurveData { ProbeFrequency = 1000, Compliance = 0.8, Comment = "right" });
            stored.Add(dataSet);
            DataSetConverter.PopulateAction(stored, atlasSession);

            var patient = new PatientRecord
            {
                Id = 7,
                UniqueId = Guid.NewGuid(),
                FirstName = "Ada",
                LastName = "Berg",
                Gender = Gender.Female,
                BirthDate = new DateTime(1950, 3, 1),
                City = "Lund",
            };
            // The stored session becomes the patient's only session, so the client must show
            // exactly one.
            patient.StoredSessions.Add(atlasSession);

            // Sessions are checked without calling Load first, so the constructor already reads
            // the patient and its sessions.
            IClient client = new OtoAccessClient(patient);

            Assert.Equal(patient.UniqueId, client.Guid);
            Assert.Equal(7, client.ClientId);
            Assert.Equal("Ada", client.FirstName);
            Assert.Equal("Berg", client.LastName);
            Assert.Equal(Gender.Female, client.Gender);
            Assert.Equal(new DateTime(1950, 3, 1), client.DateOfBirth);
            Assert.Equal("Lund", client.City);
            // A patient without an Active flag is inactive.
            Assert.False(client.IsActive);

            var session = Assert.Single(client.Sessions);
            Assert.Equal(ModuleId.Imp, session.ModuleId);
            Assert.Equal(Earside.Right, session.Earside);
            // The session's CreationDate comes from the Atlas session's UpdateDate.
            Assert.Equal(atlasSession.UpdateDate, session.CreationDate);
            Assert.True(session.IsInDatabase);
            var read = Assert.IsType<TympDataSet>(Assert.Single(session));
            // The read data set points back to the session that holds it.
            Assert.Same(session, read.Session);
            var curve = Assert.Single(read);
            Assert.Equal(1000, curve.ProbeFrequency);
            Assert.Equal(0.8, curve.Compliance);
            Assert.Equal("right", curve.Comment);
            // A session just read from the database counts as unmodified.
            Assert.False(session.IsModified);
        }

        [Fact]
        public void ReloadingTheClientReadsItsStoredSessionsAgain()
        {
            AtlasDatabase.CreateWithoutTerminating(ApplicationGuid);
            var atlasSession = new Patient(new PatientRow { Id = 8 }).GetInstance<AtlasSession>();
            atlasSession.ModuleId = new Guid("2B0A6A49-5B06-4E15-9F2D-AFC4E3F144C4");
            var stored = new OtoAccessSession(ModuleId.Imp, Earside.Left);
            stored.Add(new TympDataSet { new TympCurveData { ProbeFrequency = 226, Compliance = 0.5 } });
            DataSetConverter.PopulateAction(stored, atlasSession);
            var patient = new PatientRecord { Id = 8, UniqueId = Guid.NewGuid(), FirstName = "Eva", LastName = "Lind" };
            patient.StoredSessions.Add(atlasSession);
            IClient client = new OtoAccessClient(patient);
            // One session before reloading, so a second read can be checked for duplicates.
            Assert.Single(client.Sessions);

            // The client is read again, as the program does when it shows its data.
            Assert.True(client.Load());

            // Still exactly one session after Load, with its module and side kept.
            var session = Assert.Single(client.Sessions);
            Assert.Equal((ModuleId.Imp, Earside.Left), (session.ModuleId, session.Earside));
        }

        [Fact]
        public void ConnectingWithoutASignedInUserLeavesTheDatabaseUnconnected()
        {
            IOtoAccessHelper helper = new OtoAccessHelper();
            // Connect is called on a new database object from the helper.
            var database = helper.CreateDatabase();

            // The record system's service answers, but nobody is signed in to it.
            Assert.Equal(ConnectionResult.NoUser, database.Connect());

            Assert.False(database.IsConnected);
            // With no connection, no client can be selected and SelectedClient stays null.
            Assert.False(database.SelectClient());
            Assert.Null(database.SelectedClient);
        }
    }
}
