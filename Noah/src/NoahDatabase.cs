/*
 * Exposes the host's current patient as a one-item observable client collection and as the
 * application's IDatabase. Connect attaches through NoahHelper, registers itself with the callback
 * handler and DatabaseManager, and subscribes to module API notifications. From then on,
 * OnNoahModuleApiEvent moves each notification onto the UI dispatcher and keeps the selected
 * client, its sessions and its journals in step with the host. UpdateClient is the only place
 * where the selected client is replaced, and it does so only when ComparePatients reports a
 * different patient. Client switches, shutdown requests and the callback handler's prompts are all
 * subject to the CanSwitchClientFunc veto.
 */
using Common.Data.Common;
using Common.Interfaces.Access;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Himsa.Noah.Modules;
using Noah.Common;
using Noah.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Noah
{
    /// <summary>
    /// The items are the clients, and UpdateClient rebuilds the collection around the current one.
    /// </summary>
    internal class NoahDatabase : AsyncObservableCollection<IClient>, IDatabase
    {
        private NoahClient m_selectedClient;
        private ModuleAPI m_moduleApi;
        private bool m_isConnected;
        private readonly NoahHelper m_noahHelper;
        private readonly Dispatcher m_dispatcher;


        public NoahDatabase(NoahHelper noahHelper)
        {
            // Captured at construction so notifications arriving on other threads can be re-posted
            // to this thread; with no WPF application it falls back to the constructing thread's
            // dispatcher.
            m_dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            m_noahHelper = noahHelper;
            // Shares the helper with NoahSession through a static property, so sessions created
            // later reach the same module API.
            NoahSession.NoahHelper = noahHelper;
        }

        public NoahHelper NoahHelper => m_noahHelper;

        public string GetUserName()
        {
            return ModuleApi.CurrentUser?.Name;
        }

        /// <summary>
        /// NoInlining keeps the UserGUID access in its own method body, so it is only JIT-compiled
        /// when GetUserGUID gets past the version check.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private Guid? InternalGetUserGUID()
        {
            return ModuleApi.CurrentUser?.UserGUID;
        }

        public Guid? GetUserGUID()
        {
            try
            {
                // Hosts older than version 4.12 get null without UserGUID being touched; any
                // exception, including one from the version lookup, also yields null.
                if (NoahHelper.NoahVersion.CompareTo(new Version(4, 12)) < 0) { return null; }
                return InternalGetUserGUID();
            }
            catch
            {
                return null;
            }
        }

        public byte[] GetUserData()
        {
            return ModuleApi.CurrentUser?.GetSetupData();
        }

        public void SetUserData(byte[] data)
        {
            ModuleApi.CurrentUser.SetSetupData(data);
        }

        public IClient CreateClient()
        {
            return null;
        }

        public void AddClient(IClient client)
        { }

        public ISession CreateSession(ModuleId moduleId, Earside earside)
        {
            // The session is bound to SelectedClient at creation time, which is null when no
            // patient is selected.
            return new NoahSession(null, moduleId, earside, SelectedClient);
        }

        public IJournal CreateJournal()
        {
            return new NoahJournal(m_selectedClient);
        }

        public ISession GetLaunchSession(string[] args)
        {
            if (!IsConnected)
            {
                return null;
            }
            // The launch arguments carry an action id that is matched against the selected
            // client's sessions; the result is null when disconnected, when no client is selected,
            // or when nothing matches.
            int launchActionId = new NoahLaunchInfo(args).ActionId;
            return m_selectedClient?.Sessions.Cast<NoahSession>().FirstOrDefault(n => n.ActionId == launchActionId);
        }

        public IJournal GetLaunchJournal(string[] args)
        {
            if (!IsConnected)
            {
                return null;
            }
            // Same lookup as GetLaunchSession, but against the journals.
            int launchActionId = new NoahLaunchInfo(args).ActionId;
            return m_selectedClient?.Journals.Cast<NoahJournal>().FirstOrDefault(n => n.ActionId == launchActionId);
        }

        public ConnectionResult Connect()
        {
            // Repeated calls are harmless: an existing connection is reported as Ok without
            // reconnecting.
            if (IsConnected) { return ConnectionResult.Ok; }
            // The API reference is taken before connecting so that ModuleApi is available to the
            // steps below.
            m_moduleApi = m_noahHelper.ModuleApi;
            try
            {
                var result = m_noahHelper.Connect();
                // A failed connect is returned as is, leaving IsConnected false and nothing
                // subscribed.
                if (result != ConnectionResult.Ok)
                {
                    return result;
                }
                // From here on, the host's switch and disconnect prompts consult this instance's
                // CanSwitchClient.
                m_noahHelper.SCallBackHandler.NOAHDatabase = this;
                // Set before UpdateClient and the subscription, because the event handler ignores
                // most notifications while IsConnected is false.
                IsConnected = true;
                UpdateClient();

                DatabaseManager.Database = this;
                ModuleApi.EventPublisher.Notify += OnNoahModuleApiEvent;

                // Both branches return Ok; a missing current patient only means that UpdateClient
                // left no client selected.
                if (ModuleApi.CurrentPatient == null)
                {
                    return ConnectionResult.Ok;
                }
            }
            catch (Exception ex)
            {
                // Any exception during connection is logged and reported as NotFound.
                ErrorLogger.Log(nameof(NoahDatabase), ex.ToString());
                return ConnectionResult.NotFound;
            }

            return ConnectionResult.Ok;
        }

        public bool Disconnect()
        {
            if (!IsConnected) { return true; }
            // Clearing m_moduleApi makes ModuleApi null, so members that read it need a new
            // Connect first.
            m_noahHelper.Disconnect();
            m_moduleApi = null;
            IsConnected = false;
            return true;
        }

        public bool SelectClient(IClient client) { return false; }

        public bool SelectClient()
        {
            if (!IsConnected) { return false; }
            bool ok = default;

            try
            {
                // Any subscriber to CanSwitchClientFunc can veto the switch before the host is
                // asked.
                if (CanSwitchClientFunc != null && !CanSwitchClientFunc())
                {
                    return false;
                }
                // Asks the host to set the patient with no patient info and ignores the out value;
                // UpdateClient then picks up whatever patient is current.
                ok = m_moduleApi.SetPatientByInfo(null, out _);
                if (ok)
                {
                    UpdateClient();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Noah", ex);
                // Errors are logged and shown to the user rather than thrown.
                SuiteProps.ErrorMessageBox(ex.Message);
            }

            // Success requires both a successful host call and a selected client afterwards.
            return (m_selectedClient != null) && ok;
        }

        public bool CanSwitchClient()
        {
            // With several subscribers, invoking the event returns only the last subscriber's
            // result; with no subscribers, switching is allowed.
            return CanSwitchClientFunc == null || CanSwitchClientFunc();
        }

        public void Remove(IClient client)
        {
            // Clients come only from the host's current patient, so removal is refused outright.
            throw new AccessViolationException("Clients cannot be deleted from a NOAH database");
        }

        public IClient SelectedClient
        {
            get
            {
                return m_selectedClient;
            }
            private set
            {
                // The reference check skips the notification when the same instance is assigned
                // again; the cast throws for any IClient that is not a NoahClient.
                if (ReferenceEquals(value, m_selectedClient)) { return; }
                m_selectedClient = (NoahClient)value;
                OnPropertyChanged("SelectedClient");
            }
        }

        public bool IsConnected
        {
            get
            {
                return m_isConnected;
            }
            private set
            {
                // Notifies only on an actual change.
                if (value == m_isConnected) return;
                m_isConnected = value;
                OnPropertyChanged("IsConnected");
            }
        }

        internal ModuleAPI ModuleApi => m_moduleApi;

        public bool IsReadOnly => false;

        public DatabaseType DatabaseType => DatabaseType.Noah;


        public bool ExecutePrint(string[] args)
        {
            NoahLaunchInfo noahLaunchInfo = new NoahLaunchInfo(args);
            // Only reports the print flag parsed from the launch arguments; no printing happens
            // here.
            return noahLaunchInfo.Print;
        }

        public Type SessionType => typeof(NoahSession);

        public Type ClientType => typeof(NoahClient);

        public Type JournalType => typeof(NoahJournal);

        public NoahHelper Helper => m_noahHelper;

        private void OnNoahModuleApiEvent(object sender, EventArgs e)
        {
            // Notifications raised off the dispatcher thread are re-posted asynchronously and
            // handled there, so collection and property changes all happen on one thread.
            if (!m_dispatcher.CheckAccess())
            {
                m_dispatcher.BeginInvoke((System.Action)(() => OnNoahModuleApiEvent(sender, e)));
                return;
            }

            if (e is not NotifyEventArgs nEvent) return;

            switch (nEvent.Notification)
            {
                case NotificationType.SessionStarted:
                    {
                        if (IsConnected && m_selectedClient != null)
                        {
                            var id = nEvent.ActionId;
                            // Searches every action in every session of the host's current patient
                            // for the started action id.
                            var action = m_moduleApi?.CurrentPatient?.Sessions?.SelectMany(s => s.Actions).FirstOrDefault(a => a.Id == id);
                            // Only actions with data type code 0x100 become journals, and a
                            // journal without data is discarded.
                            if (action?.DataType.Code == 0x100)
                            {
                                var journal = NoahFactory.CreateNoahJournal(m_selectedClient, action);
                                if (journal.HasData)
                                {
                                    m_selectedClient.Add(journal);
                                }
                            }
                        }
                    }
                    break;
                case NotificationType.SessionDeleted:
                    {
                        if (IsConnected && m_selectedClient != null)
                        {
                            var id = nEvent.ActionId;
                            // Sessions are searched before journals, so at most one item with the
                            // deleted action id is removed.
                            if (m_selectedClient.Sessions?.Cast<NoahSession>().FirstOrDefault(s => s != null && s.ActionId == id) is { } session)
                            {
                                m_selectedClient.Remove(session);
                            }
                            else if (m_selectedClient.Journals?.Cast<NoahJournal>().FirstOrDefault(s => s != null && s.ActionId == id) is { } journal)
                            {
                                m_selectedClient.Remove(journal);
                            }
                        }
                    }
                    break;
                case NotificationType.CurrentUserChanged:
                    {
                        if (IsConnected)
                        {
                            // A user change re-runs the patient comparison, and the client is only
                            // replaced if the host's patient now differs.
                            UpdateClient();
                        }
                    }
                    break;
                case NotificationType.CurrentPatientChanged:
                    {
                        if (IsConnected)
                        {
                            // The selected client is replaced when the host's patient differs
                            // from the one shown.
                            UpdateClient();
                        }
                    }
                    break;
                case NotificationType.ShutDownRequest:
                    {
                        // A vetoed switch also vetoes the shutdown, and the application keeps
                        // running.
                        if (!CanSwitchClient()) { break; }
                        Application.Current.Shutdown();
                    }
                    break;
                case NotificationType.ExitProgram:
                    {
                        // Disconnects before shutting down, so the host connection is released
                        // first.
                        Disconnect();
                        Application.Current.Shutdown();
                    }
                    break;
                case NotificationType.ICMPatientChanged:
                    {
                        // Only disconnects; the application stays open.
                        Disconnect();
                    }
                    break;
                // Acknowledged with no action.
                case NotificationType.ProgramStarted:
                case NotificationType.ProgramFinished:
                    break;
            }
        }

        /// <summary>
        /// Equals(object, object) gives true for two nulls and for equal instances. Otherwise, a
        /// null on either side means the patients differ, and two non-null patients match only when
        /// both Guid and Number agree. Example: a selected client with no patient against a
        /// non-null current patient gives false, so UpdateClient creates a new client.
        /// </summary>
        private bool ComparePatients(Patient patient1, Patient patient2)
        {
            if (Equals(patient1, patient2))
            {
                return true;
            }

            if (patient1 == null || patient2 == null)
            {
                return false;
            }

            return Equals(patient1.Guid, patient2.Guid) && Equals(patient1.Number, patient2.Number);
        }

        private void UpdateClient(bool updateCurrent = false)
        {
            // A true argument skips the update entirely; every call here uses the default.
            if (updateCurrent == false)
            {
                var currentPatient = ModuleApi.CurrentPatient;

                if (!ComparePatients(m_selectedClient?.NOAHPatient, currentPatient))
                {
                    // The property is set first, so SelectedClient listeners see the new client
                    // before the collection is cleared and refilled.
                    SelectedClient = currentPatient == null ? null : new NoahClient(currentPatient, this);
                    // The collection mirrors the selection: it is emptied and then given just the
                    // selected client.
                    Clear();
                    Add(m_selectedClient);
                }
            }
        }

        /// <summary>
        /// Vetoes client switches, shutdown requests and the host's switch and disconnect prompts;
        /// CanSwitchClient shows how a single result is reached.
        /// </summary>
        public event Func<bool> CanSwitchClientFunc;

        public bool SaveUser(IUser user)
        {
            // Users are not stored by this database, so save and delete report success without
            // doing anything.
            return true;
        }

        public bool DeleteUser(IUser user)
        {
            return true;
        }

        /// <summary>
        /// No SQL access is offered for this database type.
        /// </summary>
        public ISqlDatabase SqlDb => null;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Routes named property changes into the base collection's PropertyChanged event.
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
