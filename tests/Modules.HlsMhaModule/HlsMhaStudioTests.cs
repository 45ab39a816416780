/*
 * Starts the Studio on the demo device with a new client, visits the audiometry module, then opens
 * HLS/MHA. Two left-ear thresholds are entered on the module's audiogram page. The HLS test's
 * audiogram curves and the MHA test's left gain curve must both carry these thresholds unchanged,
 * and the right ear must stay empty.
 */
using System.Linq;
using System.Windows;
using Common.Interfaces.Enums;
using Modules.BaseModule.ViewModels.Aud;
using Modules.HlsMhaModule.ViewModels;
using Modules.HlsMhaModule.ViewModels.Hls;
using Modules.HlsMhaModule.ViewModels.Mha;
using Seldavex.MvvmTools.Helpers.Interfaces;
using SelviTix.Studio.ViewModels;
using Tests.Shims;
using Xunit;

namespace Tests.HlsMhaModule
{
    /// <summary>
    /// HLS and MHA opened from the Studio's start on the audiometry device (the demo device).
    /// </summary>
    [Collection(StudioStart.Collection)]
    public class HlsMhaStudioTests
    {
        [Fact]
        public void HlsAndMhaSimulateTheAudiogramOfTheClientsAudiometrySession()
        {
            using var studio = new StudioStart();
            var main = studio.Start("Demo");
            studio.NewClient();

            // The audiometry module has read the device's transducers.
            studio.SelectModule(ModuleId.Aud);
            // The Hardware Id shows that the module uses the device the Studio was started with.
            var module = (HlsMhaViewModel)((Modules.BaseModule.Module)studio.SelectModule(ModuleId.HlsMha)).ViewModel;
            Assert.Equal("Demo", module.Hardware.Id);
            // The audiogram, entered on the module's audiogram page.
            var audiogram = (SimpleAudTestViewModel)module.SelectedTest;
            audiogram.StorePoint(new Point(1000, 30), Earside.Left);
            audiogram.StorePoint(new Point(2000, 60), Earside.Left);

            var hls = module.Tests.OfType<HlsTestViewModel>().Single();
            module.SelectedTest = hls;
            hls.IsSimulating = true;
            // ToDictionary throws if two curves share an ear, so this also checks that each ear
            // has one curve.
            var cuts = hls.AudiogramCurveViewModels.ToDictionary(c => c.Earside, c => c.AudiometryCurveData.Select(p => (p.Frequency, p.Level)).ToArray());
            Assert.Equal(new[] { (1000, 30.0), (2000, 60.0) }, cuts[Earside.Left]);
            // The right ear has a curve, but it holds no points because only left-ear points were
            // stored.
            Assert.Empty(cuts[Earside.Right]);

            var mha = module.Tests.OfType<MhaTestViewModel>().Single();
            module.SelectedTest = mha;
            mha.IsSimulating = true;
            // The MHA left gain curve takes the stored HL levels as its gains, point for point.
            Assert.Equal(new[] { (1000, 30.0), (2000, 60.0) }, mha.MhaGraphViewModel.LeftGainCurveViewModel.Points.Select(p => (p.Frequency, p.Gain)));
        }
    }
}
