using System;
using System.Collections.Generic;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Hardware.SoldaVo;
using Xunit;

namespace Tests.SoldaVo
{
    public class AlnozoTests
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
        public void HighPassFilterEngagesFrom6kHzOnTheHeadphoneOutputsOnly()
        {
            var device = new ALNOZO(new Hardware());

            Assert.False(device.SetHighPassFilter(OutputType.AC1Left, 5999));
            Assert.True(device.SetHighPassFilter(OutputType.AC1Left, 6000));
            Assert.True(device.SetHighPassFilter(OutputType.AC2 | OutputType.Both, 8000));
            Assert.False(device.SetHighPassFilter(OutputType.BCLeft, 8000));
        }
    }
}
