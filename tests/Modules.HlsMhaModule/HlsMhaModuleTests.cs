/*
 * Tests the HLS and MHA equalization calculators and the MHA prescription rules without hardware.
 * RecordingPlayback stands in for the device's playback control and keeps every equalization the
 * calculators send, so each test reads the newest one. The HLS test follows a two-point audiogram
 * through an edit, a mode change and the end of simulation. The MHA test feeds an
 * Audiogram-prescription target through the compressor. The last test checks how each prescription
 * takes one ear or combines both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Simulators.Hls;
using Common.Config.TestSettings.Simulators.Mha;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Common.TargetCalculator;
using Modules.HlsMhaModule.ViewModels.Hls;
using Modules.HlsMhaModule.ViewModels.Mha;
using Tests.CommonTargetCalculator;
using Xunit;

namespace Tests.HlsMhaModule
{
    /// <summary>
    /// Records each equalization the simulators hand to the device, by ear.
    /// </summary>
    internal class RecordingPlayback : IPlaybackControl
    {
        /// <summary>
        /// Calls are kept in order. Last reads the newest equalization and throws if none has been
        /// sent yet.
        /// </summary>
        public readonly List<(IEqualization eq, Earside ear)> Sent = new List<(IEqualization, Earside)>();
        public IEqualization Last => Sent.Last().eq;

        /// <summary>
        /// When the caller gives no ear, the recorded ear is Both.
        /// </summary>
        public void SetOutputEqualization(IEqualization equalization, Earside esrside = Earside.Both) => Sent.Add((equalization, esrside));

        /// <summary>
        /// The remaining members do nothing beyond storing their properties and return null, zero
        /// or false; the tests read only what goes through SetOutputEqualization.
        /// </summary>
        public IList<OutputType> Outputs => null;
        public Earside EnableOutput { get; set; }
        public OutputType OutputType { get; set; }
        public SignalType SignalType { get; set; }
        public int Frequency { get; set; }
        public double Level { get; set; }
        public double MaxLevel => 0;
        public bool IsPlaying { get; set; }
        public IMediaPlayer WavePlayer => null;
        public IMediaPlayer CdPlayer => null;
        public void Activate() { }
        public void Deactivate() { }
        public bool IsActive => false;
        public void SetInputGain(double gain, int channel = 2) { }
        public double PlaybackLatency => 0;
        public void SuspendUpdate() { }
        public void ResumeUpdate(bool doUpdate = true) { }
        public bool IsUpdateSuspended => false;
        public void Dispose() { }
    }

    public class HlsMhaModuleTests
    {
        /// <summary>
        /// The 13 frequencies that every equalization in these tests must carry, in this order.
        /// </summary>
        private static readonly int[] Ladder = { 125, 187, 250, 375, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };

        /// <summary>
        /// Single fails if the frequency is missing or appears twice. Levels are compared to 6
        /// decimal places.
        /// </summary>
        private static void AssertBand(IEqualization eq, int frequency, double level) =>
            Assert.Equal(level, eq.EqualizationPoints.Single(p => p.Frequency == frequency).Level, 6);

        [Fact]
        public void HlsTurnsTheAudiogramIntoCutsOnTheHalfOctaveLadderAndFollowsEditsAndTheMode()
        {
            var playback = new RecordingPlayback();
            var settings = new HlsSettings(); // Normal: the levels are divided by 1.55
            var hls = new HlsEqualizationCalculator(playback, Earside.Left, settings);
            var audiogram = new AudiometryCurveData { Earside = Earside.Left };
            audiogram.Add(new AudiometryDataPoint(1000, 31));
            audiogram.Add(new AudiometryDataPoint(2000, 62));

            hls.AudiometryCurveData = audiogram;
            Assert.Null(playback.Last.EqualizationPoints); // flat until simulating
            hls.IsSimulating = true;

            // Gains -20 up to 1000 Hz, -30 at 1500, -40 from 2000; each band less 2/7 of its neighbours.
            var eq = playback.Last;
            Assert.Equal(Earside.Left, playback.Sent.Last().ear);
            Assert.Equal(Ladder, eq.EqualizationPoints.Select(p => p.Frequency));
            Assert.Equal((-0.1, 12.0), (eq.InputGain, eq.OutputGain));
            Assert.Null(eq.CompressorData);
            // 31 / 1.55 = 20 and 62 / 1.55 = 40. At 125 Hz there is no lower neighbour, and the
            // expected value counts the band's own -20 twice: -20 - 2/7 × (-40).
            AssertBand(eq, 125, -20 + 80 / 7.0);
            AssertBand(eq, 1000, -20 + 100 / 7.0);
            // At 1500 Hz the neighbours are 1000 (-20) and 2000 (-40): -30 - 2/7 × (-60) = -30 +
            // 120/7.
            AssertBand(eq, 1500, -30 + 120 / 7.0);
            AssertBand(eq, 8000, -40 + 160 / 7.0);

            // Editing the point's level changes the playback without reassigning
            // AudiometryCurveData: 93 / 1.55 = 60.
            audiogram[1].Level = 93; // -60 from 2000 Hz
            AssertBand(playback.Last, 8000, -60 + 240 / 7.0);

            settings.SimulationMode = SimulationMode.Aggressive; // divided by 1.1
            // Every gain is proportional to level over divisor, so changing the divisor from 1.55
            // to 1.1 scales the whole band by 1.55 / 1.1.
            AssertBand(playback.Last, 8000, (-60 + 240 / 7.0) * 1.55 / 1.1);

            // Leaving simulation sends a flat equalization again.
            hls.IsSimulating = false;
            Assert.Null(playback.Last.EqualizationPoints);
        }

        [Fact]
        public void MhaAmplifiesTheAudiogramTargetWithTheCompressor()
        {
            // Left-ear thresholds of 26 and 52 dB HL. The Audiogram prescription outputs them as
            // they are, and 26 / 1.3 = 20 and 52 / 1.3 = 40.
            var dataSet = TargetCalculatorTests.DataSet(
                TargetCalculatorTests.Curve(Earside.Left, TransducerType.AC, ThresholdType.Threshold, AudioMode.HL, (1000, 26), (2000, 52)));
            var target = TargetCalculatorManager.CreateTargetCalculator(FittingPrescriptionType.Audiogram);
            target.DataSet = dataSet;
            target.Earside = Earside.Left;
            var playback = new RecordingPlayback();
            var mha = new MhaEqualizationCalculator(playback, Earside.Left, new MhaSettings()) // Normal: divided by 1.3
            {
                GainCurveViewModel = new MhaGainCurveViewModel(Earside.Left, target.CalculateTarget(FittingCurveType.Output)),
                IsSimulating = true
            };

            var eq = playback.Last;
            Assert.Equal(Ladder, eq.EqualizationPoints.Select(p => p.Frequency));
            Assert.Equal((-18.0, 18.0), (eq.InputGain, eq.OutputGain));
            Assert.Equal((18.0, 0.25, 6.0), (eq.CompressorData.Threshold, eq.CompressorData.Ratio, eq.CompressorData.Gain));
            // Here the gains are positive and the neighbour share is subtracted. At 1000 Hz the
            // neighbours are 20 and 30, so the value is 20 - 2/7 × 50.
            AssertBand(eq, 1000, 20 - 100 / 7.0);
            AssertBand(eq, 8000, 40 - 160 / 7.0);
        }

        [Fact]
        public void TheMhaPrescriptionsTakeOneEarOrJoinBothAtTheirSharedFrequencies()
        {
            var dataSet = TargetCalculatorTests.DataSet(
                TargetCalculatorTests.Curve(Earside.Left, TransducerType.AC, ThresholdType.Threshold, AudioMode.HL, (1000, 20), (2000, 40)),
                TargetCalculatorTests.Curve(Earside.Right, TransducerType.AC, ThresholdType.Threshold, AudioMode.HL, (1000, 30), (2000, 10), (4000, 50)));

            // Builds a new calculator for each prescription and ear and returns the frequency and
            // gain pairs of its Output curve.
            IEnumerable<(int, double)> Target(FittingPrescriptionType type, Earside ear)
            {
                var calculator = TargetCalculatorManager.CreateTargetCalculator(type);
                calculator.DataSet = dataSet;
                calculator.Earside = ear;
                return calculator.CalculateTarget(FittingCurveType.Output).Select(p => (p.Frequency, p.Gain));
            }

            Assert.Equal(new[] { (1000, 30.0), (2000, 10.0), (4000, 50.0) }, Target(FittingPrescriptionType.Audiogram, Earside.Right));
            // Asked for the right ear, LeftRight gives the left ear's curve; RightLeft does the
            // reverse.
            Assert.Equal(new[] { (1000, 20.0), (2000, 40.0) }, Target(FittingPrescriptionType.LeftRight, Earside.Right));
            Assert.Equal(new[] { (1000, 30.0), (2000, 10.0), (4000, 50.0) }, Target(FittingPrescriptionType.RightLeft, Earside.Left));
            // The binaural rules keep only the frequencies both ears share, dropping 4000 Hz.
            // Mean: (20+30)/2 and (40+10)/2 give 25 and 25. Worst takes the higher value (30, 40);
            // Better takes the lower (20, 10).
            Assert.Equal(new[] { (1000, 25.0), (2000, 25.0) }, Target(FittingPrescriptionType.BinauralMean, Earside.Left));
            Assert.Equal(new[] { (1000, 30.0), (2000, 40.0) }, Target(FittingPrescriptionType.BinauralWorst, Earside.Left));
            Assert.Equal(new[] { (1000, 20.0), (2000, 10.0) }, Target(FittingPrescriptionType.BinauralBetter, Earside.Right));
        }
    }
}
