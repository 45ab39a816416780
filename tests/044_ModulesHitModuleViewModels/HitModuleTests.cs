using System;
using System.Linq;
using Common.Data.Common;
using Common.Data.Hit.Common;
using Common.Data.Hit.FrequencyResponse;
using Common.Interfaces.Enums;
using Modules.HitModule.ViewModels;
using Modules.HitModule.ViewModels.Tests;
using Seldavex.MvvmTools.Helpers.Interfaces;
using SelviTix.Studio.ViewModels;
using Tests.Shims;
using Xunit;

namespace Tests.HitModule
{
    /// <summary>
    /// The HIT module opened from the Studio's start, measuring on the demo device (Demo.hw).
    /// </summary>
    [Collection(StudioStart.Collection)]
    public class HitModuleTests
    {
        private static HitModuleViewModel OpenHit(StudioStart studio) =>
            (HitModuleViewModel)((Modules.BaseModule.Module)studio.SelectModule(ModuleId.Hit)).ViewModel;

        [Fact]
        public void AFrequencyResponseRunsOnTheDemoDeviceAndIsSavedToTheClientsHitSessionAndReadBack()
        {
            using var studio = new StudioStart();
            var main = studio.Start("Demo");
            studio.NewClient();
            studio.Dialogs.Answer = dialog => dialog is SaveSessionDialogViewModel ? ButtonType.Yes : ButtonType.Cancel;

            var hit = OpenHit(studio);
            Assert.Equal("Demo", hit.Hardware.Id);
            Assert.Equal(new[] { TestId.Hit, TestId.HitFitting, TestId.HitMPO }, hit.VisibleTests.Select(t => t.TestId).ToArray());
            var wrapper = hit.VisibleTests.OfType<HitTestWrapperViewModel>().Single();
            hit.SelectedTest = wrapper;
            var test = wrapper.Tests.OfType<FrequencyTestViewModel>().Single(t => t.TestId == TestId.FrequencyResponse);
            wrapper.SelectedTest = test;
            wrapper.StartCommand.Execute(null);
            Assert.True(test.IsRunning);
            StudioStart.WaitFor(() => !test.IsRunning);

            // The box's microphone heard the 60 dB that the device played, spread over the bands.
            var earside = hit.Earside;
            var measured = (FrequencyResponseCurveData)hit.Session[earside.Index()].OfType<HitDataSet<IHitCurveData>>().Single(d => d.TestId == TestId.FrequencyResponse).Single();
            Assert.Equal(60, measured.Conditions.Level);
            Assert.Equal(60, 10 * Math.Log10(measured.Points.Sum(p => Math.Pow(10, p.Output / 10))), 0);
            main.SaveSessionCommand.Execute(null);

            main = studio.Restart("Demo");
            studio.FindClient("jane");
            var read = (FrequencyResponseCurveData)OpenHit(studio).Session[earside.Index()].OfType<HitDataSet<IHitCurveData>>().Single(d => d.TestId == TestId.FrequencyResponse).Single();
            Assert.Equal(measured.Points.Select(p => (p.Frequency, Math.Round(p.Output, 1))), read.Points.Select(p => (p.Frequency, Math.Round(p.Output, 1))));
            Assert.Equal(60, read.Conditions.Level);
        }
    }
}
