/*
 * Read-only name and contact fields for a calibration technician.
 */
namespace Common.Interfaces.Core.Common
{
    public interface ICalibrationTechnician
    {
        string Name { get; }
        string Address { get; }
        string Phone { get; }
        string HomePage { get; }
    }
}
