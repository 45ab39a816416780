/*
 * Backs the client picker dialog. It shows a list of clients narrowed by a name filter, the
 * selected client's sessions and journals, and commands to create, edit, delete and open.
 * Filtering runs on a background task started each time the dialog is shown. That task sleeps on
 * an auto-reset event and makes one pass over the database each time the filter text, the database
 * or the enabled flag signals it. Edits and deletions switch filtering off while they run and back
 * on afterwards, which signals a fresh pass. The chosen client is pushed into the database only
 * when the dialog closes with Select or OK, or when a session is opened.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Common.Interfaces.Data;
using Common.Localization.Properties;
using Common.SuiteTools;
using Common.Icons;
using SelviTix.Studio.Views;

namespace SelviTix.Studio.ViewModels
{
    //==========================================================================
    class ClientSelectorViewModel : BaseDialogViewModel, IDisposable
    {
        //======================================================================
        // Fields
        //======================================================================
        private readonly IDatabase m_database;
        private readonly MainViewModel m_mainViewModel;
        /// <summary>
        /// The visible, filtered list: it is created with the database passed in and then kept in
        /// step by FilterClients adding and removing items, not rebuilt.
        /// </summary>
        private readonly AsyncObservableCollection<IClient> m_clients;
        private IClient m_selectedClient;
        private string m_filterText;
        /// <summary>
        /// Raw on/off flag; the IsFilteringEnabled property also requires the dialog to be shown.
        /// </summary>
        private bool m_filteringEnabled;
        /// <summary>
        /// Auto-reset, so several signals sent before the loop waits again collapse into a single
        /// filter pass.
        /// </summary>
        private readonly EventWaitHandle m_filterTaskEvent = new AutoResetEvent(false);
        /// <summary>
        /// Filter loop of the current showing; a new one is started each time IsShown becomes true.
        /// </summary>
        private Task m_filterTask;

        //======================================================================
        public ClientSelectorViewModel(IDatabase database, MainViewModel mainViewModel)
        {
            m_database = database;
            m_mainViewModel = mainViewModel;
            // Starts from the database's current client, so Close and OpenSession switch the
            // database only when the user picks a different one.
            m_selectedClient = m_database.SelectedClient;
            CreateClientCommand = new ManualCommand(CreateClient);
            // Manual commands: their enabled state is refreshed only when the SelectedClient
            // setter calls Update.
            DeleteClientCommand = new ManualCommand(DeleteClient, () => SelectedClient != null);
            EditClientCommand = new ManualCommand(() => EditClient(), () => SelectedClient != null);
            DeleteSessionCommand = new GenericManualCommand<ISession>(DeleteSession);
            OpenSessionCommand = new GenericManualCommand<ISession>(s => OpenSession(s));
            SelectClientCommand = new Command(() => Close(ButtonType.Select));
            
            m_clients = new AsyncObservableCollection<IClient>(m_database);
            // Any change to the database wakes the filter loop so the visible list picks up added
            // clients.
            m_database.CollectionChanged += OnDatabaseCollectionChanged;

            m_buttons = new List<DialogButton>
            {
                new DialogButton(ButtonType.Select),
                new DialogButton(ButtonType.Cancel)
            };
            m_title = Resources.ClientManager;
            m_icon = new PatientIcon();
        }

        //======================================================================
        private void OnDatabaseCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            m_filterTaskEvent.Set();
        }

        //======================================================================
        public void DeleteClient(IClient client)
        {
            if (client == null)
                return;

            // Pauses filtering so a pass in progress stops at its next client check and cannot
            // re-add the client while it is being removed.
            IsFilteringEnabled = false;

            // If we're removing the selected client, change the selection to
            // the first client found
            var removedSelectedClient = SelectedClient == client;
            
            // Clients with no sessions are removed without asking; on No, filtering is resumed
            // before returning.
            if (client.Sessions.Any())
            {
                // Literal backslash-n pairs in the resource text become real line breaks.
                if (!SuiteProps.QuestionMessageBox(SuiteProps.ResourceString("DeleteClient_Question").Replace("\\n", "\n"),
                    Resources.Client + ": " + client.LastName + ", " + client.FirstName, MessageBoxButton.YesNo))
                {
                    IsFilteringEnabled = true;
                    return;
                }
            }

            m_database.Remove(client);  
            // Removed from both lists explicitly, since a filter pass only walks the database and
            // would never visit, and so never drop, a client no longer in it.
            m_clients.Remove(client);

            // Falls back to the first visible client, or null if the list is now empty, which
            // disables the edit and delete commands.
            if (removedSelectedClient)
                SelectedClient = m_clients.FirstOrDefault();

            // Re-enabling signals the event, so a fresh pass runs.
            IsFilteringEnabled = true;
        }

        //======================================================================
        public void DeleteClient()
        {
            DeleteClient(m_selectedClient);
        }

        //======================================================================
        private void CreateClient()
        {
            IsFilteringEnabled = false;
            // Clearing the text means the pass run when filtering is turned back on shows every
            // client, so the new one is not hidden by an old filter.
            FilterText = "";
            // No client is passed in; after an OK close, vm.Client is read back and selected.
            var vm = new EditClientViewModel(this, null);
            if (SuiteProps.Dialog.ShowDialog(vm).IsOK())
            {
                OnPropertyChanged("Clients");
                IsFilteringEnabled = true;
                // Filtering is resumed before the new client is selected, but the selection is set
                // whether or not a pass has yet added it to the visible list.
                SelectedClient = vm.Client;
            }
            else
            {
                IsFilteringEnabled = true;
            }
        }

        //======================================================================
        private bool EditClient(IClient client = null)
        {
            IsFilteringEnabled = false;
            FilterText = "";
            // Edits the given client, or the selected one when none is given; the result is true
            // only for an OK close.
            var result = SuiteProps.Dialog.ShowDialog(new EditClientViewModel(this, client ?? m_selectedClient)).IsOK();
            OnPropertyChanged("Clients");
            // Filtering resumes whether the dialog was confirmed or cancelled.
            IsFilteringEnabled = true;
            return result;
        }

        //======================================================================
        private bool OpenSession(ISession session)
        {
            SuiteProps.StartWaitCursor();
            // The database is switched only if the dialog's choice differs; if that switch fails,
            // nothing is opened and the dialog stays shown.
            if (m_selectedClient != m_database.SelectedClient &&
                !m_database.SelectClient(m_selectedClient))
                return false;

            // The session goes to the main view model only after the database holds the same
            // client.
            m_mainViewModel.UpdateSession(session);
            // Close the client select dialog
            IsShown = false;

            return true;
        }

        //======================================================================
        private void DeleteSession(ISession session)
        {
            // On Yes, the session is removed from the currently selected client's list.
            if (SuiteProps.QuestionMessageBox(SuiteProps.ResourceString("DeleteSession_Question"), Resources.Session_String, MessageBoxButton.YesNo))
                m_selectedClient.Remove(session);
        }

        //======================================================================
        public IDatabase Database
        {
            get { return m_database; }
        }

        //======================================================================
        public IClient SelectedClient
        {
            get { return m_selectedClient; }
            set
            {
                // Setting the same client again does nothing, so no commands or session list are
                // refreshed.
                if (value == m_selectedClient)
                    return;

                m_selectedClient = value;
                SuiteProps.StartWaitCursor();
                OnPropertyChanged("SelectedClient");
                // Refreshes the can-execute state of the two commands that need a selection.
                DeleteClientCommand.Update();
                EditClientCommand.Update();
                // Sessions is derived from the selection, so bindings must be told it changed too.
                OnPropertyChanged("Sessions");
            }
        }

        //======================================================================
        public IObservableCollection<ISession> Sessions
        {
            get
            {
                // Null when no client is selected.
                return SelectedClient?.Sessions;
            }
        }

        //======================================================================
        public IObservableCollection<IJournal> Journals
        {
            get
            {
                return SelectedClient?.Journals;
            }
        }

        //======================================================================
        public IObservableCollection<IClient> Clients
        {
            get { return m_clients; }
        }

        //======================================================================
        public string FilterText
        {
            get { return m_filterText; }
            set
            {
                if (value == m_filterText)
                    return;

                m_filterText = value;
                // Stores the raw text; trimming and lower-casing happen in FilterClients, on the
                // pass this signal triggers.
                m_filterTaskEvent.Set();
                OnPropertyChanged("FilterText");
            }
        }

        //======================================================================
        private void FilterTask()
        {
            // Runs on its own task until the dialog is hidden; hiding sets the event so the wait
            // below returns.
            while (IsShown)
            {
                m_filterTaskEvent.WaitOne();

                // Rechecked after waking, because the wake may be the one sent on hide.
                if (!IsShown)
                    return;

                try
                {
                    FilterClients();
                }
                catch (Exception)
                {
                    // This catches the rare exception: "Collection was modified; enumeration operation may not execute."
                    // The filter will be re-run with any changes that were made.
                    m_filterTaskEvent.Set();
                }
            }
        }

        //======================================================================
        bool IsFilteringEnabled
        {
            // False while the dialog is hidden even if the flag is on, which also halts a pass in
            // progress.
            get { return m_filteringEnabled && IsShown; }
            set
            {
                m_filteringEnabled = value;
                // Turning filtering on always signals a pass, picking up changes made while it was
                // off.
                if (m_filteringEnabled)
                    m_filterTaskEvent.Set();
            }
        }

        //======================================================================
        void FilterClients()
        {
            // Null text counts as empty and matches every client. For example, "  Ann " becomes
            // "ann" and, compared ignoring case, keeps any client whose full name contains ANN or
            // Ann.
            var filter = m_filterText?.ToLower().Trim() ?? string.Empty;

            // Holds the database's lock for the whole pass, so other code locking the same object
            // waits until the pass finishes.
            lock (m_database)
            {
                // Checked inside the lock, so a pass queued before filtering was turned off does
                // nothing.
                if (!IsFilteringEnabled)
                    return;
                foreach (var client in m_database)
                {
                    if (string.IsNullOrEmpty(filter) ||
                        client.GetFullName().IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // Updates are incremental: matches not yet shown are appended, non-matches
                        // are removed, and the rest keep their place.
                        if (!m_clients.Contains(client))
                            m_clients.Add(client);
                    }
                    else if (m_clients.Contains(client))
                    {
                        m_clients.Remove(client);
                    }

                    // Checked after each client so a pause or hide stops the pass midway; the pass
                    // rerun on re-enable completes it.
                    if (!IsFilteringEnabled)
                        return;
                }
            }
        }

        //======================================================================
        public override void Close(ButtonType buttonType = ButtonType.Cancel)
        {
            // Confirming closes only once the database has switched to the chosen client; if
            // SelectClient fails, the dialog stays open. Cancel and an unchanged choice close
            // straight away.
            if ((buttonType == ButtonType.OK || buttonType == ButtonType.Select) &&
                m_selectedClient != m_database.SelectedClient)
            {
                SuiteProps.StartWaitCursor();
                if (m_database.SelectClient(m_selectedClient))
                    base.Close(buttonType);
            }
            else
            {
                base.Close(buttonType);
            }
        }

        //======================================================================
        public override bool IsShown
        {
            set
            {
                // The base value is set first so the new task's loop sees the dialog as shown and
                // the old loop sees it hidden.
                base.IsShown = value;
                if (value)
                {
                    // A fresh loop for each showing; filtering is enabled through the field, so no
                    // pass is signalled here.
                    m_filterTask = new Task(FilterTask);
                    m_filterTask.Start();
                    m_filteringEnabled = true;
                }
                else
                {
                    // Wakes the waiting loop so it sees the dialog hidden and exits.
                    m_filterTaskEvent.Set();
                    m_filteringEnabled = false;
                }
            }
        }

        //======================================================================
        public ICommand DeleteSessionCommand { get; }
        /// <summary>
        /// Typed as ManualCommand, unlike the other commands, so SelectedClient can call Update on
        /// it and on DeleteClientCommand.
        /// </summary>
        public ManualCommand EditClientCommand { get; }
        public ICommand CreateClientCommand { get; }
        public ManualCommand DeleteClientCommand { get; }
        public ICommand OpenSessionCommand { get; }
        public ICommand SelectClientCommand { get; }

        //======================================================================
        public void Dispose()
        {
            // Only the task object is disposed here, once it has finished; the loop ends when the
            // dialog is hidden, and the wait handle is left as is.
            if (m_filterTask != null && m_filterTask.IsCompleted)
            {
                m_filterTask.Dispose();
                m_filterTask = null;
            }
        }

        //======================================================================
        protected override FrameworkElement GenerateView()
        {
            return new ClientSelectorView(this);
        }
        //======================================================================
    } // End of class ClientSelectorViewModel
} // End of namespace
