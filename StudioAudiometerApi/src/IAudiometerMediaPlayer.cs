/*
 * Track list player with a selected index, length and position, and play, loop and single-track
 * switches; changes are raised through INotifyPropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace StudioAudiometerApi
{
    public interface IAudiometerMediaPlayer : INotifyPropertyChanged
    {
        IList<string> Tracks { get; set; }
        int Index { get; set; }
        double Length { get; }
        double Position { get; set; }

        bool CanPlay { get; }

        bool IsPlaying { get; set; }
        bool IsLoop { get; set; }
        bool IsSingleTrack { get; set; }
    }
}
