using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    /// <summary>
    /// Full-on gain test built from the shared capability interfaces.
    /// </summary>
    public interface IFullOnGainTest : IHitTest, INotifyPropertyChanged, IHitTestFrequency, IHitTestSignal, IHitTestLevel, IHitTestMsc, IHitTestPrecalibrator, IHitTestLiveData, IHitTestProbePointsResult
    {
    }
}
