/*
 * Holds one playlist entry: a display name, a file name relative to the playlist, and an optional
 * position. When no name was set, the name falls back to the file name without its extension, so
 * tracks read from bare file lines still have a title.
 */
using Common.Interfaces.Playlists;
using System.IO;

namespace Common.Playlists
{
    public class AudioTrack : IAudioTrack
    {
        private string m_name;
        private string m_fileName;
        private int? m_index;

        public AudioTrack() { }

        public AudioTrack(IAudioTrack track)
        {
            m_name = track.Name;
            m_fileName = track.FileName;
            m_index = track.Index;
        }

        public AudioTrack(string name, string fileName = null, int? index = null)
        {
            m_name = name;
            m_fileName = fileName;
            m_index = index;
        }

        public string Name
        {
            // Example: with no name and file "words/list1.wav", this returns "list1"; when both
            // are null it returns null.
            get => m_name ?? Path.GetFileNameWithoutExtension(m_fileName);
            set => m_name = value;
        }

        public string FileName
        {
            get => m_fileName;
            set => m_fileName = value;
        }

        public int? Index
        {
            get => m_index;
            set => m_index = value;
        }
    }
}
