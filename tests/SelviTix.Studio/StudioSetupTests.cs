/*
 * Drives the running Studio through its setup pages, the new-user dialog, the settings export and
 * the journal editor, and checks the state the view models and managers end in. Each test starts
 * the Studio through m_studio. Where a command opens a modal dialog, the test first sets
 * Dialogs.Answer to a callback that fills the dialog's view model and returns the button the user
 * would press.
 */
using System;
using System.IO;
using System.Linq;
using Common.Config.Suite;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Interfaces;
using SelviTix.Studio.ViewModels;
using SelviTix.Studio.ViewModels.Setup;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Services;
using Tests.Shims;
using Xunit;

namespace Tests.SelviTixStudio
{
    /// <summary>
    /// The setup pages, the user dialog, the journal editor and the settings export as the running
    /// Studio makes them, answered as the user would.
    /// </summary>
    [Collection(StudioStart.Collection)]
    public class StudioSetupTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so every test gets its own
        /// StudioStart, which Dispose releases afterwards.
        /// </summary>
        private readonly StudioStart m_studio = new StudioStart();

        public void Dispose() => m_studio.Dispose();

        [Fact]
        public void TheAdministratorCreatesAUserWithALowerLevelWhoIsThenRefusedWhatHisLevelMayNotDo()
        {
            var main = m_studio.Start();
            // The rest of the test depends on the first user starting at Administrator level.
            Assert.Equal(AccessLevel.Administrator, main.AccessManager.CurrentAccessLevel);
            main.ShowSetupCommand.Execute(null);
            // Single also fails if the user page is listed more than once.
            var users = main.GeneralSettingViewModel.ShownSetups.OfType<UserSetupViewModel>().Single();
            // The license page is listed for the administrator. The last assertion checks that it
            // goes away at a lower level.
            Assert.Single(main.GeneralSettingViewModel.ShownSetups.OfType<LicenseSetupViewModel>());

            m_studio.Dialogs.Answer = dialog =>
            {
                var login = (UserLoginViewModel)dialog;
                Assert.True(login.ShowAccessLevels && login.ShowHidden);
                // The administrator is offered all three levels, in this order.
                Assert.Equal(new[] { AccessLevel.Restricted, AccessLevel.User, AccessLevel.Administrator }, login.HighestAccessLevels.ToArray());
                login.UserName = "Bob";
                // Both password entries return the same text, so they match.
                login.GetPassword = login.GetPassword2 = () => "secret";
                login.HighestAccessLevel = AccessLevel.User;
                return ButtonType.OK;
            };
            users.CreateUserCommand.Execute(null);

            var bob = main.AccessManager.Users.Single(u => u.Name == "Bob");
            // One tuple comparison checks three things: the highest level, a default level equal
            // to it, and that the user is not hidden.
            Assert.Equal((AccessLevel.User, AccessLevel.User, false), (bob.HighestAccessLevel, bob.DefaultAccessLevel, bob.Hidden));
            // Logs in as the new user with the password the dialog was given.
            Assert.True(main.AccessManager.ChangeUser("Bob", "secret"));
            // The new user is refused Administrator and may not create users. The user page stays
            // listed while the license page is removed.
            Assert.False(main.AccessManager.TryToSetAccessLevel(AccessLevel.Administrator));
            Assert.False(users.CreateUserCommand.CanExecute(null));
            Assert.Contains(users, main.GeneralSettingViewModel.ShownSetups);
            Assert.Empty(main.GeneralSettingViewModel.ShownSetups.OfType<LicenseSetupViewModel>());
        }

        [Fact]
        public void TheDatabasePageStaysShownToAUserWhoMaySeeOnlyItsNoahSection()
        {
            var main = m_studio.Start();
            main.ShowSetupCommand.Execute(null);
            var database = main.GeneralSettingViewModel.ShownSetups.OfType<DatabaseSetupViewModel>().Single();
            // The page as a whole needs Administrator, but its Noah section needs only User.
            database.AccessLevel = AccessLevel.Administrator;
            database.NOAHAccessLevel = AccessLevel.User;

            // Lowering to User hides the database section. Because the Noah section is still
            // visible, the page stays listed.
            Assert.True(main.AccessManager.TryToSetAccessLevel(AccessLevel.User));

            Assert.False(database.IsDbShown);
            Assert.True(database.IsNoahShown);
            Assert.Contains(database, main.GeneralSettingViewModel.ShownSetups);
        }

        [Fact]
        public void TheGeneralRowOfTheExportDialogExportsTheGeneralSettingsWhichAnImportBringsBack()
        {
            var main = m_studio.Start();
            var shown = main.SettingsManager.GetSetting<ShownModuleSettings>();
            // Vo is removed before the export, so the file holds a module list without it.
            shown.ModuleIds.Remove(ModuleId.Vo);
            var file = Path.Combine(m_studio.Root, "General.settings");
            // The file the user picks in the save dialog (the test shim's).
            var answer = Type.GetType("Microsoft.Win32.CommonDialog, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35", true).GetField("Answer");
            // Answer is a static field, so it holds for every save dialog until the finally block
            // clears it. Clearing it keeps the path from reaching a later test.
            answer.SetValue(null, file);
            try
            {
                main.ShowSetupCommand.Execute(null);
                m_studio.Dialogs.Answer = dialog =>
                {
                    foreach (var row in ((SaveLoadSettingsDialogViewModel)dialog).SelectedModules)
                        row.IsSelected = row.ModuleId == ModuleId.Undefined;
                    return ButtonType.Export;
                };
                main.GeneralSettingViewModel.ExportSettingsCommand.Execute(null);
            }
            finally
            {
                answer.SetValue(null, null);
            }
            Assert.True(File.Exists(file));

            // Vo is put back and saved, so the current settings differ from the file. The last
            // assertion then shows that the import replaced them.
            shown.ModuleIds.Add(ModuleId.Vo);
            main.SettingsManager.Save();
            Assert.True(main.SettingsManager.Import(file));
            Assert.DoesNotContain(ModuleId.Vo, main.SettingsManager.GetSetting<ShownModuleSettings>().ModuleIds);
        }

        [Fact]
        public void TheJournalEditorsTextBoxTakesTheClientsJournalAndATypedChangeCanBeSaved()
        {
            var main = m_studio.Start();
            // A client must be open for the journal editor to have a journal.
            m_studio.NewClient();
            main.ShowJournalEditorCommand.Execute(null);
            // The editor is fetched from the service provider and cast to its concrete type to
            // reach CurrentJournal and its commands.
            var editor = (JournalEditorViewModel)SeldavexServiceProvider.Resolve<IJournalEditor>();
            // The editor's window opens (WPF's).
            editor.Activate();

            var journal = editor.CurrentJournal;
            // The journal is of the type the rich text box's ViewModel property binds to.
            Assert.IsAssignableFrom(BindableRichTextBox.ViewModelProperty.PropertyType, journal);
            Assert.Contains(editor.AvailableModules, m => m.ModuleId == ModuleId.Undefined);
            Assert.Contains(editor.AvailableModules, m => m.ModuleId == ModuleId.Aud);
            // Saving stays disabled until the text changes.
            Assert.False(editor.SaveCommand.CanExecute(null));
            // A key typed in the box.
            ((IBindableRichTextBoxViewModel)journal).TextChanged();
            // Saving writes the text as RTF, which is WPF's: it can't run here.
            Assert.True(editor.SaveCommand.CanExecute(null));
        }
    }
}
