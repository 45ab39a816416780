using System;
using System.Linq;
using Common.Data.Helpers.Calc;
using Common.Data.Rem.Percentile;
using Common.ElvaNia.Module.ViewModels.Percentile;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Modules.BaseModule;
using Modules.LsmModule.ViewModels;
using Modules.RemModule.ViewModels.RemCommon;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Tests.RemModule;
using Tests.Shims;
using Xunit;

namespace Tests.LsmModule
{
    /// <summary>
    /// The percentile test view model needs the LSM module view model, which builds WPF icons. These
    /// tests take the path its peak handler takes: the processor it makes for both ears, the curve
    /// data it fills and the curve it draws by default (percentiles only).
    /// </summary>
    public class PercentileTests
    {
        private static readonly int[] s_percentiles = { 30, 65, 80, 90 };

        /// <summary>Ten readings at 1 kHz: the probe (output) levels from start up, the reference at 20 dB.</summary>
        private static void Feed(PercentileProcessor processor, Earside earside, int start)
        {
            foreach (var level in Enumerable.Range(start, 10).Reverse())
                processor.Process(earside, new[] { new ProbePoint(1000, 20, level) });
        }

        [Fact]
        public void EachEarGetsThePercentilesAndLtasOfItsOwnReadings()
        {
            var processor = new PercentileProcessor(s_percentiles, Earside.Both, true);
            Feed(processor, Earside.Left, 50);
            Feed(processor, Earside.Right, 80);

            var curve = new PercentileCurveData { Percentiles = s_percentiles };
            var points = curve.Points;
            Assert.True(processor.GetPercentiles(Earside.Left, ref points));
            curve.Points = points;

            var point = Assert.Single(curve.Points);
            Assert.Equal(1000, point.Frequency);
            // Ranks 3, 6, 8 and 9 of the ten sorted readings 50..59.
            Assert.Equal(new double[] { 53, 56, 58, 59 }, point.OutputPercentiles);
            Assert.Equal(new double[] { 20, 20, 20, 20 }, point.InputPercentiles);
            // Power averages: a steady 20 dB stays 20 dB; 50..59 dB average to 55.8 dB.
            Assert.Equal(20, point.InputLtas.Value, 2);
            Assert.Equal(10 * Math.Log10(Enumerable.Range(50, 10).Average(l => Math.Pow(10, l / 10.0))), point.OutputLtas.Value, 6);

            PercentileDataPoint[] right = null;
            Assert.True(processor.GetPercentiles(Earside.Right, ref right));
            Assert.Equal(new double[] { 83, 86, 88, 89 }, right[0].OutputPercentiles);

            // Percentiles only draw no line; the output kind draws the output LTAS.
            var pctCurve = new PercentileCurveViewModel(curve, Earside.Left, InterpolationMethod.Linear, 0, PercentileCurveType.Pts);
            Assert.Empty(pctCurve.Levels ?? new double[0]);
            pctCurve.PercentileCurveType = PercentileCurveType.Output;
            Assert.Equal(point.OutputLtas.Value, pctCurve.Levels.Single(), 6);
        }

        [Fact]
        public void PercentagesInAnyOrderUpToOneHundredGetTheirOwnReadings()
        {
            // 100 percent is the highest reading.
            var processor = new PercentileProcessor(new[] { 90, 30, 100 }, Earside.Both, true);
            Feed(processor, Earside.Left, 50);

            PercentileDataPoint[] points = null;
            Assert.True(processor.GetPercentiles(Earside.Left, ref points));
            Assert.Equal(new double[] { 59, 53, 59 }, points[0].OutputPercentiles);
        }

        [Fact]
        public void NewPercentilesOrAResetStartTheCollectionAnew()
        {
            var processor = new PercentileProcessor(s_percentiles, Earside.Both, true);
            Feed(processor, Earside.Left, 50);
            Feed(processor, Earside.Right, 50);

            processor.Percentages = new[] { 50 };
            PercentileDataPoint[] points = null;
            Assert.False(processor.GetPercentiles(Earside.Left, ref points));
            Feed(processor, Earside.Left, 60);
            Assert.True(processor.GetPercentiles(Earside.Left, ref points));
            Assert.Equal(new double[] { 65 }, points[0].OutputPercentiles);

            processor.Reset(Earside.Both);
            Assert.False(processor.GetPercentiles(Earside.Left, ref points));
            Assert.False(processor.GetPercentiles(Earside.Right, ref points));
        }
    }

    /// <summary>
    /// LSM as the Studio opens it on the demo device, for a client whose audiometry session holds an
    /// audiogram.
    /// </summary>
    [Collection(StudioStart.Collection)]
    public class LsmModuleTests
    {
        [Fact]
        public void ThePercentilesOfWhatTheDemoDevicePlaysAreMeasuredOverTheThresholdsAndKeptInTheClientsSession()
        {
            using var studio = new StudioStart();
            studio.Start("Demo");
            studio.NewClient();
            Assert.Equal("Doe", studio.Main.Database.SelectedClient?.LastName);
            RemModuleTests.AddAudiogram(studio, (500, 40), (1000, 50), (2000, 60));

            var lsm = (LsmViewModel)((Module)studio.SelectModule(ModuleId.Lsm)).ViewModel;
            Assert.Empty(studio.Dialogs.Messages);
            Assert.Equal(new[] { TestId.LiveSpeechMap, TestId.Percentiles }, lsm.VisibleTests.Select(t => t.TestId).ToArray());
            var test = (BaseRemTargetTestViewModel)lsm.VisibleTests.Single(t => t.TestId == TestId.Percentiles);
            lsm.SelectedTest = test;
            // The percentiles have no target: asked for the current level's target, the test draws none.
            test.TestSettings.TargetOverlaySettings.ShowTargetForCurrentLevel = true;
            Assert.DoesNotContain(test.Targets, t => t.IsCurrentLevel);

            // The default LSM prescription, MSS, puts the ear's thresholds in SPL under the speech.
            Assert.Equal(FittingPrescriptionType.MSS, lsm.FittingPrescriptionType);
            var thresholds = test.AudiogramCurveViewModels.Select(c => c.AudiometryCurveData)
                .Single(c => c.Earside == Earside.Right && c.ThresholdType == ThresholdType.Threshold);
            Assert.Equal(new[] { (500, HL2SPLCalculator.HL2SPL(500, 40)), (1000, HL2SPLCalculator.HL2SPL(1000, 50)), (2000, HL2SPLCalculator.HL2SPL(2000, 60)) },
                thresholds.Select(p => (p.Frequency, p.Level)).ToArray());

            test.StartCommand.Execute(null);
            Func<PercentileCurveData> curve = () => lsm.Session[Earside.Right.Index()].OfType<PercentileDataSet>().SingleOrDefault()?.SingleOrDefault();
            StudioStart.WaitFor(() => curve()?.Points?.Length > 0);
            test.StopCommand.Execute(null);

            // A steady sound: each band's percentiles are the level the demo device played there.
            var percentiles = curve();
            Assert.Equal(new[] { 30, 65, 80, 90 }, percentiles.Percentiles);
            var perBand = percentiles.Conditions.SignalLevel.Value - 10 * Math.Log10(percentiles.Points.Length);
            Assert.All(percentiles.Points.SelectMany(p => p.OutputPercentiles), l => Assert.Equal(perBand, l, 3));

            studio.Dialogs.Answer = dialog => dialog is Common.Data.Common.SaveSessionDialogViewModel ? ButtonType.Yes : ButtonType.Cancel;
            studio.Main.SaveSessionCommand.Execute(null);
            Assert.True(studio.Main.Sessions.Single(s => s.ModuleId == ModuleId.Rem && s.Earside == Earside.Right).IsInDatabase);
        }
    }
}
