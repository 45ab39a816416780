namespace Cores.Core.RemHit.SpeakerCalibrator
{
    /// <summary>
    /// How a speaker calibration run treats the speaker: calibrate it, or only measure it as it is.
    /// </summary>
    public enum CalibratorMode
    {
        Calibrator,
        DoNotCalibrate
    }
}
