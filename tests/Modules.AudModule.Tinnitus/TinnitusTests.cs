using System.Linq;
using Common.Data.Tinnitus;
using Common.Interfaces.Enums;
using Modules.AudModule.Tinnitus.ViewModels;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Tests.AudModule;
using Tests.Shims;
using Xunit;

namespace Tests.Tinnitus
{
    /// <summary>
    /// The tinnitus test of the audiometry module, as a user runs it in the Studio on the demo
    /// device (a measuring device with the tinnitus capability, running no audio engine).
    /// </summary>
    [Collection(StudioStart.Collection)]
    public class TinnitusTests
    {
        private static TinnitusDataSet Stored(AudStudio aud) =>
            aud.Main.Sessions.Single(s => s.ModuleId == ModuleId.Tinnitus).OfType<TinnitusDataSet>().Single();

        [Fact]
        public void APitchAndLoudnessMatchIsStoredInTheClientsTinnitusSessionAndReadBack()
        {
            using var aud = new AudStudio();
            var tinnitus = aud.Select<TinnitusTestViewModel>();
            tinnitus.SelectedSignal.Frequency = 4000;
            tinnitus.Level = 50;
            tinnitus.Level2 = 55;
            tinnitus.IsSignalPresented = true;
            tinnitus.StoreCommand.Execute(TinnitusMode.Pitch);
            tinnitus.IsSignalPresented = false;
            Assert.Same(tinnitus.DataSet, Stored(aud));
            aud.Save();

            aud.Reopen();
            var point = Assert.Single(aud.Select<TinnitusTestViewModel>().DataSet);
            Assert.Equal((4000.0, 50.0, 55.0), (point.Frequency, point.LeftLevel.Value, point.RightLevel.Value));
            Assert.Same(point, Stored(aud).Single());
        }

        [Fact]
        public void AfterACalibrationTheTestGoesOnWithItsSignalsAndEachEarsLevelLimit()
        {
            using var aud = new AudStudio();
            var tinnitus = aud.Select<TinnitusTestViewModel>();
            tinnitus.Level = 50;
            tinnitus.Level2 = 55;
            tinnitus.IsSignalPresented = true;
            tinnitus.StoreCommand.Execute(TinnitusMode.Pitch);
            tinnitus.IsSignalPresented = false;

            // A calibrator opens the calibration from the module and closes it again.
            aud.Main.AccessManager.CreateUser("Cal", null, "", AccessLevel.Calibrator, AccessLevel.Calibrator);
            Assert.True(aud.Main.AccessManager.ChangeUser("Cal", ""));
            aud.Studio.Dialogs.Answer = dialog => ButtonType.Cancel;
            aud.Aud.ExtraActions.Single(a => a.Description == Common.Localization.Properties.Resources.OpenCalibration).Command.Execute(null);
            Assert.Single(tinnitus.TinnitusSignals);

            // The right ear's level goes up while the left one is at its maximum.
            tinnitus.Level = tinnitus.VirtualMaxLevel.Value;
            tinnitus.Level2 = 30;
            Assert.False(tinnitus.LevelUpCommand.CanExecute(null));
            Assert.True(tinnitus.Level2UpCommand.CanExecute(null));
        }
    }
}
