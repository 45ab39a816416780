/*
 * Microphone calibration test reporting reference and coupler mic levels, with a settable tone and
 * an auto-calibrate mode aimed at a target level.
 */
using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    public interface IMicCalibrationTest : IHitTest, INotifyPropertyChanged
    {
        double RefMicLevel { get; }
        double CouplerMicLevel { get; }
        void StartAutoCalibrate(HitMics hitMics, double targetlevel);
        void StopAutoCalibrate();
        bool IsAutoCalibrating { get; }
        double ToneLevel { set; get; }
        bool IsTonePlaying { set; get; }
    }
}
