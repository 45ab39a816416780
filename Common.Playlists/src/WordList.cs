/*
 * Holds one word list's settings and words; Parse reads word lines from a text stream until a line
 * containing "}", and "$offset" lines shift the times of the words after them.
 */
using System.Collections.Generic;
using System.IO;
using Common.Interfaces.Enums;
using Common.Interfaces.Playlists;
using Common.Playlists.Helpers;

namespace Common.Playlists
{
    public class WordList : IWordList
    {
        public List<IWord> Words { get; } = new List<IWord>();

        public WordList(int trackIndex)
        {
            TrackIndex = trackIndex;
        }
        public Earside Earside { get; internal set; }
        public SignalType MaskingSignal { get; internal set;}
        public MaskingFlags MaskingFlags { get; internal set; }
        public int MaskingLevel { get; internal set; }
        public string Name { get; internal set; }
        public int TrackIndex { get; internal set; }
        public string Type { get; internal set; }
        public bool IsBinaural { get; internal set; }

        /// <summary>
        /// Consumes the closing-brace line and stops there; comments are stripped first, and blank
        /// lines are skipped.
        /// </summary>
        internal void Parse(StreamReader reader, int duration)
        {
            var offset = 0;
            while (!reader.EndOfStream)
            {
                var line = reader.ReadLine().StripComments();
                if (string.IsNullOrEmpty(line)) continue;
                if (line.Contains("}")) return;
                if (line.Contains("$offset"))
                    offset = line.After("=").ToTime();
                else
                {
                    Words.Add(ParseWord(line, duration, offset));
                }
            }
        }

        /// <summary>
        /// A "text=start,stop" value gives both times; with no comma the stop is start plus
        /// duration, or 2500 when duration is 0. With offset 300 and duration 0, start S becomes
        /// S+300 and stop S+2800.
        /// </summary>
        internal IWord ParseWord(string line, int duration, int offset)
        {
            var text = line.Before("=");
            var value = line.After("=");
            int start, stop;
            if (value.Contains(","))
            {
                start = value.Before(",").ToTime();
                stop = value.After(",").ToTime();
            }
            else
            {
                start = value.ToTime();
                stop = start + (duration == 0 ? 2500 : duration);
            }
            start += offset;
            stop += offset;
            return new Word(text, start, stop);
        }
    }
}
