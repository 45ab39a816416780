/*
 * Speaker calibration test that is also a measurement: set low and high frequency range limits,
 * run it, receive an equalization through ResultReady, and start a verification run.
 */
using System.ComponentModel;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;

namespace Common.Interfaces.Core.Hit
{
    public interface ISpeakerCalibrationTest : IHitTest, INotifyPropertyChanged, IMeasurement
    {
        LowFrequencyRange LowFrequencyRange { set; get; }
        HighFrequencyRange HighFrequencyRange { set; get; }
        HitTestState State { set; get; }
        event System.Action<IEqualization> ResultReady;
        void StartVerification();
        bool IsVerifying { get; }
    }
}
