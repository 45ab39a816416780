/*
 * Opens the Hit tests, gives the demo aid 20 dB of probe gain on both channels and runs the OSPL90
 * test. The single curve it draws must sit 20 dB above the input of each stored point, which shows
 * that the view plots the points' output and not their input.
 */
using System;
using System.Linq;
using Common.Data.Hit.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Modules.HitModule.ViewModels.Tests;
using Tests.Shims;
using Xunit;

namespace Tests.HitModule
{
    public partial class HitModuleTests
    {
        [Fact]
        public void TheOspl90TestOpensOnAViewThatDrawsTheStoredPointsOutputNotTheirInput()
        {
            using var studio = new StudioStart();
            var (hit, wrapper) = OpenHitTests(studio);
            // An aid of 20 dB gain (the box's probe gain): its output stands 20 dB above its input.
            Array.ForEach(new[] { 0, 1 }, channel => hit.Hardware.Device.GetInterface<IFftControl>().SetProbeGain(channel, 20));
            var test = (FrequencyTestViewModel)wrapper.Tests.Single(t => t.TestId == TestId.Ospl90);
            Run(wrapper, test);

            var curve = test.VisibleHitCurves.Single();
            var points = ((HitProbeCurveData)curve.HitCurveData).Points;
            // Both sides are rounded to 0.1 dB, so tiny floating-point differences between the
            // stored and drawn values still pass.
            Assert.Equal(points.Select(p => Math.Round(p.Input + 20, 1)), curve.Y.Select(y => Math.Round(y, 1)));
        }
    }
}
