/*
 * Tone sweep test that is also a measurement: set level, calibration frequency, output and
 * precalibration use, then receive probe points through Result while State and PercentCompleted
 * report progress.
 */
using System.ComponentModel;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Hit
{
    public interface IToneSweepTest : IHitTest, INotifyPropertyChanged, IMeasurement
    {
        bool UsePrecalibration { set; get; }
        double Level { set; get; }
        int CalibrationFrequency { set; get; }
        OutputType Output { set; get; }
        bool StartWhenLevelIsFound { set; get; }
        HitTestState State { get; }
        double PercentCompleted { get; }
        event System.Action<ProbePoint[]> Result;
    }
}
