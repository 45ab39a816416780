/*
 * Battery current test built from frequency, level, signal, MSC, live-data and precalibration
 * roles, with a battery pill and probe-point results.
 */
using Common.Interfaces.Core.Common;
using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    public interface IBatteryCurrentTest : IHitTest, INotifyPropertyChanged, IHitTestFrequency, IHitTestLevel, IHitTestSignal, IHitTestMsc, IHitTestLiveData, IHitTestPrecalibrator
    {
        bool IsBatteryPillAvailable { get; }
        IHitBatteryPill BatteryPill { get; }
        ProbePoint[] ResultData { get; }
    }
}
