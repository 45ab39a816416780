/*
 * Serves as the local database front end: it holds the in-memory client list, tracks the selected
 * client and raises collection and property change events. Connect opens the entity context, turns
 * each stored Patient row into a SQLExpressClient and, on success, registers itself as
 * DatabaseManager.Database. Any failure there is logged, shown to the user and reported as
 * InvalidCredentials. Removing a client deletes its row first, then updates the list and the
 * selection. Saving and deleting users works directly on the Users set, each call in its own
 * context.
 */
using Common.Config.Suite;
using Common.Data.Common;
using Common.Data.SQLExpress.EF;
using Common.Interfaces.Access;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Common.Data.SQLExpress
{
    public class SQLExpressDB : IDatabase, ILocalDatabase
    {
        public static bool Exists
        {
            get
            {
                // Any exception, such as an unreachable server, yields false, so callers cannot
                // tell a missing database from a failed connection.
                try
                {
                    using (SelviTixDBEntities db = new SelviTixDBEntities())
                    {
                        return db.Database.Exists();
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Clients in load order; the indices sent with CollectionChanged refer to positions in
        /// this list.
        /// </summary>
        private readonly List<IClient> m_clients = new List<IClient>();
        /// <summary>
        /// An event of Func&lt;bool&gt;: invoking it with several handlers returns only the last
        /// handler's result.
        /// </summary>
        public event Func<bool> CanSwitchClientFunc;
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        public Func<bool> SelectClientAction { get; set; }
        public bool IsConnected { get; set; } = false;
        public DatabaseType DatabaseType => DatabaseType.SQLExpress;
        public Type SessionType => typeof(SQLExpressSession);
        public Type ClientType => typeof(SQLExpressClient);
        public Type JournalType => typeof(SQLExpressJournal);
        public IClient SelectedClient { get; set; }
        public void AddClient(IClient client)
        {
            m_clients.Add(client);
            // Add appends, so the new item's index is Count - 1.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, client, m_clients.Count - 1));
        }
        public ConnectionResult Connect()
        {
            try
            {
                using (SelviTixDBEntities db = new SelviTixDBEntities())
                {
                    // Opening explicitly makes connection failures surface here, before any query
                    // runs.
                    db.Database.Connection.Open();

                    // All patients are loaded at once, and adding them here raises no
                    // CollectionChanged.
                    List<Patient> patientsView = db.Patients.ToList();
                    foreach (Patient data in patientsView)
                    {
                        // Assigning the names through their setters also builds each client's
                        // SearchString.
                        m_clients.Add(new SQLExpressClient()
                        {
                            ClientId = data.id,
                            Guid = data.uniqueid != null ? data.uniqueid.GetValueOrDefault() : Guid.NewGuid(),
                            FirstName = data.firstname,
                            LastName = data.lastname,
                            Gender = (Gender)Enum.ToObject(typeof(Gender), data.gender),
                            DateOfBirth = data.birthdate != null && data.birthdate != "" ? DateTime.ParseExact(data.birthdate, "yyyyMMddHHmmss", CultureInfo.InvariantCulture) : null as DateTime?,
                            SSN = data.pid,
                            Address1 = data.address,
                            Address2 = data.address2,
                            City = data.city,
                            ZipCode = data.zipcode,
                            State = data.state,
                            HomePhone = data.telephone,
                            MobilePhone = data.mobile,
                            Email = data.email,
                            CreatedDate = DateTime.ParseExact(data.createdate, "yyyyMMddHHmmss", CultureInfo.InvariantCulture),
                            IsActive = data.active.HasValue ? data.active.Value : false,
                            Physician = data.physician,
                            Comment = data.remarks,
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                IsConnected = false;

                ErrorLogger.Log("SqlDatabase", ex);

                SuiteProps.WarningMessageBox(ex.Message);

                // Every exception is reported as InvalidCredentials, whatever its cause.
                return ConnectionResult.InvalidCredentials;
            }
            // Registration and IsConnected happen only after all clients loaded without error.
            DatabaseManager.Database = this;
            IsConnected = true;

            return ConnectionResult.Ok;
        }
        public IClient CreateClient() => new SQLExpressClient();
        /// <summary>
        /// New journals and sessions bind to whichever client is selected at creation time, or null
        /// if none is selected.
        /// </summary>
        public IJournal CreateJournal() => new SQLExpressJournal(SelectedClient);
        public ISession CreateSession(ModuleId moduleId, Earside earside) => new SQLExpressSession(moduleId, earside, SelectedClient);
        public bool Disconnect() => true;
        public void Dispose() { }
        public bool ExecutePrint(string[] args) => throw new NotImplementedException();
        public IEnumerator<IClient> GetEnumerator() => m_clients.GetEnumerator();
        public IJournal GetLaunchJournal(string[] args) => null;
        public ISession GetLaunchSession(string[] args) => null;
        public void Remove(IClient client)
        {
            // The database row goes first; if that throws, the list, selection and events are left
            // untouched.
            client.RemoveFromDatabase();

            // The index is taken before removal so the Remove event can report it; it is -1 if the
            // client was not in the list.
            int index = m_clients.IndexOf(client);
            m_clients.Remove(client);
            if (SelectedClient == client)
            {
                SelectedClient = null;
                OnPropertyChanged(nameof(SelectedClient));
            }
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, client, index));
        }
        public bool SelectClient(IClient client)
        {
            // With no handler attached, switching is always allowed.
            if (CanSwitchClientFunc == null || CanSwitchClientFunc())
            {
                SelectedClient = client;
                OnPropertyChanged(nameof(SelectedClient));
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// True only when an action is set and it returns true.
        /// </summary>
        public bool SelectClient() => SelectClientAction?.Invoke() == true;
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public bool SaveUser(IUser user)
        {
            try
            {
                using (SelviTixDBEntities db = new SelviTixDBEntities())
                {
                    SQLExpress.EF.User entity = new SQLExpress.EF.User();
                    Examiner entity1 = new Examiner();
                    // Users are matched by Guid: a new one is inserted together with a linked
                    // Examiner, while an existing one has only its password, access levels and
                    // updateddate changed, not its name.
                    SQLExpress.EF.User exUser = db.Users.Where(x => x.guid == user.Guid).FirstOrDefault();
                    if (exUser == null)
                    {
                        entity.guid = user.Guid;
                        entity.username = user.Name;
                        entity.password = user.Password;
                        entity.createddate = DateTime.Now;
                        entity1.CreatedDate = DateTime.Now;
                        entity.HighestAccessLevel = (int)user.HighestAccessLevel;
                        entity.DefaultAccessLevel = (int)user.DefaultAccessLevel;
                        entity.active = true;
                        entity.Examiners.Add(entity1);
                        db.Users.Add(entity);
                        db.SaveChanges();
                    }
                    else
                    {
                        exUser.password = user.Password;
                        exUser.updateddate = DateTime.Now;
                        exUser.HighestAccessLevel = (int)user.HighestAccessLevel;
                        exUser.DefaultAccessLevel = (int)user.DefaultAccessLevel;
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("SqlDatabase", ex);
                SuiteProps.WarningMessageBox(ex.Message);
                return false;
            }

            return true;
        }
        public bool DeleteUser(IUser user)
        {
            try
            {
                using (SelviTixDBEntities db = new SelviTixDBEntities())
                {
                    // A user that does not exist counts as a successful delete; errors return
                    // false without logging, unlike SaveUser.
                    SQLExpress.EF.User entity = db.Users.Where(x => x.guid == user.Guid).FirstOrDefault();
                    if (entity != null)
                    {
                        db.Users.Remove(entity);
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        public IList<ModuleId> CanLoadSessions { get; set; }
        public ISqlDatabase SqlDb => throw new NotImplementedException();
        public bool IsReadOnly => false;
    }
}
