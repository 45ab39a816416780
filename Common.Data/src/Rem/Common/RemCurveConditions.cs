/*
 * Holds the observable signal conditions of a REM curve: signal type, output type, level,
 * frequency and coupler mode. Each setter goes through SetProperty.
 */
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.JsonConverters;
using Newtonsoft.Json;

namespace Common.Data.Rem.Common
{
    /// <summary> REM Curve conditions </summary>
    public class RemCurveConditions : ObservableData
    {
        #region Fields
        private SignalType m_signalType;
        private RemOutputType m_outputType;
        /// <summary>
        /// The nullable level and frequency allow a condition to be left without a value.
        /// </summary>
        private double? m_signalLevel;
        private int? m_signalFrequency;
        /// <summary>
        /// When true, the measurement was taken in coupler mode.
        /// </summary>
        private bool m_inCoupler;
        #endregion

        #region Public
        /// <summary> Signal type </summary>
        public SignalType SignalType
        {
            get => m_signalType;
            set => SetProperty(value, ref m_signalType);
        }

        /// <summary> Output type </summary>
        public RemOutputType OutputType
        {
            get => m_outputType;
            set => SetProperty(value, ref m_outputType);
        }

        /// <summary> Signal level </summary>
        [JsonConverter(typeof(NumberPrecisionConverter), 2)]
        public double? SignalLevel
        {
            get => m_signalLevel;
            set => SetProperty(value, ref m_signalLevel);
        }

        /// <summary> Signal frequency </summary>
        public int? SignalFrequency
        {
            get => m_signalFrequency;
            set => SetProperty(value, ref m_signalFrequency);
        }

        /// <summary> In Coupler Mode </summary>
        public bool InCoupler
        {
            get => m_inCoupler;
            set => SetProperty(value, ref m_inCoupler);
        }
        #endregion
    }
}
