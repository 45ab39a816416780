/*
 * Extends the remote hit core with calibration, a battery simulator, a typed result, and a sweep
 * calibration that is started up to a maximum frequency and read back as gain points.
 */
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Hardware;
using System.Collections.Generic;

namespace Cores.Hit
{
    public interface IHitCore : IRemHitCore
    {
        new IResult ResultData { get; }
        IHitCalibration HitCalibration { get; }
        IBatterySimulator BatterySimulator { get; }
        int? StartSweepFrequency { get; set; }

        void StartSweepCalibration(int maxFrequency = 12500);
        IList<GainPoint> SweepCalibration { get; }
    }
}
