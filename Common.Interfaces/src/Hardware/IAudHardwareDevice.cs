/*
 * Declares patient response state, per-output impedance and high-pass filter calls, and a talk
 * microphone number.
 */
using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware
{
    public interface IAudHardwareDevice
    {
        bool IsPatientResponsePushed { get; }
        void SetImpedance(OutputType outputType, int? impedance);
        bool SetHighPassFilter(OutputType outputType, int frequency);

        int TalkMicrophoneNumber { get; }
    }
}
