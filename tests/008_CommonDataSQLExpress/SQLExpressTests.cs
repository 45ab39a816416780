using Common.Data.Common;
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Mapping;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Common.Config.Suite;
using Common.Data.SQLExpress;
using Common.Data.SQLExpress.EF;
using Common.Data.Tinnitus;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Tests.CommonConfig;
using Xunit;

namespace Tests.SQLExpress
{
    /// <summary>
    /// The SQL Express back end on a real database: the SqlProvider setting names Entity Framework's
    /// SQLite provider and SqlConnectAddress a database file, laid out as the model's tables.
    /// </summary>
    public class SQLExpressTests : IDisposable
    {
        private const string Schema = @"
CREATE TABLE Clinics (id INTEGER PRIMARY KEY AUTOINCREMENT);
CREATE TABLE Patients (id INTEGER PRIMARY KEY AUTOINCREMENT, uniqueid uniqueidentifier, clinic_id int REFERENCES Clinics(id),
  createdate nvarchar, updatedate nvarchar, birthdate nvarchar, expected_birthdate nvarchar, gender int, pid nvarchar, insurer nvarchar,
  insurancenumber nvarchar, insured bit, billingnumber nvarchar, alternate_pid nvarchar, mothersname nvarchar, firstname nvarchar,
  lastname nvarchar, initials nvarchar, occupation nvarchar, address nvarchar, address2 nvarchar, zipcode nvarchar, city nvarchar,
  state nvarchar, county nvarchar, municipal nvarchar, country_id int, telephone nvarchar, fax nvarchar, mobile nvarchar, email nvarchar,
  remarks nvarchar, xml_info nvarchar, image_id int, is_imported bit, import_source nvarchar, physician nvarchar, referred_by nvarchar,
  category_1 nvarchar, category_2 nvarchar, category_3 nvarchar, category_4 nvarchar, category_5 nvarchar, category_6 nvarchar,
  category_7 nvarchar, active bit, tracking_id nvarchar, tracked bit);
CREATE TABLE Sessions (id INTEGER PRIMARY KEY AUTOINCREMENT, module_id uniqueidentifier, application_id uniqueidentifier,
  createdate nvarchar, updatedate nvarchar, sessionname nvarchar, session_description nvarchar, session_settings nvarchar,
  meta_data nvarchar, examiner_id int, patient_id int REFERENCES Patients(id) ON DELETE CASCADE, major_version int, minor_version int,
  exported_to nvarchar, stage int, report nvarchar, facility nvarchar, report_path nvarchar, screenername nvarchar, image nvarchar);
CREATE TABLE TestEars (Id int PRIMARY KEY, EarSide nvarchar);
CREATE TABLE TestStatus (Id int PRIMARY KEY, Status nvarchar);
CREATE TABLE Tests (id INTEGER PRIMARY KEY AUTOINCREMENT, SessionId int NOT NULL REFERENCES Sessions(id) ON DELETE CASCADE,
  TestSettings nvarchar, TestData blob, TestDataPublic nvarchar, Image nvarchar, TestStatusId int REFERENCES TestStatus(Id),
  Testname nvarchar, PathologyInfo nvarchar, EarSideId int REFERENCES TestEars(Id));
CREATE TABLE Journals (JournalId INTEGER PRIMARY KEY AUTOINCREMENT, PatientId int NOT NULL REFERENCES Patients(id) ON DELETE CASCADE,
  ModuleId nvarchar, JournalData blob, Active bit NOT NULL, CreatedDate datetime NOT NULL, UpdatedDate datetime);
CREATE TABLE Users (id INTEGER PRIMARY KEY AUTOINCREMENT, guid uniqueidentifier, createddate datetime, updateddate datetime,
  username nvarchar, password nvarchar, HighestAccessLevel int, DefaultAccessLevel int, active bit);
CREATE TABLE Examiners (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserId int NOT NULL REFERENCES Users(id) ON DELETE CASCADE, CreatedDate datetime);";

        private readonly DatabaseSettings m_settings;
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "SQLExpressTests_" + Guid.NewGuid().ToString("N"));

        public SQLExpressTests()
        {
            Directory.CreateDirectory(m_root);
            // xunit runs shadow copies of the assemblies, and Mono looks for SQLite's native library
            // beside System.Data.SQLite.dll: put the one of the output folder there.
            string shadow = Path.Combine(Path.GetDirectoryName(typeof(SQLiteConnection).Assembly.Location), "SQLite.Interop.dll");
            if (!File.Exists(shadow))
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SQLite.Interop.dll"), shadow);
            }
            var settings = m_settings = new TestConfiguration(m_root).SettingsManager.GetSetting<DatabaseSettings>();
            settings.SqlProvider = SelviTixDBConfiguration.SQLiteProvider;
            settings.SqlConnectAddress = Path.Combine(m_root, "SelviTixDB.sqlite");

            SQLiteConnection.CreateFile(settings.SqlConnectAddress);
            using (var connection = new SQLiteConnection("Data Source=" + settings.SqlConnectAddress))
            {
                connection.Open();
                using (var command = new SQLiteCommand(Schema, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
            // The ear sides that test rows refer to.
            using (var db = new SelviTixDBEntities())
            {
                foreach (Earside earside in new[] { Earside.Left, Earside.Right, Earside.Both })
                {
                    db.TestEars.Add(new TestEar { Id = (int)earside, EarSide = earside.ToString() });
                }
                db.SaveChanges();
            }
        }

        public void Dispose()
        {
            // Connect makes this the suite's database; the next tests start without one.
            DatabaseManager.Close();
            SQLiteConnection.ClearAllPools();
            Directory.Delete(m_root, true);
        }

        private static SQLExpressDB Connect()
        {
            var database = new SQLExpressDB();
            Assert.Equal(ConnectionResult.Ok, database.Connect());
            return database;
        }

        [Fact]
        public void ClientIsSavedFoundEditedAndKeepsItsSessionAndJournal()
        {
            Assert.True(SQLExpressDB.Exists);
            var database = Connect();
            Assert.Empty(database);

            IClient client = database.CreateClient();
            client.FirstName = "Ada";
            client.LastName = "Byron";
            client.Gender = Gender.Female;
            client.DateOfBirth = new DateTime(1990, 12, 10);
            Assert.True(client.Save());
            Assert.NotNull(client.ClientId);

            IClient found = Connect().Single();
            Assert.Equal(client.Guid, found.Guid);
            Assert.Equal(client.ClientId, found.ClientId);
            Assert.Equal("Ada", found.FirstName);
            Assert.Equal(Gender.Female, found.Gender);
            Assert.Equal(new DateTime(1990, 12, 10), found.DateOfBirth);

            found.LastName = "King";
            Assert.True(found.Save());

            database = Connect();
            IClient edited = database.Single();
            Assert.Equal("King", edited.LastName);
            Assert.Equal(client.ClientId, edited.ClientId);

            // SelectClient would also tell DatabaseManager, which switches clients on the WPF dispatcher.
            database.SelectedClient = edited;
            ISession session = database.CreateSession(ModuleId.Tinnitus, Earside.Right);
            session.Add(new TinnitusDataSet { LegacyData = new byte[] { 1, 2, 3 } });
            session.Save();
            Assert.True(session.IsInDatabase);

            IJournal journal = database.CreateJournal();
            journal.TextData = new byte[] { 4, 5, 6 };
            journal.Save();
            Assert.True(journal.IsInDatabase);

            IClient loaded = Connect().Single();
            ISession loadedSession = Assert.Single(loaded.Sessions);
            Assert.Equal(ModuleId.Tinnitus, loadedSession.ModuleId);
            Assert.Equal(Earside.Right, loadedSession.Earside);
            var dataSet = Assert.IsType<TinnitusDataSet>(Assert.Single(loadedSession));
            Assert.Equal(new byte[] { 1, 2, 3 }, dataSet.LegacyData);
            IJournal loadedJournal = Assert.Single(loaded.Journals);
            Assert.Equal(new byte[] { 4, 5, 6 }, loadedJournal.TextData);
        }

        [Fact]
        public void WithoutAProviderSettingTheModelMapsOnSqlServer()
        {
            m_settings.SqlProvider = null;
            m_settings.SqlConnectAddress = null;

            using (var connection = new EntityConnection(ConnectionStringBuilder.Construct()))
            {
                var store = (StoreItemCollection)connection.GetMetadataWorkspace().GetItemCollection(DataSpace.SSpace);
                var mapping = (StorageMappingItemCollection)connection.GetMetadataWorkspace().GetItemCollection(DataSpace.CSSpace);
                var errors = new List<EdmSchemaError>();
                mapping.GenerateViews(errors);

                Assert.Equal("System.Data.SqlClient", store.ProviderInvariantName);
                Assert.Empty(errors);
            }
        }
    }
}
