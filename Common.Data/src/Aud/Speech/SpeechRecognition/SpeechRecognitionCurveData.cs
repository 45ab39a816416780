/*
 * Adds an SrtScore to a speech curve. Clone copies the base curve state and points through
 * SetClone on the same dispatcher, and shares the SrtScore instance with the copy rather than
 * duplicating it.
 */
using Common.Data.Aud.Speech;
using Newtonsoft.Json;
using System.Windows.Threading;

namespace Common.Data.Aud.Speech.SpeechRecognition
{
    [JsonObject]
    public class SpeechRecognitionCurveData : SpeechCurveData
    {
        public SpeechRecognitionCurveData() : base()
        {
        }

        internal SpeechRecognitionCurveData(Dispatcher dispatcher) : base(dispatcher)
        {
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public SrtScore SrtScore { get; set; }

        public override object Clone()
        {
            var clone = new SpeechRecognitionCurveData(Dispatcher);
            base.SetClone(clone);
            clone.SrtScore = SrtScore;
            return clone;
        }
    }
}
