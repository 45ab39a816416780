/*
 * Tests the print view models against hand-built sessions: audiometry table rows and their masking
 * rows, speech result rows and their ear toggles, the printed audiogram, the tinnitus NaN
 * converter, HIT graphs and their saved templates, the reflex summary row, macro names, and a REM
 * graph turned to SPL. Sessions are SimpleSession objects holding a single data set. The classes
 * derived from TempFolderTests create a TestConfiguration over their folder in the constructor,
 * before any view model is made. RemPrintTests instead starts the whole studio on the demo device,
 * in the StudioStart collection, so xUnit never runs it alongside the other tests of that
 * collection.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.WordRecognition;
using Common.Data.Aud.Speech;
using Common.Data.Aud.Common;
using Common.Data.Common;
using Common.Data.Helpers.Calc;
using Common.Data.Impedance.Reflex;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Print.Resources;
using Common.Print.ViewModels.Aud.Audiometry;
using Common.Print.ViewModels.Aud.Speech;
using Common.Print.ViewModels.Aud.Tinnitus;
using Common.Print.ViewModels.Hit;
using Common.Print.ViewModels.Impedance;
using Common.Print.ViewModels.Rem;
using Common.Print.ViewModels.Standard;
using Common.SuiteTools;
using Newtonsoft.Json.Converters;
using Tests.Shims;
using Xunit;
using Resources = Common.Localization.Properties.Resources;

namespace Tests.Print
{
    public class AudiometryTableTests
    {
        /// <summary>
        /// These are the table columns; SessionCurve has no point at 250 Hz, so that cell stays
        /// empty.
        /// </summary>
        private static readonly int[] s_columns = { 250, 500, 1000, 2000 };

        /// <summary>
        /// An AUD session of one client with a right-ear threshold curve, masked at 1000 Hz.
        /// </summary>
        private static AudiometryCurveData SessionCurve(out ISession session)
        {
            var curve = new AudiometryCurveData { Earside = Earside.Right, AudioMode = AudioMode.HL, ThresholdType = ThresholdType.Threshold };
            curve.Add(new AudiometryDataPoint(500, 20));
            // There are two points at 1000 Hz, 35.5 unmasked and 45 masked at 60: the threshold
            // row takes the masked 45, and the masking row shows the 60.
            curve.Add(new AudiometryDataPoint(1000, 35.5));
            curve.Add(new AudiometryDataPoint(1000, 45) { MaskingLevel = 60 });
            // This point is marked NoResponse, so its cell carries that status.
            curve.Add(new AudiometryDataPoint(2000, 50, AudStatus.NoResponse));
            var dataSet = new AudiometryDataSet { curve };
            session = new SimpleSession(ModuleId.Aud, Earside.Both);
            session.Add(dataSet);
            return curve;
        }

        [Fact]
        public void TableRowHoldsOneCellPerFrequencyColumnFromTheSession()
        {
            SessionCurve(out var session);
            // The data set is found in the session by its TestId, ToneAudiometry.
            var curve = ((AudiometryDataSet)session.First(n => n.TestId == TestId.ToneAudiometry)).Single();

            // The last argument, false, makes this a threshold row rather than a masking row; the
            // four columns give four cells, with null where the curve has no point.
            var row = new PrintAudiometryTableLineViewModel(curve, s_columns, true, false);

            // No point at 250 Hz leaves an empty cell; at 1000 Hz the masked threshold wins.
            Assert.Equal(4, row.Points.Count);
            Assert.Null(row.Points[0]);
            Assert.Equal(new int?[] { 20, 45, 50 }, row.Points.Skip(1).Select(p => p.Level));
            // Only an invalid status is marked.
            Assert.Null(row.Points[1].Status);
            Assert.Equal(AudStatus.NoResponse, row.Points[3].Status);
            // The label ends with a thin space (U+2009) followed by the ear name.
            Assert.EndsWith("\u2009" + Earside.Right, row.Label);
            Assert.False(row.IsMasking);
        }

        [Fact]
        public void MaskingRowShowsTheMaskingLevels()
        {
            var curve = SessionCurve(out _);

            var row = new PrintAudiometryTableLineViewModel(curve, s_columns, false, true);

            Assert.True(row.IsMasking);
            // In the masking row, the 1000 Hz cell holds the masking level 60, while the 500 Hz
            // cell, whose point has no masking level, stays null.
            Assert.Equal(60, row.Points[2].Level);
            Assert.Null(row.Points[1].Level);
            Assert.Null(row.Points[2].Status);
            Assert.Contains(Resources.Masking_String, row.Label);
        }

        [Fact]
        public void RowTakesTheFirstOfTwoUnmaskedPointsAtOneFrequency()
        {
            // A threshold measured twice at 1000 Hz, neither time masked.
            var curve = new AudiometryCurveData { Earside = Earside.Right, AudioMode = AudioMode.HL, ThresholdType = ThresholdType.Threshold };
            curve.Add(new AudiometryDataPoint(1000, 30));
            curve.Add(new AudiometryDataPoint(1000, 40));

            var row = new PrintAudiometryTableLineViewModel(curve, s_columns, false, false);

            // The row is built, with the curve's first point at 1000 Hz in its column.
            Assert.Equal(4, row.Points.Count);
            // The row holds the first of the two points, 30, rather than 40.
            Assert.Equal((int?)curve.First(p => p.Frequency == 1000).Level, row.Points[2].Level);
        }

        [Fact]
        public void LevelsRoundHalfAwayFromZero()
        {
            var curve = new AudiometryCurveData { Earside = Earside.Left, AudioMode = AudioMode.HL, ThresholdType = ThresholdType.Threshold };
            // 32.5 rounds to 33 and -2.5 to -3, away from zero; rounding to even would give 32 and
            // -2.
            curve.Add(new AudiometryDataPoint(1000, 32.5));
            curve.Add(new AudiometryDataPoint(2000, -2.5));

            var row = new PrintAudiometryTableLineViewModel(curve, new[] { 1000, 2000 }, false, false);

            Assert.Equal(new int?[] { 33, -3 }, row.Points.Select(p => p.Level));
        }
    }

    public class SpeechResultTests : TempFolderTests
    {
        /// <summary>
        /// A TestConfiguration over the test folder is created before each test, and the instance
        /// itself is not kept.
        /// </summary>
        public SpeechResultTests() : base("SpeechPrint_") => new Tests.CommonConfig.TestConfiguration(m_root);

        /// <summary>
        /// Builds a word recognition curve for one ear and threshold type, adding one point per
        /// (level, score) pair with the score stored as FixedScore.
        /// </summary>
        private static WordRecognitionCurveData WordCurve(Earside earside, ThresholdType type, params (double level, double score)[] points)
        {
            var curve = new WordRecognitionCurveData { Earside = earside, AudioMode = AudioMode.HL, ThresholdType = type };
            foreach (var (level, score) in points)
                curve.Add(new SpeechDataPoint { Level = level, FixedScore = score });
            return curve;
        }

        [Fact]
        public void SpeechResultRowIsFilledFromTheAudSession()
        {
            var session = new SimpleSession(ModuleId.Aud, Earside.Both);
            session.Add(new WordRecognitionDataSet
            {
                WordCurve(Earside.Right, ThresholdType.Threshold, (40, 30), (65, 88)),
                WordCurve(Earside.Right, ThresholdType.MCL, (55, 0)),
            });
            var srt = new SrtCalculator();
            var wr = new WrCalculator();
            var right = new SpeechResultLineViewModel(srt, wr, Earside.Right, false, AudioMode.HL) { AudSession = session };
            var left = new SpeechResultLineViewModel(srt, wr, Earside.Left, false, AudioMode.HL) { AudSession = session };

            // Update reads the session set as AudSession; on the right ear, the 30 % score at 40
            // dB stays below 50 %, so the 88 % at 65 dB is reported.
            right.Update();
            left.Update();

            // Word recognition: the first level reaching 50 %, with its score.
            Assert.StartsWith("88%\u2009@\u200965\u2009" + Resources.dB, right.SpeechData.Wr);
            // MCL is the level of the only unmasked MCL point, 55 dB, and Ucl stays null because
            // there is no UCL curve.
            Assert.StartsWith("55\u2009" + Resources.dB, right.SpeechData.Mcl);
            Assert.Null(right.SpeechData.Ucl);
            Assert.True(right.IsVisible);
            // The left ear has no results: no data, and the row is hidden.
            Assert.Null(left.SpeechData);
            Assert.False(left.IsVisible);
        }

        /// <summary>An AUD session with a right-ear MCL, once unmasked and once masked from the left.</summary>
        private static ISession RightMclSession()
        {
            // The masked MCL has a level of 60 with masking at 40 from the left ear; together with
            // the unmasked MCL of 55, this gives the right ear two rows.
            var masked = WordCurve(Earside.Right, ThresholdType.MCL);
            masked.MaskingEarside = Earside.Left;
            masked.Add(new SpeechDataPoint { Level = 60, MaskingLevel = 40 });
            var session = new SimpleSession(ModuleId.Aud, Earside.Both);
            session.Add(new WordRecognitionDataSet { WordCurve(Earside.Right, ThresholdType.MCL, (55, 0)), masked });
            return session;
        }

        [Fact]
        public void SwitchingAnEarOffHidesItsMaskedRowToo()
        {
            var element = new SpeechResultPrintElementViewModel { Sessions = new List<ISession> { RightMclSession() } };
            // One row is for the unmasked MCL and one for the masked MCL, and both are visible.
            Assert.Equal(2, element.Lines.Count(l => l.Earside == Earside.Right && l.IsVisible));

            // Turning the right ear off hides the masked row as well as the plain one.
            element.RightEarsideChecked = false;

            Assert.DoesNotContain(element.Lines, l => l.Earside == Earside.Right && l.IsVisible);
        }

        [Fact]
        public void AnEarSwitchedOffStaysHiddenWhenTheRowsAreFilled()
        {
            // As a template read back for print: the toggle first, then the sessions.
            var element = new SpeechResultPrintElementViewModel { RightEarsideChecked = false };

            // The sessions arrive after the toggle, and the rows built from them must still stay
            // hidden.
            element.Sessions = new List<ISession> { RightMclSession() };

            Assert.DoesNotContain(element.Lines, l => l.Earside == Earside.Right && l.IsVisible);
        }

        [Fact]
        public void BilateralUclWithoutPointsLeavesTheRowEmpty()
        {
            var session = new SimpleSession(ModuleId.Aud, Earside.Both);
            // This UCL curve covers both ears and has no points at all.
            session.Add(new WordRecognitionDataSet { WordCurve(Earside.Both, ThresholdType.UCL) });
            var row = new SpeechResultLineViewModel(new SrtCalculator(), new WrCalculator(), Earside.Both, false, AudioMode.HL) { AudSession = session };

            row.Update();

            // With no points there is no speech data, and the row is hidden.
            Assert.Null(row.SpeechData);
            Assert.False(row.IsVisible);
        }
    }

    public class AudiogramPrintTests : TempFolderTests
    {
        public AudiogramPrintTests() : base("AudiogramPrint_") => new Tests.CommonConfig.TestConfiguration(m_root);

        [Fact]
        public void AudiogramKeepsItsSessionWhenTheSessionsAreCleared()
        {
            var session = new SimpleSession(ModuleId.Aud, Earside.Both);
            var curve = new AudiometryCurveData { Earside = Earside.Right, AudioMode = AudioMode.HL, ThresholdType = ThresholdType.Threshold };
            curve.Add(new AudiometryDataPoint(1000, 40));
            session.Add(new AudiometryDataSet { curve });
            var audiogram = new PrintAudiogramViewModel { Earside = Earside.Right, Sessions = new List<ISession> { session } };
            // Load(true) builds the curves from the sessions present at that moment.
            audiogram.Load(true);

            // Clearing the sessions afterwards leaves the curve that was already built in place.
            audiogram.Sessions = null;

            Assert.Single(audiogram.AudiogramCurveViewModels);
        }
    }

    public class TinnitusTableTests
    {
        [Fact]
        public void NaNConverterPassesAnUnsetValueThrough()
        {
            var converter = new DoubleNaNConverter();

            // null passes through as null, while NaN becomes an empty string.
            Assert.Null(converter.Convert(null, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal(string.Empty, converter.Convert(double.NaN, typeof(string), null, CultureInfo.InvariantCulture));
        }
    }

    public class HitGraphPrintTests : TempFolderTests
    {
        public HitGraphPrintTests() : base("HitPrint_") => new Tests.CommonConfig.TestConfiguration(m_root);

        /// <summary>A SpecialDistortion graph of an AUD session with an air-conducted threshold of each ear, thresholds shown.</summary>
        private static HitGraphPrintElementViewModel SpecialDistortionGraph(Earside earside)
        {
            var dataSet = new AudiometryDataSet();
            foreach (var ear in new[] { Earside.Left, Earside.Right })
            {
                // Each ear gets a single air-conducted threshold point at 1000 Hz.
                var curve = new AudiometryCurveData { Earside = ear, AudioMode = AudioMode.HL, ThresholdType = ThresholdType.Threshold, TransducerData = new TransducerData { Type = TransducerType.AC } };
                curve.Add(new AudiometryDataPoint(1000, 40));
                dataSet.Add(curve);
            }
            var session = new SimpleSession(ModuleId.Aud, Earside.Both);
            session.Add(dataSet);
            // These settings are changed on the static PrintElementViewModel.SettingsManager,
            // which every print element shares: the coupler prescription becomes DSL, and
            // RearSettings shows thresholds but not UCLs.
            PrintElementViewModel.SettingsManager.GetSetting<FittingSettings>().CouplerFittingPrescriptionType = FittingPrescriptionType.Dsl;
            var rear = PrintElementViewModel.SettingsManager.GetSetting<RemSettings>().RearSettings;
            (rear.ShowThreshold, rear.ShowUcl) = (true, false);
            var graph = new HitGraphPrintElementViewModel { Earside = earside, TestId = TestId.SpecialDistortion, Sessions = new List<ISession> { session } };
            graph.Load(true);
            return graph;
        }

        [Fact]
        public void SpecialDistortionGraphShowsTheThreshold()
        {
            var graph = SpecialDistortionGraph(Earside.Right);

            // A right-ear graph shows only the right threshold.
            Assert.Equal(Earside.Right, Assert.Single(graph.Audiograms).AudiometryCurveData.Earside);
        }

        [Fact]
        public void GraphOfBothEarsShowsEachEarsThreshold()
        {
            var graph = SpecialDistortionGraph(Earside.Both);

            // A graph of both ears shows the left threshold first, then the right.
            Assert.Equal(new List<Earside> { Earside.Left, Earside.Right }, graph.Audiograms.Select(a => a.AudiometryCurveData.Earside).ToList());
        }

        [Fact]
        public void CloneKeepsTheChosenCurveType()
        {
            var graph = new HitGraphPrintElementViewModel { TestId = TestId.NearEquivalentInputNoise, CurveType = HitCurveType.FrequencyResponse };

            var clone = (HitGraphPrintElementViewModel)graph.Clone();

            Assert.Equal((TestId.NearEquivalentInputNoise, HitCurveType.FrequencyResponse), (clone.TestId, clone.CurveType));
        }

        [Fact]
        public void TemplateReadBackKeepsTheChosenCurveType()
        {
            var graph = new HitGraphPrintElementViewModel { TestId = TestId.NearEquivalentInputNoise, CurveType = HitCurveType.FrequencyResponse };
            var path = System.IO.Path.Combine(m_root, "graph.json");
            System.IO.Directory.CreateDirectory(m_root);
            // The element is saved with enums written as names, then read back into a new element.
            Assert.True(JsonTools.Save(graph, path, JsonTools.Flags.Independent | JsonTools.Flags.Indent, new StringEnumConverter()));

            var printed = new HitGraphPrintElementViewModel();
            Assert.True(JsonTools.Load(printed, path, JsonTools.Flags.ThrowException, new StringEnumConverter()));

            Assert.Equal((TestId.NearEquivalentInputNoise, HitCurveType.FrequencyResponse), (printed.TestId, printed.CurveType));
        }
    }

    public class ReflexSummaryTests
    {
        /// <summary>
        /// Builds a reflex line at one frequency, adding one ReflexCurveData per (level, status,
        /// MaxImpedanceLevel) triple.
        /// </summary>
        private static ReflexDataLine Line(int frequency, params (int level, ReflexStatus status, double ml)[] curves)
        {
            var line = new ReflexDataLine { Frequency = frequency };
            foreach (var (level, status, ml) in curves)
                line.Add(new ReflexCurveData { Level = level, Status = status, MaxImpedanceLevel = ml });
            return line;
        }

        [Fact]
        public void SummaryRowKeepsEveryValueInItsFrequencyColumn()
        {
            var lines = new List<ReflexDataLine>
            {
                Line(500, (90, ReflexStatus.NotFound, 0.01), (100, ReflexStatus.NotFound, 0.02)),
                // A line with neither a found nor a not-found entry.
                Line(1000, (80, ReflexStatus.None, 0)),
                Line(2000, (85, ReflexStatus.NotFound, 0.01), (95, ReflexStatus.Found, 0.12)),
            };

            // Four columns give four cells: 500 Hz has only not-found entries, 1000 Hz only a None
            // entry, 2000 Hz a reflex found at 95 dB, and 4000 Hz no line at all.
            var row = new ReflexSummaryTableLineModel(lines, new[] { 500, 1000, 2000, 4000 }, Earside.Left, ImpOutputType.Contra);

            Assert.Equal(4, row.Data.Count);
            // No reflex found: no response, at the highest level tested.
            Assert.StartsWith(EnumResourcesNoResponse + " (100 " + Resources.dB + "/", row.Data[0]);
            // A line with only a None entry gives an empty cell, just as a frequency with no line
            // does.
            Assert.Equal("", row.Data[1]);
            // A found reflex shows its own level, 95, not the 85 of the not-found entry before it.
            Assert.StartsWith("95 " + Resources.dB + " (", row.Data[2]);
            Assert.Equal("", row.Data[3]);
        }

        private static string EnumResourcesNoResponse => Common.Localization.Properties.EnumResources.short_Common_Interfaces_Enums_AudStatus_NoResponse;
    }

    public class MacroTests
    {
        [Fact]
        public void MacroNamesAreReadFromThePrintAssembly()
        {
            // Each macro name must be read as a non-empty string.
            Assert.False(string.IsNullOrEmpty(MacroResources.cfull));
            Assert.False(string.IsNullOrEmpty(MacroResources.audSessionDate));
            Assert.False(string.IsNullOrEmpty(MacroResources.voSessionTime));
        }
    }

    [Collection(StudioStart.Collection)]
    public class RemPrintTests
    {
        [Fact]
        public void ARemGraphTurnedToSplIsPrintedInSplFromItsSavedTemplate()
        {
            // Unlike the other print tests, this one needs the running studio on the demo device,
            // with a new client.
            using var studio = new StudioStart();
            studio.Start("Demo");
            studio.NewClient();
            var graph = new RemPrintElementViewModel { Earside = Earside.Right };
            // Load(false) runs before TestId is set, and ToggleCurveTypeCommand then moves the
            // REUR graph to SPL.
            graph.Load(false);
            graph.TestId = TestId.REUR;
            graph.ToggleCurveTypeCommand.Execute(null);
            Assert.Equal(RemCurveType.Spl, graph.RemCurveType);

            // Saved and read back with the template's flags, then loaded as the print loads it.
            var path = System.IO.Path.Combine(studio.Root, "graph.json");
            Assert.True(JsonTools.Save(graph, path, JsonTools.Flags.Independent | JsonTools.Flags.Indent, new StringEnumConverter()));
            var printed = new RemPrintElementViewModel();
            Assert.True(JsonTools.Load(printed, path, JsonTools.Flags.ThrowException, new StringEnumConverter()));
            // The printed copy gets the studio's sessions and is loaded with true; its SPL curve
            // type must survive both the template round trip and this load.
            printed.Sessions = studio.Main.Sessions;
            printed.Load(true);
            Assert.Equal((TestId.REUR, RemCurveType.Spl), (printed.TestId, printed.RemCurveType));
        }
    }
}
