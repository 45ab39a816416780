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
        public void NalNl2DrawsTheCouplerGainAndOspl90TargetsOfTheFittingAndMpoTests()
        {
            using var studio = new StudioStart();
            studio.Start("Demo");
            studio.NewClient();
            RemModuleTests.AddAudiogram(studio, (250, 30), (500, 40), (1000, 50), (2000, 60), (4000, 70));
            var hit = OpenHit(studio);
            foreach (var (testId, curve) in new[] { (TestId.HitFitting, FittingCurveType.CouplerGain), (TestId.HitMPO, FittingCurveType.CouplerOSPL90) })
            {
                var test = hit.VisibleTests.OfType<HitFittingTestWrapperViewModel>().Single(t => t.TestId == testId);
                hit.SelectedTest = test;
                test.FittingTestViewModel.FittingSidePanelViewModel.FittingPrescription = nameof(FittingPrescriptionType.NalNl2);
                var targets = test.FittingTestViewModel.Targets.Cast<TargetCurveViewModel>().ToArray();
                Assert.Equal(curve, targets.Select(t => t.FittingCurveType).Distinct().Single());
                Assert.All(targets, t => Assert.True(t.IsCalculated));
                // The gain an aid needs depends on the input level (the predicted REDD does not).
                Assert.Equal(targets.Length, targets.Select(t => (t.Earside, t.Levels.Sum())).Distinct().Count());
            }
        }
    }
}
