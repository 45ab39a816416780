using System;
using System.Collections.Generic;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Hardware.WREMHardware;
using Xunit;

namespace Tests.WREMHardware
{
    public class WremTests
    {
        private class Hardware : IHardware
        {
            public IHardwareDevice Device => null;
            public string Id => "1";
            public string Name => "test";
            public Guid? DeviceClass => null;
            public string HardwareId => null;
            public string[] HardwareIds => null;
            public string AudioDevice => null;
            public string[] AudioDevices => null;
            public string DllName => null;
            public string ClassName => null;
            public IList<ModuleId> SupportedModules => null;
            public IDictionary<string, string> Options => null;
            public void Dispose() { }
        }

        [Fact]
        public void EachSideOfAnOutputHasItsOwnEnvelope()
        {
            var device = new WREM(new Hardware());
            var ff = new List<OutputType> { OutputType.FF };
            Assert.False(device.MuteOutputs(ff, false, false));

            device.IsOpen = true;
            Assert.False(device.MuteOutputs(ff, true, false));
            Assert.True(device.MuteOutputs(ff, false, false));
            Assert.True(device.MuteOutputs(new List<OutputType> { OutputType.FFRight }, true, false));
            Assert.False(device.MuteOutputs(new List<OutputType> { OutputType.FFLeft }, false, false));
            Assert.True(device.MuteOutputs(new List<OutputType> { OutputType.FFAmpLeft }, false, false));
        }

        [Fact]
        public void MaximumLevelFollowsTheOutputGroup()
        {
            var device = new WREM(new Hardware());
            Assert.Equal(131, device.GetMaxLevel(OutputType.FFLeft, SignalType.Wave, null));
            Assert.Equal(130, device.GetMaxLevel(OutputType.FFAmpRight, SignalType.Wave, null));
            Assert.Equal(100, device.GetMaxLevel(OutputType.MonitorHeadset, SignalType.Wave, null));
        }
    }
}
