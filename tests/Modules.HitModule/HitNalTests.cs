/*
 * Opens the Hit module on the demo device for a new client with a five-frequency audiogram, then
 * checks the NAL-NL2 targets of the fitting and MPO tests. For each test it selects the test,
 * chooses NAL-NL2 by its enum name, and requires every target to be calculated, to carry one curve
 * type and to differ from the others by ear and levels. A second pass on the fitting test toggles
 * between the gain and SPL views, before and after the aid is made binaural, and compares the 65
 * dB targets.
 */
using System;
using System.Linq;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Modules.HitModule.ViewModels.Fitting;
using Tests.RemModule;
using Tests.Shims;
using Xunit;

namespace Tests.HitModule
{
    public partial class HitModuleTests
    {
        [Fact]
        public void NalNl2DrawsTheCouplerGainSplAndOspl90TargetsOfTheFittingAndMpoTests()
        {
            using var studio = new StudioStart();
            studio.Start("Demo");
            studio.NewClient();
            // Threshold curves for both ears go into the audiometry session before Hit opens, so
            // the prescription has a loss to work from.
            RemModuleTests.AddAudiogram(studio, (250, 30), (500, 40), (1000, 50), (2000, 60), (4000, 70));
            var hit = OpenHit(studio);
            // Each pair is a test id and the one curve type that all of that test's targets must
            // carry.
            foreach (var (testId, curve) in new[] { (TestId.HitFitting, FittingCurveType.CouplerGain), (TestId.HitMPO, FittingCurveType.CouplerOSPL90) })
            {
                var test = hit.VisibleTests.OfType<HitFittingTestWrapperViewModel>().Single(t => t.TestId == testId);
                hit.SelectedTest = test;
                test.FittingTestViewModel.FittingSidePanelViewModel.FittingPrescription = nameof(FittingPrescriptionType.NalNl2);
                var targets = test.FittingTestViewModel.Targets.Cast<TargetCurveViewModel>().ToArray();
                // Distinct().Single() fails if the targets mix curve types or if there are none.
                Assert.Equal(curve, targets.Select(t => t.FittingCurveType).Distinct().Single());
                Assert.All(targets, t => Assert.True(t.IsCalculated));
                // The gain an aid needs depends on the input level (the predicted REDD does not).
                Assert.Equal(targets.Length, targets.Select(t => (t.Earside, t.Levels.Sum())).Distinct().Count());
            }
            // The Spl view's targets, the current level's too, are the coupler gains plus their input level, after a change of the aid as well.
            var fitting = hit.VisibleTests.OfType<HitFittingTestWrapperViewModel>().Single(t => t.TestId == TestId.HitFitting);
            hit.SelectedTest = fitting;
            var vm = fitting.FittingTestViewModel;
            hit.HitSettings.HitFittingSettings.ShowTargetForCurrentLevel = true;
            // A function rather than a value, so each call reads the targets as they stand after
            // the latest toggle or setting change, keeping only the 65 dB input curves of the
            // test's ear.
            Func<double[][]> at65 = () => vm.Targets.Cast<TargetCurveViewModel>().Where(t => t.InputLevel == 65 && t.Earside == vm.Earside).Select(t => t.Levels).ToArray();
            var gain = at65();
            vm.ToggleCurveType();
            // Two curves are expected, both built from the first gain curve: a gain of 20 dB at a
            // band becomes 85 dB SPL.
            Assert.Equal(new[] { gain[0].Select(l => l + 65), gain[0].Select(l => l + 65) }, at65());
            // Making the aid binaural recalculates the targets; spl is read while the SPL view is
            // still shown.
            hit.FittingSettings.GetHearingAidSettings(vm.Earside).IsBinaural = true;
            var spl = at65();
            vm.ToggleCurveType();
            Assert.NotEqual(gain, at65());
            // The gains read after toggling back, each plus 65, must equal the SPL curves read
            // before the toggle.
            Assert.Equal(spl, at65().Select(g => g.Select(l => l + 65)));
        }
    }
}
