using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Common;

namespace ToolsClr.Players
{
    /// <summary>
    /// Kind of audio file a track holds, told by its file name suffix.
    /// </summary>
    public enum AudioFileType
    {
        UNKNOWN,
        WAV,
        MP3,
        FLAC
    }

    // The playback half of WavePlayer: track selection, play/stop/seek and the native producer's
    // life cycle. The producer is the engine's media file reader, built for the current track.
    public partial class WavePlayer
    {
        private double m_length;

        public virtual string FileFilter
        {
            get { return "*.wav,*.mp3,*.flac"; }
        }

        public virtual double Length
        {
            get { return m_length; }
        }

        private string CurrentTrack
        {
            get { return (m_files != null && m_index >= 0 && m_index < m_files.Count) ? m_files[m_index] : null; }
        }

        // The setters of the interface's Tracks, Index, Position and Repeat.
        IList<string> IMediaPlayer.Tracks
        {
            get { return m_files; }
            set
            {
                m_files = value;
                m_index = 0;
                CreateProducer();
                // The deleted producer reports no stop (a stop asked just before included): it is reported for it.
                OnProducerIsPlayingCallback(false);
                OnPropertyChanged("Tracks");
            }
        }

        int IMediaPlayer.Index
        {
            get { return m_index; }
            set
            {
                if (m_index == value)
                    return;
                m_index = value;
                CreateProducer();
                OnPropertyChanged("Index");
                // A new track while playing starts at once.
                if (m_isPlaying)
                {
                    m_changingTrack = true;
                    Play();
                    m_changingTrack = false;
                }
            }
        }

        double IMediaPlayer.Position
        {
            get { return m_position; }
            set
            {
                unsafe
                {
                    if (m_producer != null)
                        CPixMediaFileProducer.Seek(m_producer, value);
                }
                m_position = value;
                OnPropertyChanged("Position");
            }
        }

        bool IMediaPlayer.Repeat
        {
            get { return m_repeat; }
            set
            {
                if (m_repeat == value)
                    return;
                m_repeat = value;
                OnPropertyChanged("Repeat");
            }
        }

        public virtual bool Play()
        {
            if (CurrentTrack == null)
                return false;
            unsafe
            {
                if (m_producer == null || m_updateProducer)
                {
                    m_updateProducer = false;
                    CreateProducer();
                }
                CPixMediaFileProducer.Start(m_producer);
            }
            return true;
        }

        public virtual void Stop()
        {
            unsafe
            {
                if (m_producer != null)
                    CPixMediaFileProducer.Stop(m_producer);
            }
        }

        private unsafe void CreateProducer()
        {
            DeleteProducer();
            string track = CurrentTrack;
            if (track != null)
            {
                m_audioFileType = DetectAudioFileType(track);
                fixed (char* fileName = track)
                    m_producer = CPixMediaFileProducer.Create(fileName, (int)m_audioFileType, m_repeat && m_singleTrack, m_timeCallbackFunctionPointer, m_isPlayingCallbackFunctionPointer);
                m_length = CPixMediaFileProducer.GetLength(m_producer);
            }
            else
            {
                m_length = 0;
            }
            m_position = 0;
            OnPropertyChanged("Length");
            OnPropertyChanged("Position");
            OnPropertyChanged("Producer");
        }

        private unsafe void DeleteProducer()
        {
            CPixMediaFileProducer* producer = m_producer;
            if (producer != null)
            {
                m_producer = null;
                CPixMediaFileProducer.Delete(producer);
            }
        }

        private void OnProducerIsPlayingCallback(bool isPlaying)
        {
            // A track that played to its end moves on to the next one, back to the first with
            // Repeat, unless only the single track is to be played.
            if (!isPlaying && m_isPlaying && !m_changingTrack && !m_singleTrack && m_length > 0 && m_position >= m_length)
            {
                int next = m_index + 1;
                if (next >= m_files.Count)
                    next = m_repeat ? 0 : -1;
                if (next >= 0)
                {
                    m_changingTrack = true;
                    m_index = next;
                    OnPropertyChanged("Index");
                    m_updateProducer = true;
                    Play();
                    m_changingTrack = false;
                    return;
                }
            }
            if (m_isPlaying != isPlaying)
            {
                m_isPlaying = isPlaying;
                OnPropertyChanged("IsPlaying");
            }
        }
    }
}
