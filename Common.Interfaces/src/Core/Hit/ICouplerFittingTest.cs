using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    /// <summary>
    /// Coupler fitting test built from the shared capability interfaces.
    /// </summary>
    public interface ICouplerFittingTest : IHitTest, INotifyPropertyChanged, IHitTestFrequency, IHitTestSignal, IHitTestLevel, IHitTestMsc, IHitTestPrecalibrator, IHitTestLiveData, IHitTestProbePointsResult
    {
    }
}
