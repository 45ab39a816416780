using System.Linq;
using Common.Data.Rem.OcclusionEffect;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.Interfaces.Enums;
using Modules.BaseModule;
using Modules.RemModule.ViewModels;
using Tests.Shims;
using Xunit;

namespace Tests.RemModule
{
    public partial class RemModuleTests
    {
        [Fact]
        public void TheOeTestMeasuresTheOpenAndTheClosedEarOnTheDemoDeviceAndMakesAnOcclusionCurve()
        {
            using var studio = new StudioStart();
            studio.Start("Demo");
            studio.NewClient();
            var rem = (RemViewModel)((Module)studio.SelectModule(ModuleId.Rem)).ViewModel;
            var oe = rem.OETestViewModel;
            rem.SelectedTest = oe;
            rem.Earside = Earside.Right;

            // The open ear: its run ends with its result, and the closed-ear start becomes enabled.
            Assert.False(oe.StartCloseEarCommand.CanExecute(null));
            oe.StartOpenEarCommand.Execute(null);
            Assert.True(oe.IsOpenRunning);
            StudioStart.WaitFor(() => !oe.IsRunning);
            Assert.True(oe.StartCloseEarCommand.CanExecute(null));

            // The closed ear, 10 dB louder at the probe (the demo aid's probe gain): the occlusion
            // curve, REOR less REUR, is kept in the ear's session and drawn.
            Aid(rem, 10);
            oe.StartCloseEarCommand.Execute(null);
            Assert.True(oe.IsClosedRunning);
            StudioStart.WaitFor(() => !oe.IsRunning);
            var curve = rem.Session[Earside.Right.Index()].OfType<OcclusionDataSet>().Single().Single();
            Assert.NotNull(curve.ReurPoints);
            Assert.NotNull(curve.ReorPoints);
            var drawn = oe.VisibleRemCurves.OfType<OeCurveViewModel>().Single(c => c.OECurveType == OeCurveType.OcclusionEffect);
            Assert.Same(curve, drawn.OcclusionDataCurve);
            Assert.NotEmpty(drawn.Levels);
            Assert.All(drawn.Levels, l => Assert.Equal(10, l, 1));
        }

        [Fact]
        public void AnOpenEarRunAfterAnOcclusionCurveWaitsForItsOwnClosedEarRun()
        {
            using var studio = new StudioStart();
            studio.Start("Demo");
            studio.NewClient();
            var rem = (RemViewModel)((Module)studio.SelectModule(ModuleId.Rem)).ViewModel;
            var oe = rem.OETestViewModel;
            rem.SelectedTest = oe;
            rem.Earside = Earside.Right;
            foreach (var start in new[] { oe.StartOpenEarCommand, oe.StartCloseEarCommand, oe.StartOpenEarCommand })
            {
                start.Execute(null);
                StudioStart.WaitFor(() => !oe.IsRunning);
            }

            // The second open-ear run is pending: only the first pair made a curve.
            Assert.Single(rem.Session[Earside.Right.Index()].OfType<OcclusionDataSet>().Single());
        }
    }
}
