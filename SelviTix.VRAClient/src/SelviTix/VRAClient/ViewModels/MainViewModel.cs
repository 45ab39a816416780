/*
 * Drives the client's single main window. The constructor wires services, commands, localization
 * resources and the MainWindow view, restores the window's saved position and records its native
 * handle in the configuration. The settings and Studio-connect child view models are created
 * lazily on first access, and the settings one is activated or deactivated as the setup view is
 * toggled. The closing callback saves window positions and settings, deactivates the Studio
 * connection, disposes the single-instance provider and shuts the application down on the
 * dispatcher thread. Activate, called after the window is shown, starts the update manager unless
 * the configuration marks the UI as hidden.
 */
using Common.Config.Suite;
using Common.Interfaces.Configuration;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Services;
using SelviTix.VRAClient.Properties;
using SelviTix.VRAClient.ViewModels.Setup;
using SelviTix.VRAClient.Views;
using Common.Localization.Properties;
using Common.SettingsUi.ViewModels;
using Common.SuiteTools.UpdateManager;

namespace SelviTix.VRAClient.ViewModels
{
    /// <summary>
    /// Maintains state for the Main View.
    /// </summary>
    class MainViewModel : BaseViewModel, IWindowViewModel
    {
        #region ViewModels

        private GeneralSettingViewModel m_generalSettingViewModel;

        #endregion

        #region Internal members

        /// <summary>
        /// Backs IsShowingSetup; Back and ShowSetupCommand change it only through the property, so
        /// the activation side effects run.
        /// </summary>
        private bool m_isShowingSetup;

        private readonly ISettingsManager m_settingsManager;
        private readonly IConfiguration m_configuration;
        private readonly Common.Config.Suite.WindowsPositionSettings m_windowsPositionSettings;
        private StudioConnectViewModel m_studioConnectViewModel;
        private string m_title;

        private UpdateManager m_updateManager;
        #endregion

        #region Constructor, Destructor

        public MainViewModel(IConfiguration configuration)
        {
            m_configuration = configuration;
            // Reads through the Configuration property, which returns the field assigned just
            // above, so these two lines must keep their order.
            m_settingsManager = Configuration.SettingsManager;
            m_windowsPositionSettings = SettingsManager.GetSetting<Common.Config.Suite.WindowsPositionSettings>();

            // ES_CONTINUOUS together with the system and display flags asks Windows to keep both
            // awake while this state stays in effect on the thread.
            NativeWindowsHelper.SetThreadExecutionState(
                NativeWindowsHelper.EXECUTION_STATE.ES_SYSTEM_REQUIRED |
                NativeWindowsHelper.EXECUTION_STATE.ES_DISPLAY_REQUIRED |
                NativeWindowsHelper.EXECUTION_STATE.ES_CONTINUOUS);

            SeldavexServiceProvider.Register<IIdleTaskMangerService>(new IdleTaskManagerService());

            // Need to do this to allow the localization to work.
            SettingsViewModelFactory.Resources = new List<ResourceManager>
            {
                 SettingsResources.ResourceManager,
                 Common.Localization.Properties.Resources.ResourceManager,
                 VRAResources.ResourceManager
            };

            // Runs before m_view is assigned, so CreateCommands raises no property-change
            // notifications here.
            CreateCommands();
            UpdateTitle();

            var mainWindow = new MainWindow(this);
            m_view = mainWindow;

            // Raised from the window procedure. BeginInvoke queues the disconnect so it runs after
            // the message has been handled, and if the Studio connection view model was never
            // created nothing happens.
            mainWindow.DisplayChanged += () =>
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(()=>
                {
                    m_studioConnectViewModel?.Disconnect(true);
                }));
            };

            WindowsPositionHelper.RecallPosition(m_windowsPositionSettings.VRAClientPosition, (Window)m_view);

            var windowInteropHelper = new WindowInteropHelper((Window)m_view);
            // Creates the native handle before the window is shown, so it can be stored in the
            // configuration straight away.
            windowInteropHelper.EnsureHandle();
            m_configuration.MainWindowHandle = windowInteropHelper.Handle;

            SeldavexServiceProvider.Register<IBusyCursorService>(new BusyCursorService(m_view));
            SeldavexServiceProvider.Register<IDialogHelper>(new DialogHelper(this, new DialogOwner()));
            // The field is still null at this point, so the update manager is created here and
            // assigned through the property so that a change notification is raised.
            if (m_updateManager == null)
            {
                UpdateManager = new UpdateManager(m_configuration);
            }
        }
        #endregion
        #region Public Properties

        /// <summary>
        /// Each child view model is created on first access, receives this instance, and is reused
        /// afterwards.
        /// </summary>
        public GeneralSettingViewModel GeneralSettingViewModel => m_generalSettingViewModel ??= new GeneralSettingViewModel(this);
        public StudioConnectViewModel StudioConnectViewModel => m_studioConnectViewModel ??= new StudioConnectViewModel(this);

        public ISettingsManager SettingsManager => m_settingsManager;

        public bool IsShowingSetup
        {
            get => m_isShowingSetup;
            set
            {
                // Activation and deactivation run only when SetProperty returns true; the first
                // show also creates the settings view model.
                if (SetProperty(value, ref m_isShowingSetup))
                {
                    if (m_isShowingSetup)
                    {
                       GeneralSettingViewModel.Activate();
                    }
                    else
                    {
                        GeneralSettingViewModel.Deactivate();
                    }
                }
            }
        }

        /// <summary>
        /// Exposed as a delegate; OnClosing always returns true.
        /// </summary>
        public Func<bool> Closing => OnClosing;

        public IConfiguration Configuration => m_configuration;

        public string Title
        {
            get => m_title;
            private set => SetProperty(value, ref m_title);
        }

        private void UpdateTitle()
        {
            Title = "VRA Client";

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Positions are stored before m_settingsManager.Save so they are included in what gets
        /// written. Shutdown must run on the dispatcher thread, so a call from another thread is
        /// marshalled there synchronously.
        /// </summary>
        private bool OnClosing()
        {
            SaveWindowPositions();
            m_settingsManager.Save();
            this.StudioConnectViewModel.Deactivate();

            SeldavexServiceProvider.UnRegister<ISingleAplicationArgumentProvider>()?.Dispose();

            if (Application.Current.Dispatcher.Thread == Thread.CurrentThread)
            {
                Application.Current.Shutdown();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Application.Current.Shutdown();
                });
            }

            return true;
        }

        private void CreateCommands()
        {
            // Property-change notifications for the new commands are raised only once a view
            // exists.
            var notify = (m_view != null);
            ShowSetupCommand = new ManualCommand(() => { IsShowingSetup = !IsShowingSetup; });
            if (notify) OnPropertyChanged("ShowSetupCommand");

            BackCommand = new ManualCommand(Back);
            if (notify) OnPropertyChanged("BackCommand");

            OpenSupportPageCommand = new ManualCommand(() =>
            {
                // Opens the ManufacturerURL resource with the shell's default handler.
                Process.Start(Properties.Resources.ManufacturerURL);
            });
            if (notify) OnPropertyChanged("OpenSupportPageCommand");
        }

        private void OnSingleAplicationArgumentProviderArgumentsReceived(string[] commandArgs)
        {
            // Re-enters itself on the view's dispatcher when called from another thread.
            if (!m_view.Dispatcher.CheckAccess())
            {
                m_view.Dispatcher.Invoke(() => OnSingleAplicationArgumentProviderArgumentsReceived(commandArgs));
                return;
            }

            var isUiHidden = m_configuration.IsUiHidden;
        }

        private void SaveWindowPositions()
        {
            // The main window's position is saved only when the UI is visible.
            if (!m_configuration.IsUiHidden)
            {
                WindowsPositionHelper.StorePosition(m_windowsPositionSettings.VRAClientPosition, (Window)m_view);
            }

            var logWindow = SeldavexServiceProvider.ResolveOrDefault<ILogWindow>();
            // The log window is considered only when it is registered and currently shown.
            if ((logWindow != null) && logWindow.IsShown)
            {
                WindowsPositionHelper.StorePosition(m_windowsPositionSettings.VRAClientPosition, (Window)logWindow);
            }
        }

        public void Back()
        {
            // Does nothing unless the setup view is showing.
            if (m_isShowingSetup)
            {
                IsShowingSetup = false;
            }
        }

        public void Activate()
        {
            // Skipped when the UI is hidden or when no update manager exists.
            if (!m_configuration.IsUiHidden && m_updateManager != null)
            {
                m_updateManager.Start();
            }
        }

        #endregion

        #region Public Properties

        public UpdateManager UpdateManager
        {
            get => m_updateManager;
            private set => SetProperty(value, ref m_updateManager);
        }

        public Func<Key, bool> KeyUpFunction => KeyUpHandler;
        /// <summary>
        /// Always returns false, whatever key is passed.
        /// </summary>
        private bool KeyUpHandler(Key arg)
        {
            return false;
        }

        public Type WindowsType => typeof(MainWindow);
        public ManualCommand ShowSetupCommand { get; private set; }

        public ICommand BackCommand { get; private set; }

        public ICommand OpenSupportPageCommand { get; private set; }
        #endregion
    }
}
