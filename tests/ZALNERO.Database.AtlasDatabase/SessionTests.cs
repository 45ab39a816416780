/*
 * Tests the Atlas database's patient sessions. A helper connects under a fixed application id and
 * signs in an examiner. A session created from a patient carries the patient's Id, the examiner's
 * Id and name, and the application id. A test made on a compressing session stores GZip-compressed
 * bytes in its row but hands the plain bytes back through Data. Saving a session that has no
 * patient throws an error naming the patient Id, leaves the data context tracking nothing, and
 * leaves the session unsaved.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using SELDAVEX.Common.DatabaseInterface;
using Xunit;
using ZALNERO.Atlas.Adapter;
using ZALNERO.Atlas.Interface;
using ZALNERO.Common.Compress;
using ZALNERO.Database.AtlasDatabase;

using ExaminerRow = ZALNERO.Atlas.Adapter.DataService.Examiner;
using PatientRow = ZALNERO.Atlas.Adapter.DataService.Patient;

namespace Tests.ZALNERODatabaseAtlasDatabase
{
    public class SessionTests
    {
        /// <summary>
        /// New sessions carry this application id, which the first test compares against.
        /// </summary>
        private const string ApplicationGuid = "0f6a3c52-9d1e-4b7a-8c23-5e4d2a1b9c70";

        /// <summary>Connects as the program does and signs an examiner in on the stand-in service.</summary>
        private static AtlasAdapter Connect()
        {
            AtlasDatabase.CreateWithoutTerminating(ApplicationGuid);
            var adapter = (AtlasAdapter)AtlasDatabase.Adapter;
            // The examiner's Id 4 and name become the session's examiner.
            adapter.CurrentExaminer = new ExaminerRow { Id = 4, Name = "Examiner A" };
            return adapter;
        }

        [Fact]
        public void PatientSessionKeepsItsTestDataCompressedInTheRowAndPlainToTheSuite()
        {
            Connect();
            // The row's Id 12 becomes the session's PatientId.
            var patient = new Patient(new PatientRow { Id = 12, LastName = "Hansen" });

            var session = patient.GetInstance<ISession>();
            var row = ((Session)session).GetSession;
            Assert.Equal(12, row.PatientId);
            Assert.Equal(4, row.ExaminerId);
            Assert.Equal("Examiner A", ((Session)session).Examiner.Name);
            Assert.Equal(Guid.Parse(ApplicationGuid), session.ApplicationId);
            // CreateDate must fall within one minute before now.
            Assert.InRange(DateTime.Now - session.CreateDate, TimeSpan.Zero, TimeSpan.FromMinutes(1));

            // A test made after the session is set to compress inherits the flag.
            ((Session)session)["IsCompressed"] = true;
            var test = session.GetInstance<ITest>();
            test.Name = "Aud";
            // The text is 14 ASCII characters repeated 200 times, giving 2800 bytes; that
            // repetition is what lets the stored form come out shorter.
            var data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("1000 Hz 25 dB;", 200)));
            test.Data = data;

            var stored = ((Test)test).GetTest.TestData;
            Assert.True(stored.Length < data.Length);
            using (var input = new MemoryStream(stored))
            using (var output = new MemoryStream())
            {
                // The stored bytes carry a compression header, and decompressing them with the
                // GZip compressor gives back the original bytes.
                Assert.True(CompressorFactory.IsCompressed(input));
                CompressorFactory.DecompressWithHeader(input, output, CompressorFactory.GetCompressor(CompressionMethod.GZip));
                Assert.Equal(data, output.ToArray());
            }

            // The Data getter returns the plain bytes, not the stored ones.
            Assert.Equal(data, test.Data);
            // The created test is registered on its session as the same instance.
            Assert.Same(test, session.Tests.Single());
            Assert.Equal("Aud", ((Test)test).GetTest.TestName);
        }

        [Fact]
        public void NewSessionWithoutPatientIsNotSavedAndLeavesTheContextUnchanged()
        {
            var adapter = Connect();
            // Sets the session and patient permissions for the save.
            adapter.Permissions[PermissionObject.Session] = new[] { Crud.Create }.ToList();
            adapter.Permissions[PermissionObject.Patient] = new[] { Crud.Update }.ToList();
            // A session created with no patient.
            var session = new Session();

            // Save(false) fails because the session has no patient Id.
            var error = Assert.Throws<GeneralDatabaseException>(() => session.Save(false));

            Assert.Contains("Patient Id", error.Message);
            // The data service context (read by name: the tests do not reference its assembly)
            // tracks nothing.
            object context = adapter.Entities;
            Assert.Empty((System.Collections.IEnumerable)context.GetType().GetProperty("Entities").GetValue(context));
            // A failed save leaves the session unsaved.
            Assert.False(session.IsSaved);
        }
    }
}
