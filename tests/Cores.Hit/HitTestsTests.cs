/*
 * Tests HitControl's tests against FakeBox, a simulated test box whose speaker, reference
 * microphone, aid and level stream are computed from what the core sets on FakeOutput. Each test
 * starts one test and calls Feed in a bounded loop until IsRunning turns false. Every block the
 * core sees therefore reflects its own last level and gain settings. The tests cover frequency
 * response with range and HFA, a level that cannot be reached, input-output curves with latency,
 * attack and release times from the level stream, and a hardware change between activations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common.Config.TestSettings.Hit;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.Hit;
using Hardware.SimulatedHardware;
using Tests.Shims;
using Xunit;

namespace Tests.CoresHit
{
    public class HitTestsTests
    {
        [Fact]
        public void FrequencyResponseRegulatesMeasuresAndFindsTheRangeAndHfa()
        {
            // The aid adds 30 dB from 400 to 5000 Hz and nothing outside.
            var box = new FakeBox { AidGain = (f, input) => f >= 400 && f <= 5000 ? 30 : 0 };
            var control = box.CreateControl();
            var test = control.GetTest<IFrequencyResponseTest>();
            var states = new List<HitTestState>();
            // Records each TestState change in order.
            control.TestPropertyChanged += (s, e) => { if (e.PropertyName == nameof(IHitTest.TestState)) states.Add(test.TestState); };

            test.SignalType = HitSignalType.BbnPink;
            test.Level = 60;
            test.Start();
            // At most 300 blocks, so a test that never finishes ends the loop and does not hang.
            for (int i = 0; i < 300 && test.IsRunning; i++)
                box.Feed();

            Assert.False(test.IsRunning);
            Assert.False(control.HitCore.IsRunning);
            // The run goes from regulation to measurement, then Finished and Complete, with no
            // other state in between.
            Assert.Equal(new[] { HitTestState.CalibratingLevel, HitTestState.Measuring, HitTestState.Finished, HitTestState.Complete }, states.ToArray());
            var points = test.GetResult(out var minFrequency, out var maxFrequency);
            Assert.Equal(FakeBox.Bands.Length, points.Length);
            // The range is the span of bands where the aid adds gain, 400 to 5000 Hz.
            Assert.Equal(400, minFrequency);
            Assert.Equal(5000, maxFrequency);
            // The expected HFA of 90 is the 60 dB level plus the 30 dB gain.
            Assert.Equal(90, test.ResultHfa.Value, 1);
        }

        [Fact]
        public void LevelThatIsNotReachedEndsTheTestWithoutResult()
        {
            // The reference microphone hears nothing of the signal.
            var box = new FakeBox { ReferenceFollowsSignal = false };
            var control = box.CreateControl();
            var test = control.GetTest<IFullOnGainTest>();
            var completed = false;
            // Using |= keeps the flag true once Complete has been seen.
            control.TestPropertyChanged += (s, e) => completed |= e.PropertyName == nameof(IHitTest.TestState) && test.TestState == HitTestState.Complete;

            test.SignalType = HitSignalType.BbnPink;
            test.Start();
            for (int i = 0; i < 300 && test.IsRunning; i++)
                box.Feed();

            Assert.False(test.IsRunning);
            Assert.False(control.HitCore.IsRunning);
            // The regulator cannot move the fixed 40 dB reference, so the test stops in
            // CannotReachLevel with the core stopped and Complete never reached.
            Assert.Equal(HitTestState.CannotReachLevel, test.TestState);
            Assert.False(completed);
        }

        [Fact]
        public void InputOutputStepsTheInputFrom50To90AtEachFrequencyAfterTheLevelIsFound()
        {
            // 1 ms of latency: each level step waits for it on the clock.
            var box = new FakeBox { AidGain = (f, input) => input <= 70 ? 20 : 20 - (input - 70) / 2, Latency = 1 };
            var control = box.CreateControl();
            var test = control.GetTest<IInputOutputTest>();
            test.Frequencies = new[] { 1000, 2000 };

            test.Start();
            for (int i = 0; i < 1000 && test.IsRunning; i++)
            {
                box.Feed();
                // Sleeping 2 ms per block lets the 1 ms latency pass on the clock between feeds.
                Thread.Sleep(2);
            }

            Assert.False(test.IsRunning);
            Assert.Equal(HitTestState.Complete, test.TestState);
            // There is one curve per frequency, in the order given.
            Assert.Equal(new[] { 1000, 2000 }, test.ResultData.Select(c => c[0].Frequency));
            // The output keeps the gain measured at the regulated input (within its 0.75 dB tolerance).
            var output = new[] { 70, 75, 80, 85, 90, 92.5, 95, 97.5, 100 };
            foreach (var curve in test.ResultData)
            {
                Assert.Equal(new double[] { 50, 55, 60, 65, 70, 75, 80, 85, 90 }, curve.Select(p => p.Input));
                // Example: input 75 is 5 dB above 70, so the gain is 20 - 2.5 = 17.5 and the
                // output is 92.5.
                Assert.All(curve.Select((p, i) => p.Output - output[i]), d => Assert.InRange(d, -0.5, 0.5));
            }
        }

        [Fact]
        public void AttackAndReleaseTimesAreTakenFromTheLevelStream()
        {
            // Above 55 dB the aid compresses 2:1; its gain follows with 20 ms (attack) and 100 ms
            // (release) time constants.
            var box = new FakeBox { AidGain = (f, input) => input <= 55 ? 30 : 30 - (input - 55) / 2, AttackTau = 20, ReleaseTau = 100 };
            var control = box.CreateControl();
            var test = control.GetTest<IAttackReleaseTest>();
            test.Frequencies = new[] { 2000 };

            test.Start();
            for (int i = 0; i < 300 && test.IsRunning; i++)
                box.Feed();

            Assert.False(test.IsRunning);
            Assert.Equal(HitTestState.Complete, test.TestState);
            var result = test.ResultAttackRelease.Single();
            Assert.Equal(2000, result.Frequency);
            // 17.5 dB of gain change settles within 3 dB after 20 ms * ln(17.5 / 3) = 35 ms, within
            // 4 dB after 100 ms * ln(17.5 / 4) = 148 ms (5 ms stream steps).
            Assert.InRange(result.Attack.Time.Value, 35, 45);
            Assert.InRange(result.Release.Time.Value, 140, 155);
            Assert.Equal(200, result.Attack.StartTime);
        }

        [Fact]
        public void ADeviceChangedBetweenActivationsBringsItsOwnToneSweepCalibration()
        {
            // As the module does on each activation, the core is handed the device now selected,
            // here one whose speaker needs 3 dB more at 1000 Hz.
            var box = new FakeBox();
            // First activation, with the default calibrations.
            var control = box.CreateControl(new SimulatedHitCalibrations());
            control.Deactivate();
            var calibration = new SimulatedHitCalibrations { ToneSweepCalibration = new[] { new GainPoint(1000, 3) } };
            // The new hardware, with its own calibrations, is set while the control is
            // deactivated.
            control.Hardware = new FakeHardware(box.Fft, box.Output, calibration);
            control.Activate();

            // The sweep calibration comes from the hardware present at Activate.
            Assert.Equal(3, control.HitCore.SweepCalibration.Single().Gain);
        }

        /// <summary>
        /// The test box as the core sees it: the speaker plays the signal level plus the output gain
        /// into the reference microphone (a tone in its third-octave band, a noise spread over all),
        /// and the aid in the coupler adds its gain, which follows a new input with the attack or
        /// release time constant. Each Feed gives one FFT block and 100 ms of the level stream.
        /// </summary>
        internal class FakeBox
        {
            /// <summary>
            /// Third-octave band centres from 125 to 8000 Hz, 19 in all. Each FFT block has one
            /// point per band.
            /// </summary>
            public static readonly int[] Bands = { 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000 };
            /// <summary>
            /// The lowest level any band reports, so silent bands read 10 dB and not minus
            /// infinity.
            /// </summary>
            private const double c_Floor = 10;

            public readonly FakeOutput Output = new FakeOutput();
            public readonly FakeFft Fft = new FakeFft { CoreNumber = 1, MicrophoneSystem = MicrophoneSystem.SlmInput1 };
            public readonly FakeStream Stream = new FakeStream();
            /// <summary>
            /// Aid gain in dB from band frequency and overall played level. It is a flat 20 dB
            /// unless a test replaces it.
            /// </summary>
            public Func<int, double, double> AidGain = (f, input) => 20;
            /// <summary>
            /// When false, the reference reads a fixed 40 dB whatever is played.
            /// </summary>
            public bool ReferenceFollowsSignal = true;
            /// <summary>
            /// Copied to the FFT in CreateControl, so it must be set before that call.
            /// </summary>
            public double Latency;
            /// <summary>
            /// Time constants in ms for the stream gain. A value of 1 leaves e^-5 ≈ 0.007 of the
            /// gap after each 5 ms step, so the gain follows almost at once.
            /// </summary>
            public double AttackTau = 1;
            public double ReleaseTau = 1;
            /// <summary>
            /// Stream timestamp in ms, advanced 5 ms per point.
            /// </summary>
            private int m_time;
            /// <summary>
            /// Null until the first stream point, which takes the target gain directly.
            /// </summary>
            private double? m_gain;

            /// <summary>
            /// Extra interfaces are added next to the FFT and output, for example calibrations. The
            /// control is returned already active.
            /// </summary>
            public HitControl CreateControl(params object[] interfaces)
            {
                Fft.Latency = Latency;
                Fft.Measurement = new IMeasurement[] { Fft.Left };
                Fft.RmsStreamMeasurement = new IRmsStreamMeasurement[] { Stream };
                var control = new HitControl(new HitSettings()) { Hardware = new FakeHardware(new object[] { Fft, Output }.Concat(interfaces).ToArray()) };
                control.Activate();
                return control;
            }

            /// <summary>
            /// The speaker level is the signal level plus the core's output gain. It is minus
            /// infinity when nothing plays, and the floor then lifts it to 10 in the FFT block.
            /// </summary>
            private double Played => Output.IsPlaying ? Output.Level + Output.OutputGain : double.NegativeInfinity;

            public void Feed()
            {
                var played = ReferenceFollowsSignal ? Played : 40;
                var tone = Output.SignalType == SignalType.Tone;
                // Picks the band nearest the tone on a log scale: for 1100 Hz, |ln 1.1| = 0.095 is
                // less than |ln(1250/1100)| = 0.128, so 1000 Hz is chosen.
                var toneBand = Bands.OrderBy(b => Math.Abs(Math.Log(b / (double)Output.Frequency))).First();
                var points = Bands.Select(f =>
                {
                    // Noise is split evenly: each of the 19 bands gets played - 10·log10(19) ≈
                    // played - 12.8 dB, so the band powers sum back to the played level.
                    var input = tone ? (f == toneBand ? played : c_Floor) : played - 10 * Math.Log10(Bands.Length);
                    input = Math.Max(input, c_Floor);
                    // The aid gain is taken at the overall played level, not the band level.
                    return new ProbePoint(f, input, input + AidGain(f, played));
                }).ToArray();
                Fft.Left.Raise(Earside.Left, points);

                // 20 steps of 5 ms give 100 ms of stream per Feed.
                for (int i = 0; i < 20; i++)
                {
                    var input = Played;
                    var target = AidGain(Output.Frequency, input);
                    // A gain above target must fall, so attack applies, and otherwise release
                    // does. With m_gain null the comparison is false, but the null branch below
                    // does not use tau.
                    var tau = m_gain > target ? AttackTau : ReleaseTau;
                    // Each step moves part of the way toward the target: with tau 20, each 5 ms
                    // keeps e^-0.25 ≈ 78% of the gap.
                    m_gain = m_gain == null ? target : target + (m_gain.Value - target) * Math.Exp(-5 / tau);
                    m_time += 5;
                    Stream.Raise(new[] { new StreamRmsPoint(m_time, input, input + m_gain.Value) });
                }
            }
        }

        /// <summary>
        /// Level-stream stub; Raise reports its points on the left ear only.
        /// </summary>
        internal class FakeStream : IRmsStreamMeasurement
        {
            public event RmsStreamDataDelegate NewRmsDataAvailable;
            public void Raise(StreamRmsPoint[] points) => NewRmsDataAvailable?.Invoke(Earside.Left, points);
        }

        /// <summary>
        /// Output stub that stores what the core sets. OutputGain from SetOutputGain feeds Played,
        /// and the remaining calls do nothing.
        /// </summary>
        internal class FakeOutput : IOutputControl
        {
            public double OutputGain;
            /// <summary>
            /// Returns a new empty list on each read.
            /// </summary>
            public IList<OutputType> Outputs => new List<OutputType>();
            public OutputType OutputType { get; set; }
            public SignalType SignalType { get; set; }
            public Earside EnableOutput { get; set; }
            public int Frequency { get; set; }
            public double Level { get; set; }
            public double MaxLevel => 130;
            public bool IsPlaying { get; set; }
            public IMediaPlayer WavePlayer => null;
            public IMediaPlayer CdPlayer => null;
            public void Activate() => IsActive = true;
            public void Deactivate() => IsActive = false;
            public bool IsActive { get; private set; }
            public void SetInputGain(double gain, int channel = 2) { }
            public double GetInputGain(int channel = 2) => 0;
            /// <summary>
            /// The ear side is ignored, so one gain serves both ears.
            /// </summary>
            public void SetOutputGain(Earside earside, double gain) => OutputGain = gain;
            public void SetSignalEqualization(IEqualization equalization, Earside esrside = Earside.Both) { }
            public void SetOutputEqualization(int index, IEqualization equalization, Earside esrside = Earside.Both) { }
            public void SetCompressor(double? threshold, double? ratio = null, double? gain = null, double? attackTime = null, double? releaseTime = null) { }
            public void Beep(int frequency, int number = 2, int period = 125, double gain = -12.0) { }
            public double PlaybackLatency => 0;
            public double LevelLatency => 0;
            public IFftMeasurement SignalFftMeasurement => null;
            public void SuspendUpdate() { }
            public void ResumeUpdate(bool doUpdate = true) { }
            public bool IsUpdateSuspended => false;
            public void Dispose() { }
        }
    }
}
