/*
 * Drives one module screen: it holds the module's tests and setup pages, tracks the selected test
 * and setup, and exposes the command actions shown in the module's toolbars. The constructor
 * builds the action lists from the database capabilities. It subscribes to the database manager,
 * the controller's session collection, the earside controller and the access manager. It also
 * copies the sessions matching this module's data-save id into a three-slot array indexed by
 * earside. Selecting a test swaps activation, actions and view, and Activate and Deactivate
 * bracket this with keyboard preview mode, the LED, the thread execution state and telemetry.
 * Keyboard commands pass through CommandExecuter, where the setup screen and then the selected
 * test get the first chance before the number and navigation keys are handled.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Common.Config.Suite;
using Common.Config.TestSettings.Common;
using Common.Data.Common;
using Common.Icons;
using Common.Interfaces.Access;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;
using Help;
using Modules.BaseModule.ViewModels.Common;
using Modules.BaseModule.ViewModels.Setup;
using Modules.BaseModule.Views;
using System;
using System.Linq.Expressions;


namespace Modules.BaseModule.ViewModels
{
    public class BaseModuleViewModel : BaseViewModel, IModuleViewModel
    {
        #region Variables

        /// <summary>
        /// Owning module; its ModuleId is used raw, through DataSaveIn to match sessions and test
        /// data, and through HardwareNeeded to find hardware.
        /// </summary>
        protected readonly Module m_module;

        protected readonly IModuleController m_moduleController;
        /// <summary>
        /// Tests whose IsShown is true; the filter does not re-run by itself and is refreshed with
        /// Update in OnTestsCollectionPropertyChanged.
        /// </summary>
        readonly FilteredObservableCollection<ITest> m_visibleTests;
        /// <summary>
        /// Non-null setups whose IsShown is true; refreshed when a test's or a setup's IsShown
        /// changes.
        /// </summary>
        readonly FilteredObservableCollection<ISetup> m_visibleSetups;
        ITest m_selectedTest;
        ISetup m_selectedSetup;
        ShownTestSettings m_shownTestSettings;

        /// <summary>
        /// Every test of the module, shown or hidden; the filtered view, the clear-all loop and
        /// Activate's visibility pass all read this list.
        /// </summary>
        readonly IObservableCollection<ITest> m_tests = new AsyncObservableCollection<ITest>();
        /// <summary>
        /// Filled on first need by CreateSetups, so it stays empty until setup is shown or
        /// searched.
        /// </summary>
        readonly IObservableCollection<ISetup> m_setups = new ObservableCollection<ISetup>();
        UIElement m_currentView;
        bool m_isShowingSetup;
        /// <summary>
        /// Controller sessions whose ModuleId equals this module's DataSaveIn id;
        /// OnCurrentSessionsCollectionChanged keeps it in step and attaches or detaches the
        /// HasNewData handler for each entry.
        /// </summary>
        List<ISession> m_sessions;
        /// <summary>
        /// One slot per earside; LeftSession, RightSession and BothSession read slots 0, 1 and 2,
        /// and the constructor fills them through Earside.Index().
        /// </summary>
        readonly ISession[] m_session = new ISession[3];

        /// <summary>
        /// Module-wide actions, added in order: save or file actions, print, the optional journal,
        /// the settings toggle and help.
        /// </summary>
        readonly IObservableCollection<IAction> m_commonActions = new ObservableCollection<IAction>();
        protected readonly IObservableCollection<IAction> m_actions = new ObservableCollection<IAction>();
        /// <summary>
        /// Clear-data and, with database save, the file actions; SelectedTest appends the selected
        /// test's own actions here and removes them again when the selection changes.
        /// </summary>
        protected readonly IObservableCollection<IAction> m_extraActions = new ObservableCollection<IAction>();
        /// <summary>
        /// True between Activate and Deactivate; SelectedTest only activates a new test while this
        /// is set, and UpdateLed does nothing while it is clear.
        /// </summary>
        bool m_isActive;

        /// <summary>
        /// Created on first read of KeyboardHandler and bound to CommandExecuter.
        /// </summary>
        protected BaseModuleKeyboardHandler m_keyboardHandler;

        protected UIElement m_tools;
        protected UIElement m_toolControls;
        protected IAccessManager m_accessManager;
        #endregion

        #region Constructors

        public BaseModuleViewModel(Module module)
        {
            m_module = module;
            m_moduleController = m_module.ModuleController;
            BackCommand = new ManualCommand(Back);
            SelectTestCommand = new GenericManualCommand<ITest>(SelectTest);
            UnlockSettingsCommand = new ManualCommand(UnlockSettings);
            ShowHelpCommand = new Command(ShowHelp);
            ShownTestsSetupCommand = new Command(ShownTestsSetup);

            // With database save, Save and Save-and-exit are common actions and the file save/open
            // actions go to the extra actions; without it, file save/open are common actions
            // instead.
            if (DatabaseManager.SupportDataSave)
            {
                SaveCommand = new ManualCommand(Save, CanSave);
                // SaveAndExit closes the application only when SaveSessions reports success.
                m_commonActions.Add(new BaseAction(Resources.Save_Session_And_Exit,
                    new ManualCommand(SaveAndExit), new SaveExitIcon()));
                m_commonActions.Add(new BaseAction(Resources.Save_Session, SaveCommand, new SaveIcon()));
            }
            else
            {
                m_commonActions.Add(new BaseAction(Resources.Save_Current_Session_To_File,
                    SaveToFileCommand = new ManualCommand(SaveToFile, CanSaveToFile), new SaveToFileIcon()));

                m_commonActions.Add(new BaseAction(Resources.Open_Session_From_File,
                    new ManualCommand(OpenFromFile), new FolderOpenIcon()));
            }

            // The print command takes a bool parameter that is passed on as the direct flag.
            m_commonActions.Add(new BaseAction(Resources.Print,
                new GenericManualCommand<bool>(Print), new PrintIcon()));
            if (DatabaseManager.IsJournalSupported)
            {
                m_commonActions.Add(new BaseAction(Resources.Show_journal,
                    new ManualCommand(ShowJournal), new JournalIcon()));
            }
            m_commonActions.Add(new BaseAction(Resources.Show_settings, new ManualCommand(ToggleShowSetup),
                new SettingsIcon()));
            m_commonActions.Add(new BaseAction(Resources.Show_help, new ManualCommand(ShowHelp),
                new ContentControl
                {
                    Style = (Style)Application.Current.FindResource("HelpIcon")
                }));

            // The action's state binds to CanClearData and ShowClearData on this view model, so
            // CanClearData is raised by hand wherever its inputs change.
            m_extraActions.Add(new BaseAction(Resources.Clear_data_for_current_test,
                new ManualCommand(ClearTestData), new GarbageCanIcon(),
                new Binding("CanClearData") { Source = this },
                new Binding("ShowClearData") { Source = this }));
            if (DatabaseManager.SupportDataSave)
            {
                m_extraActions.Add(new BaseAction(Resources.Save_Current_Session_To_File,
                    SaveToFileCommand = new ManualCommand(SaveToFile, CanSaveToFile), new SaveToFileIcon()));

                m_extraActions.Add(new BaseAction(Resources.Open_Session_From_File,
                    new ManualCommand(OpenFromFile), new FolderOpenIcon()));
            }

            // These handlers keep the save commands, the session slots, the earside notification
            // and the LED current.
            DatabaseManager.DatabaseManagerPropertyChanged += OnDatabaseManagerPropertyChanged;
            ModuleController.Sessions.CollectionChanged += OnCurrentSessionsCollectionChanged;
            EarsideController.PropertyChanged += OnEarsideControllerPropertyChanged;

            // Initial snapshot: only sessions whose ModuleId equals the DataSaveIn id are kept,
            // placed in the slot given by their earside and watched for HasNewData.
            m_sessions = ModuleController.Sessions.Where(n =>
                // ReSharper disable once PossibleUnintendedReferenceComparison
                n.ModuleId == m_module.ModuleId.DataSaveIn()).ToList();
            foreach (var session in m_sessions)
            {
                m_session[session.Earside.Index()] = session;
                // ReSharper disable once PossibleUnintendedReferenceComparison
                session.PropertyChanged += OnCurrentSessionPropertyChanged;
            }

            m_visibleTests = new FilteredObservableCollection<ITest>(m_tests, test => test.IsShown);
            // Calls OnTestsCollectionPropertyChanged when any element of m_tests raises
            // PropertyChanged.
            var testPropertyObserver = new CollectionElementPropertyObserver<ITest>(m_tests, OnTestsCollectionPropertyChanged);
            m_visibleSetups = new FilteredObservableCollection<ISetup>(m_setups, setup => setup?.IsShown == true);
            // Observes only the non-null setups, so OnSetupPropertyChanged sees IsShown changes of
            // real setups only.
            new CollectionElementPropertyObserver<ISetup>(new FilteredObservableCollection<ISetup>(m_setups, setup => setup != null), OnSetupPropertyChanged);
            // Assigning through the property raises CanEditAccessLevels; the handler is then
            // attached to the stored field.
            AccessManager = SeldavexServiceProvider.Resolve<IAccessManager>();
            m_accessManager.PropertyChanged += OnAccessManagerPropertyChanged;

            // Reading KeyboardHandler creates the handler here and hands it to the module.
            m_module.KeyboardHandler = KeyboardHandler;
        }


        public IModule Module => m_module;

        public ModuleId ModuleId => m_module.ModuleId;
        #endregion

        #region Commands

        #region ClearData

        /// <summary>
        /// In this class the setter discards the value and the getter is always true.
        /// </summary>
        public virtual bool ShowClearData { get => true; set { } }

        /// <summary>
        /// With neither clear-all option, only the selected test decides; otherwise any test that
        /// can clear makes it true. Example: AllowClearAllData true, selected test cannot clear,
        /// another test can, so the result is true.
        /// </summary>
        public virtual bool CanClearData => (!AllowClearAllData && !AlwaysClearAllData) ?
               m_selectedTest?.CanClearData == true :
               m_tests.Any(t => t.CanClearData);

        protected virtual bool AllowClearAllData => false;

        protected virtual bool AlwaysClearAllData => false;

        /// <summary>
        /// A test qualifies when its module maps to the same DataSaveIn id as this module, so the
        /// clear-all loop skips tests saving elsewhere.
        /// </summary>
        protected virtual bool CanClearTestData(ITest test)
        {
            return test.TestId.ToModuleId().DataSaveIn() == ModuleId.DataSaveIn();
        }

        /// <summary>
        /// The dialog offers clear-all when AllowClearAllData is set. On an OK result the selected
        /// test is cleared. When clear-all is forced or chosen, every other qualifying test is
        /// cleared too, then the first controller session of the selected module's data-save id,
        /// and the selected test's data set is reset to null.
        /// </summary>
        protected virtual void ClearTestData()
        {
            if (CanClearData)
            {
                var result = SuiteProps.Dialog.ShowDialog(new ClearTestDataDialogViewModel(AllowClearAllData));
                if (result.IsOK())
                {
                    m_selectedTest?.ClearData();
                    if ((AlwaysClearAllData || result == ButtonType.ClearAll))
                    {
                        foreach (var t in m_tests)
                        {
                            if (t != m_selectedTest)
                            {
                                if (CanClearTestData(t))
                                {
                                    t.ClearData();
                                }
                            }
                        }
                        ModuleId id = m_moduleController.SelectedModule.ModuleId.DataSaveIn();
                        // ReSharper disable once PossibleUnintendedReferenceComparison
                        m_moduleController.Sessions.FirstOrDefault(s => s.ModuleId == id)?.Clear();
                        m_selectedTest?.UpdateDataSet(null);
                    }

                }
                // Raised whether or not the dialog was confirmed.
                OnPropertyChanged(nameof(CanClearData));
            }
        }

        #endregion
        #region OpenSaveFile

        /// <summary>
        /// A missing IFileExportImport service skips the load; any exception is shown in an error
        /// box instead of propagating.
        /// </summary>
        protected virtual void OpenFromFile()
        {
            try
            {
                SuiteProps.Resolve<IFileExportImport>()?.Load(GetSessionBasedOnTestsShown());
            }
            catch (Exception e)
            {
                SuiteProps.ErrorMessageBox(e.Message);
            }
        }

        /// <summary>
        /// Same handling as OpenFromFile, but saving the same set of sessions.
        /// </summary>
        protected virtual void SaveToFile()
        {
            try
            {
                SuiteProps.Resolve<IFileExportImport>()?.Save(GetSessionBasedOnTestsShown());
            }
            catch (Exception e)
            {
                SuiteProps.ErrorMessageBox(e.Message);
            }
        }

        /// <summary>
        /// With a shown-tests list, it returns the sessions of every module that owns a listed
        /// test. Example: two listed tests of module A and one of module B give [A, A, B], distinct
        /// {A, B}, so all A and B sessions are returned. Without one, it matches the raw ModuleId,
        /// not the DataSaveIn id.
        /// </summary>
        protected List<ISession> GetSessionBasedOnTestsShown()
        {
            if (ShownTestSettings?.TestsToShow != null)
            {
                var modules = new List<ModuleId>();
                foreach (TestId testId in ShownTestSettings.TestsToShow)
                {
                    modules.Add(testId.ToModuleId());
                }

                IEnumerable<ModuleId> distinctModuleId = modules.Distinct();
                return ModuleController.Sessions.Where(x => distinctModuleId.Contains(x.ModuleId)).ToList();
            }

            // ReSharper disable once PossibleUnintendedReferenceComparison
            return ModuleController.Sessions.Where(x => x.ModuleId == m_module.ModuleId).ToList();
        }

        #endregion
        #region Save

        void SaveAndExit()
        {
            if (ModuleController.SaveSessions(false))
            {
                ModuleController.CloseApplication();
            }
        }

        /// <summary>
        /// Attached to the selected test by SelectedTest so that its CanClearData change refreshes
        /// the binding on this view model.
        /// </summary>
        private void OnSelectedTestPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CanClearData))
            {
                OnPropertyChanged(nameof(CanClearData));
            }
        }

        /// <summary>
        /// Only CurrentAccessLevel changes matter: derived classes react through
        /// OnAccessLevelChanged, then CanEditAccessLevels is re-raised.
        /// </summary>
        void OnAccessManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IAccessManager.CurrentAccessLevel))
            {
                OnAccessLevelChanged(AccessManager.CurrentAccessLevel);
                OnPropertyChanged(nameof(CanEditAccessLevels));
            }
        }

        protected virtual void OnAccessLevelChanged(AccessLevel accessLevel)
        {
            
        }

        /// <summary>
        /// Remembers the selected setup's index before refreshing; if that setup is no longer
        /// visible, the setup now at the same index, clamped to the last, is selected. Example: [G,
        /// A, B] with A at 1 hidden gives [G, B], so B is chosen. An index of 0 or below leaves the
        /// selection as it is.
        /// </summary>
        private void OnSetupPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ISetup.IsShown))
            {
                int i = m_visibleSetups.IndexOf(m_selectedSetup);
                m_visibleSetups.Update();
                if (!m_visibleSetups.Contains(m_selectedSetup))
                {
                    if (i >= m_visibleSetups.Count)
                    {
                        i = m_visibleSetups.Count - 1;
                    }
                    if (i > 0)
                    {
                        SelectedSetup = m_visibleSetups[i];
                    }
                }
            }
        }

        /// <summary>
        /// False when no access manager is set.
        /// </summary>
        public bool CanEditAccessLevels => AccessManager?.CurrentAccessLevel.CanChangeAccess() == true;

        /// <summary>
        /// Static, so it resolves the access manager from the service provider rather than using
        /// m_accessManager.
        /// </summary>
        static void UnlockSettings()
        {
            var accessManager = SeldavexServiceProvider.Resolve<IAccessManager>();
            AccessLevel accessLevel;
            if (KeyboardHelper.IsCtrlDown)
            {
                // Ctrl steps the access level down and wraps from below zero to the highest level.
                // Without Ctrl it steps up and wraps from above the highest level back to Restricted.
                // The access manager may still refuse the new level.
                accessLevel = accessManager.CurrentAccessLevel - 1;
                if (accessLevel < 0)
                {
                    accessLevel = accessManager.HighestAccessLevel;
                }
            }
            else
            {
                accessLevel = accessManager.CurrentAccessLevel + 1;
                if (accessLevel > accessManager.HighestAccessLevel)
                {
                    accessLevel = AccessLevel.Restricted;
                }
            }

            accessManager.TryToSetAccessLevel(accessLevel);
        }
        #endregion
        #region ShowSettings

        /// <summary>
        /// While setup shows, the selected setup's help file is used; otherwise the selected
        /// test's, or null with no test selected.
        /// </summary>
        protected virtual string HelpFile => !IsShowingSetup ? m_selectedTest?.HelpFile : m_selectedSetup.HelpFile;

        public virtual void ShowHelp()
        {
            ShowHelp(HelpFile);
        }

        protected void ShowHelp(string helpFile)
        {
            HelpManager.ShowHelp(helpFile);
        }

        #endregion
        #region Save

        /// <summary>
        /// The result of SaveSessions is ignored here; only SaveAndExit uses it.
        /// </summary>
        void Save()
        {
            ModuleController.SaveSessions(false);
        }

        bool CanSave()
        {
            return DatabaseManager.CanSave;
        }

        /// <summary>
        /// Derived classes may widen or narrow when saving to a file is allowed; by default any
        /// data is enough.
        /// </summary>
        protected virtual bool CanSaveToFile()
        {
            return DatabaseManager.HasData;
        }

        protected virtual void Print(bool direct)
        {
            ModuleController.Print(direct);
        }

        #endregion
        #region Journal

        /// <summary>
        /// Each call flips the controller's journal editor flag, so the same action opens and
        /// closes it.
        /// </summary>
        void ShowJournal()
        {
            ModuleController.IsShowingJournalEditor = !ModuleController.IsShowingJournalEditor;
        }

        #endregion
        #region Settings

        void ToggleShowSetup()
        {
            ShowSetup(!IsShowingSetup);
        }

        /// <summary>
        /// Showing builds the setups once and routes the controller's keyboard overrider so Left or
        /// Right go back and ShowHelp opens help. The setup is then chosen: the explicit one, else
        /// the shown selected test's setup, else the first with tabs. Hiding saves the settings and
        /// sets the resolved overrider back to preview mode with no override.
        /// </summary>
        protected virtual void ShowSetup(bool show, ISetup selectedSetup = null)
        {
            SuiteProps.StartWaitCursor();
            if (show)
            {
                CreateSetups();
                IKeyboardOverrider keyboardOverrider = ModuleController.KeyboardOverrider;
                keyboardOverrider.PreviewMode = false;
                keyboardOverrider.OverrideCommand = (cmd) =>
                {
                    switch (cmd)
                    {
                        case Commands.Left:
                        case Commands.Right:
                            Back();
                            return true;
                        case Commands.ShowHelp:
                            ShowHelp();
                            return true;
                    }

                    return false;
                };

                if (selectedSetup != null)
                {
                    SelectedSetup = selectedSetup;
                }
                else if (m_selectedTest != null && m_selectedTest.IsShown && m_selectedTest.Setup != null)
                {
                    SelectedSetup = m_selectedTest.Setup;
                }
                else
                {
                    // A null SetupTabs yields null != 0, which is true, so a setup without a tab
                    // list is accepted here as well as one with tabs.
                    SelectedSetup = m_setups.FirstOrDefault(x => x.SetupTabs?.Count != 0);
                }

                // The setter notifies the selected test through OnSetup.
                IsShowingSetup = true;
                return;
            }

            IsShowingSetup = false;
            // Settings edited in setup are persisted when setup is closed.
            ModuleController.SettingsManager.Save();
            var boardKeyboardOverrider = SeldavexServiceProvider.Resolve<IKeyboardOverrider>();
            boardKeyboardOverrider.PreviewMode = true;
            boardKeyboardOverrider.OverrideCommand = null;
        }

        #endregion
        #region SelectTest

        void SelectTest(ITest test)
        {
            SelectedTest = test;
        }
        #endregion

        #region Back

        /// <summary>
        /// Leaves setup first; only outside setup does the controller navigate back.
        /// </summary>
        void Back()
        {
            if (IsShowingSetup)
            {
                ShowSetup(false);
                return;
            }

            ModuleController.Back();
        }

        #endregion

        #endregion

        #region Tests management

        /// <summary>
        /// Both filtered views re-run when a test's IsShown changes, since they do not track
        /// element changes themselves.
        /// </summary>
        void OnTestsCollectionPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(ITest.IsShown))
            {
                VisibleTests.Update();
                m_visibleSetups.Update();
            }
        }
        #endregion
        #region IDataManager handling

        /// <summary>
        /// A client change goes to the OnClientChanged hook; data-state changes re-evaluate both
        /// save commands.
        /// </summary>
        void OnDatabaseManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(DatabaseManager.SelectedClient):
                    OnClientChanged();
                    break;
                case nameof(DatabaseManager.HasData):
                case nameof(DatabaseManager.HasNewData):
                    SaveToFileCommand?.Update();
                    SaveCommand?.Update();
                    break;
            }

        }

        // ReSharper disable once CyclomaticComplexity
        void OnCurrentSessionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Each case mirrors the change for sessions matching the DataSaveIn id in m_sessions,
            // the handlers and the earside slots, then jumps to Move, which re-evaluates the save
            // commands. Reset rebuilds everything from the controller; an unknown action throws.
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var session in args.NewItems.Cast<ISession>().Where(n =>
                        // ReSharper disable once PossibleUnintendedReferenceComparison
                        n.ModuleId == m_module.ModuleId.DataSaveIn()))
                    {
                        // ReSharper disable once PossibleUnintendedReferenceComparison
                        session.PropertyChanged += OnCurrentSessionPropertyChanged;
                        m_sessions.Add(session);

                        SetSession(session.Earside, session);
                    }
                    goto case NotifyCollectionChangedAction.Move;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var session in args.OldItems.Cast<ISession>().Where(n =>
                        // ReSharper disable once PossibleUnintendedReferenceComparison
                        n.ModuleId == m_module.ModuleId.DataSaveIn()))
                    {
                        // Only tracked sessions are detached and removed, so an untracked session
                        // never touches the slots.
                        if (m_sessions.Contains(session))
                        {
                            // ReSharper disable once PossibleUnintendedReferenceComparison
                            session.PropertyChanged -= OnCurrentSessionPropertyChanged;
                            m_sessions.Remove(session);

                            SetSession(session.Earside, null);
                        }
                    }
                    goto case NotifyCollectionChangedAction.Move;
                case NotifyCollectionChangedAction.Replace:
                    foreach (var session in args.OldItems.Cast<ISession>().Where(n =>
                        // ReSharper disable once PossibleUnintendedReferenceComparison
                        n.ModuleId == m_module.ModuleId.DataSaveIn()))
                    {
                        if (m_sessions.Contains(session))
                        {
                            // ReSharper disable once PossibleUnintendedReferenceComparison
                            session.PropertyChanged -= OnCurrentSessionPropertyChanged;
                            m_sessions.Remove(session);

                            SetSession(session.Earside, null);
                        }
                    }
                    foreach (var session in args.NewItems.Cast<ISession>().Where(n =>
                        // ReSharper disable once PossibleUnintendedReferenceComparison
                        n.ModuleId == m_module.ModuleId.DataSaveIn()))
                    {
                        // ReSharper disable once PossibleUnintendedReferenceComparison
                        session.PropertyChanged += OnCurrentSessionPropertyChanged;
                        m_sessions.Add(session);

                        SetSession(session.Earside, session);
                    }
                    goto case NotifyCollectionChangedAction.Move;
                case NotifyCollectionChangedAction.Reset:
                    // Old slots are cleared first, so an earside with no session after the reset
                    // ends up null.
                    foreach (var session in m_sessions)
                    {
                        // ReSharper disable once PossibleUnintendedReferenceComparison
                        session.PropertyChanged -= OnCurrentSessionPropertyChanged;
                        SetSession(session.Earside, null);
                    }

                    m_sessions = ModuleController.Sessions.Where(n =>
                        // ReSharper disable once PossibleUnintendedReferenceComparison
                        n.ModuleId == m_module.ModuleId.DataSaveIn()).ToList();
                    foreach (var session in m_sessions)
                    {
                        // ReSharper disable once PossibleUnintendedReferenceComparison
                        session.PropertyChanged += OnCurrentSessionPropertyChanged;
                        SetSession(session.Earside, session);
                    }
                    goto case NotifyCollectionChangedAction.Move;
                default:
                    throw new ArgumentOutOfRangeException();
                case NotifyCollectionChangedAction.Move:
                    SaveCommand?.Update();
                    SaveToFileCommand?.Update();
                    break;
            }
        }

        /// <summary>
        /// New data re-evaluates both save commands. When the session gets new data, belongs to the
        /// module's hardware-needed id and hardware exists, it is stamped with the device name and
        /// the serial from IProductInfo, which may be null.
        /// </summary>
        void OnCurrentSessionPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IObservableData.HasNewData))
            {
                SaveCommand?.Update();
                SaveToFileCommand?.Update();
                if (sender is ISession session
                    // ReSharper disable once PossibleUnintendedReferenceComparison
                    && session.HasNewData && session.ModuleId == m_module.ModuleId.HardwareNeeded()
                    && Hardware != null)
                {
                    session.DeviceName = Hardware.Name;
                    session.DeviceSerial = Hardware.Device?.GetInterface<IProductInfo>()?.Serial;
                }
            }
        }
        #endregion
        #region Earside managing

        /// <summary>
        /// Forwards the earside change to bindings on Earside and updates the LED colour.
        /// </summary>
        private void OnEarsideControllerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IEarsideController.Earside))
            {
                OnPropertyChanged(nameof(Earside));
                UpdateLed();
            }
        }
        #endregion

        #region TestsToShow management
        /// <summary>
        /// Add and Remove read only the first changed item: an added id shows its test if the
        /// feature is allowed, a removed id hides it. Other actions are ignored.
        /// </summary>
        protected virtual void OnTestsToShowCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var testId = (TestId)args.NewItems[0];
                    var testAdded = m_tests.FirstOrDefault(n => n.TestId == testId);
                    if (testAdded != null)
                    {
                        testAdded.IsShown = testAdded.IsFeatureAllowed;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    var testRemoved = (TestId)args.OldItems[0];
                    var currentTest = m_tests.FirstOrDefault(n => n.TestId == testRemoved);
                    if (currentTest != null)
                    {
                        currentTest.IsShown = false;
                    }
                    break;
            }
        }
        #endregion

        #region IModuleViewModel Members

        #region Tests
        public IObservableCollection<ITest> Tests => m_tests;

        /// <summary>
        /// The setter deactivates the old test, detaches its handler and moves its actions out of
        /// the extra actions before the switch. It then mirrors the new test into the controller's
        /// selected module and, if non-null, activates it while the module is active and installs
        /// its view and actions. Last it raises SelectedTest and CanClearData and calls
        /// OnTestSelected.
        /// </summary>
        public virtual ITest SelectedTest
        {
            get => m_selectedTest;
            set
            {
                if (value == m_selectedTest)
                {
                    return;
                }
                SuiteProps.StartWaitCursor();
                ITest previous;
                if (m_selectedTest != null)
                {
                    m_selectedTest.PropertyChanged -= OnSelectedTestPropertyChanged;
                    m_selectedTest.Deactivate();
                    foreach (IAction action in m_selectedTest.Actions)
                    {
                        m_extraActions.Remove(action);
                    }
                }

                previous = m_selectedTest;
                m_selectedTest = value;
                ModuleController.SelectedModule.SelectedTest = m_selectedTest;
                if (m_selectedTest != null)
                {
                    // While inactive the test stays inactive; Activate activates it later.
                    if (m_isActive)
                    {
                        m_selectedTest.Activate();
                    }

                    CurrentView = m_selectedTest.View;
                    foreach (IAction action in m_selectedTest.Actions)
                    {
                        m_extraActions.Add(action);
                    }
                    m_selectedTest.PropertyChanged += OnSelectedTestPropertyChanged;
                }

                OnPropertyChanged(nameof(SelectedTest));
                OnPropertyChanged(nameof(CanClearData));
                // Either argument may be null.
                OnTestSelected(previous, m_selectedTest);
            }
        }

        protected virtual void OnTestSelected(ITest oldTest, ITest newTest)
        {
        }

        public UIElement CurrentView
        {
            get => m_currentView;

            set => SetProperty(value, ref m_currentView);
        }
        #endregion

        #region Setups

        /// <summary>
        /// Runs only while m_setups is empty: the general setup first if one is produced, then each
        /// test's setup once. Example: T1 and T2 share setup S, so the list becomes [G, S].
        /// </summary>
        void CreateSetups()
        {
            if (m_setups.Count == 0)
            {
                ISetup generalSetup = GenerateGeneralSetup();
                if (generalSetup != null)
                {
                    m_setups.Add(generalSetup);
                }

                foreach (var test in Tests)
                {
                    if (test.Setup != null)
                    {
                        if (!m_setups.Any(x => x == test.Setup))
                        {
                            m_setups.Add(test.Setup);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches the setups in order for the first tab containing the settings, selects that tab
        /// and shows setup on it; returns false when no tab holds them.
        /// </summary>
        public bool ShowSetup(ISettings settings)
        {
            SuiteProps.StartWaitCursor();
            CreateSetups();
            foreach (var setup in m_setups)
            {
                if (setup != null)
                {
                    ISetupTab tab = setup.SetupTabs?.FirstOrDefault(x => x.Contains(settings));
                    if (tab != null)
                    {
                        setup.SelectedSetupTab = tab;
                        ShowSetup(true, setup);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// OnSetup is called only when the value actually changes.
        /// </summary>
        public bool IsShowingSetup
        {
            get => m_isShowingSetup;
            set
            {
                if (SetProperty(value, ref m_isShowingSetup))
                {
                    m_selectedTest?.OnSetup(m_isShowingSetup);
                }
            }
        }

        /// <summary>
        /// Filled by derived classes; this class never adds to it.
        /// </summary>
        public IObservableCollection<IAction> Actions => m_actions;

        public IObservableCollection<IAction> ExtraActions => m_extraActions;

        public UIElement Tools => m_tools;

        public UIElement ToolControls => m_toolControls;

        #endregion

        #region Sessions

        public virtual IList<ISession> Sessions => m_sessions;

        public virtual ISession[] Session => m_session;

        /// <summary>
        /// Earside values other than Left, Right and Both leave every slot unchanged.
        /// </summary>
        protected void SetSession(Earside earside, ISession session)
        {
            switch (earside)
            {
                case Earside.Left:
                    LeftSession = session;
                    break;
                case Earside.Right:
                    RightSession = session;
                    break;
                case Earside.Both:
                    BothSession = session;
                    break;
            }
        }

        protected virtual void OnClientChanged()
        {
        }

        /// <summary>
        /// The three session properties write into m_session, the same array Session returns, so
        /// both views stay in step.
        /// </summary>
        public virtual ISession LeftSession
        {
            get => m_session[0];
            set => SetProperty(value, ref m_session[0]);
        }

        public virtual ISession RightSession
        {
            get => m_session[1];
            set => SetProperty(value, ref m_session[1]);
        }

        public virtual ISession BothSession
        {
            get => m_session[2];
            set => SetProperty(value, ref m_session[2]);
        }

        #endregion

        #region Setups

        public IObservableCollection<ISetup> Setups => m_setups;

        public FilteredObservableCollection<ITest> VisibleTests => m_visibleTests;

        public ISetup SelectedSetup
        {
            get => m_selectedSetup;
            set => SetProperty(value, ref m_selectedSetup);
        }

        /// <summary>
        /// The setter moves the TestsToShow subscription to the new settings and recomputes
        /// visibility. With settings, a test shows when its feature is allowed and it is listed;
        /// without them, every allowed test shows.
        /// </summary>
        protected ShownTestSettings ShownTestSettings
        {
            get => m_shownTestSettings;
            set
            {
                if (m_shownTestSettings != null)
                {
                    m_shownTestSettings.TestsToShow.CollectionChanged -=
                        OnTestsToShowCollectionChanged;
                }

                m_shownTestSettings = value;

                if (m_shownTestSettings != null)
                {
                    m_shownTestSettings.TestsToShow.CollectionChanged +=
                        OnTestsToShowCollectionChanged;
                    foreach (ITest test in Tests)
                    {
                        test.IsShown = test.IsFeatureAllowed &&
                                       m_shownTestSettings.TestsToShow.Contains(test.TestId);
                    }
                }
                else
                {
                    foreach (ITest test in Tests)
                    {
                        test.IsShown = test.IsFeatureAllowed;
                    }
                }
            }
        }

        public bool HaveShownTestsSetup => m_shownTestSettings != null;

        /// <summary>
        /// Opens setup on the tab holding the shown-tests settings, if there are any.
        /// </summary>
        void ShownTestsSetup()
        {
            if (HaveShownTestsSetup)
            {
                ShowSetup(m_shownTestSettings);
            }
        }



        public FilteredObservableCollection<ISetup> VisibleSetups => m_visibleSetups;

        #endregion

        public IModuleController ModuleController => m_moduleController;
        public ITelemetryControl TelemetryControl => m_moduleController?.TelemetryControl;

        /// <summary>
        /// Earside reads and writes go straight to the controller's earside controller.
        /// </summary>
        public virtual IEarsideController EarsideController => m_moduleController.EarsideController;

        public virtual Earside Earside
        {
            get => EarsideController.Earside;
            set => EarsideController.Earside = value;
        }

        public IAccessManager AccessManager
        {
            get => m_accessManager;
            private set
            {
                if (SetProperty(value, ref m_accessManager))
                {
                    OnPropertyChanged(nameof(CanEditAccessLevels));
                }
            }
        }

        public IObservableCollection<IAction> CommonActions => m_commonActions;

        /// <summary>
        /// In this class the getter asks the controller for the hardware-needed id on every read
        /// and the setter stores nothing.
        /// </summary>
        public virtual IHardware Hardware
        {
            get => ModuleController.GetHardware(m_module.ModuleId.HardwareNeeded());
            protected set
            {
            }
        }

        public bool IsActive => m_isActive;

        /// <summary>
        /// A second call while active returns at once. With shown-test settings, the allowed tests
        /// are reported as known and visibility becomes known and listed. A test with no selection
        /// is picked from a TestId in the module parameters, which are then consumed, or else the
        /// first shown test. The selected test is then activated and shown, the LED updated, sleep
        /// held off and telemetry sent.
        /// </summary>
        public virtual void Activate()
        {
            lock (this)
            {
                if (m_isActive)
                {
                    return;
                }
                m_isActive = true;
                if (m_shownTestSettings != null)
                {
                    // ReSharper disable once AccessToModifiedClosure
                    IEnumerable<TestId> knownTests = m_tests.Where(t =>
                        t.IsFeatureAllowed).Select(t => t.TestId);
                    m_shownTestSettings.UpdateKnownTests(ModuleId, knownTests);
                    foreach (ITest test in m_tests)
                    {
                        test.IsShown = knownTests.Contains(test.TestId) &&
                                       m_shownTestSettings.TestsToShow.Contains(test.TestId);
                    }
                }

                if (m_selectedTest == null)
                {
                    if (ModuleController.SelectedModule.Parameters is TestId defaultTestId &&
                        defaultTestId != TestId.Undefined)
                    {
                        // m_isActive is already true, so the setter also activates the chosen
                        // test.
                        SelectedTest = m_tests.FirstOrDefault(t => t.TestId == defaultTestId);
                        ModuleController.SelectedModule.Parameters = null;
                    }

                    if (SelectedTest == null)
                    {
                        SelectedTest = m_tests.FirstOrDefault(t => t.IsShown);
                    }
                }

                if (m_selectedTest != null)
                {
                    if (!m_selectedTest.IsActive)
                    {
                        m_selectedTest.Activate();
                    }
                    CurrentView = m_selectedTest.View;
                }

                SeldavexServiceProvider.Resolve<IKeyboardOverrider>().PreviewMode = true;
                OnPropertyChanged(nameof(CanClearData));
                UpdateLed();
                // Win32 SetThreadExecutionState with ES_CONTINUOUS and ES_SYSTEM_REQUIRED keeps
                // the system from sleeping until Deactivate passes ES_CONTINUOUS alone.
                NativeWindowsHelper.SetThreadExecutionState(
                    NativeWindowsHelper.EXECUTION_STATE.ES_SYSTEM_REQUIRED |
                    NativeWindowsHelper.EXECUTION_STATE.ES_CONTINUOUS);
                SendTelemetry(true);
            }

        }

        /// <summary>
        /// Does nothing when inactive; otherwise it deactivates the test, clears the view, sets the
        /// LED blue, leaves preview mode, releases the sleep block and sends telemetry.
        /// </summary>
        public virtual void Deactivate()
        {
            lock (this)
            {
                if (m_isActive)
                {
                    m_selectedTest?.Deactivate();
                    CurrentView = null;
                    Hardware?.Device?.SetLed(LedColors.Blue);
                    SeldavexServiceProvider.Resolve<IKeyboardOverrider>().PreviewMode = false;
                    m_isActive = false;
                    NativeWindowsHelper.SetThreadExecutionState(NativeWindowsHelper.EXECUTION_STATE.ES_CONTINUOUS);
                    SendTelemetry(false);
                }
            }
        }

        protected virtual void SendTelemetry(bool onActivate)
        {
        }

        /// <summary>
        /// Null in this class; derived classes may supply metrics.
        /// </summary>
        protected virtual IList<(string metricName, object metricValue)> TelemetryMetrics => null;

        /// <summary>
        /// Only while active and only when the hardware settings ask for earside on the LED: Left
        /// and Right set red, Both blue, and any other value yellow.
        /// </summary>
        private void UpdateLed()
        {
            if (m_isActive)
            {
                var hardArguments = ModuleController.SettingsManager.GetSetting<HardwareSettings>();
                // ReSharper disable once PossibleNullReferenceException
                if (hardArguments.ShowEarsideOnLed == false)
                {
                    return;
                }
                IHardwareDevice device = Hardware?.Device;
                if (device != null)
                {
                    switch (Earside)
                    {
                        case Earside.Left:
                            device.SetLed(LedColors.Red);
                            break;
                        case Earside.Right:
                            device.SetLed(LedColors.Red);
                            break;
                        case Earside.Both:
                            device.SetLed(LedColors.Blue);
                            break;
                        default:
                            device.SetLed(LedColors.Yellow);
                            break;
                    }
                }
            }
        }

        #endregion

        public ManualCommand BackCommand { get; }

        public GenericManualCommand<ITest> SelectTestCommand { get; }

        public ICommand ShowHelpCommand { get; }

        public ICommand UnlockSettingsCommand { get; }

        /// <summary>
        /// Null when the database does not support data save, hence the null-conditional updates.
        /// </summary>
        private ManualCommand SaveCommand { get; }

        private ManualCommand SaveToFileCommand { get; }

        public ICommand ShownTestsSetupCommand { get; }

        #region IKeyboardHandlerSupport Members

        public IKeyboardHandler KeyboardHandler =>
            m_keyboardHandler ?? (m_keyboardHandler = new BaseModuleKeyboardHandler(this, CommandExecuter));

        /// <summary>
        /// In setup only Left, which closes setup, and ShowHelp are handled. Otherwise the selected
        /// test gets the command first. Test0 to Test9 select a visible test by position, and
        /// ClearData, Right, ShowHelp and the earside keys follow. Anything else returns false.
        /// </summary>
        protected virtual bool CommandExecuter(Commands command)
        {
            if (IsShowingSetup)
            {
                switch (command)
                {
                    case Commands.Left:
                        ShowSetup(false);
                        return true;
                    case Commands.ShowHelp:
                        ShowHelp();
                        return true;
                }
                return false;
            }

            if (m_selectedTest?.CommandExecuter(command) == true)
            {
                return true;
            }

            if (command >= Commands.Test0 && command <= Commands.Test9)
            {
                // Example: Test2 gives index 2, the third visible test, selected only if at least
                // three tests are visible.
                var index = (int)command - (int)Commands.Test0;
                if (index < VisibleTests.Count)
                {
                    SelectedTest = VisibleTests[index];
                }

                // Selecting still reports the command as not handled.
                return false;
            }

            switch (command)
            {
                case Commands.ClearData:
                    if (SelectedTest?.CanClearData == true)
                    {
                        SelectedTest.ClearData();
                    }

                    // Reported as handled even when the selected test cannot clear.
                    return true;
                case Commands.Right:
                    Back();
                    return true;
                case Commands.ShowHelp:
                    ShowHelp();
                    return true;
                case Commands.EarsideLeft:
                    Earside = Earside.Left;
                    return true;
                case Commands.EarsideRight:
                    Earside = Earside.Right;
                    return true;
            }

            return false;
        }

        #endregion

        #region BaseViewModel overrides


        /// <summary>
        /// The general setup receives the shown-test settings held at the time CreateSetups first
        /// runs.
        /// </summary>
        protected virtual ISetup GenerateGeneralSetup()
        {
            return new GeneralModuleSetup(m_shownTestSettings, this, null);
        }


        protected override FrameworkElement GenerateView()
        {
            return new BaseModuleView(this);
        }

        #endregion

        /// <summary>
        /// Requires View to be a BaseModuleView, as GenerateView creates here; another view type
        /// makes the cast throw.
        /// </summary>
        public UIElement ExtraActionsButton => ((BaseModuleView)View).MoreButton;
    }
}
