/*
 * Checks WREM on a fake hardware with no device. Muting is refused while the device is not open,
 * and the sides of the FF output keep their mute states apart. The maximum level depends on the
 * output group.
 */
using System.Collections.Generic;
using Common.Interfaces.Enums;
using Hardware.WREMHardware;
using Tests.Shims;
using Xunit;

namespace Tests.WREMHardware
{
    public class WremTests
    {
        [Fact]
        public void EachSideOfAnOutputHasItsOwnEnvelope()
        {
            var device = new WREM(new FakeHardware { Device = null });
            var ff = new List<OutputType> { OutputType.FF };
            Assert.False(device.MuteOutputs(ff, false, false));

            device.IsOpen = true;
            // Once open, the first call with mute true returns false and the unmute that follows
            // returns true.
            Assert.False(device.MuteOutputs(ff, true, false));
            Assert.True(device.MuteOutputs(ff, false, false));
            // FFRight can be muted again while FFLeft stays unmuted, and FFAmpLeft keeps its own
            // state apart from FFLeft.
            Assert.True(device.MuteOutputs(new List<OutputType> { OutputType.FFRight }, true, false));
            Assert.False(device.MuteOutputs(new List<OutputType> { OutputType.FFLeft }, false, false));
            Assert.True(device.MuteOutputs(new List<OutputType> { OutputType.FFAmpLeft }, false, false));
        }

        [Fact]
        public void MaximumLevelFollowsTheOutputGroup()
        {
            var device = new WREM(new FakeHardware { Device = null });
            // With a Wave signal and no further argument, the expected maxima are 131, 130 and
            // 100.
            Assert.Equal(131, device.GetMaxLevel(OutputType.FFLeft, SignalType.Wave, null));
            Assert.Equal(130, device.GetMaxLevel(OutputType.FFAmpRight, SignalType.Wave, null));
            Assert.Equal(100, device.GetMaxLevel(OutputType.MonitorHeadset, SignalType.Wave, null));
        }
    }
}
