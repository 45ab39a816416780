/*
 * Checks the ElvaNia view models and curve processors against small hand-built data: an audiogram
 * curve, the REM target, output and spline curves, a REM table export into a missing folder, the
 * gaze graph's Y labels, and the LSM range and output curves taken back by a Redd gain list. Most
 * tests build their input inline and then read the computed X, Y, Min or Max arrays straight after
 * Calculate or Process. Only the export test touches static state: it sets a configuration and the
 * save-dialog answer, and resets both in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Data.Rem.Common;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.ViewModels.Lsm;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.ElvaNia.Module.ViewModels.Vng;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Tests.CommonConfig;
using Tests.Shims;
using Xunit;

namespace Tests.ElvaNia
{
    public class AudiogramCurveTests
    {
        [Fact]
        public void CurveIsBuiltFromItsDataPoints()
        {
            // Points are added out of frequency order (1000, 250, 4000) so the asserts below show
            // that the view model lists them sorted as 250, 1000 and 4000 Hz.
            var data = new AudiometryCurveData { Earside = Earside.Left, AudioMode = AudioMode.HL, ThresholdType = ThresholdType.Threshold };
            data.Add(new AudiometryDataPoint(1000, 20));
            data.Add(new AudiometryDataPoint(250, 10));
            data.Add(new AudiometryDataPoint(4000, 45));

            var curve = new AudiogramCurveViewModel(data, null);

            // Assert.Same shows that the view model keeps the data object it was given, while
            // AudiometryCurveData exposes the points in frequency order.
            Assert.Same(data, curve.CurveData);
            Assert.Equal(Earside.Left, curve.Earside);
            Assert.Equal(new[] { 250, 1000, 4000 }, curve.AudiometryCurveData.Select(p => p.Frequency));
            Assert.Equal(new[] { 10.0, 20.0, 45.0 }, curve.AudiometryCurveData.Select(p => p.Level));
        }
    }

    public class RemCurveProcessorTests
    {
        /// <summary>
        /// Each ProbePoint holds a frequency, then the Eq value, then the Output value, as the Eq
        /// and Output curves below read them back.
        /// </summary>
        private static readonly ProbePoint[] s_points =
        {
            new ProbePoint(250, 50, 60), new ProbePoint(500, 52, 70), new ProbePoint(1000, 55, 80), new ProbePoint(2000, 58, 75),
        };

        [Fact]
        public void TargetCurveIsTargetLevelPlusGain()
        {
            // The target is TargetLevel plus the gain Output minus Eq at each frequency: at 250
            // Hz, 65 + (60 − 50) = 75; at 1000 Hz, 65 + (80 − 55) = 90.
            var processor = new RemCurveProcessor(InterpolationMethod.Linear, 0, RemCurveType.Target, s_points) { TargetLevel = 65 };
            processor.Calculate();

            Assert.Equal(new double[] { 250, 500, 1000, 2000 }, processor.X);
            Assert.Equal(new double[] { 75, 83, 90, 82 }, processor.Y);
        }

        [Fact]
        public void CurveTypeChoosesTheProbeValue()
        {
            var processor = new RemCurveProcessor(InterpolationMethod.Linear, 0, RemCurveType.Output, s_points);
            processor.Calculate();
            Assert.Equal(new double[] { 60, 70, 80, 75 }, processor.Y);

            // Changing CurveType alone re-derives Y without a second Calculate call, and Eq reads
            // the second ProbePoint value.
            processor.CurveType = RemCurveType.Eq;
            Assert.Equal(new double[] { 50, 52, 55, 58 }, processor.Y);
        }

        [Fact]
        public void CurveWithoutConditionsIsShownAtTargetLevelZero()
        {
            // With no Conditions there is no stored target level, so the view model shows 0.
            var data = new RemCurveData { Conditions = null };
            data.SetPoints(s_points);

            var curve = new ReXrCurveViewModel(data, RemCurveType.Output, Earside.Left, TestId.REUR);

            Assert.Equal(0.0, curve.TargetLevel);
        }

        [Fact]
        public void SplineFillsTheOctavesAndKeepsTheMeasuredLevels()
        {
            var processor = new RemCurveProcessor(InterpolationMethod.Spline, 0, RemCurveType.Output, s_points);
            processor.Calculate();

            // The spline adds frequencies between the measured ones, so X grows past the four
            // input points.
            Assert.True(processor.X.Length > s_points.Length);
            foreach (var p in s_points)
            {
                // Each measured frequency must appear exactly in X, and its Output level must
                // match to six decimal places.
                var i = System.Array.IndexOf(processor.X, (double)p.Frequency);
                Assert.True(i >= 0, $"{p.Frequency} Hz kept");
                Assert.Equal(p.Output, processor.Y[i], 6);
            }
            // Between 500 and 1000 Hz the spline stays within the rise it follows.
            var mid = System.Array.FindIndex(processor.X, x => x > 700 && x < 720);
            // The log-scale middle of 500 and 1000 Hz is about 707 Hz, and the spline value there
            // must stay between the 70 and 80 measured at those two frequencies.
            Assert.InRange(processor.Y[mid], 70, 80);
        }
    }

    public class RemDataTableTests : TempFolderTests
    {
        public RemDataTableTests() : base("RemDataTable_") { }

        [Fact]
        public void ExportToAFolderThatIsGoneDoesNotThrow()
        {
            // A configuration rooted in the test folder is created and its SettingsManager read
            // before the table is built; the finally block later sets SuiteProps.Configuration
            // back to null so no later test sees it.
            _ = new TestConfiguration(m_root).SettingsManager;
            // The file the user picks in the save dialog (the test shim's): its folder does not exist.
            var answer = Type.GetType("Microsoft.Win32.CommonDialog, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35", true).GetField("Answer");
            // The Gone folder is never created, so the chosen path points into a folder that does
            // not exist.
            var file = Path.Combine(m_root, "Gone", "rem.csv");
            // Answer is a static field set through reflection, and it is cleared in the finally
            // block so the answer does not carry into other tests.
            answer.SetValue(null, file);
            try
            {
                var table = new RemDataTableViewModel(TestId.REUR, new IRemCurveViewModel[0], useDualPlot: false);
                // Execute must return without throwing; any exception escaping here fails the
                // test.
                table.ExportCommand.Execute(null);
            }
            finally
            {
                answer.SetValue(null, null);
                SuiteProps.Configuration = null;
            }
            // The export must also not create the missing folder and write the file.
            Assert.False(File.Exists(file));
        }
    }

    public class VngStatGraphTests
    {
        [Fact]
        public void SmallYRangeIsLabelledAtEachGridLine()
        {
            // The gaze SPV chart runs from -2 to 2 deg/s.
            var graph = new GazeGraphViewModel();

            // Item2 of each label tuple is its text; only -1, 0 and 1 are labelled, so the chart
            // ends at -2 and 2 carry no label.
            Assert.Equal(new[] { "-1", "0", "1" }, graph.GridLabelsY.Select(l => l.Item2));
        }
    }

    public class LsmRangeTests
    {
        [Fact]
        public void RangeBandIsTakenBackByTheRedd()
        {
            var range = new LsmRangeCurveViewModel(new LsmCurveProcessor(InterpolationMethod.Linear));
            var points = new List<RangePoint> { new RangePoint(500, 40, 70), new RangePoint(1000, 45, 75), new RangePoint(2000, 42, 72) };
            var redd = new List<GainPoint> { new GainPoint(500, 2), new GainPoint(1000, 5), new GainPoint(2000, 8) };

            // Each band edge is lowered by the Redd gain at its frequency: Min is 40 − 2 = 38, 45
            // − 5 = 40 and 42 − 8 = 34; Max is 70 − 2 = 68, 75 − 5 = 70 and 72 − 8 = 64.
            Assert.True(range.Process(points, redd));

            Assert.Equal(new double[] { 500, 1000, 2000 }, range.Frequencies);
            Assert.Equal(new double[] { 38, 40, 34 }, range.Min);
            Assert.Equal(new double[] { 68, 70, 64 }, range.Max);
        }

        [Fact]
        public void AnEmptyRangeIsRefusedAndKeepsTheBand()
        {
            var range = new LsmRangeCurveViewModel(new LsmCurveProcessor(InterpolationMethod.Linear));
            // Called without a Redd list, Process keeps the measured 40 and 45 as Min.
            range.Process(new List<RangePoint> { new RangePoint(500, 40, 70), new RangePoint(1000, 45, 75) });

            // An empty list makes Process return false and leaves Min from the previous call
            // unchanged.
            Assert.False(range.Process(new List<RangePoint>()));
            Assert.Equal(new double[] { 40, 45 }, range.Min);
        }
    }

    public class LsmCurveProcessorTests
    {
        [Fact]
        public void OutputIsTakenBackByTheRedd()
        {
            var processor = new LsmCurveProcessor(InterpolationMethod.Linear, 0,
                new[] { new ProbePoint(500, 0, 60), new ProbePoint(1000, 0, 65) });
            processor.Calculate();
            Assert.Equal(new double[] { 60, 65 }, processor.Y);

            processor.Redd = new List<GainPoint> { new GainPoint(500, 3), new GainPoint(1000, 6) };
            // Setting Redd recomputes Y at once with no new Calculate call: 60 − 3 = 57 and 65 − 6
            // = 59.
            Assert.Equal(new double[] { 57, 59 }, processor.Y);
        }

        [Fact]
        public void ClearedReddNoLongerTakesTheOutputBack()
        {
            var processor = new LsmCurveProcessor(InterpolationMethod.Linear, 0,
                new[] { new ProbePoint(500, 0, 60), new ProbePoint(1000, 0, 65) });
            processor.Calculate();
            processor.Redd = new List<GainPoint> { new GainPoint(500, 3), new GainPoint(1000, 6) };

            // Setting Redd to null brings back the plain Output levels of 60 and 65.
            processor.Redd = null;

            Assert.Equal(new double[] { 60, 65 }, processor.Y);
        }
    }
}
