using System.Collections.Generic;
using System.ComponentModel;

namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// Player that notifies property changes so play state and position can be bound in the user
    /// interface.
    /// </summary>
    public interface IMediaPlayer: INotifyPropertyChanged
    {
        /// <summary>
        /// Display name of the player.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// File or folder to play from.
        /// </summary>
        string Path { set; get; }
        /// <summary>
        /// True when tracks come from a playlist rather than a single path.
        /// </summary>
        bool IsTrackProvider { get; } // True if using a playlist
        /// <summary>
        /// Changes when the track list changes, so callers can tell whether a cached list is stale.
        /// </summary>
        string TracksId { get; } // Unique id that can be used to identify the current lits of tracks

        /// <summary>
        /// Only relevant when IsTrackProvider is true.
        /// </summary>
        string PlaylistName { set; get; } // Must set before Play if IsTrackProvider is true, set to null or string.Empty to avoid playback.

        /// <summary>
        /// Track names of the current playlist, in play order.
        /// </summary>
        IList<string> Tracks { set; get; } // Gets or sets available track names in the playlist

        /// <summary>
        /// When false, Path and FileFilter are not used for loading.
        /// </summary>
        bool CanLoad { get; }
        /// <summary>
        /// Filter for the file dialog used to choose what to load.
        /// </summary>
        string FileFilter { get; }

        /// <summary>
        /// Returns false when playback could not start, such as with no playlist set.
        /// </summary>
        bool Play(); // Play previously set playlist
        /// <summary>
        /// Stops playback; IsPlaying then reports false.
        /// </summary>
        void Stop();

        /// <summary>
        /// True while audio is being played.
        /// </summary>
        bool IsPlaying { get; }
        /// <summary>
        /// Changing it after Play does not take effect until the next Play.
        /// </summary>
        int Index { set; get; }     // Current track index, must set before Play
        /// <summary>
        /// Length in seconds of the current track.
        /// </summary>
        double Length { get; }      // Length in seconds of the current track

        /// <summary>
        /// Setting it seeks within the current track.
        /// </summary>
        double Position { set; get; } // Current position in seconds of the active track

        /// <summary>
        /// When true, playback starts again after the last track.
        /// </summary>
        bool Repeat { set; get; } // If true, Repeat
        /// <summary>
        /// Plays only the track at Index rather than continuing through the list.
        /// </summary>
        bool SingleTrack { set; get; }

        /// <summary>
        /// Only meaningful when CanEject is true.
        /// </summary>
        void Eject();
        /// <summary>
        /// True when the current source can be ejected.
        /// </summary>
        bool CanEject { get; }
    }
}
