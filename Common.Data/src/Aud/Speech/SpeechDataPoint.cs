/*
 * Represents one speech test level as a collection of SpeechWord, whose weights produce the score
 * unless a fixed score overrides them. The fixed score and fixed word count go together: clearing
 * the score clears the count, and the count helpers use the word list only when no fixed score is
 * set. Any change to the words or the fixed score re-raises Score, and after deserialization a
 * point with a zero count is marked Undefined.
 */
using Common.Data.Helpers;
using Common.Interfaces.Enums;
using Common.Interfaces.JsonConverters;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;

namespace Common.Data.Aud.Speech
{
    public class SpeechDataPoint : AsyncObservableDataCollection<SpeechWord>
    {
        private double m_level;
        private double? m_maskingLevel;
        private double? m_fixedScore;
        private int? m_fixedWordCount;
        private AudStatus m_status;

        public SpeechDataPoint() : base()
        {
            CollectionChanged += OnCollectionChangedEvent;
        }

        [JsonConverter(typeof(NumberPrecisionConverter), 1, true)]
        public double Level
        {
            get { return m_level; }
            set { if (!IsReadOnly) SetProperty(value, ref m_level); }
        }

        [JsonConverter(typeof(NumberPrecisionConverter), 1, true)]
        public double? MaskingLevel
        {
            get { return m_maskingLevel; }
            // Also raises IsMasked, but only when the stored value actually changed.
            set { if (!IsReadOnly && SetProperty(value, ref m_maskingLevel)) OnPropertyChanged("IsMasked"); }
        }
        [JsonIgnore]
        public bool IsMasked => m_maskingLevel != null;

        public AudStatus Status
        {
            get { return m_status; }
            set { if (!IsReadOnly) SetProperty(value, ref m_status); }
        }

        [JsonConverter(typeof(NumberPrecisionConverter), 1)]
        public double Score => GetScore();

        public bool HasScore()
        {
            return m_fixedScore != null || Count > 0;
        }

        /// <summary>
        /// A fixed score wins; otherwise the result is the mean word weight times 100, or 0 with no
        /// words. Example: weights 1, 0.5, 0 and 1 give 2.5 / 4 * 100 = 62.5.
        /// </summary>
        public double GetScore()
        {
            if (m_fixedScore != null)
                return m_fixedScore.Value;
            if (Count == 0)
                return 0;
            return this.Sum(n => n.Weight) / Count * 100;
        }

        [JsonConverter(typeof(NumberPrecisionConverter), 1)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double? FixedScore
        {
            get { return m_fixedScore; }
            set
            {
                // Clearing the fixed score also clears its word count, so the counts fall back to
                // the word list; Score is re-announced either way.
                if (!IsReadOnly && SetProperty(value, ref m_fixedScore))
                {
                    if (m_fixedScore == null)
                        FixedWordCount = null;
                    UpdateScore();
                }
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? FixedWordCount
        {
            get { return m_fixedWordCount; }
            set { if (!IsReadOnly) SetProperty(value, ref m_fixedWordCount); }
        }

        /// <summary>
        /// Unlike GetCount, returns null for a fixed score without a word count instead of assuming
        /// 100.
        /// </summary>
        public int? GetRealCount()
        {
            if (m_fixedScore == null)
                return Count;
            return m_fixedWordCount;
        }

        /// <summary>
        /// With a fixed score and no count, 100 is used, so the correct count then equals the score
        /// itself.
        /// </summary>
        public int GetCount()
        {
            if (m_fixedScore == null)
                return Count;
            return m_fixedWordCount ?? 100;
        }

        /// <summary>
        /// Rounds halves away from zero: a fixed score of 65 over 10 words gives 6.5 and returns 7,
        /// while 62.5 over 10 gives 6.25 and returns 6.
        /// </summary>
        public int GetCorrectCount()
        {
            return (int)System.Math.Round(GetScore() / 100 * GetCount(), System.MidpointRounding.AwayFromZero);
        }

        private void OnCollectionChangedEvent(object sender, NotifyCollectionChangedEventArgs args)
        {
            UpdateScore();
        }

        public void UpdateScore()
        {
            OnPropertyChanged(nameof(Score));
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public object ExtraData
        {
            get { return m_extraData; }
            set { SetProperty(value, ref m_extraData); }
        }

        public override string ToString()
        {
            var text = string.Format("{0:N0}dB", m_level);
            if (m_maskingLevel != null)
                text += string.Format(", Mask: {0:N0}dB", m_maskingLevel);
            if (HasScore())
                text += string.Format(", {0}%", GetScore());
            if (!m_status.IsLikeValid())
                text += string.Format(", {0}", m_status);
            return text;
        }

        /// <summary>
        /// Runs after JSON deserialization. A point whose GetCount is zero, meaning no fixed score
        /// and no words or a fixed word count of 0, is set to Undefined, subject to the read-only
        /// check in the Status setter.
        /// </summary>
        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            if (GetCount() == 0)
                Status = AudStatus.Undefined;
        }

        private object m_extraData;
    }
}
