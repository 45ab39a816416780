using System;
using System.Linq;
using Common.Data.Common;
using Common.Data.Hit.Common;
using Common.Data.Hit.EquivInputNoise;
using Common.Data.Hit.FrequencyResponse;
using Common.Data.Hit.InputOutput;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Common.Localization.Properties;
using Modules.HitModule.ViewModels;
using Modules.HitModule.ViewModels.Common;
using Modules.HitModule.ViewModels.Fitting;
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
    public partial class HitModuleTests
    {
        private static HitModuleViewModel OpenHit(StudioStart studio) =>
            (HitModuleViewModel)((Modules.BaseModule.Module)studio.SelectModule(ModuleId.Hit)).ViewModel;

        /// <summary>The HIT module opened for a new client on the demo device, its test list shown.</summary>
        private static (HitModuleViewModel, HitTestWrapperViewModel) OpenHitTests(StudioStart studio)
        {
            studio.Start("Demo");
            studio.NewClient();
            var hit = OpenHit(studio);
            var wrapper = hit.VisibleTests.OfType<HitTestWrapperViewModel>().Single();
            hit.SelectedTest = wrapper;
            return (hit, wrapper);
        }

        private static T Curve<T>(HitModuleViewModel hit, Earside earside, TestId testId) =>
            (T)hit.Session[earside.Index()].OfType<HitDataSet<IHitCurveData>>().Single(d => d.TestId == testId).Single();

        private static void Run(BaseHitTestWrapperViewModel wrapper, BaseHitTestViewModel test)
        {
            wrapper.SelectedTest = test;
            wrapper.StartCommand.Execute(null);
            Assert.True(test.IsRunning);
            StudioStart.WaitFor(() => !test.IsRunning);
        }

        [Fact]
        public void TheHitTestsRunOnTheDemoDeviceToTheirResultsAndTheCurvesAreSavedToTheClientsHitSessionAndReadBack()
        {
            using var studio = new StudioStart();
            var main = studio.Start("Demo");
            studio.NewClient();
            RefGainDialogViewModel refGain = null;
            studio.Dialogs.Answer = dialog =>
            {
                if (!(dialog is RefGainDialogViewModel shown))
                    return dialog is SaveSessionDialogViewModel ? ButtonType.Yes : ButtonType.Cancel;
                // The user watches the gain at the reference level settle (the meter still averages the louder
                // test before) at the aid's 20 dB, then closes the dialog.
                StudioStart.WaitFor(() => (refGain = shown).RefLevel != null);
                StudioStart.WaitFor(() => Math.Abs(shown.RefLevel.Value - 20) < 1);
                return ButtonType.OK;
            };

            var hit = OpenHit(studio);
            Assert.Equal("Demo", hit.Hardware.Id);
            Assert.Equal(new[] { TestId.Hit, TestId.HitFitting, TestId.HitMPO }, hit.VisibleTests.Select(t => t.TestId).ToArray());
            var wrapper = hit.VisibleTests.OfType<HitTestWrapperViewModel>().Single();
            hit.SelectedTest = wrapper;
            Run(wrapper, wrapper.Tests.OfType<FrequencyTestViewModel>().Single(t => t.TestId == TestId.FrequencyResponse));

            // The box's microphone heard the 60 dB that the device played, spread over the bands.
            var earside = hit.Earside;
            var measured = Curve<FrequencyResponseCurveData>(hit, earside, TestId.FrequencyResponse);
            Assert.Equal(60, measured.Conditions.Level);
            Assert.Equal(60, 10 * Math.Log10(measured.Points.Sum(p => Math.Pow(10, p.Output / 10))), 0);

            // The input stepped from 50 to 90 dB by the speaker's gain reached the coupler as it was played.
            Run(wrapper, wrapper.Tests.OfType<InputOutputTestViewModel>().Single());
            var steps = Enumerable.Range(0, 9).Select(i => (50.0 + 5 * i, 50.0 + 5 * i)).ToArray();
            Assert.Equal(steps, Curve<InputOutputCurveData>(hit, earside, TestId.InputOutput).Points.Select(p => (p.Input, Math.Round(p.Output))));

            // An aid of 20 dB gain (the box's probe gain): the reference test gain aims at its OSPL90 HFA less 77 dB.
            Action<double> aid = gain => Array.ForEach(new[] { 0, 1 }, channel => hit.Hardware.Device.GetInterface<IFftControl>().SetProbeGain(channel, gain));
            aid(20);
            Run(wrapper, wrapper.Tests.Single(t => t.TestId == TestId.Ospl90));
            var ospl90 = Curve<HitProbeCurveData>(hit, earside, TestId.Ospl90).CalculateHfa(hit.SelectedHearingAid.HfaFrequencies, ProbePoint.Type.Output);
            wrapper.SelectedTest = wrapper.Tests.OfType<RefGainTestViewModel>().Single();
            wrapper.StartCommand.Execute(null);
            Assert.Equal(ospl90.Value - 77, refGain.Target, 1);

            // The fitting test shows the aid's gain or, toggled, its output against the coupler SPL target.
            var fitting = hit.VisibleTests.OfType<HitFittingTestWrapperViewModel>().Single(t => t.TestId == TestId.HitFitting);
            hit.SelectedTest = fitting;
            var test = fitting.FittingTestViewModel;
            Assert.Equal(new[] { HitCurveType.Gain, HitCurveType.Spl }, test.CurveTypes);
            test.ToggleCurveType();
            Assert.Equal(FittingCurveType.CouplerSpl, test.Targets.Cast<TargetCurveViewModel>().Select(t => t.FittingCurveType).Distinct().Single());
            Run(fitting, test);
            var output = test.VisibleHitCurves.Single();
            Assert.Equal(((HitProbeCurveData)output.HitCurveData).Points.Select(p => Math.Round(p.Input + 20, 1)), output.Y.Select(y => Math.Round(y, 1)));
            // DSL gives no coupler gain, SPL or MPO target: the Gain and Spl curves and the MPO test show none.
            test.FittingSidePanelViewModel.FittingPrescription = nameof(FittingPrescriptionType.Dsl);
            test.ToggleCurveType();
            test.ToggleCurveType();
            Assert.Equal(new[] { false }, test.Targets.Select(t => t.IsCalculated).Distinct());
            var mpo = hit.VisibleTests.OfType<HitFittingTestWrapperViewModel>().Single(t => t.TestId == TestId.HitMPO);
            hit.SelectedTest = mpo;
            Assert.Equal(new[] { false }, mpo.FittingTestViewModel.Targets.Select(t => t.IsCalculated).Distinct());
            hit.SelectedTest = wrapper;
            aid(0);

            // Equivalent input noise: no gain at 50 dB over the HFA frequencies, so the noise is the box's own.
            Run(wrapper, wrapper.Tests.OfType<EquivInputNoiseTestViewModel>().Single());
            Assert.Equal(0, Curve<EquivInputNoiseCurveData>(hit, earside, TestId.EquivalentInputNoise).Hfa50, 1);
            main.SaveSessionCommand.Execute(null);

            main = studio.Restart("Demo");
            studio.FindClient("jane");
            hit = OpenHit(studio);
            var read = Curve<FrequencyResponseCurveData>(hit, earside, TestId.FrequencyResponse);
            Assert.Equal(measured.Points.Select(p => (p.Frequency, Math.Round(p.Output, 1))), read.Points.Select(p => (p.Frequency, Math.Round(p.Output, 1))));
            Assert.Equal(60, read.Conditions.Level);
            Assert.Equal(steps, Curve<InputOutputCurveData>(hit, earside, TestId.InputOutput).Points.Select(p => (p.Input, Math.Round(p.Output))));
        }

        [Fact]
        public void TheModuleOpenedAgainOnAnotherDeviceListsItsTestsOnce()
        {
            using var studio = new StudioStart();
            OpenHitTests(studio);

            // The user picks the simulated device for HIT in the hardware selection, opens another
            // module and then HIT again.
            var selection = studio.Main.HardwareSelectionViewModel;
            selection.HitHardware = selection.SimulatedHardware;
            studio.SelectModule(ModuleId.Aud);
            var hit = OpenHit(studio);

            Assert.Same(selection.SimulatedHardware, hit.Hardware);
            Assert.Equal(new[] { TestId.Hit, TestId.HitFitting, TestId.HitMPO }, hit.VisibleTests.Select(t => t.TestId).ToArray());
        }

        [Fact]
        public void TheToneSweepCalibrationFromTheModulesActionAfterAnOspl90TestTakesItsPointsAndEnds()
        {
            using var studio = new StudioStart();
            var (hit, wrapper) = OpenHitTests(studio);
            Run(wrapper, wrapper.Tests.Single(t => t.TestId == TestId.Ospl90));

            // The user starts the calibration in its dialog and closes it when it has ended: each tone,
            // regulated to the calibration level, gives its point within the harness's wait.
            var core = hit.HitControl.HitCore;
            studio.Dialogs.Answer = dialog =>
            {
                ((ToneSweepCalibrationViewModel)dialog).StartCommand.Execute(null);
                for (var taken = 0; core.IsRunning; taken = core.SweepCalibration?.Count ?? 0)
                    StudioStart.WaitFor(() => !core.IsRunning || core.SweepCalibration?.Count > taken);
                return ButtonType.Close;
            };
            hit.ExtraActions.Single(a => a.Description == Resources.HitModuleViewModel_HitModuleViewModel_Open_Tone_Sweep_calibration).Command.Execute(null);

            // Its 161 tones from 125 Hz to the 12500 Hz of the settings, kept as the device's calibration.
            Assert.False(core.IsRunning);
            var points = core.HitCalibration.ToneSweepCalibration;
            Assert.Equal(161, points.Length);
            Assert.Equal((125, 12500), (points.First().Frequency, points.Last().Frequency));
        }

        [Fact]
        public void TheBoxVerificationWithTheAidAt5DbShowsTheCouplerCurvesFailVerdict()
        {
            using var studio = new StudioStart();
            var (hit, _) = OpenHitTests(studio);
            Array.ForEach(new[] { 0, 1 }, channel => hit.Hardware.Device.GetInterface<IFftControl>().SetProbeGain(channel, 5));

            // The user starts the verification in its dialog and closes it when the run has stopped; the
            // coupler curve is drawn anew while it runs.
            HitBoxVerificationViewModel box = null;
            studio.Dialogs.Answer = dialog =>
            {
                box = (HitBoxVerificationViewModel)dialog;
                box.StartCommand.Execute(null);
                for (var shown = box.CouplerCurve.HitProbeCurveData.Points; box.IsRunning; shown = box.CouplerCurve.HitProbeCurveData.Points)
                    StudioStart.WaitFor(() => !box.IsRunning || box.CouplerCurve.HitProbeCurveData.Points != shown);
                return ButtonType.Close;
            };
            hit.ExtraActions.Single(a => a.Description == Resources.HitModuleViewModel_HitModuleViewModel_Open_HitBox_Verification).Command.Execute(null);

            // The coupler's gain of 3.5 dB (the aid's 5 dB scaled by 0.7) is over the 3 dB allowed.
            Assert.Equal($"{Resources.Fail}, {Resources.Deviation}: {3.5:N1} {Resources.dB}", box.CouplerCurve.Comment);
        }
    }
}
