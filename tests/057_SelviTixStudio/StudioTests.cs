using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Common.Access;
using Common.Config.Suite;
using Common.Data.Common;
using Common.Interfaces.Configuration;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;
using Seldavex.MvvmTools.Services.Interfaces;
using SelviTix.Studio.Services;
using SelviTix.Studio.ViewModels;
using SelviTix.Studio.ViewModels.Setup;
using Tests.CommonConfig;
using Xunit;

namespace Tests.SelviTixStudio
{
    /// <summary>
    /// The dialogs as the user would answer them: a dialog is handed to Answer, message boxes say OK.
    /// </summary>
    internal class AnsweringDialogs : IDialogHelper
    {
        public Func<IDialogViewModel, ButtonType> Answer = d => ButtonType.Cancel;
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
        public ButtonType ShowMessageDialog(string title, string text, IList<DialogButton> buttons, UIElement icon = null) => ButtonType.Cancel;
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

    public class StudioTests : IDisposable
    {
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "Studio_" + Guid.NewGuid().ToString("N"));
        private readonly TestConfiguration m_configuration;
        private readonly AnsweringDialogs m_dialogs = new AnsweringDialogs();

        public StudioTests()
        {
            m_configuration = new TestConfiguration(m_root);
            // xunit runs shadow copies, and Mono looks for SQLite's native library beside System.Data.SQLite.dll.
            var shadow = Path.Combine(Path.GetDirectoryName(typeof(System.Data.SQLite.SQLiteConnection).Assembly.Location), "SQLite.Interop.dll");
            if (!File.Exists(shadow))
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SQLite.Interop.dll"), shadow);
            SuiteProps.Register<IConfiguration>(m_configuration);
            SeldavexServiceProvider.Register<IDialogHelper>(m_dialogs);
        }

        public void Dispose()
        {
            DatabaseManager.Close();
            SeldavexServiceProvider.UnRegister<IDialogHelper>();
            SuiteProps.Configuration = null;
            if (Directory.Exists(m_root))
                Directory.Delete(m_root, true);
        }

        [Fact]
        public void LoginIsRefusedWithAWrongPasswordAndAcceptedWithTheRightOne()
        {
            using var accessManager = new AccessManager(m_configuration);
            accessManager.CreateUser("Anna", null, "secret", AccessLevel.Administrator, AccessLevel.Basic);

            var refused = new UserLoginViewModel(accessManager) { UserName = "Anna", GetPassword = () => "guess" };
            refused.Close(ButtonType.Login);
            Assert.False(refused.IsLoggedIn);
            Assert.Null(accessManager.CurrentUser);
            Assert.Single(m_dialogs.Messages);

            var accepted = new UserLoginViewModel(accessManager) { UserName = "Anna", GetPassword = () => "secret" };
            accepted.Close(ButtonType.Login);
            Assert.True(accepted.IsLoggedIn);
            Assert.Equal("Anna", accessManager.CurrentUser.Name);
        }

        /// <summary>
        /// The filter runs on a worker that hands each change of the list to this thread's dispatcher.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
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

        [Fact]
        public void AClientCreatedInTheClientSelectorIsStoredAndFoundAgain()
        {
            var file = Path.Combine(m_root, "Clients.db");
            var database = new Database(file, false);
            Assert.Equal(ConnectionResult.Ok, database.Connect());
            var selector = new ClientSelectorViewModel(database, null) { IsShown = true };
            m_dialogs.Answer = dialog =>
            {
                var edit = (EditClientViewModel)dialog;
                edit.Client.FirstName = "Jane";
                edit.Client.LastName = "Doe";
                return ButtonType.OK;
            };

            selector.CreateClientCommand.Execute(null);

            Assert.Equal("Doe", selector.SelectedClient?.LastName);
            database.Disconnect();
            var reopened = new Database(file, false);
            Assert.Equal(ConnectionResult.Ok, reopened.Connect());
            var search = new ClientSelectorViewModel(reopened, null) { IsShown = true };
            search.FilterText = "jane";
            WaitFor(() => search.Clients.Count == 1);
            Assert.Equal("Jane", search.Clients.Single().FirstName);
            search.FilterText = "smith";
            WaitFor(() => search.Clients.Count == 0);
            search.IsShown = false;
            selector.IsShown = false;
            reopened.Disconnect();
        }

        [Fact]
        public void AModuleShownOnTheSetupPageIsSavedAndLoadedAgain()
        {
            var settings = m_configuration.SettingsManager.GetSetting<ShownModuleSettings>();
            settings.ModuleIds.Remove(ModuleId.Imp);

            new ShownModuleSetupViewModel(ModuleId.Imp, settings).IsShown = true;
            m_configuration.SettingsManager.Save();

            Assert.Contains(ModuleId.Imp, new TestConfiguration(m_root).SettingsManager.GetSetting<ShownModuleSettings>().ModuleIds);
        }

        [Fact]
        public void ASignedOutOtoAccessGivesNoDatabase()
        {
            // The record system's service answers, but nobody is signed in to it: the start asks
            // whether to go on without it.
            Assert.Null(OtoAccessControl.ConnectToOtoAccess(m_configuration.SettingsManager.GetSetting<DatabaseSettings>()));
            OtoAccessControl.DisconnectFromOtoAccess();
        }

        [Fact]
        public void AJournalSnippetIsAddedAndKept()
        {
            var snippets = new JournalSnippetManager();
            snippets[ModuleId.Aud].Add(new JournalSnippet { Description = "Normal hearing", RtfString = @"{\rtf1 Normal hearing}" });
            snippets.Save();

            var kept = new JournalSnippetManager()[ModuleId.Aud].Single();
            Assert.Equal("Normal hearing", kept.Description);
            Assert.Equal(@"{\rtf1 Normal hearing}", kept.RtfString);
        }
    }
}
