/*
 * Runs the Studio on its SQL Express back end against a SQLite file. The first test shows that a
 * client and an audiogram saved in one run come back after a restart. The second shows that
 * without a provider setting the Entity Framework model still maps onto SQL Server metadata. Each
 * test owns a StudioStart helper; Dispose tears it down and then clears SQLite's connection pools.
 * The shared xUnit collection keeps these tests from running in parallel with other tests of that
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Mapping;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Common.Config.Suite;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Common;
using Common.Data.SQLExpress;
using Common.Data.SQLExpress.EF;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Tests.CommonConfig;
using Tests.Shims;
using Xunit;

namespace Tests.SQLExpress
{
    /// <summary>
    /// The Studio on the SQL Express back end, as the program opens it when its database setting
    /// says SQL Express: the SqlProvider setting names Entity Framework's SQLite provider and
    /// SqlConnectAddress a database file whose tables an installer's script made.
    /// </summary>
    [Collection(StudioStart.Collection)]
    public class SQLExpressTests : IDisposable
    {
        /// <summary>
        /// The tables and columns the model maps to, with SQLite autoincrement keys and cascading
        /// deletes. The ear table is seeded with its three fixed rows because Tests.EarSideId
        /// refers to it.
        /// </summary>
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
CREATE TABLE Examiners (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserId int NOT NULL REFERENCES Users(id) ON DELETE CASCADE, CreatedDate datetime);
INSERT INTO TestEars VALUES (0, 'Left'), (1, 'Right'), (2, 'Both');";

        /// <summary>
        /// The database type tells the started Studio which back end to open.
        /// </summary>
        private readonly StudioStart m_studio = new StudioStart { Database = DatabaseType.SQLExpress };

        public void Dispose()
        {
            m_studio.Dispose();
            // This runs after the Studio is disposed and releases pooled SQLite connections that
            // could still hold the test's database file.
            SQLiteConnection.ClearAllPools();
        }

        [Fact]
        public void TheStudioKeepsAClientAndItsAudiogramInTheDatabase()
        {
            // The installer: the database file with its tables, and the settings that name it.
            var file = Path.Combine(Directory.CreateDirectory(m_studio.Root).FullName, "SelviTixDB.sqlite");
            // The file is created and the whole script runs in one command before any Studio
            // starts, as an installer would leave it.
            SQLiteConnection.CreateFile(file);
            using (var connection = new SQLiteConnection("Data Source=" + file))
            using (var command = new SQLiteCommand(Schema, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
            // Constructing the test configuration also registers it as the shared suite
            // configuration, so the settings saved through it are the ones the Studio reads when
            // it starts.
            var configuration = new TestConfiguration(m_studio.Root);
            // The provider is set to Entity Framework's SQLite provider and the connect address to
            // the file path, not a server name, and both are saved before the Studio starts.
            var settings = configuration.SettingsManager.GetSetting<DatabaseSettings>();
            (settings.SqlProvider, settings.SqlConnectAddress) = (SelviTixDBConfiguration.SQLiteProvider, file);
            configuration.SettingsManager.Save();

            var main = m_studio.Start();
            Assert.IsType<SQLExpressDB>(main.Database);
            m_studio.NewClient();
            var dataSet = new AudiometryDataSet();
            var curve = dataSet.CreateCurve();
            (curve.Earside, curve.ThresholdType, curve.AudioMode, curve.TransducerData) = (Earside.Left, ThresholdType.Threshold, AudioMode.HL, new TransducerData { Type = TransducerType.AC });
            curve.Add(new AudiometryDataPoint(1000, 35));
            dataSet.Add(curve);
            main.Sessions.Single(s => s.ModuleId == ModuleId.Aud).Add(dataSet);
            // Answers Yes only to the save-session dialog and cancels any other, so the save goes
            // through without other prompts.
            m_studio.Dialogs.Answer = dialog => dialog is SaveSessionDialogViewModel ? ButtonType.Yes : ButtonType.Cancel;
            main.SaveSessionCommand.Execute(null);

            // After the restart, the client and the point can only come from the database file.
            main = m_studio.Restart();
            m_studio.FindClient("jane");
            Assert.Equal("Doe", main.Database.SelectedClient.LastName);
            // The session, data set, curve and point lists must each hold exactly one item, so
            // Single fails if the save stored anything twice.
            var point = main.Sessions.Single(s => s.ModuleId == ModuleId.Aud).OfType<AudiometryDataSet>().Single().Single().Single();
            Assert.Equal((1000, 35.0), (point.Frequency, point.Level));
        }

        [Fact]
        public void WithoutAProviderSettingTheModelMapsOnSqlServer()
        {
            // Only registers the configuration; no provider setting is written, so the default
            // provider applies.
            new TestConfiguration(m_studio.Root);
            // Entity Framework takes the model's configuration (SelviTixDBConfiguration) when the program's context is first made.
            new SelviTixDBEntities().Dispose();
            // The connection string is built from the registered configuration. GenerateViews
            // compiles the mapping views and puts any mapping errors into the list instead of
            // throwing.
            using (var connection = new EntityConnection(ConnectionStringBuilder.Construct()))
            {
                var store = (StoreItemCollection)connection.GetMetadataWorkspace().GetItemCollection(DataSpace.SSpace);
                var mapping = (StorageMappingItemCollection)connection.GetMetadataWorkspace().GetItemCollection(DataSpace.CSSpace);
                var errors = new List<EdmSchemaError>();
                mapping.GenerateViews(errors);

                // The store metadata names SqlClient although no server is contacted, since the
                // mapping check needs only metadata.
                Assert.Equal("System.Data.SqlClient", store.ProviderInvariantName);
                Assert.Empty(errors);
            }
        }
    }
}
