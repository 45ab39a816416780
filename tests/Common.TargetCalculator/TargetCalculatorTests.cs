/*
 * Checks the targets that the built-in fitting rules compute from small hand-made audiograms, and
 * how the manager picks, stores and applies a rule for each test. The first class builds curves
 * and data sets through Curve and DataSet. Reig hands them to a calculator from the static
 * factory, and AssertTarget compares frequencies and gains. The second class reuses those builders
 * and shares process-wide state: a configuration rooted at a temporary folder and a registered
 * settings manager that always returns one FittingSettings object. Both are set in the constructor
 * and cleared in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.SuiteTools;
using Common.TargetCalculator;
using Seldavex.MvvmTools.Services;
using Tests.CommonSuiteTools;
using Xunit;

namespace Tests.CommonTargetCalculator
{
    /// <summary>
    /// Targets of the managed rules, from audiograms made here; each expected value is worked out
    /// by hand from the rule's own table in the calculator.
    /// </summary>
    public class TargetCalculatorTests
    {
        // The managed rules read the hearing-threshold curve in the "normal" audio mode.
        internal static AudiometryCurveData Curve(Earside ear, TransducerType type, ThresholdType threshold, AudioMode mode,
            params (int f, double level)[] points)
        {
            // The curve is made by CreateCurve on a data set that is then discarded; it only
            // reaches the set a test uses when it is passed to DataSet.
            var dataSet = new AudiometryDataSet();
            var curve = dataSet.CreateCurve();
            curve.Earside = ear;
            curve.ThresholdType = threshold;
            curve.AudioMode = mode;
            // Only Type is set here; the Berger receiver test also attaches a transducer object to
            // TransducerData afterwards.
            curve.TransducerData = new TransducerData { Type = type };
            foreach (var (f, level) in points)
                curve.Add(new AudiometryDataPoint(f, level));
            return curve;
        }

        /// <summary>
        /// Adds the curves in argument order to one new data set; the Berger receiver test passes
        /// two curves, every other test here passes one.
        /// </summary>
        internal static AudiometryDataSet DataSet(params AudiometryCurveData[] curves)
        {
            var dataSet = new AudiometryDataSet();
            foreach (var curve in curves)
                dataSet.Add(curve);
            return dataSet;
        }

        /// <summary>
        /// Right ear, air conduction, threshold, HL. It is the curve every rule test feeds to a
        /// calculator, and the ear Reig asks for unless told otherwise.
        /// </summary>
        private static AudiometryCurveData Audiogram(params (int f, double level)[] points) =>
            Curve(Earside.Right, TransducerType.AC, ThresholdType.Threshold, AudioMode.HL, points);

        /// <summary>
        /// DataSet and Earside are both set before CalculateTarget, because the target is worked
        /// out from the curves of the chosen ear. The ear defaults to Right to match Audiogram, and
        /// the NalR tests expect null where a rule has no target.
        /// </summary>
        private static IList<FittingPoint> Reig(FittingPrescriptionType rule, AudiometryDataSet dataSet, Earside ear = Earside.Right)
        {
            var calculator = TargetCalculatorManager.CreateTargetCalculator(rule);
            calculator.DataSet = dataSet;
            calculator.Earside = ear;
            return calculator.CalculateTarget(FittingCurveType.REIG);
        }

        /// <summary>
        /// Frequencies must match in count and order before any gain is checked, so an extra,
        /// missing or reordered point fails the first assert; gains are then compared pairwise to 6
        /// decimal places.
        /// </summary>
        private static void AssertTarget(IList<FittingPoint> target, params (int f, double gain)[] expected)
        {
            Assert.Equal(expected.Select(p => p.f), target.Select(p => p.Frequency));
            for (int i = 0; i < expected.Length; i++)
                Assert.Equal(expected[i].gain, target[i].Gain, 6);
        }

        [Fact]
        public void NalRIsAThirdOfTheLossPlusTheThreeFrequencyTermAndTheFrequencyConstant()
        {
            // X = 0.05 * (40 + 50 + 60) = 7.5; gain = 0.31 * H + X + k(f), floored at 0.
            var target = Reig(FittingPrescriptionType.NalR, DataSet(Audiogram((250, 30), (500, 40), (1000, 50), (2000, 60), (4000, 70))));

            // At 500 Hz: 0.31 * 40 + 7.5 = 19.9, so 11.9 means k(500) = -8. The other points give
            // k = +1, -1 and -2 at 1000, 2000 and 4000 Hz. At 250 Hz, 0.31 * 30 + 7.5 = 16.8 and
            // the expected 0 is the floor.
            AssertTarget(target, (250, 0), (500, 11.9), (1000, 24), (2000, 25.1), (4000, 27.2));
        }

        [Fact]
        public void NalRFillsAMissingRequiredFrequencyByLogInterpolationWithoutChangingTheAudiogram()
        {
            // 1000 Hz lies halfway between 500 and 2000 Hz on a log axis: (40 + 60) / 2 = 50.
            var audiogram = Audiogram((250, 30), (500, 40), (2000, 60), (4000, 70));

            var target = Reig(FittingPrescriptionType.NalR, DataSet(audiogram));

            // Same expected values as with a measured 1000 Hz point, which shows the filled-in
            // point equals a threshold of 50 dB.
            AssertTarget(target, (250, 0), (500, 11.9), (1000, 24), (2000, 25.1), (4000, 27.2));
            // The interpolated point is only used for the calculation and is not written back into
            // the curve.
            Assert.Equal(4, audiogram.Count);
        }

        [Fact]
        public void NalRHasNoTargetWithoutTheRequiredFrequenciesOrForTheOtherEar()
        {
            // With nothing measured above 1000 Hz the higher points cannot be filled, and the
            // result is null rather than an empty list.
            Assert.Null(Reig(FittingPrescriptionType.NalR, DataSet(Audiogram((500, 40), (1000, 50)))));
            // The only curve is for the right ear while the calculator is asked for the left, so
            // there is no curve to work from.
            Assert.Null(Reig(FittingPrescriptionType.NalR, DataSet(Audiogram((500, 40), (1000, 50), (2000, 60))), Earside.Left));
        }

        [Fact]
        public void NalRpAddsTheSevereLossTermAndTheTableRowOfThe2000HzThreshold()
        {
            // Sum 270 > 180: X = 0.05 * 270 + 0.2 * 90 / 3 = 19.5; 100 dB at 2000 Hz picks row 1.
            var target = Reig(FittingPrescriptionType.NalRp, DataSet(Audiogram((500, 80), (1000, 90), (2000, 100), (4000, 105))));

            // Each gain is X + 0.31 * H + k(f) + the row term. 0.31 times 80, 90, 100 and 105
            // gives 24.8, 27.9, 31 and 32.55. k(f) is -8, +1, -1 and -2 as in NalR, and row 1 adds
            // +3, 0, -2 and -2.
            AssertTarget(target, (500, 19.5 + 24.8 - 8 + 3), (1000, 19.5 + 27.9 + 1), (2000, 19.5 + 31 - 1 - 2), (4000, 19.5 + 32.55 - 2 - 2));
        }

        [Fact]
        public void NalRpSevereLossTermNeverLowersTheTargetWhenOnlyThe2000HzThresholdIsOver95()
        {
            // Sum 140 <= 180: X = 0.05 * 140 = 7, the extra term adds nothing; 100 dB at 2000 Hz picks row 1.
            var target = Reig(FittingPrescriptionType.NalRp, DataSet(Audiogram((500, 20), (1000, 20), (2000, 100), (4000, 100))));

            // With a sum of 140 the severe term 0.2 * (140 - 180) / 3 would be negative and is not
            // applied, so only X differs from the severe case. The row is still chosen from the
            // 2000 Hz threshold alone.
            AssertTarget(target, (500, 7 + 6.2 - 8 + 3), (1000, 7 + 6.2 + 1), (2000, 7 + 31 - 1 - 2), (4000, 7 + 31 - 2 - 2));
        }

        [Fact]
        public void BergerDividesByTheFrequencyFactorAndSkipsFrequenciesOutsideItsTable()
        {
            var target = Reig(FittingPrescriptionType.Berger, DataSet(Audiogram((500, 40), (1000, 48), (1250, 50), (2000, 60), (4000, 57))));

            // The expected gains divide the threshold by 2, 1.6, 1.5 and 1.9 at 500, 1000, 2000
            // and 4000 Hz (for example 48 / 1.6 = 30). The 1250 Hz point yields no target point at
            // all.
            AssertTarget(target, (500, 20), (1000, 30), (2000, 40), (4000, 30));
        }

        [Fact]
        public void BergerAddsAFifthOfTheGapToTheReceiverThresholdWhenItExceeds3Db()
        {
            // A receiver-threshold curve on the same ear; its gap to the audiogram is 4 dB at 1000
            // Hz and 60 - 30 = 30 dB at 2000 Hz.
            var receiver = Curve(Earside.Right, TransducerType.Receiver, ThresholdType.Threshold, AudioMode.HL, (1000, 44), (2000, 30));
            // Only Type carries a value in this transducer, and each of its methods throws
            // NotSupportedException, so any use of them during the calculation would surface as
            // that exception.
            receiver.TransducerData.Transducer = new FakeTransducer(TransducerType.Receiver);

            var target = Reig(FittingPrescriptionType.Berger, DataSet(Audiogram((1000, 48), (2000, 60)), receiver));

            // 1000 Hz: (48 - 44) / 5 = 0.8 is ignored; 2000 Hz: 60 / 1.5 + (60 - 30) / 5 = 46.
            AssertTarget(target, (1000, 30), (2000, 46));
        }

        [Fact]
        public void HalfGainIsHalfTheLossUpTo8000HzOverUsablePoints()
        {
            var audiogram = Audiogram((500, 45), (1000, 50), (2000, 60), (10000, 80));
            audiogram.First(p => p.Frequency == 1000).Status = AudStatus.DidNotTest;

            // Only 500 and 2000 Hz remain, because 1000 Hz is marked DidNotTest and 10000 Hz lies
            // above 8000 Hz. Each gain is half the threshold: 45 / 2 = 22.5 and 60 / 2 = 30.
            AssertTarget(Reig(FittingPrescriptionType.HalfGain, DataSet(audiogram)), (500, 22.5), (2000, 30));
        }

        [Fact]
        public void PogoIsHalfGainLessTenAt250AndFiveAt500FlooredAtZero()
        {
            var target = Reig(FittingPrescriptionType.Pogo1, DataSet(Audiogram((250, 10), (500, 30), (1000, 45))));

            // 250 Hz: 10 / 2 - 10 = -5, floored to 0. 500 Hz: 30 / 2 - 5 = 10. 1000 Hz has no
            // reduction: 45 / 2 = 22.5.
            AssertTarget(target, (250, 0), (500, 10), (1000, 22.5));
        }

        [Fact]
        public void Pogo2AddsHalfOfTheLossAbove65Db()
        {
            var target = Reig(FittingPrescriptionType.Pogo2, DataSet(Audiogram((250, 85), (500, 20), (1000, 70))));

            // 250 Hz: 85 / 2 + (85 - 65) / 2 - 10 = 42.5. 500 Hz at 20 dB gets no extra: 20 / 2 -
            // 5 = 5. 1000 Hz: 70 / 2 + (70 - 65) / 2 = 37.5.
            AssertTarget(target, (250, 42.5 + 10 - 10), (500, 5), (1000, 37.5));
        }

        [Fact]
        public void ThirdGainIsAThirdOfTheLossWithTheEndReductions()
        {
            var target = Reig(FittingPrescriptionType.ThirdGain, DataSet(Audiogram((250, 39), (500, 30), (1000, 60), (8000, 60))));

            // A third of 39, 30, 60 and 60 is 13, 10, 20 and 20. The expected gains take 5 off at
            // 250 Hz, 3 at 500 Hz and 5 at 8000 Hz, and leave 1000 Hz unchanged.
            AssertTarget(target, (250, 8), (500, 7), (1000, 20), (8000, 15));
        }

        [Fact]
        public void OnlyTheBuiltInRulesAreMadeByTheFactory()
        {
            // NalNl1 gets a calculator whose FittingType echoes the rule, while None yields null
            // instead of throwing.
            Assert.Equal(FittingPrescriptionType.NalNl1, TargetCalculatorManager.CreateTargetCalculator(FittingPrescriptionType.NalNl1).FittingType);
            Assert.Null(TargetCalculatorManager.CreateTargetCalculator(FittingPrescriptionType.None));
        }

        private sealed class FakeTransducer : ITransducer
        {
            public FakeTransducer(TransducerType type) { Type = type; }
            public TransducerType Type { get; }
            public string Id => null;
            public TransducerSubType SubType => default;
            public TransducerFlags Flags => default;
            public string Name => null;
            public string LongName => null;
            public string LocalName => null;
            public string LongLocalName => null;
            public string ParentId => null;
            public AudStandard Standard { get; set; }
            public IList<int> Frequencies => null;
            public int[] Impedances => null;
            public int? Impedance => null;
            public IList<ICoupler> Couplers => null;
            public ICoupler Coupler { get; set; }
            public bool IsCalibrated => false;
            public ITransducerCalibration Calibration { get; set; }
            public IDictionary<string, IDictionary<int, double>> CalibrationLevels => null;
            public IDictionary<SignalType, IDictionary<int, double>> StandardCalibration => null;
            public bool IsCalibrating { get; set; }
            public double GetMaxLevel(SignalType signalType, int frequency, AudioMode audioMode = AudioMode.HL) => throw new NotSupportedException();
            public double GetRETSPL(SignalType signalType, int frequency, bool interpolate = true) => throw new NotSupportedException();
            public double GetRETSPL(AudStandard standard, string couplerId, SignalType signalType, int frequency, bool interpolate = true) => throw new NotSupportedException();
            public double GetSignalCorrection(SignalType signalType, int frequency) => throw new NotSupportedException();
            public double GetTestCorrection(SignalType signalType, int frequency) => throw new NotSupportedException();
            public double? GetCalibrationLevel(int frequency, AudioMode audioMode = AudioMode.HL, string levelKey = null) => throw new NotSupportedException();
            public double GetCalibrationCorrection(SignalType signalType, int frequency, IEnvironmentalConditions environment = null) => throw new NotSupportedException();
            public double? GetStandardCalibraton(SignalType signalType, int frequency) => throw new NotSupportedException();
            public IEqualization GetSpeechEqualization(SpeechEqType eqType) => throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The rule selection kept by the manager, and the DSL target through its stand-in engine; both
    /// need the fitting settings, which read their hearing aids from the configured folder.
    /// </summary>
    public class TargetCalculatorManagerTests : IDisposable
    {
        /// <summary>
        /// A unique folder for each test instance; the constructor does not create it, hence the
        /// Exists check in Dispose.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "Targets_" + Guid.NewGuid().ToString("N"));
        private readonly FittingSettings m_settings;

        /// <summary>
        /// Sets process-wide state: the configuration that suite components read, and a settings
        /// manager that hands out m_settings, so tests can read back what the manager saved.
        /// </summary>
        public TargetCalculatorManagerTests()
        {
            SuiteProps.Configuration = new FakeConfiguration(m_dir);
            m_settings = new FittingSettings();
            SeldavexServiceProvider.Register<ISettingsManager>(new FakeSettingsManager(m_settings));
        }

        public void Dispose()
        {
            // Clears the static registrations and the configuration so later tests do not inherit
            // them.
            SeldavexServiceProvider.UnRegister<TargetCalculatorManager>();
            SeldavexServiceProvider.UnRegister<ISettingsManager>();
            SuiteProps.Configuration = null;
            if (Directory.Exists(m_dir))
                Directory.Delete(m_dir, true);
        }

        [Fact]
        public void ASelectedRuleIsSavedInTheSettingsAndMakesTheCalculatorsForItsTest()
        {
            var manager = new TargetCalculatorManager();
            var nalR = FittingPrescriptionType.NalR.ToLocalString();

            // Rules are listed and selected by their localised name, not by the enum value.
            Assert.Contains(nalR, manager.GetPrescriptions(TestId.REIG));
            Assert.True(manager.SelectPrescription(TestId.REIG, nalR));
            // Selecting the rule that is already selected returns false, so the return value
            // reports a change.
            Assert.False(manager.SelectPrescription(TestId.REIG, nalR));

            // The selection is written straight into the shared settings object handed out by the
            // settings manager.
            Assert.Equal(FittingPrescriptionType.NalR, m_settings.ReigFittingPrescriptionType);
            // The calculator takes the stored rule and the ear passed in here.
            var calculator = manager.CreateCalculator(TestId.REIG, Earside.Left);
            Assert.Equal(FittingPrescriptionType.NalR, calculator.FittingType);
            Assert.Equal(Earside.Left, calculator.Earside);

            // An unknown name is kept as the selection but not saved, and makes no calculator.
            Assert.True(manager.SelectPrescription(TestId.REIG, "no such rule"));
            Assert.Equal(FittingPrescriptionType.NalR, m_settings.ReigFittingPrescriptionType);
            Assert.Null(manager.CreateCalculator(TestId.REIG, Earside.Left));
        }

        [Fact]
        public void ARuleChangedInTheSettingsBecomesTheSelection()
        {
            // The manager is created before the settings change, so the expected values show it
            // reads the settings when asked rather than keeping a copy from construction.
            var manager = new TargetCalculatorManager();

            m_settings.ReigFittingPrescriptionType = FittingPrescriptionType.NalRp;
            m_settings.LsmFittingPrescriptionType = FittingPrescriptionType.NalR;

            Assert.Equal(FittingPrescriptionType.NalRp, manager.GetSelectedPrescriptionType(TestId.REIG));
            // Each test keeps its own rule, because REIG and LiveSpeechMap map to separate
            // settings properties.
            Assert.Equal(FittingPrescriptionType.NalR, manager.GetSelectedPrescriptionType(TestId.LiveSpeechMap));
        }

        [Fact]
        public void DslTargetFollowsTheAudiogramOfTheCalculatorsEar()
        {
            var audiogram = TargetCalculatorTests.Curve(Earside.Right, TransducerType.AC, ThresholdType.Threshold, AudioMode.HL,
                (500, 30), (1000, 40), (2000, 50), (4000, 60));
            // Of the rules tested here, only the DSL calculator is given Settings as well as a
            // data set before calculating.
            var calculator = TargetCalculatorManager.CreateTargetCalculator(FittingPrescriptionType.Dsl);
            calculator.Settings = m_settings;
            calculator.DataSet = TargetCalculatorTests.DataSet(audiogram);

            calculator.Earside = Earside.Right;
            var target = calculator.CalculateTarget(FittingCurveType.DslTarget_HTL_50_80, 65);
            // The target points follow the four audiogram frequencies exactly.
            Assert.Equal(new[] { 500, 1000, 2000, 4000 }, target.Select(p => p.Frequency));

            calculator.Earside = Earside.Left;
            // Changing Earside on the same calculator is enough to get a new result; there is no
            // left-ear curve, so it is null.
            Assert.Null(calculator.CalculateTarget(FittingCurveType.DslTarget_HTL_50_80, 65));
        }

        private sealed class FakeSettingsManager : ISettingsManager
        {
            private readonly IRootSettings m_settings;
            public FakeSettingsManager(IRootSettings settings) { m_settings = settings; }
            /// <summary>
            /// Returns the single settings object for any settings type it implements and null for
            /// other types. Loading, saving, exporting and importing all throw, so a test fails if
            /// the code under test tries to persist through it.
            /// </summary>
            public T GetSetting<T>() where T : class, IRootSettings => m_settings as T;
            public bool IsReadOnly { get; set; }
            public Common.Interfaces.Access.IUser User { get; set; }
            public Func<IRootSettings, bool> CanSaveSettings { get; set; }
            public void Load(Common.Interfaces.Access.IUser user) => throw new NotSupportedException();
            public void Save() => throw new NotSupportedException();
            public bool SaveSetting<T>(string fileName = null) where T : class, IRootSettings => throw new NotSupportedException();
            public bool SaveSetting<T>(T settings, string fileName = null) where T : class, IRootSettings => throw new NotSupportedException();
            public IList<ModuleId> GetExportModules() => throw new NotSupportedException();
            public bool Export(string filePath, ModuleId[] moduleIds = null) => throw new NotSupportedException();
            public bool Import(string filePath) => throw new NotSupportedException();
        }
    }
}
