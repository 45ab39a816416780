using System;
using System.Linq;
using Common.Interfaces.Hardware;

namespace Modules.HitModule.ViewModels.Common
{
    /// <summary>
    /// The test box keeps its calibration under the sides of a REM/HIT calibration.
    /// </summary>
    internal static class HitCalibrationExtensions
    {
        /// <summary>
        /// The device serial of the first side that has one.
        /// </summary>
        public static string GetDeviceSerial(this IRemHitCalibration calibration) =>
            calibration.Calibration.Values.Select(c => c?.DeviceSerial).FirstOrDefault(s => s != null);

        /// <summary>
        /// The latest calibration time over all sides; null when none is stored.
        /// </summary>
        public static DateTime? GetCalibrationTime(this IRemHitCalibration calibration) =>
            calibration.Calibration.Values.Max(c => c?.GetCalibrationTime());
    }
}
