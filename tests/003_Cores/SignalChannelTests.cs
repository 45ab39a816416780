using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.AudCore;
using Xunit;

namespace Tests.AudCore
{
    public class SignalChannelTests
    {
        [Fact]
        public void LevelIsHeldBetweenMinLevelAndMaxLevelWithHeadroom()
        {
            var channel = new BaseSignalChannel(new FakeAudiometer(), 0);
            channel.MaxLevel = 80;
            var changed = new List<string>();
            channel.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            channel.Level = 95;
            Assert.Equal(81.5, channel.Level);
            channel.Level = -40;
            Assert.Equal(-10, channel.Level);
            Assert.Contains("Level", changed);
            Assert.True((channel.UpdateFlags & SignalUpdateFlags.Level) != 0);
        }

        [Fact]
        public void OnlyAnActiveChannelUpdatesTheAudiometer()
        {
            var audiometer = new FakeAudiometer();
            var channel = new BaseSignalChannel(audiometer, 0);

            channel.Frequency = 2000;
            Assert.Equal(0, audiometer.Updates);

            channel.IsActive = true;
            Assert.Equal(SignalUpdateFlags.None, channel.UpdateFlags);
            channel.Frequency = 4000;
            Assert.Equal(1, audiometer.Updates);

            channel.Level = 50;
            channel.IsActive = false;
            Assert.Equal(0, channel.Level);
        }

        [Fact]
        public void SuspendedChangesApplyOnceAtTheOutermostResume()
        {
            var audiometer = new FakeAudiometer();
            var channel = new BaseSignalChannel(audiometer, 0) { IsActive = true };

            channel.SuspendUpdate();
            channel.SuspendUpdate();
            channel.Level = 30;
            channel.PulseType = PulseType.Continuous;
            channel.ResumeUpdate(true);
            Assert.Equal(0, audiometer.Updates);
            channel.ResumeUpdate(true);
            Assert.Equal(1, audiometer.Updates);

            channel.SuspendUpdate();
            channel.Level = 40;
            channel.ResumeUpdate(false);
            Assert.Equal(1, audiometer.Updates);
            Assert.True((channel.UpdateFlags & SignalUpdateFlags.Level) != 0);
        }

        [Fact]
        public void BothInputsShareOneGainAndANewInputDropsTheSwap()
        {
            var channel = new BaseSignalChannel(new FakeAudiometer(), 0);
            channel.InputChannel = 1;
            channel.InputGain = 6;
            Assert.Equal(new double[] { 0, 6 }, channel.InputGains);

            channel.SwapInputChannels = true;
            channel.InputChannel = 2;
            Assert.False(channel.SwapInputChannels);
            channel.InputGain = -3;
            Assert.Equal(new double[] { -3, -3 }, channel.InputGains);
            Assert.Equal(-3, channel.InputGain);
        }

        [Fact]
        public void MaxLevelIsTheLowestOverTheOutputsUnderTheSplLimit()
        {
            var audiometer = new FakeAudiometer { TargetOffset = 10 };
            audiometer.AbsMaxLevels[OutputType.AC1Left] = 100;
            audiometer.AbsMaxLevels[OutputType.BCLeft] = 90;
            var channel = new BaseSignalChannel(audiometer, 0);
            Assert.Equal(double.MaxValue, channel.GetMaxLevel(1000, SignalType.Tone, null));

            channel.OutputChannels.Add(new FakeOutputChannel(OutputType.AC1, Earside.Left));
            channel.OutputChannels.Add(new FakeOutputChannel(OutputType.BC, Earside.Left));
            Assert.Equal(80, channel.GetMaxLevel(1000, SignalType.Tone, null));

            channel.MaxSplLimit = 85;
            Assert.Equal(75, channel.GetMaxLevel(1000, SignalType.Tone, null));
        }

        [Fact]
        public void TheSameOutputAgainChangesNothing()
        {
            var channel = new BaseSignalChannel(new FakeAudiometer(), 0);
            var output = new FakeOutputChannel(OutputType.AC1, Earside.Right);
            channel.OutputChannel = output;
            Assert.True((channel.UpdateFlags & (SignalUpdateFlags.OutputChannel | SignalUpdateFlags.MinMaxLevels)) != 0);

            channel.UpdateFlags = SignalUpdateFlags.None;
            channel.OutputChannel = new FakeOutputChannel(OutputType.AC1, Earside.Right);
            Assert.Equal(SignalUpdateFlags.None, channel.UpdateFlags);

            channel.OutputChannel = null;
            Assert.Empty(channel.OutputChannels);
        }

        private class FakeOutputChannel : IOutputChannel
        {
            public FakeOutputChannel(OutputType outputType, Earside earside)
            {
                OutputType = outputType;
                Earside = earside;
            }

            public Earside Earside { get; }
            public OutputType OutputType { get; }
            public ITransducer Transducer => null;
            public object Clone() => new FakeOutputChannel(OutputType, Earside);
            public bool Equals(IOutputChannel other) => other != null && other.OutputType == OutputType && other.Earside == Earside;
            public override bool Equals(object obj) => Equals(obj as IOutputChannel);
            public override int GetHashCode() => (int)OutputType ^ (int)Earside;
        }

        // The audiometer a channel belongs to: counts updates and answers the limits it is given.
        private class FakeAudiometer : IAudiometer
        {
            public int Updates;
            public double TargetOffset;
            public readonly Dictionary<OutputType, double> AbsMaxLevels = new Dictionary<OutputType, double>();

            public void Update() => Updates++;
            public double GetAbsMaxLevel(OutputType outputType, SignalType signalType, int frequency) => AbsMaxLevels[outputType];
            public double CalculateTargetOffset(ISignalChannel signalChannel, Earside earsdie, ITransducer transducer, int? frequency = null, SignalType? signalType = null, AudioMode? audioMode = null) => TargetOffset;
            public AudioMode AudioMode { get; set; } = AudioMode.HL;

            public AudiometerMode Mode { get; set; }
            public IHardware Hardware => null;
            public IList<OutputType> Outputs => null;
            public bool NegotiateTransducers(IList<ITransducer> transducers) => false;
            public bool NegotiateFrequencies(IList<int> frequencies) => false;
            public bool NegotiateSignals(IList<SignalType> signalTypes) => false;
            public IList<ISignalChannel> Channels => null;
            public AudStandard Standard { get; set; }
            public SpeechEqType SpeechEqType { get; set; }
            public IHardwareMonitor Monitor => null;
            public IHardwareTalkForward TalkForward => null;
            public IVuMeter VuMeter => null;
            public int MicrophoneNumber => 0;
            public int MicrophoneIndex { get; set; }
            public IMediaPlayer WavePlayer => null;
            public IMediaPlayer CdPlayer => null;
            public IPatientResponse PatientResponse => null;
            public ICustomSignalManager CustomSignalManager { get; set; }
            public bool IsSimulated => true;
            public void Activate() { }
            public void Deactivate() { }
            public bool IsActive => true;
            public void MuteOutputs(bool mute) { }
            public bool IsSignalSuspended { get; set; }
            public int PulseOnTime { get; set; }
            public int PulseOffTime { get; set; }
            public int WarbleModulationFrequency { get; set; }
            public int WarbleDeviationPercent { get; set; }
            public double PlaybackLatency => 0;
            public IStreamingDeviceInfo StreamingDeviceInfo => null;
            public bool GetEqualizerResponse(Earside earside, ref IList<Point> response) => false;
            public ILoopbackControl LoopbackControl => null;
            public ITinnitusControl ActivateTinnitusControl(bool activate, bool softReset = false) => null;
            public void SuspendUpdate() { }
            public void ResumeUpdate(bool doUpdate = true) { }
            public bool IsUpdateSuspended => false;
            public void Dispose() { }
        }
    }
}
