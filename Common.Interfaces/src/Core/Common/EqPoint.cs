/*
 * Represents one equalizer band as a filter type, frequency and level plus either a Q or a
 * bandwidth, and raises property-change notifications through PropertyChangeHelper. Q and
 * Bandwidth exclude each other: setting either one to a value clears the other. MakeQ and
 * MakeBandwidth convert between them with CalcQ and CalcBandwidth. For JSON, Level is passed
 * precision 4 and Q and Bandwidth precision 6 through NumberPrecisionConverter, and null values
 * are omitted. A point read from JSON with neither value gets Q = 1.0.
 */
using System;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using Common.Interfaces.JsonConverters;
using System.Runtime.Serialization;


namespace Common.Interfaces.Core.Common
{
    public class EqPoint : PropertyChangeHelper, ICloneable
    {
        /// <summary>
        /// Order matters: FilterTypeExtensions.IsHighOrder treats LowPassButterworth and every
        /// member declared after it as high order.
        /// </summary>
        public enum FilterType
        {
            Peak,
            LowPass,
            HighPass,
            LowShelf,
            HighShelf,
            Notch,
            Bandpass,
            Bandpass0,
            AllPass,
            LowPassButterworth,
            HighPassButterworth
        }

        private FilterType m_filter;
        private int m_frequency;
        private double m_level;
        private double? m_q;
        private double? m_bandwidth;

        public EqPoint()
        {
            m_filter = FilterType.Peak;
        }
        /// <summary>
        /// Q is copied through the field but Bandwidth through its setter, so a source holding a
        /// bandwidth makes the setter clear the copied Q.
        /// </summary>
        public EqPoint(EqPoint point)
        {
            m_filter = point.Filter;
            m_frequency = point.Frequency;
            m_level = point.Level;
            m_q = point.Q;
            Bandwidth = point.Bandwidth;
        }
        /// <summary>
        /// isCoeffQ decides whether coeffQorBandwidth goes to Q or to Bandwidth, and the other
        /// stays null. Fields are written directly, so no change notifications are raised.
        /// </summary>
        public EqPoint(FilterType filter, int frequency, double level, double coeffQorBandwidth = 1.0, bool isCoeffQ = true)
        {
            m_filter = filter;
            m_frequency = frequency;
            m_level = level;

            if (isCoeffQ)
            {
                m_q = coeffQorBandwidth;
            }
            else
            {
                m_bandwidth = coeffQorBandwidth;
            }
        }
        public EqPoint(int frequency, double level, double coeffQorBandwidth = 1.0, bool isCoeffQ = true)
            : this(EqPoint.FilterType.Peak, frequency, level, coeffQorBandwidth, isCoeffQ)
        {
        }

        public FilterType Filter { get => m_filter; set => SetProperty(value, ref m_filter); }
        public int Frequency { get => m_frequency; set => SetProperty(value, ref m_frequency); }
        [JsonConverter(typeof(NumberPrecisionConverter), 4)]
        public double Level { get => m_level; set => SetProperty(value, ref m_level); }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]

        [JsonConverter(typeof(NumberPrecisionConverter), 6)]

        public double? Q
        {
            get => m_q;
            // An unchanged value returns early, with no notification and Bandwidth left as it is.
            // A new non-null Q clears Bandwidth before the Q notification is raised.
            set
            {
                if (value == m_q)
                    return;

                m_q = value;

                if (value.HasValue)
                    Bandwidth = null;

                OnPropertyChanged(nameof(Q));
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]

        [JsonConverter(typeof(NumberPrecisionConverter), 6)]

        public double? Bandwidth
        {
            get => m_bandwidth;
            set
            {
                if (value == Bandwidth)
                    return;
                m_bandwidth = value;
                if (value.HasValue)
                    Q = null;

                OnPropertyChanged(nameof(Bandwidth));
            }
        }

        [JsonIgnore]
        public bool IsQ => Q.HasValue;
        [JsonIgnore]
        public bool IsBandwidth => m_bandwidth.HasValue;

        /// <summary>
        /// Turns an existing bandwidth into Q, and assigning Q then clears Bandwidth. When neither
        /// is set, nothing changes.
        /// </summary>
        public void MakeQ()
        {
            if (IsQ)
                return;

            if (Bandwidth.HasValue)
                Q = CalcQ(Bandwidth.Value);
        }

        public void MakeBandwidth()
        {
            if (IsBandwidth)
                return;

            if (Q.HasValue)
                Bandwidth = CalcBandwidth(Q.Value);
        }

        /// <summary>
        /// Example: bandwidth 1 gives a = 2 and Q = √2 / 1 ≈ 1.414. Bandwidth 0 makes a - 1 zero,
        /// and the result is positive infinity.
        /// </summary>
        public static double CalcQ(double bandwidth)
        {
            var a = Math.Pow(2.0, bandwidth);
            return Math.Sqrt(a) / (a - 1);
        }
        /// <summary>
        /// Inverse of CalcQ, where b is asinh(1 / (2q)). Example: q = 1.414 gives a ≈ 0.354 and b ≈
        /// 0.347, so the result is 2 / ln 2 × 0.347 ≈ 1.0.
        /// </summary>
        public static double CalcBandwidth(double q)
        {
            double a = 1.0 / (2.0 * q);
            double b = Math.Log(a + (Math.Sqrt((a * a) + 1.0)));

            return 2.0 / Math.Log(2.0) * b;
        }

        /// <summary>
        /// Properties are set through their setters in order. A non-null Bandwidth is assigned
        /// last, so its setter clears Q and the clone still holds only one of the two.
        /// </summary>
        public object Clone()
        {
            return new EqPoint()
            {
                Frequency = this.Frequency,
                Level = this.Level,
                Filter = this.Filter,
                Q = this.Q,
                Bandwidth = this.Bandwidth,
            };
        }

        /// <summary>
        /// Private JSON property, so a QorBandwidth key in the input fills Bandwidth. Json.NET
        /// honours ShouldSerializeQorBandwidth returning false and never writes this property.
        /// </summary>
        [JsonProperty]
        [CloneIgnore]
        private double? QorBandwidth { get => Bandwidth; set => Bandwidth = value; }
        public bool ShouldSerializeQorBandwidth()
        {
            return false;
        }

        /// <summary>
        /// Json.NET calls this after populating the object. A point that arrived with neither Q nor
        /// Bandwidth gets Q = 1.0, the constructors' default coefficient.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            if (!Q.HasValue)
            {
                if (!Bandwidth.HasValue)
                    Q = 1.0;
            }
        }

        /// <summary>
        /// Shows Q when it is set, otherwise the bandwidth, or 0 when both are null, for example
        /// "Peak, 1000Hz, -3.5dB, 0.7".
        /// </summary>
        public override string ToString()
        {
            return $"{m_filter}, {m_frequency}Hz, {m_level:N1}dB, {Q ?? Bandwidth.GetValueOrDefault()}";
        }
    }
}
