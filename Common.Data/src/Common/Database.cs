/*
 * Keeps the suite's clients both in a SQLite file and in memory, as an observable list of IClient.
 * Connect opens the file, makes sure the four tables exist, loads every client row from its JSON
 * and registers itself with DatabaseManager. Client's Save, Load and RemoveFromDatabase find the
 * database there. Sessions and journals point at their client's row id and are read only when that
 * client is selected. Writes need an open file and a database that was neither built read-only nor
 * is disconnected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Common.Data.Sql;
using Common.Interfaces.Access;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Collections;

namespace Common.Data.Common
{
    /// <summary>
    /// The suite's own client database: a SQLite file holding the clients, their sessions, the
    /// tests of the sessions and the journals. Built unconnected it holds no file and is read-only.
    /// </summary>
    public class Database : AsyncObservableCollection<IClient>, ILocalDatabase
    {
        /// <summary>
        /// Null for the unconnected database; DatabaseType and Connect both test it.
        /// </summary>
        private readonly string m_filePath;
        private readonly bool m_isReadOnly;
        private SQLiteDatabase m_sqlDb;
        private IClient m_selectedClient;
        private bool m_isConnected;

        /// <summary>
        /// An unconnected database: no file, nothing can be stored.
        /// </summary>
        public Database(bool unconnected)
        {
            // With the path left null, Connect returns NotConnected, so this instance never opens
            // a file or stores anything.
            m_isReadOnly = true;
        }

        public Database(string filePath, bool isReadOnly)
        {
            m_filePath = filePath;
            m_isReadOnly = isReadOnly;
        }

        /// <summary>
        /// SelectClient asks each handler separately, and a single false return blocks the switch.
        /// </summary>
        public event Func<bool> CanSwitchClientFunc;

        public Func<bool> SelectClientAction { get; set; }

        public bool IsConnected
        {
            get => m_isConnected;
            private set { m_isConnected = value; OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(IsConnected))); }
        }

        public DatabaseType DatabaseType => m_filePath == null ? DatabaseType.None : DatabaseType.Local;
        public Type SessionType => typeof(Session);
        public Type ClientType => typeof(Client);
        public Type JournalType => typeof(Journal);
        /// <summary>
        /// Even a writable file counts as read-only until Connect succeeds and again after
        /// Disconnect.
        /// </summary>
        public bool IsReadOnly => m_isReadOnly || !m_isConnected;
        public ISqlDatabase SqlDb => m_sqlDb;
        public IClient SelectedClient => m_selectedClient;

        /// <summary>
        /// Opens (or creates) the file with its tables and reads the clients; the database becomes
        /// the one the suite works on.
        /// </summary>
        public ConnectionResult Connect()
        {
            if (m_filePath == null)
                return ConnectionResult.NotConnected;
            // A missing file stops the connection only when read-only; a writable database goes on
            // to open the path.
            if (!File.Exists(m_filePath) && m_isReadOnly)
                return ConnectionResult.NoDatabaseFile;
            // GetFullPath runs first, so a bare name such as clients.db still yields the current
            // directory rather than an empty one.
            var directory = Path.GetDirectoryName(Path.GetFullPath(m_filePath));
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            m_sqlDb = new SQLiteDatabase();
            // If the open or any table creation fails, the connection is disposed and the field
            // reset, so SqlDb stays null and IsConnected keeps its value.
            if (!m_sqlDb.Open(m_filePath) || !CreateTables())
            {
                m_sqlDb.Dispose();
                m_sqlDb = null;
                return ConnectionResult.Error;
            }

            // The in-memory list is emptied before reading, so connecting again does not list the
            // clients twice.
            Clear();
            foreach (DataRow row in m_sqlDb.GetDataTable("select * from clients").Rows)
            {
                var client = new Client { SqlId = Convert.ToInt64(row["id"]) };
                // The row id comes from its column and everything else from the JSON. Adding the
                // client directly, not through AddClient, keeps the loaded row from being written
                // again.
                JsonConvert.PopulateObject((string)row["data"], client);
                base.Add(client);
            }

            IsConnected = true;
            // Registering here is what lets Client.Save, Load and RemoveFromDatabase reach this
            // instance.
            DatabaseManager.Database = this;
            return ConnectionResult.Ok;
        }

        private bool CreateTables()
        {
            var tables = new Dictionary<string, Dictionary<string, string>>
            {
                ["clients"] = new Dictionary<string, string> { ["id"] = "INTEGER PRIMARY KEY AUTOINCREMENT", ["guid"] = "TEXT", ["data"] = "TEXT" },
                ["sessions"] = new Dictionary<string, string> { ["id"] = "INTEGER PRIMARY KEY AUTOINCREMENT", ["guid"] = "TEXT", ["clientid"] = "INTEGER", ["createdate"] = "TEXT", ["moduleid"] = "TEXT", ["earside"] = "TEXT" },
                ["tests"] = new Dictionary<string, string> { ["id"] = "INTEGER PRIMARY KEY AUTOINCREMENT", ["guid"] = "TEXT", ["sessionid"] = "INTEGER", ["testtype"] = "INTEGER", ["dataversion"] = "INTEGER", ["data"] = "BLOB" },
                ["journals"] = new Dictionary<string, string> { ["id"] = "INTEGER PRIMARY KEY AUTOINCREMENT", ["guid"] = "TEXT", ["clientid"] = "INTEGER", ["createdate"] = "TEXT", ["dataversion"] = "INTEGER", ["data"] = "BLOB" },
            };
            // All stops at the first table that neither exists nor can be created. Tables that
            // already exist are kept without their columns being checked.
            return tables.All(t => m_sqlDb.DoesTableExist(t.Key) || m_sqlDb.CreateTable(t.Key, t.Value));
        }

        public bool Disconnect()
        {
            // When no connection is open, the close is skipped. The clients stay in the list; only
            // the file connection is dropped.
            m_sqlDb?.Close();
            m_sqlDb = null;
            IsConnected = false;
            return true;
        }

        public IClient CreateClient() => new Client();

        /// <summary>
        /// Adds the client to the list and, when connected, stores it.
        /// </summary>
        public void AddClient(IClient client)
        {
            // A client of another IClient type, or any client while no file is open, is only
            // listed. A client whose save fails is still listed.
            if (client is Client local && m_sqlDb != null)
                SaveClient(local);
            base.Add(client);
        }

        public new void Remove(IClient client)
        {
            // The stored rows go first, then a selected client is deselected, and only then does
            // the client leave the list.
            client.RemoveFromDatabase();
            if (m_selectedClient == client)
                SelectClient(null);
            base.Remove(client);
        }

        internal bool SaveClient(Client client)
        {
            if (m_sqlDb == null || IsReadOnly)
                return false;
            var data = new Dictionary<string, object>
            {
                ["guid"] = client.Guid.ToString(),
                ["data"] = JsonConvert.SerializeObject(client.Clone()),
            };
            // The first save inserts the row and keeps its id; later saves update that row.
            // Example: a client given SqlId 5 by its insert is saved next time with "where id =
            // 5".
            if (client.SqlId == null)
                client.SqlId = m_sqlDb.Insert("clients", data);
            else if (!m_sqlDb.ExecuteNonQuery("update clients set guid = @0, data = @1 where id = @2", out _, data["guid"], data["data"], client.SqlId))
                return false;
            // False when the insert returned no id.
            return client.SqlId != null;
        }

        /// <summary>
        /// Reads the client's sessions and journals from the file.
        /// </summary>
        internal bool LoadClient(Client client)
        {
            if (m_sqlDb == null || client.SqlId == null)
                return false;
            // Both lists are cleared first, so loading again replaces their contents rather than
            // appending to them.
            client.Sessions.Clear();
            foreach (DataRow row in m_sqlDb.GetDataTable("select * from sessions where clientid = @0", client.SqlId).Rows)
            {
                // A module or ear text that cannot be parsed leaves the enum's default value, and
                // the session is still loaded.
                Enum.TryParse((string)row["moduleid"], out ModuleId moduleId);
                Enum.TryParse((string)row["earside"], out Earside earside);
                client.Sessions.Add(new Session(moduleId, earside, client, row));
            }
            client.Journals.Clear();
            foreach (DataRow row in m_sqlDb.GetDataTable("select * from journals where clientid = @0", client.SqlId).Rows)
                client.Journals.Add(new Journal(client, row));
            return true;
        }

        internal void RemoveClient(Client client)
        {
            if (m_sqlDb == null || client.SqlId == null)
                return;
            // ToList copies the sessions before any of them is removed; OfType skips sessions of
            // other types.
            foreach (var session in client.Sessions.OfType<Session>().ToList())
                session.RemoveFromDatabase();
            m_sqlDb.Delete("journals", "clientid = @0", client.SqlId);
            m_sqlDb.Delete("clients", "id = @0", client.SqlId);
            // Clearing SqlId means a later Save inserts the client as a new row.
            client.SqlId = null;
        }

        /// <summary>
        /// Selects the client (null deselects) unless a listener refuses the switch; the client's
        /// sessions and journals are read on selection.
        /// </summary>
        public bool SelectClient(IClient client)
        {
            // Selecting the same client again neither asks the listeners nor reloads anything.
            if (client == m_selectedClient)
                return true;
            // Every handler is called in turn until one returns false; invoking the delegate once
            // would return only the last handler's answer.
            if (CanSwitchClientFunc != null && CanSwitchClientFunc.GetInvocationList().Cast<Func<bool>>().Any(f => !f()))
                return false;
            // Load runs before the switch, so listeners told of the new SelectedClient find its
            // sessions and journals already read.
            client?.Load();
            m_selectedClient = client;
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(SelectedClient)));
            return true;
        }

        /// <summary>
        /// Lets the user pick a client through the action the program hands in.
        /// </summary>
        public bool SelectClient() => SelectClientAction?.Invoke() ?? false;

        /// <summary>
        /// New sessions and journals are bound to the client selected at that moment, which may be
        /// null.
        /// </summary>
        public ISession CreateSession(ModuleId moduleId, Earside earside) => new Session(moduleId, earside, m_selectedClient);

        /// <summary>
        /// Launch arguments, printing and user storage are not handled here; these members return
        /// null or false.
        /// </summary>
        public ISession GetLaunchSession(string[] args) => null;

        public IJournal CreateJournal() => new Journal(m_selectedClient as Client);

        public IJournal GetLaunchJournal(string[] args) => null;

        public bool ExecutePrint(string[] args) => false;

        public bool SaveUser(IUser user) => false;

        public bool DeleteUser(IUser user) => false;

        public void Dispose() => Disconnect();
    }
}
