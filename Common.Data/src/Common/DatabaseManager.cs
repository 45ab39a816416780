/*
 * Keeps one process-wide database connection, the current journal and a collection of sessions
 * keyed by module id and earside, and reports changes to them through
 * DatabaseManagerPropertyChanged. Assigning Database unhooks the previous instance, reads the
 * launch session from the command line, fills Sessions through LoadSessions, picks a journal
 * through SetJournal, and then hooks the new instance's PropertyChanged and CanSwitchClientFunc.
 * SetSession is the path by which sessions enter the collection: it replaces any session with the
 * same module and earside, and relays that session's HasData and HasNewData changes. Saving runs
 * PrepareSaveSession, which may reconnect and requires a selected client, and then writes through
 * SaveSessionToDb, raising SessionSaving and SessionSaved around each write. When the selected
 * client changes or the database disconnects, sessions tied to a client are swapped for freshly
 * created ones. Most reads and writes of Sessions take a lock on SyncObject.
 */
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Common.Data.Common
{
    /// <summary>
    /// All members are static, so there is a single manager per process, and its notifications
    /// carry a null sender.
    /// </summary>
    public static class DatabaseManager
    {
        /// <summary>
        /// Each event starts with an empty handler, so invoking it never finds a null delegate; the
        /// session collection is created only here because its field is readonly.
        /// </summary>
        static DatabaseManager()
        {
            DatabaseManagerPropertyChanged = (a, c) => {};
            SessionPropertyChanged = (a, c) => { };
            JournalPropertyChanged = (a, c) => { };
            m_sessions = new AsyncObservableCollection<ISession>();
        }

        //-------------------------------------------------------------------------------

        public enum LoadDataPolicyType { LoadAll, LoadToday, LoadLast, DoNotLoad, Lazy, Specified }

        /// <summary>
        /// While this is null, LoadSessions returns at once and OnNewClientSelected skips loading
        /// the client's stored sessions per module.
        /// </summary>
        public static IList<ModuleId> ModuleIds { get; set; }
        /// <summary>
        /// Exposes the lock object so outside code can lock the same object as this class while it
        /// enumerates Sessions.
        /// </summary>
        public static object SyncObject => m_syncObject;

        /// <summary>
        /// Unlike Disconnect, this does not consult OnDatabaseCanDisconnect and cannot be refused
        /// by unsaved data.
        /// </summary>
        public static void Close()
        {
            if(Database != null)
            {
                IDatabase database;

                database = Database;
                // The property is cleared before Disconnect runs, so the setter unhooks the
                // handlers first and the disconnect's own property changes never reach
                // OnDatabasePropertyChanged.
                Database = null;

                database.Disconnect();
            }
        }
        
        public static LoadDataPolicyType LoadDataPolicy { get; set; }

        /// <summary>
        /// Reports false when no database is set.
        /// </summary>
        public static bool IsConnected => Database?.IsConnected ?? false;

        //-------------------------------------------------------------------------------

        public static IDatabase Database
        {
            get => m_database;
            set
            {
                // Compares references, so assigning the instance already held changes nothing and
                // raises no notifications.
                if(m_database != value)
                {
                    // The old instance is unhooked before the swap, so its later events no longer
                    // reach this manager.
                    if(m_database != null)
                    {
                        m_database.PropertyChanged -= OnDatabasePropertyChanged;
                        m_database.CanSwitchClientFunc -= OnDatabaseCanSwitchClient;
                    }

                    m_database = value;
                    if(m_database != null)
                    {
                        var commandArgs = Environment.GetCommandLineArgs();

                        // Read before LoadSessions because LoadSessions uses m_launchSession to
                        // decide which stored session each module and earside gets.
                        m_launchSession = m_database?.GetLaunchSession(commandArgs);

                        LoadSessions();
                        // Runs after LoadSessions; it is handed the same arguments so a journal
                        // named on the command line takes precedence.
                        SetJournal(commandArgs);


                        // The handlers are attached only after loading completes.
                        m_database.PropertyChanged += OnDatabasePropertyChanged;
                        m_database.CanSwitchClientFunc += OnDatabaseCanSwitchClient;
                    }

                    // These three notifications are raised both when a database is set and when it
                    // is cleared to null.
                    OnPropertyChanged(nameof(IsConnected));
                    OnPropertyChanged(nameof(IsJournalSupported));
                    OnPropertyChanged(nameof(Database));
                }
            }
        }

        //-- Private ----------------------------------------------------------------------
        #region Private static methods

        public static System.Windows.Threading.Dispatcher Dispatcher => System.Windows.Application.Current.Dispatcher;

        #region Journal

        /// <summary>
        /// True exactly when a journal is set.
        /// </summary>
        public static bool IsJournalSupported => Journal != null;

        public static IJournal Journal
        {
            get => m_journal;
            set
            {
                // Follows the same unhook, swap and hook pattern as the Database setter.
                if(m_journal != value)
                {
                    if(m_journal != null)
                    {
                        m_journal.PropertyChanged -= OnJournalPropertyChanged;
                    }

                    m_journal = value;

                    if(m_journal != null)
                    {
                        Journal.PropertyChanged += OnJournalPropertyChanged;
                    }

                    OnPropertyChanged(nameof(Journal));
                    OnPropertyChanged(nameof(IsJournalSupported));
                }
            }
        }

        /// <summary>
        /// Null when there is no database or no client is selected.
        /// </summary>
        public static IClient SelectedClient => m_database?.SelectedClient;

        /// <summary>
        /// Null when there is no client, which is why the save and journal code reads it with
        /// null-conditional calls.
        /// </summary>
        public static IObservableCollection<IJournal> ClientJournals => SelectedClient?.Journals;

        #endregion

        /// <summary>
        /// Set only by the Database setter.
        /// </summary>
        public static ISession LaunchSession => m_launchSession;

        public static IObservableCollection<ISession> Sessions => m_sessions;
        #region Save

        /// <summary>
        /// False when there is no database or the database is read-only.
        /// </summary>
        public static bool SupportDataSave => Database != null && Database.IsReadOnly == false;
        /// <summary>
        /// All three conditions must hold, so a read-only database never enables saving, whatever
        /// data exists.
        /// </summary>
        public static bool CanSave => SupportDataSave && HasData && HasNewData;
        public static bool HasData => Sessions.Any(n => n.HasData) || ClientJournals?.Any(j => j.HasNewData) == true;
        /// <summary>
        /// A null ClientJournals makes the second part null, and comparing that with true yields
        /// false.
        /// </summary>
        public static bool HasNewData => Sessions.Any(s => s.HasNewData) || ClientJournals?.Any(j => j.HasNewData) == true;

        /*
        * ButtonType.SaveAs - user wants to save ALL unsaved sessions as NEW
        * ButtonType.Yes      - save changes
        * ButtonType.No       - ignore changes
        * ButtonType.Cancel   - don't want to do anything
        */

        private static ButtonType SaveSessionsDialog(string text)
        {
            // The dialog is told whether any current session is already stored, and is given the
            // selected client's full name.
            var dialog = new SaveSessionDialogViewModel(text, Sessions.Any(s => s.IsInDatabase), Database?.SelectedClient?.GetFullName());
            var result = SuiteProps.Dialog.ShowDialog(dialog);
            // An OK answer with NewSession ticked becomes SaveAs, so callers only need to look
            // at one button value.
            if(result.IsOK() && dialog.NewSession)
                result = ButtonType.SaveAs;
            return result;
        }
        /// <summary>
        /// Same as the overload above, but the dialog is built from the askUnsaved flag rather than
        /// a custom message, and applies the same SaveAs conversion.
        /// </summary>
        private static ButtonType SaveSessionsDialog(bool askUnsaved)
        {
            var dialog = new SaveSessionDialogViewModel(askUnsaved, Sessions.Any(s => s.IsInDatabase), Database?.SelectedClient?.GetFullName());
            var result = SuiteProps.Dialog.ShowDialog(dialog);
            if(result.IsOK() && dialog.NewSession)
                result = ButtonType.SaveAs;
            return result;
        }

        /// <summary>
        /// Ask user to save sessions if session data have been changed/updated.
        /// </summary>
        /// <returns>False if user aborted any operation.</returns>
        private static bool SaveUnsavedSessions(string text = null, bool onExit = false)
        {
            // When there is nothing that could be saved, no dialog is shown and the caller is told
            // to go on.
            if (!CanSave)
                return true;
            // A custom message selects the text overload; without one, the onExit flag is passed
            // on as askUnsaved.
            switch(text == null ? SaveSessionsDialog(onExit) : SaveSessionsDialog(text))
            {
                case ButtonType.SaveAs: // Save as new
                    return SaveSessions(asNew: true);

                case ButtonType.Yes: // Save
                    return SaveSessions(asNew: false);

                case ButtonType.No:
                    return true;

                case ButtonType.Cancel:
                // Cancel, and any button not listed, returns false, which callers treat as the
                // user aborting.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Save current state and data including client
        /// </summary>
        /// <returns>False if user aborted any operation.</returns>
        public static bool Save(bool onExit = false)
        {
            // Short-circuits, so the save dialog is never shown when the connection cannot be
            // made.
            return EnsureConnected() && SaveUnsavedSessions(onExit: onExit);
        }

        #endregion

        /// <summary>
        /// Create new sessions. Ask for save if needed
        /// </summary>
        public static void NewSession()
        {
            // Distinct module ids are gathered before the save dialog runs; each one then gets a
            // new session for every earside EarsideForSessions yields, and SetSession replaces the
            // matching old session.
            var modules = Sessions.Select(s => s.ModuleId).Distinct().ToList();

            // only when everything saved, or user decide not saved
            if (!SaveUnsavedSessions())
                return;

            // loop through for all modules
            foreach (var moduleId in modules)
                foreach(var earside in moduleId.EarsideForSessions())
                    SetSession(m_database.CreateSession(moduleId, earside));
            // SetSession has already raised this once per session; this raises it once more after
            // the loop.
            OnPropertyChanged(nameof(Sessions));
        }

        /// <summary>
        /// Saves every session with new data plus the newest client journal with new data. Returns
        /// false only when PrepareSaveSession fails; SaveSession repeats that check for each
        /// session.
        /// </summary>
        public static bool SaveSessions(bool asNew = false)
        {
            if (!PrepareSaveSession(true))
                return false;

            IList<ISession> sessions;
            IList<IJournal> journals;

            lock (SyncObject)
            {
                // The snapshots are taken under the lock with ToList, because saving can replace
                // entries in Sessions through SetSession while the loop is running.
                sessions = Sessions.Where(x => x.HasNewData).ToList();
                journals = ClientJournals?.Where(j => j.HasNewData).ToList();
            }

            // A single timestamp is shared as Group by everything saved in this call; LoadSessions
            // later matches sessions by Group to pair earsides saved together.
            DateTime sessionGroupTime = DateTime.Now;

            // set group, so we know which session were saved together
            foreach (var session in sessions)
            {
                session.Group = sessionGroupTime;
                // A read-only session is always passed asNew true, so in SaveSession it takes the
                // clone path whenever it is already stored.
                SaveSession(session, asNew || session.IsReadOnly);
            }

            // journals also saved
            if (journals != null && journals.Any())
            {
                // Only the newest journal by CreateDate is saved; any other journals with new data
                // keep their flag.
                var last = journals.OrderByDescending(j => j.CreateDate).FirstOrDefault();
                last.Group = sessionGroupTime;
                last.Save();
            }

            // telemetry
            if (SuiteProps.Resolve<global::Common.Interfaces.Core.Common.ITelemetryControl>() is { } tm)
            {
                // Example: a 35-year-old client with a known gender gives "35y.o.,<gender>", and
                // with Gender.Unknown gives just "35y.o."; the key is left out when the age is
                // null.
                var dict = new Dictionary<string, object>();
                // client data
                if(Database.SelectedClient?.GetAgeYears() != null)
                {
                    var client = $"{Database.SelectedClient.GetAgeYears()}y.o.";
                    if (Database.SelectedClient.Gender != Gender.Unknown)
                        client += "," + Database.SelectedClient.Gender.ToString();
                    dict["Client"] = client;
                }
                // data
                foreach (var session in sessions)
                    dict[session.ModuleId.ToString()] = string.Join(",", session.Select(s => s.TestId).Distinct());
                tm.Event("DataCollected", dict);
            }

            // done
            return true;
        }

        /// <summary>
        /// Both events receive the session being written and the asNew flag; SessionSaving fires
        /// before the write and SessionSaved after the flags are cleared.
        /// </summary>
        public static event Action<ISession, bool> SessionSaving;
        public static event Action<ISession, bool> SessionSaved;
        private static void SaveSessionToDb(ISession session, bool asNew)
        {
            // The creation date is restamped only for sessions with new data, so a copy of
            // unchanged data keeps the date it was cloned with.
            if (session.HasNewData)
                session.CreationDate = DateTime.Now;
            SessionSaving?.Invoke(session, asNew);
            session.Save(asNew);
            // After a clone is written this puts it in place of the original; for the instance
            // already stored, SetSession returns early.
            SetSession(session);
            // Cleared only after Save returns, so if Save throws, the flags stay set and the data
            // still counts as unsaved.
            session.HasNewData = session.IsModified = false;
            SessionSaved?.Invoke(session, asNew);
        }

        /// <summary>
        /// Returns true when nothing needed saving, and false only when PrepareSaveSession fails.
        /// </summary>
        public static bool SaveSession(ISession session, bool asNew = false)
        {
            if(!PrepareSaveSession(true))
                return false;

            // Locks the session object itself rather than SyncObject.
            lock (session)
            {
                // Example: HasData true, HasNewData false, asNew false skips the save; the same
                // session with asNew true is still written as a copy.
                if (!session.HasData || (!session.HasNewData && !asNew))
                    return true; // No need to save

                if(asNew && session.IsInDatabase)
                {
                    // saving data as new session
                    // Need to create clone for new session because original is saved to database as before
                    // instead of saving we need to create new session as disconnected

                    var clone = (ISession)session.Clone();

                    // The clone is attached to the selected client before being written, so it is
                    // stored under that client as a separate record.
                    Database.SelectedClient.Add(clone);

                    SaveSessionToDb(clone, asNew);
                    // we still have same session, so data not saved in this session object
                    session.HasNewData = session.IsModified = false;
                }
                else
                {
                    // in case we are reusing empty session we need to add it to client.
                    if (session.Client == null || !Database.SelectedClient.Sessions.Contains(session))
                        Database.SelectedClient.Add(session);

                    SaveSessionToDb(session, asNew);
                }

                OnPropertyChanged(nameof(HasNewData));
                OnPropertyChanged(nameof(HasData));
                OnPropertyChanged(nameof(CanSave));
            }
            return true;
        }

        /// <summary>
        /// A read-only database is never connected here, and the method returns true for it even
        /// while it is disconnected.
        /// </summary>
        public static bool EnsureConnected()
        {
            if (Database == null)
                return false;

            // Only a writable database that is disconnected triggers a connection attempt.
            if(Database.IsConnected == false && Database.IsReadOnly == false)
            {
                Database.Connect();

                // One attempt is made; on failure a warning is shown and false is returned.
                if(Database.IsConnected == false)
                {
                    SuiteProps.WarningMessageBox(SuiteProps.ResourceString("NoConnection_DialogText"),
                                                     SuiteProps.ResourceString("NoConnection_DialogTitle"));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false without opening the selection when no connection can be made.
        /// </summary>
        public static bool SelectClient()
        {
            if (!EnsureConnected())
                return false;

            return Database.SelectClient();
        }

        /// <summary>
        /// Sessions holds at most one session per ModuleId and Earside pair, provided every
        /// addition goes through this method.
        /// </summary>
        public static void SetSession(ISession session)
        {
            if (session == null)
                throw new ArgumentNullException(nameof(session));

            ISession oldSession;
            lock (SyncObject)
                oldSession = Sessions.FirstOrDefault(n => n.ModuleId == session.ModuleId && n.Earside == session.Earside);

            // The same instance is already in place, so no events are raised.
            if (oldSession == session)
                return;

            if (oldSession != null)
            {
                oldSession.PropertyChanged -= OnSessionPropertyChanged;
                Sessions.Remove(oldSession);
            }

            // reading from database cause connection to database which take some time
            // to avoid UI lagging we clone session if it is from database;
            // and not write to it - to avoid expensive session properties getting

            // we can destroy session in following cases:
            // - session is from database, readonly
            // - session has no modification
            if (session.IsReadOnly && session.IsInDatabase)
            {
                var clone = (ISession)session.Clone();

                clone.Client = m_database?.SelectedClient;
                clone.HasNewData = session.HasNewData;
                clone.IsModified = false;

                session = clone;
            }

            // Whatever session ends up stored is bound to the current selected client, overriding
            // any client it had before.
            session.Client = m_database?.SelectedClient;

            lock (SyncObject)
                Sessions.Add(session);

            // Subscribed only after it is added; the handler is removed again when a later call
            // replaces this session.
            session.PropertyChanged += OnSessionPropertyChanged;

            OnPropertyChanged(nameof(Sessions));
            OnPropertyChanged(nameof(HasNewData));
            OnPropertyChanged(nameof(HasData));
            OnPropertyChanged(nameof(CanSave));
        }

        /// <summary>
        /// Open Launch Session
        /// </summary>
        /// <param name="commandArgs">App launch parameters</param>
        /// <returns>Returns session</returns>
        public static object LoadSessionOrJournal(string[] commandArgs)
        {
            // Connects directly, without EnsureConnected's read-only check or its warning.
            if (!Database.IsConnected)
                Database.Connect();

            if (!Database.IsConnected)
                return null;

            var session = Database.GetLaunchSession(commandArgs);
            if (session != null)
            {
                // Matches on ModuleId only, so the first session of that module is checked
                // whatever its earside.
                var oldSession = Sessions.FirstOrDefault(s => s.ModuleId == session.ModuleId);
                if (oldSession?.HasNewData == true && !SaveSession(oldSession))
                    return false;

                // Replaces the stored session with the same module and earside, which may differ
                // from the one saved above.
                SetSession(session);
                return session;
            }

            // Looked up only when there is no launch session.
            var journal = Database.GetLaunchJournal(commandArgs);
            if (journal != null)
            {
                Journal = journal;
                return journal;
            }

            return null;
        }

        #region User

        /// <summary>Save user in database. If user not exist creates user, otherwise change user data.</summary>
        public static bool SaveUser(global::Common.Interfaces.Access.IUser user) => Database?.SaveUser(user) == true;

        /// <summary>Delete user from database. This permanently removes user from database along its all settings.</summary>
        public static bool DeleteUser(global::Common.Interfaces.Access.IUser user) => Database?.DeleteUser(user) == true;

        #endregion

        /// <summary>
        /// Returns true when there is nothing to disconnect.
        /// </summary>
        public static bool Disconnect()
        {
            if (Database == null)
                return true;
            
            if (OnDatabaseCanDisconnect())
            {
                // Disconnect runs before the property is cleared, so the database's own connection
                // notification still reaches OnDatabasePropertyChanged, the reverse order from
                // Close.
                Database.Disconnect();
                Database = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when saving may go ahead. After a lost connection it reconnects, requires a
        /// client, and asks for confirmation if the client differs from the one selected before.
        /// </summary>
        private static bool PrepareSaveSession(bool selectClient = false)
        {
            if (!Database.IsConnected)
            {
                // With no client before reconnecting this is Guid.Empty, so any client selected
                // after reconnecting differs and triggers the question below.
                var guid = Database.SelectedClient?.Guid ?? Guid.Empty;
                Database.Connect();
                if (!Database.IsConnected)
                {
                    SuiteProps.WarningMessageBox(SuiteProps.ResourceString("ConnectionLost_DialogText"));
                    return false;
                }

                if (Database.SelectedClient == null)
                {
                    SuiteProps.WarningMessageBox(SuiteProps.ResourceString("SelectClient_DialogText"), SuiteProps.ResourceString("NoClientSelected"));
                    if (selectClient)
                        SelectClient();
                    // Returns false even if the user picks a client in SelectClient, so the save
                    // must be started again.
                    return false;
                }

                // reconnected but client is not same the user who used program
                if (Database.SelectedClient.Guid != guid)
                {
                    // Answering No aborts the save.
                    if (!SuiteProps.QuestionMessageBox(SuiteProps.ResourceString("ClientChanged_SaveData_Question"),
                        Database.SelectedClient.GetFullName(SuiteProps.ResourceString("Client")),
                        System.Windows.MessageBoxButton.YesNo))
                        return false;
                }
            }

            // Reached when the connection held or was restored; with selectClient set, the result
            // of SelectClient decides, otherwise true is returned after the warning.
            if (Database.SelectedClient == null)
            {
                SuiteProps.WarningMessageBox(SuiteProps.ResourceString("SelectClient_DialogText"), SuiteProps.ResourceString("NoClientSelected"));
                if (selectClient)
                    return SelectClient();
            }
            return true;
        }

        /// <summary>
        /// Prefers the launch journal from the arguments; otherwise it takes the client's newest
        /// journal created today, and otherwise it creates a new journal and adds it to the
        /// client's list.
        /// </summary>
        private static void SetJournal(string[] commandArgs = null)
        {
            var journal = commandArgs != null ? m_database.GetLaunchJournal(commandArgs) : null;
            lock (SyncObject)
            {
                if (journal != null)
                {
                    Journal = journal;
                    return;
                }

                // search in journal for last entry if any for today
                Journal = ClientJournals
                            ?.Where(n => n.CreateDate.Date == DateTime.Now.Date)
                            .OrderByDescending(n => n.CreateDate)
                            .FirstOrDefault();
                // if not exist, or is from database already (readonly)
                if (Journal == null || Journal.IsReadOnly)
                {
                    // CreateJournal may yield null, in which case Journal stays null and
                    // IsJournalSupported reports false.
                    Journal = m_database.CreateJournal();
                    if (Journal != null)
                        ClientJournals?.Add(Journal);
                }
            }
        }

        /// <summary>
        /// Gives every module and earside a session: it keeps one with unsaved data, otherwise uses
        /// the launch session or its group partner, otherwise the newest stored session, and
        /// otherwise a new one.
        /// </summary>
        public static void LoadSessions()
        {
            if (ModuleIds == null)
                return;

            lock (SyncObject)
            {
                // we want newest sessions
                var sessionsDescending = Database?.SelectedClient?.Sessions
                                                                  ?.OrderByDescending(n => n.CreationDate);
                // database save in one block, so we can have sessions saved on
                // same moment but attached to different modules. For module id we will select session from sub database
                // (e.g. AudiometerTest -> Audiometer)
                var moduleIds = ModuleIds.Select(m => m.DataSaveIn()).Distinct();

                foreach (var id in moduleIds)
                {
                    var moduleId = id.DataSaveIn();
                    foreach (var ear in moduleId.EarsideForSessions())
                    {
                        var session = Sessions.FirstOrDefault(n => n.ModuleId == moduleId && n.Earside == ear);

                        // if there is new data already don't need to do anything
                        if (session?.HasNewData == true)
                            continue;

                        // select session matching launch session
                        if (m_launchSession != null && m_launchSession.ModuleId == moduleId)
                        {
                            if (m_launchSession.Earside == ear)
                            {
                                // The launch session itself fills its own module and earside.
                                SetSession(m_launchSession);
                                continue;
                            }
                            // find session for earside and session group
                            else if (m_launchSession.Group != null)
                            {
                                // match by group
                                session = sessionsDescending?.FirstOrDefault(s => s != m_launchSession &&
                                                                                  s.ModuleId == moduleId &&
                                                                                  s.Earside == ear &&
                                                                                  s.Group == m_launchSession.Group);
                                if (session != null)
                                {
                                    SetSession(session);
                                    continue;
                                }
                            }
                        }

                        // select any first session for earside
                        session = sessionsDescending
                                        ?.Where(s => s.ModuleId == moduleId && s.Earside == ear)
                                        .FirstOrDefault(s => m_launchSession != null ? s.CreationDate <= m_launchSession.CreationDate : true)
                                        ?? Database?.CreateSession(moduleId, ear); // create new

                        SetSession(session);
                    }
                }
            }
        }

        /// <summary>
        /// Call from Database set when no client is selected
        /// </summary>
        private static bool OnDatabaseCanSwitchClient()
        {
            // Returns true without touching sessions when no client is selected or nothing is
            // unsaved.
            if (Database?.SelectedClient == null || !HasNewData)
                return true;

            // if there is data to save ask for save
            if (!SaveUnsavedSessions(SuiteProps.ResourceString("Save_Data_Client_Question")))
                return false;

            lock (SyncObject)
            {
                // create new for all session which have client
                var sessionsWithClient = Sessions.Where(session => session.Client != null).ToList();
                foreach (var session in sessionsWithClient)
                    SetSession(m_database.CreateSession(session.ModuleId, session.Earside));
            }
            return true;
        }

        /// <summary>
        /// Call from Database set when no client is selected
        /// </summary>
        private static bool OnDatabaseCanDisconnect()
        {
            if (!HasNewData)
                return true;

            lock (SyncObject)
            {
                // create new for all session which have client
                var sessionsWithClient = Sessions.Where(session => session.Client != null).ToList();
                foreach (var session in sessionsWithClient)
                    SetSession(m_database.CreateSession(session.ModuleId, session.Earside));
            }
            return true;
        }

        /// <summary>
        /// Rebuilds Sessions and the journal for the newly selected client on the UI thread.
        /// </summary>
        private static void OnNewClientSelected()
        {
            if (!Dispatcher.CheckAccess())
            {
                // Posted asynchronously, so when the change comes from another thread, the rebuild
                // runs later on the dispatcher thread.
                Dispatcher.BeginInvoke(new Action(OnNewClientSelected));
                return;
            }

            lock (SyncObject)
            {
                // create new for all session which have client
                var sessionsWithClient = Sessions.Where(s => s.Client != null).ToList();

                // session which does not have client and is used, better to save before change
                var notSavedSessions = Sessions.Where(s => s.Client == null && s.HasNewData).ToList();

                foreach (var session in sessionsWithClient)
                    SetSession(Database.CreateSession(session.ModuleId, session.Earside));

                // sessions without client, set client
                foreach (var session in Sessions)
                    if (session.Client == null)
                        session.Client = m_database.SelectedClient;

                // check sessions from client and use new data
                if (Database.SelectedClient != null)
                {
                    if (ModuleIds != null)
                    {
                        foreach (var moduleId in ModuleIds)
                        {
                            // select newest session
                            var moduleSessions = Database.SelectedClient.Sessions
                                                                        .Where(n => n.ModuleId == moduleId)
                                                                        .OrderByDescending(n => n.CreationDate);


                            // Uses ModuleIds directly, without DataSaveIn, and a fixed earside
                            // order rather than EarsideForSessions.
                            Earside[] earsides = { Earside.Right, Earside.Left, Earside.Both };

                            foreach (var earside in earsides)
                            {
                                var newSession = moduleSessions.FirstOrDefault(n => n.Earside == earside);
                                // When the client has no stored session for an earside, the new
                                // empty session created above stays.
                                if (newSession != null)
                                    SetSession(newSession);
                            }
                        }
                    }
                }

                // save not saved
                foreach(var session in notSavedSessions)
                    SetSession(session);

                // if journal has data and client is not set, set client
                if (Journal != null && Journal.HasData && Journal.Client == null)
                {
                    Journal.Client = Database.SelectedClient;

                    // add journal to client
                    if (ClientJournals != null && !ClientJournals.Contains(Journal))
                        ClientJournals.Add(Journal);
                }
                else
                    SetJournal();
            }
        }

        /// <summary>
        /// Forwards connection changes as IsConnected, and client changes by rebuilding sessions
        /// before raising SelectedClient.
        /// </summary>
        private static void OnDatabasePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(Database.IsConnected): OnPropertyChanged(nameof(IsConnected)); break;
                case nameof(Database.SelectedClient): OnNewClientSelected(); OnPropertyChanged(nameof(SelectedClient)); break;
            }
        }
        

        /// <summary>
        /// Forwards only HasData and HasNewData changes, re-raising the matching aggregate
        /// properties; other property names are ignored.
        /// </summary>
        private static void OnSessionPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch(args.PropertyName)
            {
                case nameof(ISession.HasData):
                    SessionPropertyChanged?.Invoke(sender, args);
                    OnPropertyChanged(nameof(HasData));
                    break;

                case nameof(ISession.HasNewData):
                    SessionPropertyChanged?.Invoke(sender, args);
                    OnPropertyChanged(nameof(HasNewData));
                    OnPropertyChanged(nameof(CanSave));
                    break;
            }
        }
        /// <summary>
        /// Same forwarding as for sessions, applied to the current journal.
        /// </summary>
        private static void OnJournalPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch(args.PropertyName)
            {
                case nameof(IJournal.HasData):
                    JournalPropertyChanged?.Invoke(sender, args);
                    OnPropertyChanged(nameof(HasData));
                    break;
                case nameof(IJournal.HasNewData):
                    JournalPropertyChanged?.Invoke(sender, args);
                    OnPropertyChanged(nameof(HasNewData));
                    OnPropertyChanged(nameof(CanSave));
                    break;
            }
        }

        #endregion

        #region INotifyPropertyChanged

        /// <summary>
        /// These are static events, so handlers receive a null sender.
        /// </summary>
        public static event PropertyChangedEventHandler DatabaseManagerPropertyChanged;
        public static event PropertyChangedEventHandler SessionPropertyChanged;
        public static event PropertyChangedEventHandler JournalPropertyChanged;

        /// <summary>
        /// Every call in this class passes an explicit name with nameof, so the caller-name default
        /// is not used here.
        /// </summary>
        static void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propName = null)
           => DatabaseManagerPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propName));

        #endregion

        #region Fields

        private static IDatabase m_database;
        private static IJournal m_journal;

        /// <summary>
        /// Readonly, so the collection object is never replaced and subscribers to its changes stay
        /// valid.
        /// </summary>
        static readonly IObservableCollection<ISession> m_sessions;
        /// <summary>
        /// Holds the session named on the command line and steers LoadSessions; it is refreshed
        /// only when Database is assigned.
        /// </summary>
        static ISession m_launchSession;
        private static readonly object m_syncObject = new();

        #endregion
    }
}
