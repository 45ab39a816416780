/*
 * Tests of the data classes. They cover JSON round trips with the session serializer settings, the
 * Uri converter, a session backup written to and read from a memory stream, a clone, grouping of
 * launch sessions in DatabaseManager, and the calculators for HL to SPL, dB weighting, gain lookup
 * and gaze differences. Round trips serialize and deserialize with the same settings, then compare
 * the fields one by one. Some tests reach private members by reflection: Client's non-public
 * constructor, DatabaseManager's static m_launchSession field and GazeCurveData's CalculateDiff.
 * Renaming any of these breaks those tests at run time, not at compile time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.ToneDecay;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Data.Helpers.Calc;
using Common.Data.Hit.Common;
using Common.Data.Tinnitus;
using Common.Data.Vng;
using Common.Data.Vng.Gaze;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using Xunit;

namespace Tests.CommonData
{
    // Audiograms and data sets are collections built on WPF's BindingOperations, and REM curves
    // carry a WPF Color; neither loads under Mono, so the test data here is the one that does.
    public class TestDataJsonTests
    {
        /// <summary>
        /// Uses one settings object for both directions, so converters and type handling match
        /// between writing and reading.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            var settings = SessionSerializerHelper.SerializerSettings;
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value, settings), settings);
        }

        [Fact]
        public void TinnitusPointComesBackEqual()
        {
            var point = new TinnitusPoint
            {
                Earside = Earside.Right,
                Frequency = 4000,
                MatchingSuccess = TinnitusMatchingSuccess.Partial,
                AudioMode = AudioMode.HL,
                PulseTime = 250,
                Comment = "right ear ringing",
                PitchNoiseShape = new[] { new ITinnitusSignal.NoiseShape(0.5, 12), new ITinnitusSignal.NoiseShape(1, 24) },
                PitchSignalType = ITinnitusSignal.SignalShapeType.ToneWithNoise,
            };
            // The reads after the round trip take no ear, and are expected to give these values
            // for the point's own right ear.
            point.SetLevel(Earside.Right, 42.5);
            point.SetThreshold(Earside.Right, 30);

            var back = RoundTrip(point);

            Assert.Equal(Earside.Right, back.Earside);
            Assert.Equal(4000, back.Frequency);
            Assert.Equal(TinnitusMatchingSuccess.Partial, back.MatchingSuccess);
            Assert.Equal(AudioMode.HL, back.AudioMode);
            Assert.Equal(250.0, back.PulseTime);
            Assert.Equal("right ear ringing", back.Comment);
            Assert.Equal(42.5, back.GetLevel());
            Assert.Equal(30.0, back.GetThreshold());
            // Mml was never set, so it must come back null and not as a default object.
            Assert.Null(back.Mml);
            // Assert.Equal compares the two arrays item by item, so the test relies on NoiseShape
            // values comparing equal after the round trip.
            Assert.Equal(point.PitchNoiseShape, back.PitchNoiseShape);
            Assert.Equal(ITinnitusSignal.SignalShapeType.ToneWithNoise, back.PitchSignalType);
        }

        [Fact]
        public void VngCurveComesBackWithItsSamples()
        {
            var start = new DateTime(2024, 5, 1, 10, 0, 0);
            var curve = new VngCurveData
            {
                Comment = "gaze",
                CreateTime = start,
                EyesList = new List<EyesData>
                {
                    new EyesData { DateTime = start, Left = new EyeData(1.5f, -2f), Right = new EyeData(1f, -2.5f, true, EyeStates.IsBlinking), State = 1 },
                    new EyesData { DateTime = start.AddMilliseconds(20), Left = new EyeData(2f, 0f), Right = new EyeData(2f, 0.5f), Target = new TargetData(10f, 0f) { Focus = true } },
                },
            };

            var back = RoundTrip(curve);

            Assert.Equal("gaze", back.Comment);
            Assert.Equal(2, back.EyesList.Count);
            // CreateTime and the first sample are both at start, so the second sample, 20 ms
            // later, must give 0.02 s. The test checks this as 20 ms to six decimal places.
            Assert.Equal(20, back.GetSeconds(back.EyesList[1]) * 1000, 6);
            Assert.Equal(1.5f, back.EyesList[0].Left.X);
            Assert.Equal(-2.5f, back.EyesList[0].Right.Y);
            Assert.True(back.EyesList[0].Right.EyeState.IsBlinking());
            Assert.Equal(1f, back.EyesList[0].State);
            // Target and State are written only where a sample has them.
            Assert.Null(back.EyesList[0].Target);
            Assert.Null(back.EyesList[1].State);
            Assert.Equal(10f, back.EyesList[1].Target.X);
            Assert.True(back.EyesList[1].Target.Focus);
        }

        [Fact]
        public void VngCurveComesBackWithItsSaccades()
        {
            var curve = new VngCurveData { Saccades = new SaccadesData() };
            // Only the right eye gets a saccade, so the left list must come back empty and not
            // null.
            curve.Saccades.RightEyeSaccades.Add(new SaccadeData { SPV = 12.5, Direction = 1 });

            var back = RoundTrip(curve);

            Assert.Empty(back.Saccades.LeftEyeSaccades);
            var saccade = Assert.Single(back.Saccades.RightEyeSaccades);
            Assert.Equal((12.5, 1), (saccade.SPV, saccade.Direction));
        }

        [Fact]
        public void HitConditionsComeBackEqual()
        {
            var conditions = new HitDataConditions { Standard = HitStandard.IEC, Level = 60, Frequency = 1600, RealEarCouplerUsed = true };

            var back = RoundTrip(conditions);

            Assert.Equal(HitStandard.IEC, back.Standard);
            Assert.Equal(60.0, back.Level);
            Assert.Equal(1600, back.Frequency);
            Assert.True(back.RealEarCouplerUsed);
        }

        [Theory]
        [InlineData("file:///C:/Videos/reward%201.mp4")]
        [InlineData("Videos/reward.mp4")]
        public void UriConverterKeepsTheUriAsWritten(string text)
        {
            var converter = new UriConverter();
            // The converter is passed on both calls. RelativeOrAbsolute lets the relative case
            // build a Uri at all.
            var json = JsonConvert.SerializeObject(new Uri(text, UriKind.RelativeOrAbsolute), converter);

            var back = JsonConvert.DeserializeObject<Uri>(json, converter);

            // OriginalString keeps escapes such as %20 as written, and only the file: case may
            // come back absolute.
            Assert.Equal(text, back.OriginalString);
            Assert.Equal(text.StartsWith("file:"), back.IsAbsoluteUri);
        }

        [Fact]
        public void UriConverterRefusesANumber()
        {
            // Assert.Throws needs exactly this exception type, so a wrapping or derived exception
            // would fail the test.
            Assert.Throws<InvalidOperationException>(() => JsonConvert.DeserializeObject<Uri>("12", new UriConverter()));
        }
    }

    public class SessionDataTests
    {
        [Fact]
        public void SessionBackupLoadsBackEverySetItWrote()
        {
            // One Aud session holds data sets of several kinds, so the backup must write and
            // restore each set type.
            var session = new SimpleSession(ModuleId.Aud, Earside.Both) { Version = new Version(1, 3, 1, 43) };
            var curve = new AudiometryCurveData { Earside = Earside.Right, ThresholdType = ThresholdType.Threshold };
            curve.Add(new AudiometryDataPoint(1000, 35));
            session.Add(new AudiometryDataSet { curve });
            var decay = new ToneDecayDataPoint { Frequency = 1000, Level = 40 };
            decay.Add(new ToneDecayTimePoint { Time = 30 });
            session.Add(new ToneDecayDataSet { new ToneDecayCurveData { decay } });
            session.Add(new HitDataSet<IHitCurveData>(TestId.Ospl90) { new HitProbeCurveData(new[] { new ProbePoint(1000, 90, 110) }) });
            session.Add(new TinnitusDataSet { new TinnitusPoint { Frequency = 4000, PitchNoiseShape = new[] { new ITinnitusSignal.NoiseShape(0.5, 12) } } });
            var vng = new VngCurveData { Saccades = new SaccadesData(), EyesList = new List<EyesData> { new EyesData { Left = new EyeData(1.5f, -2f) } } };
            vng.Saccades.RightEyeSaccades.Add(new SaccadeData { SPV = 12.5 });
            session.Add(new VngDataSet { vng });
            var stream = new MemoryStream();
            Assert.True(session.SaveBackup(stream, true));
            // The stream is rewound so LoadBackup reads from the start of what SaveBackup wrote.
            stream.Position = 0;

            var back = new SimpleSession(ModuleId.Aud, Earside.Both);
            Assert.True(back.LoadBackup(stream));

            Assert.Equal(new Version(1, 3, 1, 43), back.Version);
            // Set types are compared in order, so the backup must keep both the types and their
            // order.
            Assert.Equal(session.DataSets.Select(d => d.GetType()), back.DataSets.Select(d => d.GetType()));
            // Each Single steps one level down, from set to curve to point, reaching the 35 dB
            // point at 1000 Hz.
            Assert.Equal(35.0, back.OfType<AudiometryDataSet>().Single().Single().Single().Level);
            // There are four levels here: set, curve, decay point and time point, ending at the 30
            // s time.
            Assert.Equal(30, back.OfType<ToneDecayDataSet>().Single().Single().Single().Single().Time);
            Assert.Equal(12.5, ((VngCurveData)back.OfType<VngDataSet>().Single().Single()).Saccades.RightEyeSaccades.Single().SPV);
        }

        [Fact]
        public void ToneDecayCloneKeepsTheCurveSettings()
        {
            var curve = new ToneDecayCurveData { Earside = Earside.Left, Signal = SignalType.Warble, AudioMode = AudioMode.SPL, Comment = "left" };
            curve.Add(new ToneDecayDataPoint { Frequency = 1000, Level = 40 });

            var clone = (ToneDecayCurveData)curve.Clone();

            // The count of 1 shows that the data point was copied along with the curve settings.
            Assert.Equal((Earside.Left, SignalType.Warble, AudioMode.SPL, "left", 1), (clone.Earside, clone.Signal, clone.AudioMode, clone.Comment, clone.Count));
        }

        [Fact]
        public void LaunchSessionsGroupGivesTheOtherEarOfItsOwnModule()
        {
            // A REM launch session, saved together with the other REM ear and, a moment later, a HIT left ear.
            var database = new Database(true);
            // Client has no public constructor, so Activator creates it with nonPublic set to
            // true. The type is found by its full name in Database's assembly.
            var client = (IClient)Activator.CreateInstance(typeof(Database).Assembly.GetType("Common.Data.Common.Client"), true);
            database.AddClient(client);
            database.SelectClient(client);
            var group = DateTime.Now;
            // Creates a session in the database with the shared Group time and a CreationDate the
            // given number of seconds later, then adds it to the client.
            ISession Saved(ModuleId module, Earside ear, int seconds)
            {
                var session = database.CreateSession(module, ear);
                session.Group = group;
                session.CreationDate = group.AddSeconds(seconds);
                client.Add(session);
                return session;
            }
            var launch = Saved(ModuleId.Rem, Earside.Right, 0);
            var remLeft = Saved(ModuleId.Rem, Earside.Left, 0);
            Saved(ModuleId.Hit, Earside.Left, 1);
            // The launch session is kept in a private static field, which the test sets directly.
            var launchField = typeof(DatabaseManager).GetField("m_launchSession", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                DatabaseManager.Database = database;
                launchField.SetValue(null, launch);
                DatabaseManager.ModuleIds = new List<ModuleId> { ModuleId.Rem, ModuleId.Hit };
                DatabaseManager.LoadSessions();

                // Assert.Same requires the loaded Sessions to hold the REM left session object
                // created above, not an equal copy.
                Assert.Same(remLeft, DatabaseManager.Sessions.FirstOrDefault(s => s.ModuleId == ModuleId.Rem && s.Earside == Earside.Left));
            }
            finally
            {
                // Every piece of static state set above is undone here even if the assert fails.
                // This clears the module list, the launch session, the open database and the
                // loaded sessions before other tests run.
                DatabaseManager.ModuleIds = null;
                launchField.SetValue(null, null);
                DatabaseManager.Close();
                DatabaseManager.Sessions.Clear();
            }
        }
    }

    public class CalcTests
    {
        [Fact]
        public void HearingLevelBecomesSoundPressureLevel()
        {
            // At a table frequency the correction is added as it stands.
            Assert.Equal(40 + 9.5, HL2SPLCalculator.HL2SPL(1000, 40), 6);
            // Between two table frequencies it is interpolated on a log frequency scale: halfway
            // (in octaves) between 1000 Hz (9.5) and 1250 Hz (9.2) gives 9.35.
            Assert.Equal(40 + 9.35, HL2SPLCalculator.HL2SPL(Math.Sqrt(1000 * 1250), 40), 6);
        }

        [Fact]
        public void AWeightingIsAddedToInputAndOutput()
        {
            var points = new[] { new ProbePoint(100, 60, 70), new ProbePoint(1000, 60, 70), new ProbePoint(4000, 60, 70) };

            // Process changes the points in place, and the test reads the same array afterwards.
            new DBWeighting(WeightingType.A).Process(points);

            // IEC 61672 A-weighting: -19.1 dB at 100 Hz, 0 dB at 1 kHz, +1.0 dB at 4 kHz.
            Assert.Equal(60 - 19.1, points[0].Input, 1);
            // Input and Output at the same frequency shift by the same weight.
            Assert.Equal(70 - 19.1, points[0].Output, 1);
            // At 1 kHz the A-weight is 0 dB, so 70 stays as it was.
            Assert.Equal(70, points[1].Output, 1);
            Assert.Equal(71.0, points[2].Output, 1);
        }

        [Fact]
        public void NoWeightingLeavesPointsAlone()
        {
            var points = new[] { new ProbePoint(100, 60, 70) };

            // The parameterless constructor is expected to apply no weighting, and the values are
            // compared exactly.
            new DBWeighting().Process(points);

            Assert.Equal(60, points[0].Input);
            Assert.Equal(70, points[0].Output);
        }

        [Fact]
        public void GainIsFoundBetweenAndBeyondPoints()
        {
            var gains = new List<GainPoint> { new GainPoint(1000, 10), new GainPoint(2000, 20) };

            // 1500 Hz gives 15, halfway between 10 and 20, so the lookup is linear in frequency. A
            // log scale would give about 15.85.
            Assert.Equal(15, Calc.FindPoint(gains, 1500));
            // Outside the points the nearest end value is held: 10 below 1000 Hz and 20 above 2000
            // Hz.
            Assert.Equal(10, Calc.FindPoint(gains, 500));
            Assert.Equal(20, Calc.FindPoint(gains, 4000));
        }

        [Fact]
        public void GazeDiffGivesEachSampleWithBothEyesRelativeToTheTarget()
        {
            // The target is at (10, 5). The left eye at (12, 6) and the right eye at (9, 3) give
            // differences of (2, 1) and (−1, −2).
            var curve = new GazeCurveData(new EyePoint(10, 5)) { EyesList = new List<EyesData> { new EyesData { Left = new EyeData(12, 6), Right = new EyeData(9, 3) } } };

            // CalculateDiff is a private instance method, so it is called by reflection with no
            // arguments.
            var diff = (IList<EyesData>)typeof(GazeCurveData).GetMethod("CalculateDiff", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(curve, null);

            var sample = Assert.Single(diff);
            Assert.Equal((2f, 1f, -1f, -2f), (sample.Left.X, sample.Left.Y, sample.Right.X, sample.Right.Y));
        }
    }
}
