/*
 * Exposes a single read-only default AudioFormat for an audio device.
 */
namespace Common.Interfaces.Hardware
{
    public interface IAudioDevice
    {
        AudioFormat DefaultAudioFormat { get; }
    }
}
