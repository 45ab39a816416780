/*
 * Speech curve for word recognition that adds a WrScore, which is omitted from the JSON when it is
 * null.
 */
using Common.Data.Aud.Speech;
using Newtonsoft.Json;

namespace Common.Data.Aud.WordRecognition
{
    [JsonObject]
    public class WordRecognitionCurveData : SpeechCurveData
    {
        public WordRecognitionCurveData()
        {
        }

        internal WordRecognitionCurveData(System.Windows.Threading.Dispatcher dispatcher) : base(dispatcher)
        {
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public WrScore WrScore { get; set; }

        public override object Clone()
        {
            var newCurve = new WordRecognitionCurveData(Dispatcher);
            SetClone(newCurve);

            // WrScore is set separately after SetClone, so the copy carries the same score.
            newCurve.WrScore = WrScore;

            return newCurve;
        }
    }
}
