/*
 * Adds one read-only microphone number to the IRemHitHardwareDevice contract.
 */
using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware
{
    public interface IHitHardwareDevice : IRemHitHardwareDevice
    {
        int HitMicrophoneNumber { get; } // zero based index [0|1]
    }
}
