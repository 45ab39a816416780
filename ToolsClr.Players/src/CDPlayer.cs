/*
 * Satisfies IMediaPlayer with fixed answers: it plays nothing and reports zero length, no producer
 * and no file loading, while its settable members just hold what callers store. Only PlaylistName
 * raises PropertyChanged, and only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Core.Common;

namespace ToolsClr.Players
{
    /// <summary>
    /// Player for the tracks of an audio CD in the computer's drive. Reading the drive is native
    /// code of the device layer that is not rebuilt, so this player finds no disc: it offers no
    /// tracks and does not start.
    /// </summary>
    public class CDPlayer : IMediaPlayer, IDisposable
    {
        /// <summary>
        /// Starts as an empty list; the Tracks setter swaps in any list, null included, without
        /// notifying or resetting Index.
        /// </summary>
        private IList<string> m_tracks = new List<string>();
        private string m_playlistName;
        private int m_index;
        private bool m_repeat;
        private bool m_singleTrack;

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual string Name => "CD Player";

        public virtual string Path { get; set; }

        public virtual bool IsTrackProvider => true;

        public virtual string TracksId => null;

        public virtual string PlaylistName
        {
            get => m_playlistName;
            set
            {
                // The static Equals also copes with null on either side, so assigning the current
                // value raises no event.
                if (Equals(value, m_playlistName))
                    return;
                m_playlistName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PlaylistName)));
            }
        }

        public virtual IList<string> Tracks
        {
            get => m_tracks;
            set => m_tracks = value;
        }

        public virtual bool CanLoad => false;

        public virtual string FileFilter => null;

        /// <summary>
        /// Returns false whatever Tracks and Index hold, so IsPlaying stays false.
        /// </summary>
        public virtual bool Play() => false;

        public virtual void Stop()
        {
        }

        public virtual bool IsPlaying => false;

        public virtual int Index
        {
            get => m_index;
            // Any value is kept, negative or out of range, since nothing here reads it.
            set => m_index = value;
        }

        public virtual double Length => 0;

        public virtual double Position { get; set; }

        public virtual bool Repeat
        {
            get => m_repeat;
            set => m_repeat = value;
        }

        public virtual bool SingleTrack
        {
            get => m_singleTrack;
            set => m_singleTrack = value;
        }

        public virtual void Eject()
        {
        }

        /// <summary>
        /// Reports that ejecting is possible although Eject does nothing.
        /// </summary>
        public virtual bool CanEject => true;

        public unsafe virtual CPixAudioProducer* Producer => null;

        public void Dispose()
        {
        }
    }
}
