using System.Linq;
using Common.Config.TestSettings.Rem.Fitting.Enum;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Modules.BaseModule;
using Modules.RemModule.ViewModels;
using Modules.RemModule.ViewModels.ReXr;
using Tests.Shims;
using Xunit;

namespace Tests.RemModule
{
    /// <summary>The NAL prescriptions on the stand-ins of their native libraries (stubs/NAL), and the DSL target's redraw.</summary>
    public partial class RemModuleTests
    {
        /// <summary>The Studio with the demo device, a client with an audiogram, REM open.</summary>
        private static RemViewModel OpenRem(StudioStart studio)
        {
            studio.Start("Demo");
            studio.NewClient();
            AddAudiogram(studio, (250, 30), (500, 40), (1000, 50), (2000, 60), (4000, 70));
            return (RemViewModel)((Module)studio.SelectModule(ModuleId.Rem)).ViewModel;
        }

        /// <summary>The test chosen with the prescription and a target added on the fitting panel.</summary>
        internal static ReXrTestViewModel Target(RemViewModel rem, TestId testId, FittingPrescriptionType prescription)
        {
            var test = Select(rem, testId);
            rem.FittingSidePanelViewModel.FittingPrescription = prescription.ToString();
            rem.FittingSidePanelViewModel.AddTargetCommand.Execute(null);
            return test;
        }

        internal static TargetCurveViewModel RightTarget(ReXrTestViewModel test) =>
            test.Targets.OfType<TargetCurveViewModel>().First(t => t.Earside == Earside.Right);

        [Fact]
        public void OnAFirstStartsFittingSettingsTheReigDrawsItsNalNl2Target()
        {
            using var studio = new StudioStart();
            var rem = OpenRem(studio);
            // NAL-NL2, the REIG's default (chosen by its name: the manager keeps the display names of its first use).
            var reig = Target(rem, TestId.REIG, FittingPrescriptionType.NalNl2);
            Assert.Equal(FittingTransducer.Undefined, rem.FittingSidePanelViewModel.FittingSettings.FittingOutputSettings.FittingTransducer);
            Assert.True(RightTarget(reig).IsCalculated);
        }

        [Fact]
        public void NalNl2DrawsTheReigAndRearTargetsForAnEarMould()
        {
            using var studio = new StudioStart();
            var rem = OpenRem(studio);
            var output = rem.FittingSidePanelViewModel.FittingSettings.FittingOutputSettings;
            output.FittingTransducer = FittingTransducer.InsertEarMold;
            output.RecdType = RecdType.HA2_Mold;
            foreach (var testId in new[] { TestId.REIG, TestId.REAR })
                Assert.True(RightTarget(Target(rem, testId, FittingPrescriptionType.NalNl2)).IsCalculated);
        }

        [Fact]
        public void TheDslReigTargetIsDrawnAgainWhenTheFittingTransducerChanges()
        {
            using var studio = new StudioStart();
            var rem = OpenRem(studio);
            var reig = Target(rem, TestId.REIG, FittingPrescriptionType.Dsl);
            var insert = RightTarget(reig).Levels;
            rem.FittingSidePanelViewModel.FittingSettings.FittingOutputSettings.FittingTransducer = FittingTransducer.Tdh;
            var tdh = RightTarget(reig);
            Assert.NotEqual(insert, tdh.Levels);
            // What it draws is the ear's target for the TDH, as its calculator gives it now.
            Assert.Equal(rem.GetTargetCalculator(Earside.Right.Index()).CalculateTarget(FittingCurveType.REIG, tdh.InputLevel).Select(p => p.Gain), tdh.Levels);
        }
    }
}
