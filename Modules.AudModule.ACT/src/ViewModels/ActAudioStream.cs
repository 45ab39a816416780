using System;
using Common.Interfaces.Core.Common;
using ZALNERO.Common.AudiometerCore.ACT;

namespace Modules.AudModule.ACT.ViewModels
{
    /// <summary>
    /// Hands the sound of the ACT signal engine to the audiometer channels as 16 bit stereo PCM.
    /// </summary>
    internal class ActAudioStream : IExternalAudioStream
    {
        private readonly ActSignalHandler m_signalHandler;
        private readonly int m_sampleRate;

        public ActAudioStream(ActSignalHandler signalHandler, int sampleRate)
        {
            m_signalHandler = signalHandler;
            m_sampleRate = sampleRate;
        }

        public void GetAudioFormat(out int samplesPerSecond, out int bitsPerSample, out int channels)
        {
            samplesPerSecond = m_sampleRate;
            bitsPerSample = 16;
            channels = 2;
        }

        public byte[] GetStream(int bufferSize)
        {
            var frames = bufferSize / 4;
            var left = new double[frames];
            var right = new double[frames];
            m_signalHandler.Render(left, right);

            var bytes = new byte[frames * 4];
            for (int i = 0; i < frames; i++)
            {
                var l = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, left[i] * short.MaxValue));
                var r = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, right[i] * short.MaxValue));
                bytes[i * 4] = (byte)l;
                bytes[i * 4 + 1] = (byte)(l >> 8);
                bytes[i * 4 + 2] = (byte)r;
                bytes[i * 4 + 3] = (byte)(r >> 8);
            }

            return bytes;
        }

        /// <summary>
        /// The signal is generated as it is read, so there is nothing to rewind.
        /// </summary>
        public void Reset()
        {
        }
    }
}
