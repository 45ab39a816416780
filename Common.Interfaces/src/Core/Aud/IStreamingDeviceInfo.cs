/*
 * Declares a streaming device's name, ids and Guid, plus Match against a hardware id string.
 */
namespace Common.Interfaces.Core.Aud
{
    public interface IStreamingDeviceInfo
    {
        string DeviceName { get; }
        string HardwareId { get; }
        string DeviceId { get; }
        System.Guid DeviceGuid { get; }

        bool Match(string hardwareId);
    }
}
