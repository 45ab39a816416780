/*
 * Holds the name, serial and optional calibration date of calibration equipment.
 */
using System;

namespace Common.Interfaces.Core.Common
{
    public interface ICalibrationEquipment
    {
        string Name { get; set; }
        string Serial { get; set; }
        DateTime? CalibrationDate { get; set; }
    }
}
