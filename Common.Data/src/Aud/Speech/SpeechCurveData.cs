/*
 * Models a speech audiometry curve as a collection of SpeechDataPoint kept sorted by ascending
 * level, with threshold type, word list type and list name as curve settings. A collection-change
 * handler drops the current point and the stored best-score level when the points they refer to
 * are removed or the collection is reset. It also re-raises the masked-state properties on every
 * change except a move. The best-score level sits in a private serialized property and is
 * recomputed on read when unset. WrScore and SrtScore are small result records whose numbers go
 * through NumberPrecisionConverter when serialized.
 */
using Common.Data.Aud.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.JsonConverters;
using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.Linq;

namespace Common.Data.Aud.Speech
{
    [JsonObject]
    public class SpeechCurveData : BaseMaskedAudiometryCurveData<SpeechDataPoint>
    {
        private ThresholdType m_thresholdType;
        private WordListType m_wordListType;
        private string m_listName;

        /// <summary>
        /// Stores the level of the point that LastScoredDataPoint returns; null means none has been
        /// chosen yet, and it is serialized so the choice survives a save and load.
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(NumberPrecisionConverter), 1, true)]
        private double? LastScoredLevel { get; set; }

        [JsonIgnore]
        public SpeechDataPoint LastScoredDataPoint
        {
            // When no level is stored, picks the point with the highest score and remembers its
            // level. The comparison is strict, so ties go to the later point, which in this
            // level-sorted list is the higher level: scores 60, 80 and 80 at 40, 50 and 60 dB pick
            // 60 dB. The getter then returns the first point at that level, or null if none
            // matches.
            get
            {
                if (LastScoredLevel == null && Count > 0)
                {
                    LastScoredLevel = this.Aggregate((p1, p2) => p1.Score > p2.Score ? p1 : p2)?.Level ?? 0d;
                }
                if (LastScoredLevel == null)
                    return null;
                return this.FirstOrDefault(p => p.Level == LastScoredLevel);
            }

            // A null value maps to level 0; unless the curve is empty, this makes the setter
            // re-pick the best-scoring point instead of clearing. The notification fires only when
            // the stored level actually changes.
            set
            {
                var level = value?.Level ?? 0d;
                if (level == LastScoredLevel)
                    return;
                if (level == 0 && Count != 0)
                {
                    level = this.Aggregate((p1, p2) => p1.Score > p2.Score ? p1 : p2)?.Level ?? 0d;
                }
                LastScoredLevel = level;
                OnPropertyChanged(nameof(LastScoredDataPoint));
            }
        }

        /// <summary>
        /// Not serialized, and cleared by the collection handler when the referenced point leaves
        /// the collection.
        /// </summary>
        private SpeechDataPoint m_currentPoint;
        [JsonIgnore]
        public SpeechDataPoint CurrentDataPoint
        {
            get { return m_currentPoint; }
            set { SetProperty(value, ref m_currentPoint); }
        }

        [JsonIgnore]
        public bool IsBinaural => MaskingSignal == SignalType.Undefined && Earside.IsBinaural();

        public SpeechCurveData() : base()
        {
            CollectionChanged += OnCollectionChangedEvent;
        }

        internal SpeechCurveData(System.Windows.Threading.Dispatcher dispatcher) : base(dispatcher)
        {
            CollectionChanged += OnCollectionChangedEvent;
        }

        /// <summary>
        /// For Replace and Remove, each old item is checked by reference against the current point
        /// and by level against the stored best-score level. A match clears the current point, or
        /// makes LastScoredDataPoint re-pick from the points present when the event is handled.
        /// Reset clears both. Add needs no clean-up but still reaches OnDataChanged; only Move
        /// skips it, since the set of points is unchanged.
        /// </summary>
        private void OnCollectionChangedEvent(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Remove:
                    if (args.OldItems != null)
                    {
                        foreach (SpeechDataPoint dataPoint in args.OldItems)
                        {
                            if (dataPoint == m_currentPoint)
                                CurrentDataPoint = null;
                            if (dataPoint.Level == LastScoredLevel)
                                LastScoredDataPoint = null;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    CurrentDataPoint = null;
                    LastScoredDataPoint = null;
                    break;
            }
            if (args.Action != NotifyCollectionChangedAction.Move)
                OnDataChanged();
        }

        /// <summary>
        /// Overridable hook that re-announces IsMasked and HaveMasked, since both are computed from
        /// the points.
        /// </summary>
        protected virtual void OnDataChanged()
        {
            OnPropertyChanged(nameof(IsMasked));
            OnPropertyChanged(nameof(HaveMasked));
        }

        /// <summary> Tipo de curva obtenida en los recorridos, umbrales de srt o umbrales de wr </summary>
        [JsonProperty(Order = 1)]
        public ThresholdType ThresholdType
        {
            get { return m_thresholdType; }
            set { if (IsReadOnly) return; SetProperty(value, ref m_thresholdType); }
        }

        [JsonProperty(Order = 1)]
        public string ListName
        {
            get { return m_listName; }
            set { if (IsReadOnly) return; SetProperty(value, ref m_listName); }
        }

        [JsonProperty(Order = 1)]
        public WordListType WordListType
        {
            get { return m_wordListType; }
            set { if (IsReadOnly) return; SetProperty(value, ref m_wordListType); }
        }

        /// <summary>
        /// True when at least one point has a masking level, but never when there is no masking ear
        /// side or the curve is binaural.
        /// </summary>
        [JsonIgnore]
        public override bool HaveMasked
        {
            get
            {
                if (m_maskingEarside == Earside.Undefined)
                    return false;
                if (IsBinaural)
                    return false;
                return this.Any(p => p.IsMasked);
            }
        }

        /// <summary>
        /// True when no point lacks a masking level, under the same ear-side and binaural checks;
        /// an empty curve with a masking ear side therefore counts as masked.
        /// </summary>
        [JsonIgnore]
        public bool IsMasked
        {
            get
            {
                if (m_maskingEarside == Earside.Undefined)
                    return false;
                if (IsBinaural)
                    return false;
                return !this.Any(p => !p.IsMasked);
            }
        }

        /// <summary>
        /// Same insertion rule as the SISI curve but keyed on level: the new point goes before the
        /// first point with a strictly higher level, or at the end.
        /// </summary>
        public void Add(SpeechDataPoint dataPoint)
        {
            var nextPoint = this.FirstOrDefault(n => n.Level > dataPoint.Level);
            if (nextPoint == null)
            {
                base.Add(dataPoint);
                return;
            }
            int curIndex = IndexOf(nextPoint);
            Insert(curIndex, dataPoint);
        }

        /// <summary>
        /// Copies base state and the settings. It assigns the stored level directly, so the clone
        /// keeps the same best-score choice without running the setter. It then re-adds a clone of
        /// each point through the sorting Add.
        /// </summary>
        public virtual void SetClone(SpeechCurveData clone)
        {
            base.SetClone(clone);
            clone.ThresholdType = m_thresholdType;
            clone.LastScoredLevel = LastScoredLevel;
            clone.WordListType = WordListType;
            clone.ListName = ListName;
            foreach (var point in this)
            {
                clone.Add((SpeechDataPoint)point.Clone());
            }
        }

        /// <summary>
        /// Builds tab-separated text: an optional label, the ear side, then for each point a level
        /// and score line, followed by one line per word with its weight as a percentage. Returns
        /// null for an empty curve. Example: a point at 50 dB scoring 75 with a word of weight 0.5
        /// yields 50dB, a tab and 75%, then the word text, a tab and 50%.
        /// </summary>
        public string ExportText(string label = null)
        {
            if (Count == 0)
                return null;
            string text = label != null ? label + "\t" : string.Empty;
            text += Earside.ToString();
            text += "\n";
            foreach (var point in this)
            {
                text += "\n";
                // The left/right form is used only when the curve is not on a single side and the
                // point has a masking level; it prints the level as L and the masking level as R.
                if (Earside.IsSingleSide() || !point.MaskingLevel.HasValue)
                {
                    text += string.Format("{0:N0}dB\t{1:N0}%", point.Level, point.Score);
                }
                else
                {
                    text += string.Format("L:{0:N0}dB R:{1:N0}dB\t{2:N0}%", point.Level, point.MaskingLevel, point.Score);
                }
                text += "\n\n";
                foreach (var word in point)
                {
                    if (word.Text != null)
                        text += word.Text + "\t";
                    text += string.Format("{0:N0}%\n", word.Weight * 100);
                }
            }
            return text;
        }

        /// <summary>
        /// Returns true on an exact audio mode match, and also, whatever the mode, when the
        /// transducer's speech RETSPL for these arguments is zero.
        /// </summary>
        public bool MatchAudioMode(AudioMode audioMode)
        {
            if (AudioMode == audioMode)
                return true;
            if (TransducerData?.Transducer != null && TransducerData.Transducer.GetRETSPL(SignalType.Speech, 0, false) == 0)
                return true;
            return false;
        }

        /// <summary>
        /// Orders by threshold type, then by transducer type; a null argument sorts after this
        /// curve. Transducer types only decide when both are present, because lifted comparisons
        /// with null are false. When neither key decides, the result depends only on this curve: -1
        /// if unaided, 1 if aided.
        /// </summary>
        public int CompareTo(SpeechCurveData cd)
        {
            if (this == cd)
                return 0;

            if (cd == null)
                return -1;
            if (ThresholdType < cd.ThresholdType)
                return -1;
            if (ThresholdType > cd.ThresholdType)
                return 1;
            if (TransducerData?.Type < cd.TransducerData?.Type)
                return -1;
            if (TransducerData?.Type > cd.TransducerData?.Type)
                return 1;
            if (!IsAided)
                return -1;
            return 1;
        }

        public override string ToString()
        {
            var text = string.Format("{0} {1}", m_thresholdType, m_earside);
            if (m_currentPoint != null)
                text += string.Format(", CurPoint: {0}", m_currentPoint);
            return text;
        }
    }

    public class WrScore
    {
        /// <summary>
        /// The second level goes to Level2 for a binaural score and to MaskingLevel otherwise;
        /// since IsBinaural is read from Level2, a binaural score built with a null second level
        /// reads back as monaural.
        /// </summary>
        public WrScore(double level, double score, double? level2 = null, bool isBinaural = false, AudStatus status = AudStatus.Valid)
        {
            Status = status;
            Level = level;
            Score = score;
            if (isBinaural)
                Level2 = level2;
            else
                MaskingLevel = level2;
        }

        [JsonProperty]
        public AudStatus Status { get; private set; }

        [JsonProperty]
        [JsonConverter(typeof(NumberPrecisionConverter), 1)]
        public double Score { get; private set; }

        [JsonProperty]
        [JsonConverter(typeof(NumberPrecisionConverter), 1)]
        public double Level { get; private set; }

        /// <summary>
        /// Utilizar solo si es monoaural, indica el enmascaramiento recibido sin importar el oido tapado
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(NumberPrecisionConverter), 1)]
        public double? MaskingLevel { get; private set; }

        /// <summary>
        /// Utilizar solo si es binaural, indica el nivel recibido cor el oido derecho
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(NumberPrecisionConverter), 1)]
        public double? Level2 { get; set; }

        [JsonProperty]
        public WrCalculationMethod Method { get; set; }

        [JsonProperty]
        public int? WordCount { get; set; }

        [JsonIgnore]
        public bool IsBinaural => Level2 != null;
    }

    /// <summary>
    /// Holds the status, score, level and masking level given to the constructor behind private
    /// setters marked for JSON, while Method and WordCount stay publicly settable.
    /// </summary>
    public class SrtScore
    {
        public SrtScore(double level, double score, double? maskingLevel = null, AudStatus status = AudStatus.Valid)
        {
            Status = status;
            Level = level;
            Score = score;
            MaskingLevel = maskingLevel;
        }

        [JsonProperty]
        public AudStatus Status { get; private set; }

        [JsonProperty]
        [JsonConverter(typeof(NumberPrecisionConverter), 1)]
        public double Score { get; private set; }
        [JsonProperty]
        [JsonConverter(typeof(NumberPrecisionConverter), 1)]
        public double Level { get; private set; }
        [JsonProperty]
        [JsonConverter(typeof(NumberPrecisionConverter), 1)]
        public double? MaskingLevel { get; private set; }
        [JsonProperty]
        public SrtCalculationMethod Method { get; set; }
        [JsonProperty]
        public int? WordCount { get; set; }
    }
}
