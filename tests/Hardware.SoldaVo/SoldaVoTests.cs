/*
 * Checks that ALNOZO, built on a fake hardware with no device, accepts a high-pass filter from
 * 6000 Hz up on the AC outputs and refuses it on BCLeft.
 */
using Common.Interfaces.Enums;
using Hardware.SoldaVo;
using Tests.Shims;
using Xunit;

namespace Tests.SoldaVo
{
    public class AlnozoTests
    {
        [Fact]
        public void HighPassFilterEngagesFrom6kHzOnTheHeadphoneOutputsOnly()
        {
            var device = new ALNOZO(new FakeHardware { Device = null });

            Assert.False(device.SetHighPassFilter(OutputType.AC1Left, 5999));
            Assert.True(device.SetHighPassFilter(OutputType.AC1Left, 6000));
            // A combined flag value, AC2 with Both, is accepted as well.
            Assert.True(device.SetHighPassFilter(OutputType.AC2 | OutputType.Both, 8000));
            Assert.False(device.SetHighPassFilter(OutputType.BCLeft, 8000));
        }
    }
}
