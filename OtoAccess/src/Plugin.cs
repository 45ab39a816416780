/*
 * Adapts an Atlas database connection to the app's IDatabase. OtoAccessDatabase.Connect calls
 * OtoAccessHelper.Connect, which creates the Atlas database singleton and requires a logged-in
 * user. It then keeps that database, wraps the selected patient as the single client in its
 * collection, and registers itself with DatabaseManager. New sessions and journals are tied to the
 * selected patient or client. SelectClient shows the Atlas patient selector and rebuilds the
 * client after a confirmed choice. OtoAccessHelper also reports whether the Atlas service runs and
 * gives the current examiner's name and guid.
 */
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Data.Common;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OtoAccess
{
    class OtoAccessDatabase : AsyncObservableCollection<IClient>, IDatabase
    {
        public OtoAccessDatabase(OtoAccessHelper otoAccessHelper)
        {
            Helper = otoAccessHelper;
            // The helper is stored in a static on OtoAccessSession, so each new database replaces
            // it for all sessions.
            Common.OtoAccessSession.OtoAccessHelper = otoAccessHelper;
        }

        #region IDatabase

        public bool IsConnected { get; private set; }

        /// <summary>
        /// NOAH maps to Noah and every other value maps to Atlas. AtlasDatabase must already be
        /// set, which happens in Connect.
        /// </summary>
        public DatabaseType DatabaseType
        {
            get
            {
                switch (AtlasDatabase.DatabaseType)
                {
                    default:
                        return DatabaseType.Atlas;
                    case SELDAVEX.Common.DatabaseInterface.DatabaseType.Atlas:
                        return DatabaseType.Atlas;
                    case SELDAVEX.Common.DatabaseInterface.DatabaseType.NOAH:
                        return DatabaseType.Noah;
                }
            }
        }

        public Type SessionType { get { return typeof(Common.OtoAccessSession); } }
        public Type ClientType { get { return typeof(Common.OtoAccessClient); } }
        public Type JournalType { get { return typeof(Common.OtoAccessJournal); } }


        public OtoAccessHelper Helper { get; }

        public IClient SelectedClient
        {
            get { return m_selectedClient; }
            private set
            {
                // Assigning the same reference raises no PropertyChanged.
                if (value == m_selectedClient) return;
                m_selectedClient = (Common.OtoAccessClient)value;
                OnPropertyChanged();
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }


        public ISqlDatabase SqlDb { get { throw new NotImplementedException(); } }

        #endregion

        #region IDatabase methods

        public void AddClient(IClient client)
        {
        }

        public ConnectionResult Connect()
        {
            // Calling Connect again after success does nothing and reports Ok.
            if (IsConnected) return ConnectionResult.Ok;

            try
            {
                var result = Helper.Connect();
                // A NoUser or other failure from the helper is returned without changing this
                // object's state.
                if (result != ConnectionResult.Ok) return result;
                AtlasDatabase = Helper.OtoAccessDb;
                IsConnected = AtlasDatabase.IsConnected;
                // UpdateClient reads AtlasDatabase, so it must run after the assignment above.
                UpdateClient();
                // The database registers itself globally only after a successful connection.
                DatabaseManager.Database = this;
                return ConnectionResult.Ok;
            }
            catch (Exception e)
            {
                ErrorLogger.Log("OtoAccessDatabase", e.ToString());
                return ConnectionResult.Failed;
            }
        }

        /// <summary>
        /// Creates a new journal
        /// </summary>
        /// <returns>Returns the created journal</returns>
        public IJournal CreateJournal()
        {
            // The journal gets no session here, so its first Save creates a new Atlas session from
            // the client's patient.
            return new Common.OtoAccessJournal(m_selectedClient);
        }

        /// <summary>
        /// Creates a new session
        /// </summary>
        /// <returns>Returns the created session</returns>
        public ISession CreateSession(ModuleId moduleId, Earside earside)
        {
            // With no patient selected, atlasSession is null and the session is built without an
            // Atlas session.
            var atlasSession = AtlasDatabase.SelectedPatient?.GetInstance<SELDAVEX.Common.DatabaseInterface.ISession>();
            return new Common.OtoAccessSession(moduleId, earside, SelectedClient, atlasSession);
        }

        /// <summary>
        /// Disconnects from the OtoAccess database
        /// </summary>
        public bool Disconnect()
        {
            // Disconnecting when not connected is a no-op that still reports true.
            if (IsConnected == false) return true;
            Helper.Disconnect();
            IsConnected = false;

            return true;
        }

        /// <summary>
        /// Not implemented for OtoAccess
        /// </summary>
        public bool ExecutePrint(string[] args)
        {
            return false;
        }

        ISession IDatabase.GetLaunchSession(string[] args)
        {
            return null;
        }

        /// <summary>
        /// Returns a reference to the current OtoAccess journal
        /// </summary>
        /// <param name="args">Arguments passed to the host app</param>
        /// <returns>Returns the currently express journal, if any</returns>
        public IJournal GetLaunchJournal(string[] args)
        {
            if (IsConnected == false) return null;
            var client = m_selectedClient;
            if (client == null) return null;
            // Returns the first journal created today; with entries from Monday and today, only
            // today's is returned, since older entries load as read-only.
            return client.Journals.Cast<Common.OtoAccessJournal>().FirstOrDefault(d=> d.CreateDate.Date == DateTime.Today.Date);
        }

        public bool SaveUser(global::Common.Interfaces.Access.IUser user)
        {
            return true;
        }

        public bool DeleteUser(global::Common.Interfaces.Access.IUser user)
        {
            throw new NotImplementedException();
        }

        public IClient CreateClient()
        {
            throw new NotImplementedException();
        }

        public bool SelectClient(IClient client)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A handler returning false vetoes the patient switch. With several handlers, Invoke
        /// returns only the last handler's result.
        /// </summary>
        public event Func<bool> CanSwitchClientFunc;

        /// <summary>
        /// Selects a client with GUI
        /// If client is null, then no client is selected
        /// </summary>
        public bool SelectClient()
        {
            if (IsConnected == false) return false;
            var result = false;

            try
            {
                if (CanSwitchClientFunc != null && !CanSwitchClientFunc.Invoke()) return false;
                // ShowPatientSelector's result decides whether the client is rebuilt; a false
                // result leaves the current client in place.
                result = AtlasDatabase.ShowPatientSelector();

                if (result)
                {
                    UpdateClient();
                }
            }
            catch (Exception e)
            {
                // Errors are logged and shown to the user rather than thrown, and result stays
                // false.
                ErrorLogger.Log("OtoAccessDatabase", e);
                SuiteProps.ErrorMessageBox(e.Message);
            }

            // The non-short-circuit & evaluates both sides; true is returned only when the
            // selector confirmed and a patient is now selected.
            return m_selectedClient != null & result;
        }

        private void UpdateClient()
        {
            // A new OtoAccessClient is built on each call, so the setter raises PropertyChanged
            // even when the same patient is picked again.
            SelectedClient = AtlasDatabase.SelectedPatient == null ? null : new OtoAccess.Common.OtoAccessClient(AtlasDatabase.SelectedPatient);
            // The collection is cleared and refilled so it holds only the selected client.
            Clear();
            Add(m_selectedClient);
        }

        IEnumerator<IClient> IEnumerable<IClient>.GetEnumerator()
        {
            throw new NotImplementedException();
        }

        void IDatabase.Remove(IClient client)
        {
            throw new NotImplementedException();
        }

        #endregion

        SELDAVEX.Common.DatabaseInterface.IDatabase m_atlasDatabase;
        /// <summary>
        /// Set in Connect from OtoAccessHelper.OtoAccessDb; changes raise PropertyChanged.
        /// </summary>
        public SELDAVEX.Common.DatabaseInterface.IDatabase AtlasDatabase
        {
            get { return m_atlasDatabase; }
            set
            {
                if (value == m_atlasDatabase) return;
                m_atlasDatabase = value;
                OnPropertyChanged();
            }
        }
        OtoAccess.Common.OtoAccessClient m_selectedClient;
    }

    /// <summary>
    /// Helper class for invoking any OtoAccess features
    /// </summary>
    public class OtoAccessHelper : IOtoAccessHelper
    {
        /// <summary>Gets a reference to the current connection</summary>
        public SELDAVEX.Common.DatabaseInterface.IDatabase OtoAccessDb { get; private set; }

        /// <summary>
        /// Gets if OtoAccess is installed on the system
        /// </summary>
        public bool IsOtoAccessInstalled
        {
            // Returns true when already connected; otherwise the Windows service AtlasService must
            // be in Running state. Any exception, such as the service not existing, gives false.
            get
            {
                try
                {
                    if (OtoAccessDb != null) return true;
                    System.ServiceProcess.ServiceController service = new System.ServiceProcess.ServiceController("AtlasService");
                    switch (service.Status)
                    {
                        case System.ServiceProcess.ServiceControllerStatus.Running:
                            return true;
                        default:
                            break;
                    }
                }
                catch (Exception)
                { }
                return false;
            }
        }

        /// <summary>Delegate param: A list of sessions forming the report, param 2 is module reference</summary>
        public Func<IList<ISession>, ModuleId, string> CreateReport { get; set; }

        private bool m_isConnected;

        /// <summary>
        /// Connect to OtoAccess's database
        /// </summary>
        /// <returns>Whether the connection was successful or not</returns>
        public ConnectionResult Connect()
        {
            // A second Connect after success returns Ok without creating the database again.
            if (m_isConnected) return ConnectionResult.Ok;

            try
            {
                // A failure while creating the database is only logged; the connection check below
                // decides the result.
                ZALNERO.Database.AtlasDatabase.AtlasDatabase.CreateWithoutTerminating("8734BA7A-9F2C-43DD-A3F2-D1101A9B7DBA");
            }
            catch (Exception e)
            {
                ErrorLogger.Log("OtoAccess", e);
            }

            // No connection, or a current user id of 0, is reported as NoUser and leaves
            // OtoAccessDb unchanged.
            if (ZALNERO.Database.AtlasDatabase.AtlasDatabase.Instance.IsConnected == false ||
                ZALNERO.Database.AtlasDatabase.AtlasDatabase.Adapter.Service.CurrentUserId == 0)
            {
                return ConnectionResult.NoUser;
            }

            OtoAccessDb = ZALNERO.Database.AtlasDatabase.AtlasDatabase.Instance;
            // m_isConnected follows the database's own flag, so a later Connect retries only when
            // that flag was false.
            m_isConnected = OtoAccessDb.IsConnected;

            return ConnectionResult.Ok;
        }

        public IDatabase CreateDatabase()
        {
            return new OtoAccessDatabase(this);
        }


        /// <summary>Disconnects from OtoAccess</summary>
        public void Disconnect()
        {
            // Clearing OtoAccessDb makes IsOtoAccessInstalled fall back to the service check and
            // makes the examiner methods unusable until the next Connect.
            if (m_isConnected)
            {
                m_isConnected = false;

                if (OtoAccessDb != null)
                {
                    OtoAccessDb.Disconnect();
                    OtoAccessDb = null;
                }
            }
        }

        /// <summary>Release database object and/or lock object</summary>
        public void Dispose()
        {
            // Dispose disconnects first, then drops the lock object.
            Disconnect();
            m_otoAccessLockObject = null;
        }

        /// <summary>Returns the name of current OtoAccess examiner</summary>
        public string GetExaminerName()
        {
            // Needs an active connection, because OtoAccessDb is null before Connect and after
            // Disconnect.
            return OtoAccessDb.SelectedExaminer.Name;
        }

        /// <summary>Returns the GUID of current OtoAccess examiner</summary>
        public Guid GetExaminerGuid()
        {
            return OtoAccessDb.SelectedExaminer.UniqueId;
        }

        public object m_otoAccessLockObject = new object();
    }
}
