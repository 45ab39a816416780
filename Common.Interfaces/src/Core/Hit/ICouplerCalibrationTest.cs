/*
 * Coupler calibration test adding a verification run, a state, and an event that delivers new gain
 * points.
 */
using System.ComponentModel;
using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Core.Hit
{
    public interface ICouplerCalibrationTest : IHitTest, INotifyPropertyChanged
    {
        void StartVerification();
        bool IsVerifying { get; }
        HitTestState State { get; }
        event System.Action<GainPoint[]> NewDataAvailable;
    }
}
