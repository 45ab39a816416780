/*
 * Tone sweep calibration test with a verification run, a state and an event carrying gain points.
 */
using System.ComponentModel;
using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Core.Hit
{
    public interface IToneSweepCalibrationTest : IHitTest, INotifyPropertyChanged
    {
        void StartVerification();
        HitTestState State { get; }
        event System.Action<GainPoint[]> NewDataAvailable;
    }
}
