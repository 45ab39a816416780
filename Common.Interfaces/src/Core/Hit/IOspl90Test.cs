using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    /// <summary>
    /// OSPL90 test built from the shared capability interfaces.
    /// </summary>
    public interface IOspl90Test : IHitTest, INotifyPropertyChanged, IHitTestFrequency, IHitTestSignal, IHitTestLevel, IHitTestMsc, IHitTestPrecalibrator, IHitTestLiveData, IHitTestProbePointsResult
    {
    }
}
