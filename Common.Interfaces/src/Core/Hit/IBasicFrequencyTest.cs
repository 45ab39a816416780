using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    /// <summary>
    /// Basic frequency test built from the shared capability interfaces.
    /// </summary>
    public interface IBasicFrequencyTest : IHitTest, INotifyPropertyChanged, IHitTestFrequency, IHitTestSignal, IHitTestLevel, IHitTestMsc, IHitTestPrecalibrator, IHitTestLiveData, IHitTestProbePointsResult
    {
    }
}
