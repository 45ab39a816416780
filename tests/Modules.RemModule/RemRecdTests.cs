using System;
using System.Linq;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Modules.BaseModule;
using Modules.RemModule.ViewModels;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Tests.Shims;
using Xunit;

namespace Tests.RemModule
{
    public partial class RemModuleTests
    {
        /// <summary>Runs a RECD measurement of the ear from its Start button (the demo aid's probe gain given) until the test has saved it.</summary>
        private static void MeasureRecd(RemViewModel rem, ManualCommand start, Earside earside, double probeGain)
        {
            Aid(rem, probeGain);
            rem.Earside = earside;
            start.Execute(null);
            Assert.True(rem.RecdTestViewModel.IsRunning);
            StudioStart.WaitFor(() => !rem.RecdTestViewModel.IsRunning);
        }

        /// <summary>The ear's RECD as the module gives it to the core and the targets, once the RECD test is seen to draw the same.</summary>
        private static double[] Recd(RemViewModel rem, Earside earside)
        {
            var drawn = rem.RecdTestViewModel.VisibleRemCurves.OfType<RecdCurveViewModel>().Single(c => c.Earside == earside && c.RecdCurveType == RecdCurveType.RECD);
            var recd = rem.GetRecd(earside);
            Assert.Equal(recd.Select(p => Math.Round(p.Gain, 6)), recd.Select(p => Math.Round(drawn.Levels[Array.IndexOf(drawn.Frequencies, (double)p.Frequency)], 6)));
            return recd.Select(p => Math.Round(p.Gain, 6)).ToArray();
        }

        [Fact]
        public void AnInsertRecdOfEachEarIsMeasuredOnTheDemoDeviceAndKeptAndDrawnAsTheModuleGivesItThroughAnEditOfTheOtherEarAndARestart()
        {
            using var studio = new StudioStart();
            studio.Start("Demo");
            studio.NewClient();
            var rem = (RemViewModel)((Module)studio.SelectModule(ModuleId.Rem)).ViewModel;
            rem.SelectedTest = rem.RecdTestViewModel;

            // The coupler through the insert phone (the demo aid's 10 dB), then the right and the
            // left ear (15 and 13 dB): a RECD of 5 and 3 dB.
            MeasureRecd(rem, rem.RecdTestViewModel.StartCouplerCommand, Earside.Right, 10);
            Assert.Equal(OutputType.AC1 | OutputType.Unlimited, rem.Hardware.Device.GetInterface<IOutputControl>().OutputType);
            MeasureRecd(rem, rem.RecdTestViewModel.StartEarCommand, Earside.Right, 15);
            MeasureRecd(rem, rem.RecdTestViewModel.StartEarCommand, Earside.Left, 13);
            Assert.All(Recd(rem, Earside.Right), r => Assert.Equal(5, r));
            Assert.All(Recd(rem, Earside.Left), r => Assert.Equal(3, r));

            // The right ear's RECD edited on the graph (8 dB at 1 kHz): the left keeps its own.
            rem.RecdTestViewModel.IsInEditMode = true;
            rem.RecdTestViewModel.StorePoint(Earside.Right, 1000, 8);
            var edited = Recd(rem, Earside.Right);
            Assert.Equal(new double[] { 5, 8 }, edited.Distinct());
            Assert.All(Recd(rem, Earside.Left), r => Assert.Equal(3, r));

            // Saved as the Save button saves, then found again for the client after a restart.
            studio.Dialogs.Answer = dialog => dialog is Common.Data.Common.SaveSessionDialogViewModel ? ButtonType.Yes : ButtonType.Cancel;
            studio.Main.SaveSessionCommand.Execute(null);
            studio.Restart("Demo");
            studio.FindClient("jane");
            rem = (RemViewModel)((Module)studio.SelectModule(ModuleId.Rem)).ViewModel;
            rem.SelectedTest = rem.RecdTestViewModel;
            Assert.Equal(edited, Recd(rem, Earside.Right));
            Assert.All(Recd(rem, Earside.Left), r => Assert.Equal(3, r));

            // The right ear's RECD predicted by its prescription (NAL-NL2), drawn as the module gives it.
            Target(rem, TestId.REIG, FittingPrescriptionType.NalNl2);
            rem.SelectedTest = rem.RecdTestViewModel;
            studio.Dialogs.AnswerMessage = text => ButtonType.Right;
            rem.RecdTestViewModel.PredictCommand.Execute(null);
            var predicted = rem.GetTargetCalculator(Earside.Right.Index()).CalculateTarget(FittingCurveType.PredictedRecd);
            Assert.Equal(predicted.Select(p => Math.Round(p.Gain, 6)), Recd(rem, Earside.Right));
        }
    
        [Fact]
        public void ARecdTestWhoseCouplerWasMeasuredWithoutStoringItsDataClearsItsData()
        {
            using var studio = new StudioStart();
            studio.Start("Demo");
            studio.NewClient();
            var rem = (RemViewModel)((Module)studio.SelectModule(ModuleId.Rem)).ViewModel;
            rem.RemSettings.RecdSettings.StoreCouplerData = false;
            rem.SelectedTest = rem.RecdTestViewModel;
            MeasureRecd(rem, rem.RecdTestViewModel.StartCouplerCommand, Earside.Right, 10);

            // The coupler's calibration is kept without its points; the test's Clear reads it again.
            rem.RecdTestViewModel.ClearData();
            Assert.Empty(rem.RecdTestViewModel.VisibleRemCurves);
        }
    }
}
