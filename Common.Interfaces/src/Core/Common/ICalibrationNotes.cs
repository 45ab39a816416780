/*
 * Pairs the read-only equipment and technician records that make up calibration notes.
 */
namespace Common.Interfaces.Core.Common
{
    public interface ICalibrationNotes
    {
        ICalibrationEquipment Equipment { get; }
        ICalibrationTechnician Technician { get; }
    }
}
