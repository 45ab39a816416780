/*
 * Frequency response test combining the settable test roles; GetResult also passes out
 * minFrequency and maxFrequency, either of which may be null.
 */
using System.ComponentModel;
using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Core.Hit
{
    public interface IFrequencyResponseTest : IHitTest, INotifyPropertyChanged, IHitTestFrequency, IHitTestSignal, IHitTestLevel, IHitTestMsc, IHitTestPrecalibrator, IHitTestLiveData, IHitTestProbePointsResult
    {
        ProbePoint[] GetResult(out int? minFrequency, out int? maxFrequency);
    }
}
