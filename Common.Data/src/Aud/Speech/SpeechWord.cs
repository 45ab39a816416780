/*
 * Holds one scored word: its text, an optional incorrect text, and a weight that SpeechDataPoint
 * averages into a score and ExportText prints times 100 as a percentage. The property setters
 * ignore writes while read-only, whereas the two-argument constructor writes the fields directly,
 * with no read-only check or change notification.
 */
using Common.Data.Helpers;
using Newtonsoft.Json;

namespace Common.Data.Aud.Speech
{
    public class SpeechWord : ObservableData
    {
        private string m_text;
        private string m_incorrectText;
        private double m_weight;

        public SpeechWord() { }

        public SpeechWord(string text, double weight)
        {
            m_text = text;
            m_weight = weight;
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Text
        {
            get { return m_text; }
            set
            {
                if (m_isReadOnly)
                    return;
                SetProperty(value, ref m_text);
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string IncorrectText
        {
            get { return m_incorrectText; }
            set
            {
                if (m_isReadOnly)
                    return;
                SetProperty(value, ref m_incorrectText);
            }
        }

        public double Weight
        {
            get
            {
                return m_weight;
            }
            set
            {
                if (m_isReadOnly)
                    return;
                SetProperty(value, ref m_weight);
            }
        }
    }
}
