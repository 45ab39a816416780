/*
 * Defines a percentile curve, its per-frequency points and the data set that holds such curves.
 * The curve keeps the percentile list and a points array behind setters that go through
 * SetProperty, while each point is a plain object with no change notification of its own. On JSON
 * output the percentages, both LTAS values and the input percentiles are left out when null, and
 * the LTAS and percentile numbers pass through a precision converter given the argument 2.
 */
using Common.Data.Rem.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using System.Data;
using System.Windows.Threading;
using JsonConverters = Common.Interfaces.JsonConverters;

namespace Common.Data.Rem.Percentile
{
    public class PercentileCurveData : BaseRemCurveData
    {
        #region Private Fields

        private int[] m_percentiles;
        private PercentileDataPoint[] m_points;

		#endregion

		public int[] Percentiles
        {
            get => m_percentiles;
            set => SetProperty(value, ref m_percentiles);
        }

        public PercentileDataPoint[] Points
        {
            get => m_points;
            set => SetProperty (value, ref m_points);
        }

        /// <summary>
        /// Raises the Points change without replacing the array, for edits made to elements inside
        /// the existing array, since such edits never run the Points setter.
        /// </summary>
        public void NotifyPointsUpdated()
        {
            OnPropertyChanged("Points");
        }

    }

    public class PercentileDataPoint
    {
        private int m_frequency;
        private double? m_inputLtas;
        private double? m_outputLtas;
        private int[] m_percentages;
        private double[] m_inputPercentiles;
        private double[] m_outputPercentiles;

        public int Frequency
        {
            get => m_frequency;
            set => m_frequency = value;
        }

        [JsonProperty (NullValueHandling = NullValueHandling.Ignore)]
        public int[] Percentages
        {
            get => m_percentages;
            set => m_percentages = value;
        }

		[JsonProperty (NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter (converterType: typeof (JsonConverters.NumberPrecisionConverter), 2)]
		public double? InputLtas
        {
			get => m_inputLtas;
			set => m_inputLtas = value;
		}

		[JsonProperty (NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter (converterType: typeof (JsonConverters.NumberPrecisionConverter), 2)]
		public double? OutputLtas
        {
			get => m_outputLtas;
			set => m_outputLtas = value;
		}

		[JsonProperty (NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter (converterType: typeof (JsonConverters.NumberPrecisionConverter), 2)]
		public double[] InputPercentiles { get => m_inputPercentiles; set => m_inputPercentiles = value; }

		/// <summary>
		/// Unlike InputPercentiles, this property has no null-ignore setting, so a null value is
		/// still written to JSON.
		/// </summary>
		[JsonConverter (converterType: typeof (JsonConverters.NumberPrecisionConverter), 2)]
		public double[] OutputPercentiles { get => m_outputPercentiles; set => m_outputPercentiles = value; }

	}

	public class PercentileDataSet : BaseRemDataSet<PercentileCurveData>
    {
        /// <summary>
        /// Creates an instance of the Percentile data set.
        /// </summary>
        /// <remarks>
        /// This ctor is public ONLY to work with automated serialization.
        /// Use other constructors - it will remember the program version build time.
        /// </remarks>
        public PercentileDataSet() : this(null, null, TestId.Percentiles) { }

        /// <summary>
        /// The test id defaults to Percentiles; the parameterless constructor routes through here
        /// with a null session and row.
        /// </summary>
        internal PercentileDataSet(ISession session, DataRow dataRow, TestId testId = TestId.Percentiles) : base(session, dataRow)
        {
            TestId = testId;
        }
    }
}
