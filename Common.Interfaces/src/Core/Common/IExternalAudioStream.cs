/*
 * Supplies external audio: query its format through out parameters, pull byte buffers of a
 * requested size, and reset the stream.
 */
namespace Common.Interfaces.Core.Common
{
    public interface IExternalAudioStream
    {
        void GetAudioFormat(out int samplesPerSecond, out int bitsPerSample, out int channels);
        byte[] GetStream(int bufferSize);
        void Reset();
    }
}
