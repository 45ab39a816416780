/*
 * Tests several common-core classes in isolation: a LevelRegulator driven by an RmsMeasurement fed
 * synthetic ProbePoint blocks, the RMS band sum and A-weighting, the calibrator's probe
 * correction, the text round trip of EnvironmentalConditions, Equalization cloning, and
 * HardwarePowerMonitor reporting outputs that lose power. The regulator tests form a closed loop.
 * Each block's reference reading is computed from the signal's current Level, so every adjustment
 * the regulator makes shows up in the next block. FakePower offers one external supply that FF
 * requires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.Core.Common;
using Cores.Core.RemHit;
using Xunit;

namespace Tests.CoresCore
{
    public class CoresCoreTests
    {
        /// <summary>
        /// A room where the reference microphone reads the signal level plus a fixed offset.
        /// </summary>
        private static ProbePoint[] Block(double reference, double gain = 10) => new[] { new ProbePoint(1000, reference, reference + gain) };

        [Fact]
        public void LevelRegulatorBringsTheMeasuredLevelToTheTarget()
        {
            var signal = new TestSignal(null) { Level = 40, IsPlaying = true };
            var rms = new RmsMeasurement();
            var regulator = new LevelRegulator(signal, null, rms) { Mode = LevelRegulatorMode.Regulate, TargetLevel = 70, Tolerance = 1 };

            // The reference reads 5 dB under the signal, so reaching 70 needs the signal near 75.
            // The loop stops once the level is reached, or after 12 blocks.
            for (int i = 0; i < 12 && !regulator.IsLevelReached; i++)
                rms.Process(Earside.Left, Block(signal.Level - 5));

            Assert.Equal(RegulationState.LevelReached, regulator.State);
            Assert.InRange(signal.Level - 5, 69, 71);
        }

        [Fact]
        public void LevelRegulatorReportsASignalThatDoesNotRaiseTheLevel()
        {
            var signal = new TestSignal(null) { Level = 40, IsPlaying = true };
            var rms = new RmsMeasurement();
            var regulator = new LevelRegulator(signal, null, rms) { Mode = LevelRegulatorMode.Regulate, TargetLevel = 70 };

            // The reference stays at 45 whatever the signal does, so the regulator must end in an
            // error. The 20 blocks bound the wait.
            for (int i = 0; i < 20 && regulator.State != RegulationState.Error; i++)
                rms.Process(Earside.Left, Block(45));

            Assert.Equal(RegulationErrorState.NotIncreasing, regulator.ErrorState);
        }

        [Fact]
        public void RmsSumsTheWeightedBandPowersWithinTheRange()
        {
            // The 250 Hz band lies outside 500–4000 Hz and is left out of both sums.
            var rms = new RmsMeasurement { MinFrequency = 500, MaxFrequency = 4000 };
            rms.Process(Earside.Left, new[] { new ProbePoint(250, 80, 80), new ProbePoint(1000, 60, 60), new ProbePoint(2000, 60, 70) });

            // Reference: 60 and 60 dB give 10·log10(10^6 + 10^6) = 63.01. Probe: 60 and 70 dB give
            // 10·log10(10^6 + 10^7) = 70.41. Both match a plain power sum.
            Assert.Equal(63.01, rms.RefRms, 2);
            Assert.Equal(70.41, rms.ProbeRms, 2);
            // A-weighting is 0 dB at 1000 Hz and about -19.1 dB at 100 Hz.
            Assert.Equal(0.0, RmsMeasurement.Weighting(WeightingType.A, 1000), 1);
            Assert.Equal(-19.1, RmsMeasurement.Weighting(WeightingType.A, 100), 1);
        }

        [Fact]
        public void CalibratorTakesTheInterpolatedProbeResponseOffUnlessGenerating()
        {
            // The calibration points are given out of frequency order.
            var calibrator = new CalibratorMeasurement(null) { Calibration = new[] { new GainPoint(4000, 6), new GainPoint(1000, 0) } };
            var points = new[] { new ProbePoint(2000, 50, 60), new ProbePoint(8000, 50, 60) };

            var calibrated = calibrator.Process(points);
            // 2000 Hz sits halfway between 1000 and 4000 Hz on a log scale, so 3 dB comes off 60.
            // At 8000 Hz, past the last point, the full 6 dB comes off.
            Assert.Equal(57.0, calibrated[0].Output, 6);
            Assert.Equal(54.0, calibrated[1].Output, 6);

            // In Generate mode the probe output passes through unchanged.
            calibrator.Mode = CalibratorMeasurement.CalibratorMode.Generate;
            Assert.Equal(60.0, calibrator.Process(points)[0].Output);
        }

        [Fact]
        public void EnvironmentalConditionsReadBackWhatTheyWrite()
        {
            var written = new EnvironmentalConditions { Temperature = 22.5, Pressure = 101.3 };
            var read = new EnvironmentalConditions { Humidity = 0.4 };
            // Parsing the written text resets every field: Humidity is absent from the text, so it
            // goes back to null.
            read.Parse(written.ToString());

            Assert.Equal(22.5, read.Temperature);
            Assert.Equal(101.3, read.Pressure);
            Assert.Null(read.Humidity);
        }

        [Fact]
        public void EqualizationCloneCanBeEditedApart()
        {
            var equalization = new Equalization(new[] { new EqPoint(1000, 3.0) }, 2, -2);
            var copy = (Equalization)equalization.Clone();
            // Editing the copy's point leaves the original at 3.0, so the points are copied, not
            // shared.
            copy.EqualizationPoints[0].Level = 9;

            Assert.Equal(3.0, equalization.EqualizationPoints[0].Level);
            // The constructor's last argument is the output gain, and it carries over into the
            // clone.
            Assert.Equal(-2, copy.OutputGain);
        }

        [Fact]
        public void PowerMonitorReportsTheOutputsOfASupplyThatGoes()
        {
            var power = new FakePower();
            var monitor = new HardwarePowerMonitor(power, 60);
            IList<OutputType> changed = null;
            monitor.PowerChanged += outputs => changed = outputs;

            Assert.True(monitor.IsOutputPowered(OutputType.FF));
            power.Connected = false;
            // The poll sees the external supply gone and reports the outputs that required it.
            monitor.Poll();

            Assert.Equal(new[] { OutputType.FF }, changed);
            Assert.False(monitor.IsOutputPowered(OutputType.FF));
            // AC1 is in no requirement list, so it stays powered.
            Assert.True(monitor.IsOutputPowered(OutputType.AC1));
        }

        /// <summary>
        /// Power source with one external supply that FF requires. Connected answers IsConnected
        /// for every power type, and no voltage is ever reported.
        /// </summary>
        private class FakePower : IHardwarePower
        {
            public bool Connected = true;
            public PowerType[] SupportedPower => new[] { PowerType.External };
            public IDictionary<PowerType, OutputType[]> RequirePower { get; } = new Dictionary<PowerType, OutputType[]> { { PowerType.External, new[] { OutputType.FF } } };
            public IDictionary<PowerType, OutputType[]> UsePower { get; } = new Dictionary<PowerType, OutputType[]>();
            public bool IsConnected(PowerType power) => Connected;
            public double? GetVoltage(PowerType power) => null;
        }
    }
}
