/*
 * Runs BaseSignalChannel against a FakeAudiometer to check level clamping, updates that depend on
 * IsActive, nested SuspendUpdate/ResumeUpdate, the shared input gain, the max level taken over the
 * output list, and change detection on outputs. Each test builds its own channel. It then reads
 * back UpdateFlags, the PropertyChanged names or the audiometer's Updates counter to see what a
 * setter did. FakeOutputChannel compares by output type and ear side, so a new instance with the
 * same pair counts as the same output.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.AudCore;
using Tests.Shims;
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

            // With MaxLevel 80 the upper bound is 81.5, which is 1.5 dB of headroom, so 95 comes
            // back as 81.5. The lower bound of -10 does not depend on MaxLevel.
            channel.Level = 95;
            Assert.Equal(81.5, channel.Level);
            channel.Level = -40;
            Assert.Equal(-10, channel.Level);
            Assert.Contains("Level", changed);
            // A clamped write still raises PropertyChanged for Level and marks the Level flag.
            Assert.True((channel.UpdateFlags & SignalUpdateFlags.Level) != 0);
        }

        [Fact]
        public void OnlyAnActiveChannelUpdatesTheAudiometer()
        {
            var audiometer = new FakeAudiometer();
            var channel = new BaseSignalChannel(audiometer, 0);

            // While the channel is inactive, the change is not sent to the audiometer.
            channel.Frequency = 2000;
            Assert.Equal(0, audiometer.Updates);

            channel.IsActive = true;
            // Turning the channel on leaves no flags from changes made while it was off.
            Assert.Equal(SignalUpdateFlags.None, channel.UpdateFlags);
            // Once the channel is active, this single Frequency change sends exactly one update.
            channel.Frequency = 4000;
            Assert.Equal(1, audiometer.Updates);

            channel.Level = 50;
            // Deactivating the channel drops Level back to 0.
            channel.IsActive = false;
            Assert.Equal(0, channel.Level);
        }

        [Fact]
        public void SuspendedChangesApplyOnceAtTheOutermostResume()
        {
            var audiometer = new FakeAudiometer();
            var channel = new BaseSignalChannel(audiometer, 0) { IsActive = true };

            // Suspensions nest: the channel is suspended twice, so the first ResumeUpdate only
            // unwinds one level.
            channel.SuspendUpdate();
            channel.SuspendUpdate();
            channel.Level = 30;
            channel.PulseType = PulseType.Continuous;
            // This is the inner resume, so nothing is sent even with doUpdate true.
            channel.ResumeUpdate(true);
            Assert.Equal(0, audiometer.Updates);
            // The outermost resume sends the Level and PulseType changes together as one update.
            channel.ResumeUpdate(true);
            Assert.Equal(1, audiometer.Updates);

            channel.SuspendUpdate();
            channel.Level = 40;
            // ResumeUpdate(false) sends nothing but leaves the Level flag pending.
            channel.ResumeUpdate(false);
            Assert.Equal(1, audiometer.Updates);
            Assert.True((channel.UpdateFlags & SignalUpdateFlags.Level) != 0);
        }

        [Fact]
        public void BothInputsShareOneGainAndANewInputDropsTheSwap()
        {
            var channel = new BaseSignalChannel(new FakeAudiometer(), 0);
            // With input channel 1 the gain goes to that input alone: index 1 holds 6 and index 0
            // stays 0.
            channel.InputChannel = 1;
            channel.InputGain = 6;
            Assert.Equal(new double[] { 0, 6 }, channel.InputGains);

            channel.SwapInputChannels = true;
            // Choosing another input channel turns SwapInputChannels off.
            channel.InputChannel = 2;
            Assert.False(channel.SwapInputChannels);
            // Input channel 2 writes the gain to both entries, and InputGain reads it back.
            channel.InputGain = -3;
            Assert.Equal(new double[] { -3, -3 }, channel.InputGains);
            Assert.Equal(-3, channel.InputGain);
        }

        [Fact]
        public void MaxLevelIsTheLowestOverTheOutputsUnderTheSplLimit()
        {
            // TargetOffset 10 is subtracted from each output's absolute maximum.
            var audiometer = new FakeAudiometer { TargetOffset = 10 };
            audiometer.AbsMaxLevels[OutputType.AC1Left] = 100;
            audiometer.AbsMaxLevels[OutputType.BCLeft] = 90;
            var channel = new BaseSignalChannel(audiometer, 0);
            // With no outputs nothing bounds the level, so the result is double.MaxValue.
            Assert.Equal(double.MaxValue, channel.GetMaxLevel(1000, SignalType.Tone, null));

            channel.OutputChannels.Add(new FakeOutputChannel(OutputType.AC1, Earside.Left));
            channel.OutputChannels.Add(new FakeOutputChannel(OutputType.BC, Earside.Left));
            // AC1 and BC on the left side read AC1Left (100) and BCLeft (90). The lowest, 90, less
            // the offset of 10 gives 80.
            Assert.Equal(80, channel.GetMaxLevel(1000, SignalType.Tone, null));

            channel.MaxSplLimit = 85;
            // MaxSplLimit caps each output first: min(100, 85) and min(90, 85) are both 85, and 85
            // - 10 = 75.
            Assert.Equal(75, channel.GetMaxLevel(1000, SignalType.Tone, null));
        }

        [Fact]
        public void TheSameOutputAgainChangesNothing()
        {
            var channel = new BaseSignalChannel(new FakeAudiometer(), 0);
            var output = new FakeOutputChannel(OutputType.AC1, Earside.Right);
            channel.OutputChannel = output;
            // Setting an output marks the output flag or the min/max level flag.
            Assert.True((channel.UpdateFlags & (SignalUpdateFlags.OutputChannel | SignalUpdateFlags.MinMaxLevels)) != 0);

            channel.UpdateFlags = SignalUpdateFlags.None;
            // An equal but distinct instance is not a change, so no flags are set.
            channel.OutputChannel = new FakeOutputChannel(OutputType.AC1, Earside.Right);
            Assert.Equal(SignalUpdateFlags.None, channel.UpdateFlags);

            // Null empties the output list instead of adding an entry.
            channel.OutputChannel = null;
            Assert.Empty(channel.OutputChannels);
        }

        /// <summary>
        /// Output channel stub whose identity is its OutputType and Earside pair. Its Transducer is
        /// always null.
        /// </summary>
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
            /// <summary>
            /// Value equality on type and side lets the channel spot a repeated output. GetHashCode
            /// combines the same two fields, so equal instances hash alike.
            /// </summary>
            public bool Equals(IOutputChannel other) => other != null && other.OutputType == OutputType && other.Earside == Earside;
            public override bool Equals(object obj) => Equals(obj as IOutputChannel);
            public override int GetHashCode() => (int)OutputType ^ (int)Earside;
        }
    }
}
