/*
 * Holds one SISI test curve as an ordered collection of points. Each point has a level, a
 * frequency, an optional masking level, optional presentation and detection counts, and a
 * modulation size. Add keeps the points sorted by ascending frequency, and Clone uses that same
 * Add, so the copy also comes out sorted. Every point setter, and the curve's ThresholdType
 * setter, quietly ignores writes while the object is read-only.
 */
using Common.Data.Aud.Common;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using System.Linq;

namespace Common.Data.Aud.Sisi
{
    [JsonObject]
    public class SisiCurveData : BaseAudiometryCurveData<SisiDataPoint>
    {
        private ThresholdType m_thresholdType;

        public SisiCurveData() : base()
        {
        }

        internal SisiCurveData(System.Windows.Threading.Dispatcher dispatcher) : base(dispatcher)
        {
        }

        public ThresholdType ThresholdType
        {
            get { return m_thresholdType; }
            // Returns without notifying when the object is read-only or the value is unchanged, so
            // listeners only see real changes.
            set { if (IsReadOnly) return; if (m_thresholdType == value) return; m_thresholdType = value; OnPropertyChanged("ThresholdType"); }
        }

        public void Add(SisiDataPoint dataPoint)
        {
            // Inserts before the first point whose frequency is strictly higher, which keeps
            // ascending order; a point whose frequency equals an existing one goes after it.
            // Example: with frequencies 500 and 2000 present, adding 1000 finds 2000 at index 1
            // and inserts there, while adding 4000 finds nothing and appends.
            var nextPoint = this.FirstOrDefault(n => n.Frequency > dataPoint.Frequency);
            if (nextPoint == null)
            {
                base.Add(dataPoint);
                return;
            }
            int curIndex = IndexOf(nextPoint);
            Insert(curIndex, dataPoint);
        }

        /// <summary>
        /// Builds a deep copy on the same dispatcher. SetClone copies the base state, then each
        /// point from a ToList snapshot is cloned and re-added through the sorting Add.
        /// </summary>
        public override object Clone()
        {
            var clone = new SisiCurveData(Dispatcher);
            SetClone(clone);
            clone.ThresholdType = m_thresholdType;
            var points = this.ToList();
            foreach (var point in points)
            {
                clone.Add((SisiDataPoint)point.Clone());
            }
            return clone;
        }
    }

    public class SisiDataPoint : ObservableData
    {
        public int Level
        {
            get { return m_level; }
            set { if (m_isReadOnly) return; SetProperty(value, ref m_level); }
        }
        public int Frequency
        {
            get { return m_frequency; }
            set { if (m_isReadOnly) return; SetProperty(value, ref m_frequency); }
        }

        /// <summary>
        /// Derived from MaskingLevel, so it is not written to JSON; a point counts as masked
        /// whenever any masking level is set, including zero.
        /// </summary>
        [JsonIgnore]
        public bool IsMasked => m_maskingLevel != null;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? MaskingLevel
        {
            get { return m_maskingLevel; }
            set { if (m_isReadOnly) return; SetProperty(value, ref m_maskingLevel); }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? PresentationCount
        {
            get { return m_presentationCount; }
            set { if (m_isReadOnly) return; SetProperty(value, ref m_presentationCount); }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? DetectionCount
        {
            get { return m_detectionCount; }
            set { if (m_isReadOnly) return; SetProperty(value, ref m_detectionCount); }
        }

        public double ModulationSize
        {
            get { return m_modulationSize; }
            set { if (m_isReadOnly) return; SetProperty(value, ref m_modulationSize); }
        }

        private int m_level;
        private int? m_maskingLevel;
        private int m_frequency;
        private int? m_presentationCount;
        private int? m_detectionCount;
        private double m_modulationSize;

        /// <summary>
        /// Resets only the two counts and leaves level, frequency, masking and modulation as they
        /// are; because it goes through the setters, it has no effect on a read-only point.
        /// </summary>
        public void Clear()
        {
            PresentationCount = null;
            DetectionCount = null;
        }
    }
}
