using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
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
using Himsa.Noah.IMC;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Services.Interfaces;

namespace Tests.CommonImc
{
    /// <summary>The IMC host program: takes the server when it is ready and collects what it sends.</summary>
    internal class FakeImcHost : IIMCClient
    {
        private readonly ManualResetEventSlim m_ready = new ManualResetEventSlim();
        private readonly BlockingCollection<object> m_received = new BlockingCollection<object>();

        public IIMCServerEx Server { get; private set; }

        public void ServerReady(ref object server)
        {
            Server = (IIMCServerEx)server;
            m_ready.Set();
        }

        public void DataReady(object data) => m_received.Add(data);

        public void WaitForServer() => Assert(m_ready.Wait(5000), "server not ready");

        public int Command(Himsa.IMC2.DataDefinitions.IMCCommandEnum command, int info = 0, object data = null) => Command(command, info, ref data);

        public int Command(Himsa.IMC2.DataDefinitions.IMCCommandEnum command, int info, ref object data)
        {
            var result = -1;
            Server.CommandEx((int)command, info, ref data, ref result);
            return result;
        }

        /// <summary>The next message of this kind that matches, skipping the others (heartbeats).</summary>
        public T Next<T>(Func<T, bool> match)
        {
            while (m_received.TryTake(out var item, 5000))
            {
                if (item is T t && match(t))
                    return t;
            }
            throw new TimeoutException("no " + typeof(T).Name + " came");
        }

        private static void Assert(bool condition, string message)
        {
            if (!condition)
                throw new TimeoutException(message);
        }
    }

    internal class FakeSettingsManager : ISettingsManager
    {
        private readonly IRootSettings[] m_settings;
        public FakeSettingsManager(params IRootSettings[] settings) { m_settings = settings; }
        public T GetSetting<T>() where T : class, IRootSettings => Array.Find(m_settings, s => s is T) as T;
        public bool IsReadOnly { get; set; }
        public IUser User { get; set; }
        public Func<IRootSettings, bool> CanSaveSettings { get; set; }
        public void Load(IUser user) => throw new NotSupportedException();
        public void Save() => throw new NotSupportedException();
        public bool SaveSetting<T>(string fileName = null) where T : class, IRootSettings => throw new NotSupportedException();
        public bool SaveSetting<T>(T settings, string fileName = null) where T : class, IRootSettings => throw new NotSupportedException();
        public IList<ModuleId> GetExportModules() => throw new NotSupportedException();
        public bool Export(string filePath, ModuleId[] moduleIds = null) => throw new NotSupportedException();
        public bool Import(string filePath) => throw new NotSupportedException();
    }

    internal class TestSession : BaseSession
    {
        public TestSession(ModuleId moduleId, Earside earside) : base(moduleId, earside) { }
        public int Saved { get; private set; }
        public override Guid Guid { get; protected set; } = Guid.NewGuid();
        public override bool Save(bool asNew = false) { Saved++; return true; }
        protected override bool Load() => true;
        public override object Clone() => throw new NotSupportedException();
    }

    internal class TestClient : ClientData, IClient
    {
        public IObservableCollection<ISession> Sessions { get; } = new ObservableCollection<ISession>();
        public IObservableCollection<IJournal> Journals { get; } = new ObservableCollection<IJournal>();
        public void Add(ISession session) { session.Client = this; Sessions.Add(session); }
        public void Remove(ISession session) => Sessions.Remove(session);
        public void Add(IJournal journal) => Journals.Add(journal);
        public void Remove(IJournal journal) => Journals.Remove(journal);
        public bool Save() => true;
        public bool Load() => true;
        public void RemoveFromDatabase() { }
    }

    internal class TestDatabase : IDatabase
    {
        public IClient SelectedClient { get; } = new TestClient();
        public ISession CreateSession(ModuleId moduleId, Earside earside) => new TestSession(moduleId, earside);
        public bool IsReadOnly => false;
        public IEnumerator<IClient> GetEnumerator() => ((IEnumerable<IClient>)new[] { SelectedClient }).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public event NotifyCollectionChangedEventHandler CollectionChanged { add { } remove { } }
        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
        public event Func<bool> CanSwitchClientFunc { add { } remove { } }
        public ConnectionResult Connect() => throw new NotSupportedException();
        public bool Disconnect() => true;
        public bool IsConnected => true;
        public DatabaseType DatabaseType => default;
        public Type SessionType => typeof(TestSession);
        public Type ClientType => typeof(TestClient);
        public Type JournalType => null;
        public IClient CreateClient() => throw new NotSupportedException();
        public void AddClient(IClient client) => throw new NotSupportedException();
        public void Remove(IClient client) => throw new NotSupportedException();
        public bool SelectClient(IClient client) => false;
        public bool SelectClient() => false;
        public ISession GetLaunchSession(string[] args) => null;
        public IJournal CreateJournal() => null;
        public IJournal GetLaunchJournal(string[] args) => null;
        public bool ExecutePrint(string[] args) => false;
        public bool SaveUser(IUser user) => false;
        public bool DeleteUser(IUser user) => false;
        public ISqlDatabase SqlDb => null;
    }

    /// <summary>The Studio's module controller as the IMC link sees it, on the test thread's dispatcher.</summary>
    internal class FakeModuleController : IModuleController
    {
        private readonly IHardware m_remHardware;
        public FakeModuleController(IHardware remHardware, ISettingsManager settings)
        {
            m_remHardware = remHardware;
            SettingsManager = settings;
        }
        public TestDatabase TestDatabase { get; } = new TestDatabase();
        public IDatabase Database => TestDatabase;
        public ISettingsManager SettingsManager { get; }
        /// <summary>As the Studio's: the device selected for the hardware the module needs, here only REM's.</summary>
        public IHardware GetHardware(ModuleId module) => module.HardwareNeeded() == ModuleId.Rem ? m_remHardware : null;
        public Dispatcher Dispatcher => Dispatcher.CurrentDispatcher;
        public bool CheckAccess() => Dispatcher.CheckAccess();
        public int Closed { get; private set; }
        public bool CloseApplication() { Closed++; return true; }
        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
        public IList<ModuleId> ModuleIds => null;
        public IObservableCollection<IModule> Modules => null;
        public IObservableCollection<IModule> ShownModules => null;
        public IModule GetModuleIfAvailable(ModuleId moduleId) => null;
        public IModule SelectedModule { get; set; }
        public IConfiguration Configuration => null;
        public IHardwareManager HardwareManager => null;
        public IList<IHardware> SelectedHardware => null;
        public IEarsideController EarsideController => null;
        public IUser User => null;
        public IObservableCollection<ISession> Sessions => null;
        public IObservableCollection<IJournal> Journals => null;
        public void NewSession() { }
        public void SaveSession(ISession first, bool asNew = false) { }
        public bool SaveSessions(bool asNew = false) => false;
        public void UpdateSession(ISession session) { }
        public void Back() { }
        public string ModuleTitle { get; set; }
        public ICommand ShowHelpCommand => null;
        public void ShowHelp(string target) { }
        public bool IsShowingJournalEditor { get; set; }
        public IDialogHelper DialogHelper => null;
        public void Print(bool direct = false) { }
        public IAccessManager AccessManager => null;
        public IKeyboardOverrider KeyboardOverrider => null;
        public ITelemetryControl TelemetryControl => null;
        public bool ShowUI(bool doShow) => false;
    }
}
