/*
 * Holds one tympanometry curve: an observable collection of pressure and impedance points, plus
 * scalar results and settings for that curve. Points are added through the collection base.
 * CalculateCompliance then scans them and writes the highest-impedance point into Compliance and
 * EarPressure, so those values are current only when it runs after the points are in place. Every
 * property setter passes its own name to SetProperty.
 */
using System.Linq;
using System.Windows.Threading;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Data.Impedance.Tympanometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Newtonsoft.Json;

namespace Common.Data.Impedance.Tympanometry
{
    /// <summary>
    /// Because the type is a collection, this attribute makes Newtonsoft.Json write it as an object
    /// with its properties instead of as a bare array of points.
    /// </summary>
    [JsonObject]
    public class TympCurveData : AsyncObservableDataCollection<TympDataPoint>, ICurveData, ICurveDataComment
    {
        private int m_probeFrequency;
        /// <summary>
        /// Volume, Compliance, EarPressure and Gradient start at 0 rather than null, while
        /// SweepSpeed starts null.
        /// </summary>
        private double? m_volume = 0;
        private double? m_compliance = 0;
        private double? m_earPressure = 0;
        private double? m_gradient = 0;
        private double? m_sweepSpeed;
        private TympResultType m_tympResultType;
        private string m_comment;

        public TympCurveData()
        {
        }
        public TympCurveData(Dispatcher dispatcher) : base(dispatcher) { }

        public double? Volume
        {
            get => m_volume;
            set => SetProperty( value, ref m_volume, "Volume" );
        }
        public double? Compliance
        {
            get => m_compliance;
            set => SetProperty( value, ref m_compliance, "Compliance" );
        }

        public double? EarPressure
        {
            get => m_earPressure;
            set => SetProperty( value, ref m_earPressure, "EarPressure" );
        }
        public double? Gradient
        {
            get => m_gradient;
            set => SetProperty( value, ref m_gradient, "Gradient" );
        }

        /// <summary>
        /// Calculate compliance value from Tympanometry result data
        /// </summary>
        /// <returns>calculation success (true/false)</returns>
        public bool CalculateCompliance()
        {
            // With no points, both results are reset to 0 and false is returned; Volume and
            // Gradient are left alone.
            if ( Count <= 0 )
            {
                Compliance = 0;
                EarPressure = 0;
                return false;
            }

            // Keeps the running maximum by Impedance. On a tie p2 wins, so the later point is
            // chosen: impedances 0.4, 0.9, 0.9 select the third point.
            TympDataPoint point = this.Aggregate( (p1,
                p2) => p1.Impedance > p2.Impedance
                ? p1
                : p2 );

            Compliance = point.Impedance;
            EarPressure = point.Pressure;

            return true;
        }

        public int ProbeFrequency 
        { 
            // A stored 0, the default for a new curve, reads back as 226; any other value reads
            // back unchanged.
            get => ( m_probeFrequency == 0 ? 226 : m_probeFrequency );
            set => SetProperty( value, ref m_probeFrequency, "ProbeFrequency" );
        }
        public double? SweepSpeed
        {
            get => m_sweepSpeed;
            set => SetProperty( value, ref m_sweepSpeed, "SweepSpeed" );
        }
        public TympResultType TympResultType
        {
            get => m_tympResultType;
            set => SetProperty( value, ref m_tympResultType, "TympResultType" );
        }

        public string Comment
        {
            get => m_comment;
            set => SetProperty( value, ref m_comment, "Comment" );
        }

    }
}
