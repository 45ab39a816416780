using System;


namespace Common.Interfaces.Hardware
{
    /// @brief Specifies the audio format in the WAV files sent and received from the hardware
    public class AudioFormat
    {
        /// <summary>
        /// Gets or sets the sample rate
        /// </summary>
        public Int32 SampleRate
        {
            // The values are not checked against one another or limited here.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the channels
        /// </summary>
        public Int32 Channels
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets bits per sample
        /// </summary>
        public Int32 BitsPerSample
        {
            get;
            set;
        }
    }
}
