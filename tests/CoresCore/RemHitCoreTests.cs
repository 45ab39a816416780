using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Cores.Core.Rem;
using Tests.Shims;
using Xunit;

namespace Tests.CoresCore
{
    public class RemHitCoreTests
    {
        [Fact]
        public void CoreRegulatesThenAveragesAStableResultAndStops()
        {
            var fft = new FakeFft();
            var core = new RemCore(2) { Hardware = new FakeHardware(fft), Level = 70 };
            core.Activate();
            core.Start(true, Earside.Left);

            // Reference reads the signal level less 5 dB, the probe 10 dB above the reference.
            for (int i = 0; i < 40 && core.IsRunning; i++)
            {
                var reference = core.TestSignal.Level - 5 + (i % 2 == 0 ? 0.2 : -0.2);
                fft.Left.Raise(Earside.Left, new[] { new ProbePoint(1000, reference, reference + 10) });
            }

            Assert.False(core.IsRunning);
            Assert.True(core.IsResultReady);
            var result = core.GetResult(Earside.Left);
            Assert.Equal(10.0, result.Points[0].Gain, 1);
            Assert.InRange(result.ReferenceLevel, 69, 71);
            Assert.Equal(70, result.TargetLevel);
        }
    }
}
