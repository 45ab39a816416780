/*
 * Drives RemCore end to end through FakeHardware, raising FFT blocks on the left channel by hand.
 * The tests cover a regulated run that stops on its own with a result, the per-block peak event,
 * and the MPO control's two-pass measurement. Some blocks are computed from the core's current
 * signal level, so the core's own changes feed back into the next block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Cores.Core.Rem;
using Cores.Core.RemHit;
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
                // The reading alternates ±0.2 dB around level - 5, so blocks differ, yet the probe
                // stays exactly 10 dB above the reference. That 10 dB is the gain the result must
                // show.
                var reference = core.TestSignal.Level - 5 + (i % 2 == 0 ? 0.2 : -0.2);
                fft.Left.Raise(Earside.Left, new[] { new ProbePoint(1000, reference, reference + 10) });
            }

            // The loop ends on IsRunning: within 40 blocks the core must stop by itself with a
            // result ready.
            Assert.False(core.IsRunning);
            Assert.True(core.IsResultReady);
            var result = core.GetResult(Earside.Left);
            Assert.Equal(10.0, result.Points[0].Gain, 1);
            // A ReferenceLevel near 70 shows the signal was raised until the reference reached the
            // target.
            Assert.InRange(result.ReferenceLevel, 69, 71);
            Assert.Equal(70, result.TargetLevel);
        }

        [Fact]
        public void PeakDataIsTheLevelOfEachBlockNotTheHighestSoFar()
        {
            var fft = new FakeFft();
            // With regulation off, the signal level is left as it is while blocks are measured.
            var core = new RemCore(2) { Hardware = new FakeHardware(fft), IsLevelRegulatorDisabled = true };
            core.Activate();
            var peaks = new List<double>();
            core.OnPeakData += (earside, points) => peaks.Add(points[0].Output);
            core.Start(false, Earside.Left);

            foreach (var level in new[] { 60.0, 70.0, 50.0 })
                fft.Left.Raise(Earside.Left, new[] { new ProbePoint(1000, 50, level) });

            // The third value, 50, is below the earlier 70, so the event gives each block's own
            // level and not a running maximum.
            Assert.Equal(new[] { 60.0, 70.0, 50.0 }, peaks);
        }

        [Fact]
        public void MpoRunsTwiceAtItsLevelAndKeepsTheHighestLevelOfEachBand()
        {
            var fft = new FakeFft();
            var core = new RemCore(2) { Hardware = new FakeHardware(fft), IsLevelRegulatorDisabled = true };
            core.Activate();
            bool? completed = null;
            core.MpoControl.Finished += c => completed = c;
            core.MpoControl.Start();
            // Starting MPO sets the core level to 90.
            Assert.Equal(90, core.Level);

            // Two passes of StableBlockCount blocks each. The 1000 Hz band peaks in the first pass
            // (100) and the 2000 Hz band in the second (98).
            foreach (var (at1k, at2k) in new[] { (100.0, 90.0), (95.0, 98.0) })
                for (int i = 0; i < RemHitCore.StableBlockCount; i++)
                    fft.Left.Raise(Earside.Left, new[] { new ProbePoint(1000, 80, at1k), new ProbePoint(2000, 80, at2k) });

            Assert.True(completed);
            Assert.False(core.IsRunning || core.MpoControl.IsActive);
            // MakeMpo keeps each band's highest output across both passes. Rounding to 6 places
            // hides floating-point noise.
            Assert.Equal(new[] { 100.0, 98.0 }, core.MpoControl.MakeMpo(Earside.Left).Select(p => Math.Round(p.Output, 6)));
        }
    }
}
