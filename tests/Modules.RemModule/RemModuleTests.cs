using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Common;
using Common.Data.Rem.Common;
using Common.Data.Rem.Recd;
using Common.Data.Rem.ReXr;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Targets;
using Common.Localization.Properties;
using Common.Print.ViewModels.Rem;
using Cores.Core.RemHit.SpeakerCalibrator;
using Modules.BaseModule;
using Modules.RemModule.ViewModels;
using Modules.RemModule.ViewModels.ReXr;
using Modules.RemModule.ViewModels.RemCommon;
using Modules.RemModule.ViewModels.Sampling;
using Seldavex.MvvmTools.Helpers.Interfaces;
using SelviTix.Studio.ViewModels;
using Tests.Noah;
using Tests.Shims;
using Xunit;

namespace Tests.RemModule
{
    /// <summary>
    /// REM as the Studio opens it (module scan, SelectModule, the hardware selection choosing the
    /// demo device), for a client whose audiometry session holds an audiogram.
    /// </summary>
    [Collection(StudioStart.Collection)]
    public partial class RemModuleTests
    {
        /// <summary>
        /// Air-conduction thresholds of both ears in the client's audiometry session, in its tone
        /// audiometry data set (a module open on the session may have made it already).
        /// </summary>
        internal static void AddAudiogram(StudioStart studio, params (int f, double level)[] thresholds)
        {
            var session = studio.Main.Sessions.Single(s => s.ModuleId == ModuleId.Aud);
            var tone = session.OfType<AudiometryDataSet>().FirstOrDefault(d => d.TestId == TestId.ToneAudiometry);
            if (tone == null)
                session.Add(tone = new AudiometryDataSet());
            foreach (var ear in new[] { Earside.Left, Earside.Right })
            {
                var curve = tone.CreateCurve();
                curve.Earside = ear;
                curve.ThresholdType = ThresholdType.Threshold;
                curve.AudioMode = AudioMode.HL;
                curve.TransducerData = new TransducerData { Type = TransducerType.AC };
                foreach (var (f, level) in thresholds)
                    curve.Add(new AudiometryDataPoint(f, level));
                tone.Add(curve);
            }
        }

        internal static ReXrTestViewModel Select(RemViewModel rem, TestId testId)
        {
            var test = (ReXrTestWrapper)rem.VisibleTests.Single(t => t.TestId == testId);
            rem.SelectedTest = test;
            return (ReXrTestViewModel)test.XrTestViewModel;
        }

        /// <summary>Starts the test as its Start button does and lets it run until the ear's data set has the curve.</summary>
        private static RemCurveData Measure(RemViewModel rem, ReXrTestViewModel test, TestId dataSet, int count)
        {
            test.StartCommand.Execute(null);
            Func<ReXrDataSet> curves = () => rem.Session[Earside.Right.Index()].OfType<ReXrDataSet>().SingleOrDefault(d => d.TestId == dataSet);
            StudioStart.WaitFor(() => !test.IsRunning && curves()?.Count == count);
            return curves().Last();
        }

        /// <summary>The demo aid's gain (the box's probe gain) on both ears.</summary>
        private static void Aid(BaseRemViewModel module, double gain) =>
            Array.ForEach(new[] { 0, 1 }, channel => module.Hardware.Device.GetInterface<IFftControl>().SetProbeGain(channel, gain));

        /// <summary>The levels of each right-ear curve drawn.</summary>
        private static double[][] Drawn(IEnumerable<IRemCurveViewModel> curves) =>
            curves.Where(c => c.Earside == Earside.Right).Select(c => c.Levels).ToArray();

        [Fact]
        public void AReurThenAReigAreMeasuredOnTheDemoDeviceAgainstTheTargetsOfTwoPrescriptionsAndKeptInTheClientsSessions()
        {
            using var studio = new StudioStart();
            studio.Start("Demo");
            studio.NewClient();
            Assert.Equal("Doe", studio.Main.Database.SelectedClient?.LastName);
            AddAudiogram(studio, (250, 30), (500, 40), (1000, 50), (2000, 60), (4000, 70));

            var rem = (RemViewModel)((Module)studio.SelectModule(ModuleId.Rem)).ViewModel;
            Assert.Empty(studio.Dialogs.Messages);
            Assert.Equal(new[] { "REUR", "REAR", "REIG", "REOR" },
                rem.VisibleTests.OfType<ReXrTestWrapper>().Select(t => t.Name));
            // The serial of the right probe microphone, as the device's REM calibration holds it.
            rem.RemCalibration.SetSerial(Earside.Right, RemHitCalibrationType.Probe, "PM-7");

            // An insertion gain is the aided less the unaided response: without a REUR it can't start.
            var reig = Select(rem, TestId.REIG);
            reig.StartCommand.Execute(null);
            Assert.False(reig.IsRunning);
            Assert.Equal(Resources.Start_Please_recored_a_REUR_first, studio.Dialogs.Messages.Single());

            var reurTest = Select(rem, TestId.REUR);
            var reur = Measure(rem, reurTest, TestId.REUR, 1);
            // The demo ear hears what the speaker plays: the played level spread over the bands,
            // drawn in SPL (the REUR's default SPL-o-gram).
            var perBand = reur.Conditions.SignalLevel.Value - 10 * Math.Log10(reur.Points.Length);
            Assert.All(reur.Points, p => Assert.Equal(perBand, p.Output, 6));
            Assert.All(reurTest.VisibleRemCurves.Single(c => c.Earside == Earside.Right).Levels, l => Assert.Equal(perBand, l, 6));

            // The insertion gain target of half the loss at 65 dB, chosen and added on the fitting
            // panel (by the rule's name: the manager keeps the display names of its first use).
            reig = Select(rem, TestId.REIG);
            var panel = rem.FittingSidePanelViewModel;
            panel.FittingPrescription = nameof(FittingPrescriptionType.HalfGain);
            panel.AddTargetCommand.Execute(null);
            var halfGain = Measure(rem, reig, TestId.REIG, 1);
            Assert.Equal(FittingPrescriptionType.HalfGain, halfGain.TargetData.PrescriptionType);
            Assert.Equal(FittingCurveType.REIG, halfGain.TargetData.FittingType);
            Assert.Equal(new double[] { 15, 20, 25, 30, 35 }, halfGain.TargetData.Targets[65].Select(p => p.Gain));
            // Aided and unaided alike, the demo ear gives no insertion gain.
            Assert.All(reig.VisibleRemCurves.Single(c => c.Earside == Earside.Right).Levels, l => Assert.Equal(0, l, 6));

            // A print template's REM graph as the print editor makes it, given the sessions and
            // loaded as the print does (PrintingViewModel.InitializeTemplate): its first test draws
            // the kept REUR, the REIG draws its curves against it, and the REIG targets take it as
            // their REUG.
            var print = new RemPrintElementViewModel { Earside = Earside.Right };
            print.Sessions = studio.Main.Sessions;
            print.Load(true);
            print.TestId = print.TestIds.First();
            Assert.Same(reur, print.VisibleRemCurves.Single().BaseRemCurveData);
            // Its second test, the REUG, draws the same REUR as a gain.
            print.TestId = print.TestIds[1];
            Assert.Same(reur, print.VisibleRemCurves.Single().BaseRemCurveData);
            Assert.Equal((TestId.REUG, RemCurveType.Gain), (print.TestId, print.RemCurveType));
            print.TestId = TestId.REIG;
            Assert.Same(halfGain, print.VisibleRemCurves.Single().BaseRemCurveData);
            Assert.Equal(reur.Points.Select(p => p.Gain), print.RightTargetCalculator.Reug.Select(p => p.Gain));

            // The DSL stand-in's target for the same ear: its insertion gain for 65 dB speech.
            panel.FittingPrescription = nameof(FittingPrescriptionType.Dsl);
            Aid(rem, 26);
            var dsl = Measure(rem, reig, TestId.REIG, 2);
            Assert.Equal(FittingPrescriptionType.Dsl, dsl.TargetData.PrescriptionType);
            Assert.Equal(new[] { 250, 500, 1000, 2000, 4000 }, dsl.TargetData.Targets[65].Select(p => p.Frequency));
            Assert.NotEqual(halfGain.TargetData.Targets[65].Select(p => p.Gain), dsl.TargetData.Targets[65].Select(p => p.Gain));
            // With DSL chosen for the REAR too, the print's REAR and REIG graph draws the ear's
            // threshold in SPL from the DSL calculator, as the module's REAR test draws it.
            var rear = Select(rem, TestId.REAR);
            panel.FittingPrescription = nameof(FittingPrescriptionType.Dsl);
            print.TestId = TestId.REAR;
            Func<IEnumerable<AudiogramCurveViewModel>, IEnumerable<double>> threshold = a => a.Single(c => c.AudiometryCurveData.Earside == Earside.Right && c.AudiometryCurveData.ThresholdType == ThresholdType.Threshold).AudiometryCurveData.Select(p => p.Level);
            Assert.Equal(threshold(rear.Audiograms), threshold(print.Audiograms), (m, p) => Math.Abs(m - p) <= 0.5);

            // The REAR with the aid's 26 dB, the REOR at 3 dB: each response entry of the print
            // draws its curve as gain and, toggled, as SPL as the module's test draws it, its gain
            // entry the gain, and the REIG the insertion gain against the REUR. (The module draws
            // the REOR's REUR overlay in SPL in either view: the gain views compare the REOR's own
            // curve, the last.)
            Measure(rem, rear, TestId.REAR, 1);
            Aid(rem, 3);
            Measure(rem, Select(rem, TestId.REOR), TestId.REOR, 1);
            foreach (var (response, gain) in new[] { (TestId.REUR, TestId.REUG), (TestId.REAR, TestId.REAG), (TestId.REOR, TestId.REOG) })
            {
                var test = Select(rem, response);
                test.CurveType = RemCurveType.GainFittingTarget;
                print.TestId = gain;
                Assert.Equal(Drawn(test.VisibleRemCurves).Last(), Drawn(print.VisibleRemCurves).Last());
                print.TestId = response;
                Assert.Equal(Drawn(test.VisibleRemCurves).Last(), Drawn(print.VisibleRemCurves).Last());
                test.CurveType = RemCurveType.ReUr;
                print.ToggleCurveTypeCommand.Execute(null);
                Assert.Equal(Drawn(test.VisibleRemCurves), Drawn(print.VisibleRemCurves));
            }
            print.TestId = TestId.REIG;
            Assert.Equal(Drawn(Select(rem, TestId.REIG).VisibleRemCurves), Drawn(print.VisibleRemCurves));
            Assert.Equal(new[] { 0.0, 26 }, Drawn(print.VisibleRemCurves).Select(l => Math.Round(l.Average(), 6)));
            // A measured RECD (ear less coupler: 8 and 12 dB), kept in the ear's session as the RECD test keeps it.
            rem.Session[Earside.Right.Index()].Add(new RecdDataSet { new RecdCurveData
            {
                EarPoints = new[] { new ProbePoint(1000, 0, 95), new ProbePoint(2000, 0, 100) },
                CouplerPoints = new[] { new ProbePoint(1000, 0, 87), new ProbePoint(2000, 0, 88) }
            } });
            // The REM table as the editor makes it, given the sessions and loaded in the print's order,
            // lists the REAR's threshold overlay and the RECD.
            var table = new RemTablePrintElementViewModel { Earside = Earside.Right };
            table.Sessions = studio.Main.Sessions;
            table.Load(true);
            var rows = table.RemDataContainers.Single().RemDataTableRows;
            Assert.Contains(rows, r => r.Points.Where(p => p.Level != null).Select(p => p.Level.Value).SequenceEqual(threshold(table.Audiograms)));
            Assert.Contains(rows, r => r.Points.Where(p => p.Frequency == 1000 || p.Frequency == 2000).Select(p => p.Level).SequenceEqual(new double?[] { 8, 12 }));

            // The LSM print element draws the LTAS of the LSM module's test, with its LTAS targets.
            var lsm = (Modules.LsmModule.ViewModels.LsmViewModel)((Module)studio.SelectModule(ModuleId.Lsm)).ViewModel;
            var lsmTest = (BaseRemTargetTestViewModel)lsm.VisibleTests.Single(t => t.TestId == TestId.LiveSpeechMap);
            lsm.SelectedTest = lsmTest;
            lsm.FittingSidePanelViewModel.FittingPrescription = nameof(FittingPrescriptionType.Dsl);
            lsmTest.StartCommand.Execute(null);
            StudioStart.WaitFor(() => !lsmTest.IsRunning && Drawn(lsmTest.VisibleRemCurves).Any());
            var lsmPrint = new LsmPrintElementViewModel { Earside = Earside.Right };
            lsmPrint.Sessions = studio.Main.Sessions;
            lsmPrint.Load(true);
            Assert.Equal(Assert.Single(Drawn(lsmTest.VisibleRemCurves)), Assert.Single(Drawn(lsmPrint.VisibleRemCurves)));
            Assert.Equal(Drawn(lsmTest.Targets.Where(t => !t.IsCurrentLevel)), Drawn(lsmPrint.Targets));
            Assert.NotEmpty(Drawn(lsmPrint.Targets).SelectMany(l => l));

            // Saved as the Save button saves, then found again for the client after a restart.
            studio.Dialogs.Answer = dialog => dialog is Common.Data.Common.SaveSessionDialogViewModel ? ButtonType.Yes : ButtonType.Cancel;
            studio.Main.SaveSessionCommand.Execute(null);
            studio.Restart("Demo");
            studio.FindClient("jane");
            Assert.Equal("Doe", studio.Main.Database.SelectedClient?.LastName);
            rem = (RemViewModel)((Module)studio.SelectModule(ModuleId.Rem)).ViewModel;
            var kept = rem.Session[Earside.Right.Index()].OfType<ReXrDataSet>().ToDictionary(d => d.TestId);
            Assert.All(kept[TestId.REUR].Single().Points, p => Assert.Equal(perBand, p.Output, 2));
            Assert.Equal(new[] { FittingPrescriptionType.HalfGain, FittingPrescriptionType.Dsl }, kept[TestId.REIG].Select(c => c.TargetData.PrescriptionType).ToArray());
            Assert.Equal(halfGain.TargetData.Targets[65].Select(p => p.Gain), kept[TestId.REIG].First().TargetData.Targets[65].Select(p => p.Gain));
            // In HL mode, opened again, the REAR draws the ear's audiogram as it is kept, in HL.
            Select(rem, TestId.REAR).IsHlMode = true;
            Select(rem, TestId.REIG);
            Assert.Equal(new double[] { 30, 40, 50, 60, 70 }, threshold(Select(rem, TestId.REAR).Audiograms));

            // Saved to Noah (installed, and the client picked by the host's user, as in Noah's Noah test),
            // the REUR keeps its speaker output and probe microphone: this module reads both back from
            // its record, another of the vendor's modules the output from the public Noah format.
            studio.Stop();
            Environment.SetEnvironmentVariable("NOAH_HOST", Directory.CreateDirectory(Path.Combine(studio.Root, "noah")).FullName);
            NoahTests.PickPatient("Jane", "Doe");
            Func<short, IDatabase> connect = module =>
            {
                NoahTests.Install(31, module);
                var noah = new global::Noah.NoahHelper { VendorId = 31, ModuleId = module, ModuleName = "Suite" }.CreateDatabase();
                Assert.Equal(ConnectionResult.Ok, noah.Connect());
                return noah;
            };
            var session = connect(3).CreateSession(ModuleId.Rem, Earside.Right);
            session.Add(kept[TestId.REUR]);
            Assert.True(DatabaseManager.SaveSession(session, true));
            DatabaseManager.Close();
            foreach (var module in new short[] { 3, 4 })
            {
                var saved = connect(module).SelectedClient.Sessions.Single(s => s.ModuleId == ModuleId.Rem).OfType<ReXrDataSet>().Single().Single();
                DatabaseManager.Close();
                Assert.Equal(RemOutputType.Speakers, saved.Conditions.OutputType);
                Assert.Equal(module == 3 ? "PM-7" : null, saved.CalConditions?.MicrophoneSerial);
            }
            Environment.SetEnvironmentVariable("NOAH_HOST", null);
        }
    }

    public class SpeakerCalibratorTests
    {
        private static readonly ProbePoint[] s_reference =
        {
            new ProbePoint(125, 60), new ProbePoint(1000, 68), new ProbePoint(4000, 75), new ProbePoint(10000, 50)
        };

        [Fact]
        public void EachBandInRangeIsCorrectedToTheLevelUnlessOnlyMeasuring()
        {
            var calibrator = new SpeakerCalibrator(null, CalibratorMode.Calibrator) { MaxFrequency = 8000 };

            var result = calibrator.Calculate(s_reference, 70);

            Assert.Equal(new[] { 125, 1000, 4000 }, result.ResultPoints.Select(p => p.Frequency));
            Assert.Equal(new double[] { 60, 68, 75 }, result.ResultPoints.Select(p => p.Gain));
            Assert.Equal(new double[] { 10, 2, -5 }, result.CalibrationPoints.Select(p => p.Level));

            calibrator.Mode = CalibratorMode.DoNotCalibrate;
            Assert.Null(calibrator.Calculate(s_reference, 70).CalibrationPoints);
        }
    }

    public class ProbeStateMonitorTests
    {
        [Fact]
        public void EarMonitorsFollowTheStateOfTheirEarOnlyWhileActive()
        {
            var monitor = new FakeProbeStateMonitor();
            var monitors = new ProbeStateMonitorViewModels(monitor);
            var changed = new List<string>();
            monitors.LeftProbeStateMonitor.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            monitors.IsActive = true;
            changed.Clear();
            monitor.Connected[Earside.Left.Index()] = true;
            monitor.Raise(Earside.Right);
            Assert.Empty(changed);
            monitor.Raise(Earside.Left);

            Assert.True(monitor.IsActive);
            Assert.Contains(nameof(ProbeStateMonitorViewModel.IsConnected), changed);
            Assert.True(monitors.LeftProbeStateMonitor.IsConnected);
            Assert.False(monitors.RightProbeStateMonitor.IsConnected);

            monitors.IsActive = false;
            changed.Clear();
            monitor.Raise(Earside.Left);
            Assert.False(monitor.IsActive);
            Assert.Empty(changed);
        }

        private class FakeProbeStateMonitor : IRemProbeStateMonitor
        {
            public readonly bool[] Connected = new bool[2];
            public event Action<IRemProbeStateMonitor.StateChange, Earside, IRemProbeStateMonitor> StateChanged;
            public void Raise(Earside earside) => StateChanged?.Invoke(IRemProbeStateMonitor.StateChange.IsConnected, earside, this);
            public bool IsActive { get; set; }
            public bool IsConnected(Earside earside) => Connected[earside.Index()];
            public bool IsReady(Earside earside) => false;
            public bool? IsCalibrated(Earside earside) => null;
            public string GetSerial(Earside earside) => null;
            public string GetLastConnectedSerial(Earside earside) => null;
            public int? GetBatteryCharge(Earside earside) => null;
            public bool IsPairingSupported => false;
            public void ShowPairing() { }
            public bool EnablePairing(Earside earside, bool enable) => false;
            public void DebugCommand(string command, params object[] atrgs) { }
        }
    }

    public class SamplingTests
    {
        [Fact]
        public void StatisticsAreOfTheChosenMicrophone()
        {
            var curve = new SamplingCurveViewModel
            {
                Points = new[] { new SampleStreamPoint(0, 0.5, 0.6), new SampleStreamPoint(1, -0.5, -0.8) }
            };

            Assert.True(curve.GetMinMaxRms(out var min, out var max, out var rms));
            Assert.Equal(-0.8, min);
            Assert.Equal(0.6, max);
            Assert.Equal(Math.Sqrt(0.5), rms, 9);

            curve.CurveType = SamplingCurveType.Reference;
            curve.GetMinMaxRms(out min, out max, out rms);
            Assert.Equal(-0.5, min);
            Assert.Equal(0.5, rms, 9);

            curve.Clear();
            Assert.False(curve.GetMinMaxRms(out _, out _, out _));
        }

        [Fact]
        public void StatusGivesTheNegativePeakInDecibelsBelowFullScaleLikeThePositiveOne()
        {
            var curve = new SamplingCurveViewModel();
            var graph = new SamplingGraphViewModel(Earside.Right, curve);

            curve.Points = new[] { new SampleStreamPoint(0, 0.5, 0.6), new SampleStreamPoint(1, -0.5, -0.8) };

            // Peaks of -0.8 and 0.6 are 20 log 0.8 and 20 log 0.6 dB: both below full scale.
            Assert.StartsWith($"Min: {-1.9:F1}\u2009dB, Max: {-4.4:F1}\u2009dB", graph.StatusInfoText);
        }
    }
}
