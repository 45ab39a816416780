using System;
using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// Playback can be suspended so several settings change without an update after each one.
    /// </summary>
    public interface IPlaybackControl : ISuspendUpdate, IDisposable
    {
        /// <summary>
        /// Outputs the current hardware can play to; OutputType is meant to be one of these.
        /// </summary>
        IList<OutputType> Outputs { get; }

        ///<summary>
        /// Gets or sets value that represents which ear (or both) is enabled for playing
        ///</summary>
        Earside EnableOutput { get; set; }
        /// <summary>
        /// Physical output that is played to.
        /// </summary>
        OutputType OutputType { get; set; }
        /// <summary>
        /// Kind of signal played, such as tone or noise.
        /// </summary>
        SignalType SignalType { get; set; }
        /// <summary>
        /// Frequency in Hz of the played signal.
        /// </summary>
        int Frequency { get; set; }
        /// <summary>
        /// Playback level; MaxLevel gives its upper bound.
        /// </summary>
        double Level { get; set; }
        /// <summary>
        /// Read-only; the highest level allowed for the current output and signal.
        /// </summary>
        double MaxLevel { get; }

        /// <summary>
        /// Settable, so playback is started and stopped by assigning it.
        /// </summary>
        bool IsPlaying { get; set; }
        /// <summary>
        /// Player for sound files.
        /// </summary>
        IMediaPlayer WavePlayer { get; }
        /// <summary>
        /// Player for audio discs.
        /// </summary>
        IMediaPlayer CdPlayer { get; }

        /// <summary>
        /// Must be called before playback; undone by Deactivate.
        /// </summary>
        void Activate();
        /// <summary>
        /// Ends playback use; IsActive then reports false.
        /// </summary>
        void Deactivate();
        /// <summary>
        /// True between Activate and Deactivate.
        /// </summary>
        bool IsActive { get; }
        /// <summary>
        /// The channel defaults to 2.
        /// </summary>
        void SetInputGain(double gain, int channel = 2);
        /// <summary>
        /// Applies equalization to one ear side, or to both by default.
        /// </summary>
        void SetOutputEqualization(IEqualization equalization, Earside esrside = Earside.Both);

        /// <summary>
        /// How much earlier the user will hear the audio than the physical device
        /// taking into account Fft input/output latencies
        /// </summary>
        double PlaybackLatency { get; }
    }
}
