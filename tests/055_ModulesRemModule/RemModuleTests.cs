using System;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Rem.Common;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Targets;
using Common.TargetCalculator;
using Cores.Core.RemHit.SpeakerCalibrator;
using Modules.RemModule.ViewModels.ReXr;
using Modules.RemModule.ViewModels.RemCommon;
using Modules.RemModule.ViewModels.Sampling;
using Xunit;

namespace Tests.RemModule
{
    /// <summary>
    /// The simulated device has no FFT control, so the REM core does not run on it, and the REM test
    /// view model needs the module view model, which builds WPF icons. These tests feed measured
    /// points to the REM test view model's own curve and target computation instead.
    /// </summary>
    public class ReXrTestTests
    {
        private static ProbePoint[] Points(double input, params (int f, double output)[] points) =>
            points.Select(p => new ProbePoint(p.f, input, p.output)).ToArray();

        private static ITargetCalculator HalfGain()
        {
            var curve = new AudiometryDataSet().CreateCurve();
            curve.Earside = Earside.Right;
            curve.ThresholdType = ThresholdType.Threshold;
            curve.AudioMode = AudioMode.HL;
            curve.TransducerData = new TransducerData { Type = TransducerType.AC };
            curve.Add(new AudiometryDataPoint(500, 40));
            curve.Add(new AudiometryDataPoint(1000, 50));
            curve.Add(new AudiometryDataPoint(2000, 60));
            var dataSet = new AudiometryDataSet();
            dataSet.Add(curve);

            var calculator = TargetCalculatorManager.CreateTargetCalculator(FittingPrescriptionType.HalfGain);
            calculator.DataSet = dataSet;
            calculator.Earside = Earside.Right;
            return calculator;
        }

        [Fact]
        public void InsertionGainIsTheAidedLessTheUnaidedGainAndIsMeasuredAgainstTheReigTarget()
        {
            var reur = new RemCurveData { Points = Points(65, (500, 67), (1000, 68), (2000, 77)) };
            var rear = new RemCurveData { Points = Points(65, (500, 87), (1000, 91), (2000, 110)) };

            var curve = new ReXrCurveViewModel(rear, ReXrTestViewModel.ToDrawnCurveType(RemCurveType.ReIg), Earside.Right, TestId.REIG,
                InterpolationMethod.Linear, 0, reur);
            var fittingCurveType = ReXrTestViewModel.ToFittingCurveType(RemCurveType.ReIg, TestId.REIG);
            var targetData = ReXrTestViewModel.CreateTargetData(HalfGain(), fittingCurveType, new[] { 65 });

            Assert.Equal(new double[] { 500, 1000, 2000 }, curve.Frequencies);
            Assert.Equal(new double[] { 20, 23, 33 }, curve.Levels);
            Assert.Equal(FittingCurveType.REIG, targetData.FittingType);
            Assert.Equal(FittingPrescriptionType.HalfGain, targetData.PrescriptionType);
            var target = targetData.Targets[65];
            Assert.Equal(new[] { 500, 1000, 2000 }, target.Select(p => p.Frequency));
            // Half the loss: 20, 25, 30; the fitting is on target at 500 Hz, 2 dB under at 1 kHz and
            // 3 dB over at 2 kHz.
            Assert.Equal(new double[] { 0, -2, 3 }, curve.Levels.Select((l, i) => l - target[i].Gain));
        }

        [Fact]
        public void AidedResponseIsDrawnAndTargetedAsSplOrAsGainAndUnaidedResponseHasNoTarget()
        {
            var rear = new RemCurveData { Points = Points(65, (1000, 90), (2000, 95)) };

            var spl = new ReXrCurveViewModel(rear, ReXrTestViewModel.ToDrawnCurveType(RemCurveType.SplFittingTarget), Earside.Left, TestId.REAR, InterpolationMethod.Linear);
            var gain = new ReXrCurveViewModel(rear, ReXrTestViewModel.ToDrawnCurveType(RemCurveType.GainFittingTarget), Earside.Left, TestId.REAR, InterpolationMethod.Linear);

            Assert.Equal(new double[] { 90, 95 }, spl.Levels);
            Assert.Equal(new double[] { 25, 30 }, gain.Levels);
            Assert.Equal(FittingCurveType.REARSpl, ReXrTestViewModel.ToFittingCurveType(RemCurveType.SplFittingTarget, TestId.REAR));
            Assert.Equal(FittingCurveType.REAG, ReXrTestViewModel.ToFittingCurveType(RemCurveType.GainFittingTarget, TestId.REAR));
            var unaided = ReXrTestViewModel.ToFittingCurveType(RemCurveType.ReUr, TestId.REUR);
            Assert.Equal(FittingCurveType.None, unaided);
            Assert.Null(ReXrTestViewModel.CreateTargetData(HalfGain(), unaided, new[] { 65 }));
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
    }
}
