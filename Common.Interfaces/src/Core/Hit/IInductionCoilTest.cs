using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    /// <summary>
    /// Induction coil test built from the shared capability interfaces.
    /// </summary>
    public interface IInductionCoilTest : IHitTest, INotifyPropertyChanged, IHitTestFrequency, IHitTestSignal, IHitTestLevel, IHitTestMsc, IHitTestPrecalibrator, IHitTestLiveData, IHitTestProbePointsResult
    {
    }
}
