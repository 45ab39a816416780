/*
 * Holds speech test results as display strings, with one settable text property per result kind.
 */
namespace Common.Print.ViewModels.Aud.Speech
{
    public class SpeechResultData
    {
        public string Srt { get; set; }
        public string Wr { get; set; }
        public string WrAided { get; set; }
        public string Mcl { get; set; }
        public string Ucl { get; set; }
        public string Sdt { get; set; }
    }
}
