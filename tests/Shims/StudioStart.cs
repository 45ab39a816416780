using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Common.Config.Suite;
using Common.Data.Common;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;
using Seldavex.MvvmTools.Services.Interfaces;
using SelviTix.Studio.Services;
using SelviTix.Studio.ViewModels;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Tests.Shims
{
    /// <summary>
    /// The dialogs as the user would answer them: a dialog is handed to Answer, message boxes say OK.
    /// </summary>
    public class AnsweringDialogs : IDialogHelper
    {
        public Func<IDialogViewModel, ButtonType> Answer = d => ButtonType.Cancel;
        /// <summary>The button pressed in a message dialog of several buttons, given its text.</summary>
        public Func<string, ButtonType> AnswerMessage = text => ButtonType.Cancel;
        public List<string> Messages { get; } = new List<string>();

        public ButtonType ShowDialog(IDialogViewModel viewModel)
        {
            viewModel.IsShown = true;
            var button = Answer(viewModel);
            viewModel.Close(button);
            return viewModel.Result;
        }

        public MessageBoxResult ShowMessageBox(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null)
        {
            Messages.Add(text);
            return MessageBoxResult.OK;
        }

        public bool IsWindowed => false;
        public IViewModel RootViewModel => null;
        public IDialogOwner DialogOwner => null;
        public void PushView(IViewModel view, bool windowed = false) { }
        public void PopView(IViewModel view = null) { }
        public ButtonType ShowDialogWindow(IDialogViewModel viewModel, TimeSpan? timespan = null, Rect? rect = null, bool modal = true, bool topmost = false, StructRef<Rect> outRect = null) => ShowDialog(viewModel);
        public ButtonType ShowDialog(FrameworkElement view) => ButtonType.Cancel;
        public ButtonType ShowEmbeddedDialog(IDialogViewModel viewModel, bool modal = true) => ShowDialog(viewModel);
        public MessageBoxResult ShowMessageBoxWithTimeout(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null, TimeSpan? timeout = null) => ShowMessageBox(title, text);
        public MessageBoxResult ShowMessageBoxWindow(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null) => ShowMessageBox(title, text);
        public MessageBoxResult ShowMessageBoxFromNonUiThread(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null) => ShowMessageBox(title, text);
        public ButtonType ShowMessageDialog(string title, string text, IList<DialogButton> buttons, UIElement icon = null) => AnswerMessage(text);
        public bool ShowInputBox(ref string text, string title = null, string textTitle = null, Func<string, bool> validator = null, UIElement icon = null) => false;
        public event WindowShownDelegate WindowShown;
        public void ShowWindow(IWindowViewModel viewModel = null, Rect? rect = null) { }
        public void ShowWindow(IWindowViewModel viewModel, Action<Window, bool> onOpenOrClose) { }
        public void HideWindow(IWindowViewModel viewModel = null) { }
        public void CloseWindow(IWindowViewModel viewModel) { }
        public void BringToFront(IWindowViewModel viewModel) { }
        public Rect GetPosition(FrameworkElement frameworkElement) => default;
        public Rect GetPosition(object viewModel) => default;
        public void SetPosition(object viewModel, Rect rect, bool setSize = true) { }
        public void SetPosition(FrameworkElement frameworkElement, Rect rect, bool setSize = true) { }
        public bool IsDialogOrMessageBoxShown => false;
        public bool IsMessageBoxShown => false;
        public event Action<bool> IsShowingDialogOrMessageBoxChanged;
        public bool HandleKeyDown(Key key, bool repeat) => false;
        public bool HandleKeyUp(Key key) => false;
    }

    /// <summary>
    /// The Studio started as App.Main and App.Initialize start it, on a data folder of its own (a
    /// fresh one unless given): Main's configuration, its single-instance service and the Noah and
    /// OtoAccess controls, then Initialize's culture, new MainViewModel(configuration,
    /// DatabaseType.Undefined) and MainViewModel.Activate. The windows are the test shim's (WPF).
    /// Database is the database chosen on the setup page before (the local one unless set; None
    /// leaves the choice to the program). The start's dialogs are answered as a user would: the
    /// login as it comes, the first start's module list with every module, the hardware selection
    /// with the devices given by their .hw Id; after the start Dialogs.Answer is the test's.
    /// </summary>
    public sealed class StudioStart : IDisposable
    {
        /// <summary>
        /// The collection of the tests that start the Studio; it runs after all others (StudioLast),
        /// as the program keeps state for the life of its process (caches, background work).
        /// </summary>
        public const string Collection = "Studio";

        // The program keeps its services and DatabaseManager's state for the life of its process;
        // a test process starts it many times, so Stop puts back what was there before.
        private static readonly FieldInfo s_services = typeof(SeldavexServiceProvider).GetField("s_services", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo[] s_manager = typeof(DatabaseManager).GetFields(BindingFlags.NonPublic | BindingFlags.Static)
            .Where(f => !f.IsInitOnly).ToArray();
        // The playlist catalogue, read once a process from the data folder of its first start, and its list (one for all its copies).
        private static readonly FieldInfo s_playlists = typeof(Common.Playlists.PlaylistManager).GetField("m_staticData", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_playlistItems = s_playlists.FieldType.GetField("m_playlists", BindingFlags.NonPublic | BindingFlags.Static);
        // The thread whose dispatcher a dispatcher object has (Mono's WindowsBase).
        private static readonly FieldInfo s_thread = typeof(DispatcherObject).GetField("base_thread", BindingFlags.NonPublic | BindingFlags.Instance);
        private object m_applicationThread;
        private readonly bool m_ownsRoot;
        private Dictionary<Type, object> m_services;
        private object[] m_manager;
        private SingleInstance m_singleInstance;

        public StudioStart(string root = null)
        {
            m_ownsRoot = root == null;
            Root = root ?? Path.Combine(Path.GetTempPath(), "Studio_" + Guid.NewGuid().ToString("N"));
        }

        public string Root { get; }
        public DatabaseType Database { get; set; } = DatabaseType.SQLite;
        public AnsweringDialogs Dialogs { get; } = new AnsweringDialogs();
        /// <summary>The command line's -IMCLOCAL: the Studio starts hidden, as the REM server of the local IMC host.</summary>
        public bool LocalImc { get; set; }
        internal ConfigurationNS.Configuration Configuration { get; private set; }
        internal MainViewModel Main { get; private set; }

        /// <summary>Main's and Initialize's steps up to the main view model, not activated yet.</summary>
        internal MainViewModel Create()
        {
            m_services = new Dictionary<Type, object>((Dictionary<Type, object>)s_services.GetValue(null));
            m_manager = s_manager.Select(f => f.GetValue(null)).ToArray();
            // As in a process of its own, the catalogue is read from this start's data folder.
            s_playlists.SetValue(null, null);
            s_playlistItems.SetValue(null, new Seldavex.MvvmTools.Collections.ObservableCollection<Common.Interfaces.Playlists.IPlaylist>());
            // The test's thread is the program's UI thread: the application's dispatcher is its one.
            m_applicationThread = s_thread.GetValue(Application.Current);
            s_thread.SetValue(Application.Current, Dispatcher.CurrentDispatcher.Thread);
            Configuration = OemConfiguration.CreateConfiguration(null, "Studio");
            Configuration.CompanyDataPath = Root;
            SuiteProps.Configuration = Configuration;
            SuiteProps.Register<IConfiguration>(Configuration);
            Configuration.ReleaseChannel = ReleaseChannel.Release;
            SeldavexServiceProvider.Register<ISingleAplicationArgumentProvider>(m_singleInstance = new SingleInstance(Configuration.GlobalUniqueId));
            NoahControl.Configuration = Configuration;
            // Whether Noah is there is probed once a process.
            typeof(NoahControl).GetField("m_noahAvailable", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            OtoAccessControl.Configuration = Configuration;
            typeof(SelviTix.Studio.App).GetProperty(nameof(SelviTix.Studio.App.IsLocalImc)).SetValue(null, LocalImc);
            Configuration.IsUiHidden = LocalImc;
            if (Database != DatabaseType.None)
                Configuration.SettingsManager.GetSetting<DatabaseSettings>().DatabaseToUse = Database;

            Configuration.Culture = Configuration.SettingsManager.GetSetting<SuiteSettings>().LocalizationSettings.Language;
            Main = new MainViewModel(Configuration, DatabaseType.Undefined);
            // The main view model shows its dialogs and its busy cursor through WPF: here the test
            // answers the dialogs, and there is no cursor.
            SeldavexServiceProvider.Register<IDialogHelper>(Dialogs);
            SeldavexServiceProvider.UnRegister<IBusyCursorService>();
            return Main;
        }

        /// <summary>Create, then Activate as Initialize calls it, the given devices chosen in the hardware selection.</summary>
        internal MainViewModel Start(params string[] hardwareIds)
        {
            Create();
            var answer = Dialogs.Answer;
            Dialogs.Answer = dialog =>
            {
                switch (dialog)
                {
                    case UserLoginViewModel _:
                        return ButtonType.Login;
                    case InitShownModulesViewModel modules:
                        foreach (var module in modules.Modules)
                            module.Selected = true;
                        return ButtonType.OK;
                    case HardwareSelectionViewModel selection:
                        foreach (var hardware in selection.HardwareManager.AvailableDevices.Where(h => hardwareIds.Contains(h.Id)))
                            foreach (var moduleId in hardware.SupportedModules)
                                selection.SetHardware(moduleId, hardware);
                        return ButtonType.Close;
                }
                return answer(dialog);
            };
            // The hardware setup page's "always show the hardware selector" (its settings read the manager's devices).
            if (hardwareIds.Length > 0 && Main.HardwareManager != null)
                Configuration.SettingsManager.GetSetting<HardwareSettings>().AlwaysShowHardwareSelector = true;
            Main.Activate();
            Dialogs.Answer = answer;
            // The host's target rules (Common.Imc's statics) take the target manager they find once a process:
            // as in a process of its own, this start's host finds this start's.
            if (LocalImc)
                typeof(Common.Imc.ImcExternalTargetCalculator).TypeInitializer.Invoke(null, null);
            return Main;
        }

        /// <summary>A new client, Jane Doe, made in the client selector that the main window's new-patient command shows.</summary>
        internal void NewClient()
        {
            var answer = Dialogs.Answer;
            Dialogs.Answer = dialog =>
            {
                switch (dialog)
                {
                    case ClientSelectorViewModel selector:
                        selector.CreateClientCommand.Execute(null);
                        return ButtonType.OK;
                    case EditClientViewModel edit:
                        edit.Client.FirstName = "Jane";
                        edit.Client.LastName = "Doe";
                        return ButtonType.OK;
                }
                return answer(dialog);
            };
            Main.SelectNewPatientCommand.Execute(null);
            Dialogs.Answer = answer;
        }

        /// <summary>The client that the search finds, chosen in the client selector that the new-patient command shows.</summary>
        internal void FindClient(string search)
        {
            var answer = Dialogs.Answer;
            Dialogs.Answer = dialog =>
            {
                var selector = (ClientSelectorViewModel)dialog;
                selector.FilterText = search;
                WaitFor(() => selector.Clients.Count == 1);
                selector.SelectedClient = selector.Clients.Single();
                return ButtonType.OK;
            };
            Main.SelectNewPatientCommand.Execute(null);
            Dialogs.Answer = answer;
        }

        /// <summary>
        /// Runs the work queued on this thread's dispatcher (the program's BeginInvoke, a worker's
        /// handover) until the condition holds, five seconds at most.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
            {
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        /// <summary>Opens the module as its button on the main window does.</summary>
        public IModule SelectModule(ModuleId moduleId)
        {
            Main.SelectModuleCommand.Execute(Main.Modules.Single(m => m.ModuleId == moduleId).Guid);
            return Main.SelectedModule;
        }

        /// <summary>
        /// What closing leaves: the module closed with its device, the settings saved, the database
        /// disconnected; then the services and handlers of before the start.
        /// </summary>
        public void Stop()
        {
            if (Main == null)
                return;
            Main.SelectedModule = null;
            if (LocalImc)
            {
                // The local IMC link (NoahControl's, on Seldavex.Imc.ServerWrapper's remoting channel) is made once a process: the next start makes its own.
                typeof(NoahControl).GetField("m_localImcServerWrapper", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                if (ChannelServices.GetChannel("tcp") is IChannel channel)
                    ChannelServices.UnregisterChannel(channel);
                // The program's end leaves its window's dispatcher shut down, as the link's control finds it
                // when it closes the application (its sender's thread ending, or finalized).
                var ended = new Thread(() => Dispatcher.CurrentDispatcher.InvokeShutdown());
                ended.Start();
                ended.Join();
                s_thread.SetValue(Main.View, ended);
            }
            Configuration.SettingsManager.Save();
            DatabaseManager.Disconnect();
            NoahControl.DisconnectFromNoah();
            foreach (var hardware in Main.HardwareManager.Devices)
                ((IDisposable)hardware).Dispose();
            // The data API's server that the start opened (closing stops it).
            ((global::StudioDataApi.StudioDataServer)typeof(MainViewModel).GetField("m_studioDataServer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Main)).Stop();
            // The process's end gives up its single-instance name (Mono keeps a held one past Dispose).
            if (m_singleInstance.IsFirstInstance)
                ((Mutex)typeof(SingleInstance).GetField("m_mutex", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_singleInstance))?.ReleaseMutex();
            // Its listener takes a moment to wait for the next connection again: the throwaway connect
            // that ends it (50 ms) is tried again until it gets through.
            for (var attempt = 0; ; attempt++)
                try { m_singleInstance.Dispose(); break; }
                catch (TimeoutException) when (attempt < 40) { }
            // The Aud core registers itself once a process (AudCore.Register): that registration stays.
            var services = (Dictionary<Type, object>)s_services.GetValue(null);
            var core = SeldavexServiceProvider.ResolveOrDefault<IAudCore>();
            services.Clear();
            foreach (var service in m_services)
                services.Add(service.Key, service.Value);
            if (core != null)
                services[typeof(IAudCore)] = core;
            for (var i = 0; i < s_manager.Length; i++)
                s_manager[i].SetValue(null, m_manager[i]);
            s_thread.SetValue(Application.Current, m_applicationThread);
            SuiteProps.Configuration = null;
            Main = null;
        }

        /// <summary>Stop, then Start again on the same data folder.</summary>
        internal MainViewModel Restart(params string[] hardwareIds)
        {
            Stop();
            return Start(hardwareIds);
        }

        public void Dispose()
        {
            Stop();
            if (m_ownsRoot && Directory.Exists(Root))
                Directory.Delete(Root, true);
        }
    }

    /// <summary>Runs the Studio's collection last, the others in xunit's own order.</summary>
    public class StudioLast : ITestCollectionOrderer
    {
        private readonly DefaultTestCollectionOrderer m_default = new DefaultTestCollectionOrderer();

        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections) =>
            m_default.OrderTestCollections(testCollections).OrderBy(c => c.DisplayName == StudioStart.Collection);
    }
}
