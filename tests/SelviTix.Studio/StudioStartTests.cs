/*
 * Starts the Studio on a fresh data folder with a chosen database type. The tests check the first
 * start without a database, a SQLite database picked on the setup page that takes effect after
 * Restart, and NewSession replacing the open sessions. Each test owns its StudioStart in a using
 * declaration. The shared collection makes xUnit run these tests one after another.
 */
using System.IO;
using System.Linq;
using Common.Data.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Helpers.Interfaces;
using SelviTix.Studio.ViewModels;
using SelviTix.Studio.ViewModels.Setup;
using Tests.Shims;
using Xunit;

namespace Tests.SelviTixStudio
{
    /// <summary>
    /// The Studio's start on a fresh data folder, on a machine without Noah and OtoAccess.
    /// </summary>
    [Collection(StudioStart.Collection)]
    public class StudioStartTests
    {
        [Fact]
        public void TheFirstStartHasNoDatabaseAndShowsTheModulesItTicks()
        {
            using var studio = new StudioStart { Database = DatabaseType.None };
            // Create returns the main view model before activation, so Answer can be set before
            // Activate shows the first-start dialogs.
            var main = studio.Create();
            // Without a database, a Database object is still present but not connected.
            Assert.NotNull(main.Database);
            Assert.False(main.Database.IsConnected);

            ModuleId[] ticked = null;
            studio.Dialogs.Answer = dialog =>
            {
                // Only the module selection dialog is read. Every other dialog is answered OK.
                if (dialog is InitShownModulesViewModel modules)
                    ticked = modules.Modules.Where(m => m.Selected).Select(m => m.ModuleId).ToArray();
                return ButtonType.OK;
            };
            main.Activate();

            Assert.Contains(ModuleId.Imp, ticked);
            Assert.Contains(ModuleId.Vo, ticked);
            // Both lists are sorted, so only which modules are shown counts, not their order.
            Assert.Equal(ticked.OrderBy(m => m), main.ShownModules.Select(m => m.ModuleId).OrderBy(m => m));
        }

        [Fact]
        public void TheLocalDatabaseChosenOnTheSetupPageOpensAtTheNextStartAndKeepsItsClient()
        {
            using var studio = new StudioStart { Database = DatabaseType.None };
            var main = studio.Start();
            main.ShowSetupCommand.Execute(null);
            main.GeneralSettingViewModel.ShownSetups.OfType<DatabaseSetupViewModel>().Single().DatabaseToUse = DatabaseType.SQLite;
            // Leaves the setup pages before the restart picks up the new database type.
            main.GeneralSettingViewModel.BackCommand.Execute(null);

            main = studio.Restart();
            Assert.True(main.Database.IsConnected);
            // The SQLite database file is created under DataPath, in a Database folder.
            Assert.True(File.Exists(Path.Combine(studio.Configuration.DataPath, "Database", "Clients.sqlite")));
            studio.NewClient();
            Assert.Equal("Doe", main.Database.SelectedClient?.LastName);

            main = studio.Restart();
            // After a second restart, searching for "jane" selects the client again, so it was
            // stored in the file.
            studio.FindClient("jane");
            Assert.Equal("Doe", main.Database.SelectedClient?.LastName);
        }

        [Fact]
        public void ANewSessionGivesEachModuleOfTheClientFreshEmptySessions()
        {
            using var studio = new StudioStart();
            // NewSession is called through IModuleController.
            IModuleController main = studio.Start();
            studio.NewClient();
            var open = DatabaseManager.Sessions.ToList();
            Assert.NotEmpty(open);

            main.NewSession();

            var fresh = DatabaseManager.Sessions.ToList();
            // The fresh sessions cover the same module and ear pairs as the old ones; sorting
            // makes the comparison ignore order.
            Assert.Equal(open.Select(s => (s.ModuleId, s.Earside)).OrderBy(p => p), fresh.Select(s => (s.ModuleId, s.Earside)).OrderBy(p => p));
            // No fresh session is one of the old ones, and none holds data.
            Assert.All(fresh, s => Assert.False(open.Contains(s) || s.HasData));
        }
    }
}
