/*
 * Tests SelviTix.Studio view models and services against a TestConfiguration kept in a temporary
 * folder that is unique to each test. Tests cover login, module setup, database connections, text
 * export and journal snippets. The constructor registers the configuration with SuiteProps and an
 * AnsweringDialogs instance as the IDialogHelper. Dispose closes DatabaseManager, undoes both
 * registrations and deletes the folder. The NoahControl tests also set its static Configuration
 * and the NOAH_HOST environment variable, both process-wide, and reset them in finally blocks.
 */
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
using Tests.Shims;
using Xunit;

namespace Tests.SelviTixStudio
{
    public class StudioTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "Studio_" + Guid.NewGuid().ToString("N"));
        private readonly TestConfiguration m_configuration;
        /// <summary>
        /// Its Messages list is checked after the refused login.
        /// </summary>
        private readonly AnsweringDialogs m_dialogs = new AnsweringDialogs();

        public StudioTests()
        {
            m_configuration = new TestConfiguration(m_root);
            SuiteProps.Register<IConfiguration>(m_configuration);
            SeldavexServiceProvider.Register<IDialogHelper>(m_dialogs);
        }

        public void Dispose()
        {
            DatabaseManager.Close();
            SeldavexServiceProvider.UnRegister<IDialogHelper>();
            SuiteProps.Configuration = null;
            // Deletes recursively, including the files written by saves and exports.
            if (Directory.Exists(m_root))
                Directory.Delete(m_root, true);
        }

        [Fact]
        public void LoginIsRefusedWithAWrongPasswordAndAcceptedWithTheRightOne()
        {
            using var accessManager = new AccessManager(m_configuration);
            accessManager.CreateUser("Anna", null, "secret", AccessLevel.Administrator, AccessLevel.User);

            // GetPassword supplies the password, and Close with ButtonType.Login attempts the
            // login.
            var refused = new UserLoginViewModel(accessManager) { UserName = "Anna", GetPassword = () => "guess" };
            refused.Close(ButtonType.Login);
            Assert.False(refused.IsLoggedIn);
            Assert.Null(accessManager.CurrentUser);
            // The refusal shows exactly one message and leaves no user logged in.
            Assert.Single(m_dialogs.Messages);

            var accepted = new UserLoginViewModel(accessManager) { UserName = "Anna", GetPassword = () => "secret" };
            accepted.Close(ButtonType.Login);
            Assert.True(accepted.IsLoggedIn);
            Assert.Equal("Anna", accessManager.CurrentUser.Name);
        }

        [Fact]
        public void AModuleShownOnTheSetupPageIsSavedAndLoadedAgain()
        {
            var settings = m_configuration.SettingsManager.GetSetting<ShownModuleSettings>();
            // Imp is removed first, so that setting IsShown has something to add.
            settings.ModuleIds.Remove(ModuleId.Imp);

            new ShownModuleSetupViewModel(ModuleId.Imp, settings).IsShown = true;
            m_configuration.SettingsManager.Save();

            // A new TestConfiguration on the same folder reads back what Save wrote.
            Assert.Contains(ModuleId.Imp, new TestConfiguration(m_root).SettingsManager.GetSetting<ShownModuleSettings>().ModuleIds);
        }

        [Fact]
        public void ASignedOutOtoAccessGivesNoDatabase()
        {
            // The record system's service answers, but nobody is signed in to it: the start asks
            // whether to go on without it.
            Assert.Null(OtoAccessControl.ConnectToOtoAccess(m_configuration.SettingsManager.GetSetting<DatabaseSettings>()));
            // Called even though connecting returned null.
            OtoAccessControl.DisconnectFromOtoAccess();
        }

        [Fact]
        public void TheNoahDataFormatsSetInTheSettingsAreTheOnesSavedIn()
        {
            // Noah is installed (the stand-in's host folder).
            Environment.SetEnvironmentVariable("NOAH_HOST", Directory.CreateDirectory(Path.Combine(m_root, "noah")).FullName);
            NoahControl.Configuration = m_configuration;
            var settings = new DatabaseSettings { NoahDataFormats = new Dictionary<ModuleId, short> { [ModuleId.Imp] = 500 } };
            try
            {
                NoahControl.ConnectToNoah(settings);
                // The converter holds the same dictionary instance the settings passed in, not a
                // copy.
                Assert.Same(settings.NoahDataFormats, global::NoahData.DataSetConverter.PreferredDataFormats);
            }
            finally
            {
                // The converter's static preference is reset here as well as in NoahDataTests'
                // constructor.
                global::NoahData.DataSetConverter.PreferredDataFormats = null;
                NoahControl.DisconnectFromNoah();
                NoahControl.Configuration = null;
                Environment.SetEnvironmentVariable("NOAH_HOST", null);
            }
        }

        [Fact]
        public void NoahIsConnectedAfterTheModulesUnregistration()
        {
            Environment.SetEnvironmentVariable("NOAH_HOST", Directory.CreateDirectory(Path.Combine(m_root, "noah")).FullName);
            NoahControl.Configuration = m_configuration;
            try
            {
                Assert.True(NoahControl.Register(false));
                // The module is installed again (its installation registers it).
                Tests.Noah.NoahTests.Install(m_configuration.NoahVendorId, m_configuration.NoahModuleId);
                Assert.NotNull(NoahControl.ConnectToNoah());
            }
            finally
            {
                NoahControl.DisconnectFromNoah();
                NoahControl.Configuration = null;
                Environment.SetEnvironmentVariable("NOAH_HOST", null);
            }
        }

        [Fact]
        public void TheTextExportMarksAPointNotTestedDNT()
        {
            var curve = new Common.Data.Aud.Audiometry.AudiometryCurveData { Earside = Earside.Right, ThresholdType = ThresholdType.UCL };
            // A point marked NotTested, at 1000 with level 90.
            curve.Add(new Common.Data.Aud.Audiometry.AudiometryDataPoint(1000, 90, AudStatus.NotTested));
            var session = new SimpleSession(ModuleId.Aud, Earside.Both) { new Common.Data.Aud.Audiometry.AudiometryDataSet { curve } };
            var file = Path.Combine(m_root, "audiogram.txt");

            Assert.True(new FileExportImport().SaveTextFile(file, new List<ISession> { session }));
            // The row has the frequency, the level, an empty field and then DNT.
            Assert.Contains("1000,   90,     , DNT", File.ReadAllLines(file));
        }

        [Fact]
        public void AJournalSnippetIsAddedAndKept()
        {
            var snippets = new JournalSnippetManager();
            snippets[ModuleId.Aud].Add(new JournalSnippet { Description = "Normal hearing", RtfString = @"{\rtf1 Normal hearing}" });
            snippets.Save();

            // A new manager reads back what the first one saved.
            var kept = new JournalSnippetManager()[ModuleId.Aud].Single();
            Assert.Equal("Normal hearing", kept.Description);
            Assert.Equal(@"{\rtf1 Normal hearing}", kept.RtfString);
        }
    }
}
