namespace Common.Interfaces.Hardware
{
    /// <summary>
    /// REM calibration of a device, asked for with GetInterface beside IRemHitCalibration.
    /// </summary>
    public interface IRemCalibration : IRemHitCalibration
    {
    }
}
