/*
 * Holds one word's text and its start and stop times as produced by WordList.ParseWord.
 */
using Common.Interfaces.Playlists;

namespace Common.Playlists
{
    public class Word : IWord
    {
        public Word()
        {
            
        }
        public Word(string text, int startTime, int stopTime)
        {
            Text = text;
            StartTime = startTime;
            StopTime = stopTime;
        }

        public string Text { get; set; }
        public int StartTime { get; set; }
        public int StopTime { get; set; }
    }
}
