using System.Linq;
using System.Reflection;
using Common.Data.Common;
using Common.Data.Helpers.Calc;
using Common.Data.VROA;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Modules.VROAModule.Print.ViewModels;
using Modules.VROAModule.ViewModels;
using Modules.VROAModule.ViewModels.Setup;
using NoahData;
using Seldavex.MvvmTools.Helpers.Interfaces;
using SelviTix.Studio.ViewModels;
using Tests.Shims;
using Xunit;

namespace Tests.VROAModule
{
    /// <summary>
    /// The VROA module as the Studio opens it on the demo device, behind its licence check, which
    /// refuses it here (no licence key, no device feature); its engine is the stand-in svroa.dll.
    /// </summary>
    [Collection(StudioStart.Collection)]
    public class VROAStudioTests
    {
        [Fact]
        public void TheModuleActivatesWithTheVraOutputAndItsTwoTestsStoreValidThresholdsAndLogs()
        {
            using var studio = new StudioStart();
            var main = studio.Start("Demo");
            studio.NewClient();
            // The VRA setup: the second earphone, narrowband noise.
            var settings = studio.Configuration.SettingsManager.GetSetting<VRACommonSettings>();
            settings.DefaultOutputType = OutputType.AC2;
            settings.DefaultSignalType = SignalType.Narrowband;

            // The Studio's CreateModule makes the module, which its check refuses; opened as the main window opens a module.
            var module = (IModule)typeof(MainViewModel).GetMethod("CreateModule", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { ModuleId.VROA });
            Assert.False(module.IsAvailable);
            main.SelectModule(module);
            Assert.True(main.SelectedModule == module, string.Join("\n", studio.Dialogs.Messages));
            var vra = (VROAViewModel)((Modules.BaseModule.Module)module).ViewModel;
            Assert.Equal(OutputType.AC2, vra.OutputsViewModel.OutputType);

            // The VROA test, opened on the engine, entered its test and presents its stimuli on the
            // demo audiometer; the tester's stop saves the engine's thresholds and log.
            var vroa = (VROATestViewModel)vra.SelectedTest;
            Assert.True(vroa.IsDeviceConnected && vroa.IsVRAStarted && vroa.IsSignalPresented);
            var (ear, frequency, level) = (vroa.Earside, vroa.Frequency, vroa.Level);
            vroa.StartStopVRACommand.Execute(null);
            Assert.False(vroa.IsDeviceConnected);
            Assert.Equal(level, vroa.DataSet.Single(c => c.Earside == ear).Single(p => p.Frequency == frequency).Level);
            var pta = vra.AudSettings.AudiometryGeneralSettings.PTAFrequencies;
            Assert.All(vroa.DataSet, c => Assert.NotNull(PTACalculator.Calculate(pta, c)));
            Assert.Contains(vroa.DataSet.TestLogData, l => l.Contains($"{ear.ToString().ToUpper()} {frequency / 1000} kHz @  {level} dB"));

            // The traditional test's key commands store heard points, and points it could not or did
            // not test as Noah writes them; two responses are logged once the VRA runs.
            var traditional = vra.Tests.OfType<TraditionalVRATestViewModel>().Single();
            vra.SelectTestCommand.Execute(traditional);
            traditional.Earside = Earside.Left;
            void Store(int f, int l, Commands command)
            {
                traditional.Frequency = f;
                traditional.Level = l;
                Assert.True(traditional.CommandExecuter(command));
            }
            Store(500, 20, Commands.StoreHeard);
            Store(4000, 50, Commands.StorePointNo);
            Store(8000, 60, Commands.StorePointOther);
            vra.VROASettings.EnableLogging = true;
            traditional.StartStopVRACommand.Execute(null);
            Store(1000, 30, Commands.StoreHeard);
            Store(2000, 40, Commands.StoreHeard);
            var left = traditional.DataSet.Single(c => c.Earside == Earside.Left);
            Assert.Equal(30, PTACalculator.Calculate(pta, left));
            Assert.Equal(new[] { "DidNotTest", "CouldNotTest" }, left.Where(p => p.Frequency > 2000).Select(p => p.Status.ToXml()));

            // The print's logging result shows the traditional test's log.
            var print = new PrintLoggingResultViewModel { Sessions = main.Sessions };
            print.Load(true);
            var shown = (VRALoggingViewModel)typeof(PrintLoggingResultViewModel).GetField("m_loggingViewModel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(print);
            Assert.Equal(new[] { "Response", "Response" }, shown.Groups.Single().Points.Select(p => p.Text));

            // Saved, the engine's log comes back with the client's VROA session after a restart.
            var log = vroa.DataSet.TestLogData.ToList();
            studio.Dialogs.Answer = dialog => dialog is SaveSessionDialogViewModel ? ButtonType.Yes : ButtonType.Cancel;
            main.SaveSessionCommand.Execute(null);
            main = studio.Restart("Demo");
            studio.FindClient("doe");
            var saved = main.Sessions.Single(s => s.ModuleId == ModuleId.VROA).OfType<VROADataSet>().Single(d => d.TestId == TestId.VROA);
            Assert.Equal(log, saved.TestLogData);
        }

        [Fact]
        public void TheEnginesShortStimulusKeepsItsLengthAndItsResultsReachTheTestAfterCalibratingFromItsScreen()
        {
            using var studio = new StudioStart();
            var main = studio.Start("Demo");
            studio.NewClient();
            var module = (IModule)typeof(MainViewModel).GetMethod("CreateModule", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { ModuleId.VROA });
            main.SelectModule(module);
            var vra = (VROAViewModel)((Modules.BaseModule.Module)module).ViewModel;
            var vroa = (VROATestViewModel)vra.SelectedTest;
            Assert.True(vroa.IsDeviceConnected && vroa.IsVRAStarted);

            // a stimulus of the engine shorter than a second
            var wrapper = (Modules.VROA.VROAWrapper.VROAWrapper)typeof(VROATestViewModel).GetField("m_vroaWrapper", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(vroa);
            wrapper.InternalOnPresentStimulus((int)Modules.VROA.VROAWrapper.VROAStimulusType.Warble, 1, 2, 40, 800);
            Assert.Equal(0.8, vra.VROASettings.StimulusLength);

            // the transducer dialog, closed without a change
            vra.Calibrate();
            Assert.True(vroa.IsActive);
            vroa.StartStopVRACommand.Execute(null);
            Assert.False(vroa.IsDeviceConnected);
            Assert.NotEmpty(vroa.DataSet);
        }
    }
}
