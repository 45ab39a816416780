using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using System.Windows.Threading;
using Common.Data.Common;
using Common.Interfaces.Access;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Services.Interfaces;
using Api = StudioDataApi;
using Earside = Common.Interfaces.Enums.Earside;
using Tests.CommonSuiteTools;
using Xunit;

namespace Tests.StudioDataApi
{
    public class StudioDataServiceTests : IDisposable
    {
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "StudioDataApiTests-" + Guid.NewGuid().ToString("N"));
        private readonly FakeDatabase m_database = new FakeDatabase();
        private readonly FakeModuleController m_controller;

        public StudioDataServiceTests()
        {
            m_controller = new FakeModuleController(m_database, new FakeConfiguration(m_root));
        }

        public void Dispose()
        {
            try { Directory.Delete(m_root, true); } catch (IOException) { }
        }

        private Api.IStudioDataService CreateService() => new Api.StudioDataService(new Api.StudioDataServer(), m_controller);

        [Fact]
        public void ClientAndDatabaseAreAnsweredFromTheDatabase()
        {
            m_database.DatabaseType = DatabaseType.SQLite;
            m_database.SelectedClient = new SimpleClient
            {
                FirstName = "Ada", LastName = "Byron", Gender = Gender.Female, DateOfBirth = new DateTime(1990, 5, 1),
                City = "Bern", ZipCode = "3000", Email = "ada@example.org", Physician = "Dr. Who",
            };

            var service = CreateService();

            var client = service.Client;
            Assert.Equal(("Ada", "Byron", Gender.Female, new DateTime(1990, 5, 1)), (client.FirstName, client.LastName, client.Gender, client.BirthDate));
            Assert.Equal(("Bern", "3000", "ada@example.org", "Dr. Who"), (client.AddressCity, client.AddressZip, client.Email, client.Physician));
            Assert.True(service.HaveDatabase);

            m_database.DatabaseType = DatabaseType.Undefined;
            Assert.False(service.HaveDatabase);
        }

        [Fact]
        public void TinnitusDataSentIsReceivedBackFromTheOpenSession()
        {
            m_controller.Sessions.Add(new SimpleSession(ModuleId.Tinnitus, Earside.Both));
            var service = CreateService();
            var data = new byte[] { 1, 2, 3, 250 };

            Assert.True(service.SendData(data));
            data[0] = 9;

            Assert.Equal(new byte[] { 1, 2, 3, 250 }, service.ReceiveData());
            var path = Path.Combine(m_root, "received.bin");
            Assert.True(service.ReceiveFile(path));
            Assert.Equal(new byte[] { 1, 2, 3, 250 }, File.ReadAllBytes(path));
        }

        [Fact]
        public void NothingToAnswerWithoutTinnitusDataOrAudiogram()
        {
            m_database.SelectedClient = new SimpleClient { FirstName = "Ada" };
            var service = CreateService();

            Assert.False(service.ReceiveFile(Path.Combine(m_root, "none.bin")));
            Assert.False(service.SendFile(Path.Combine(m_root, "missing.bin")));
            Assert.Null(service.GetAudDataPoint());
            Assert.Empty(service.GetAudiogram(Api.Earside.Right));
        }

        private class FakeDatabase : IDatabase
        {
            public IClient SelectedClient { get; set; }
            public DatabaseType DatabaseType { get; set; } = DatabaseType.SQLite;

            public event NotifyCollectionChangedEventHandler CollectionChanged;
            public event PropertyChangedEventHandler PropertyChanged;
            public event Func<bool> CanSwitchClientFunc;
            public IEnumerator<IClient> GetEnumerator() { if (SelectedClient != null) yield return SelectedClient; }
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
            public ConnectionResult Connect() => throw new NotSupportedException();
            public bool Disconnect() => true;
            public bool IsConnected => true;
            public Type SessionType => typeof(SimpleSession);
            public Type ClientType => typeof(SimpleClient);
            public Type JournalType => null;
            public IClient CreateClient() => new SimpleClient();
            public void AddClient(IClient client) => throw new NotSupportedException();
            public void Remove(IClient client) => throw new NotSupportedException();
            public bool SelectClient(IClient client) { SelectedClient = client; return true; }
            public bool SelectClient() => false;
            public ISession CreateSession(ModuleId moduleId, Earside earside) => new SimpleSession(moduleId, earside, SelectedClient);
            public ISession GetLaunchSession(string[] args) => null;
            public IJournal CreateJournal() => null;
            public IJournal GetLaunchJournal(string[] args) => null;
            public bool IsReadOnly => false;
            public bool ExecutePrint(string[] args) => false;
            public bool SaveUser(IUser user) => false;
            public bool DeleteUser(IUser user) => false;
            public ISqlDatabase SqlDb => null;
        }

        private class FakeModuleController : IModuleController
        {
            public FakeModuleController(IDatabase database, IConfiguration configuration) { Database = database; Configuration = configuration; }

            public IDatabase Database { get; }
            public IConfiguration Configuration { get; }
            public IObservableCollection<ISession> Sessions { get; } = new ObservableCollection<ISession>();
            public Dispatcher Dispatcher => Dispatcher.CurrentDispatcher;

            public event PropertyChangedEventHandler PropertyChanged;
            public IList<ModuleId> ModuleIds => new ModuleId[0];
            public IObservableCollection<IModule> Modules => null;
            public IObservableCollection<IModule> ShownModules => null;
            public IModule GetModuleIfAvailable(ModuleId moduleId) => null;
            public IModule SelectedModule { get; set; }
            public ISettingsManager SettingsManager => null;
            public IHardwareManager HardwareManager => null;
            public IHardware GetHardware(ModuleId module) => null;
            public IList<IHardware> SelectedHardware => null;
            public IEarsideController EarsideController => null;
            public IUser User => null;
            public IObservableCollection<IJournal> Journals => null;
            public void NewSession() => throw new NotSupportedException();
            public void SaveSession(ISession first, bool asNew = false) => throw new NotSupportedException();
            public bool SaveSessions(bool asNew = false) => throw new NotSupportedException();
            public void UpdateSession(ISession session) => throw new NotSupportedException();
            public void Back() => throw new NotSupportedException();
            public bool CloseApplication() => throw new NotSupportedException();
            public string ModuleTitle { get; set; }
            public ICommand ShowHelpCommand => null;
            public void ShowHelp(string target) => throw new NotSupportedException();
            public bool IsShowingJournalEditor { get; set; }
            public IDialogHelper DialogHelper => null;
            public void Print(bool direct = false) => throw new NotSupportedException();
            public IAccessManager AccessManager => null;
            public bool CheckAccess() => true;
            public IKeyboardOverrider KeyboardOverrider => null;
            public ITelemetryControl TelemetryControl => null;
            public bool ShowUI(bool doShow) => false;
        }
    }
}
