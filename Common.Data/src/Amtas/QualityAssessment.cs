/*
 * Holds a set of quality metrics, each a QualityValue that pairs a value with its percentile,
 * along with a status string. Every property setter routes through the inherited SetProperty
 * instead of assigning its backing field directly.
 */
using Common.Data.Helpers;

namespace Common.Data.Amtas
{
    public class QualityAssessment : ObservableData
    {
        private QualityValue m_predictedAvgAbsDiff;

        public QualityValue PredictedAvgAbsDiff
        {
            get { return m_predictedAvgAbsDiff; }
            // QualityValue is a struct, so a caller cannot change Value or Percentile in place
            // through this property. They must read a copy, edit it and assign the whole value
            // back, which goes through SetProperty again.
            set { SetProperty(value, ref m_predictedAvgAbsDiff); }
        }

        private QualityValue m_maskerAlertRate;

        public QualityValue MaskerAlertRate
        {
            get { return m_maskerAlertRate; }
            set { SetProperty(value, ref m_maskerAlertRate); }
        }

        private QualityValue m_timePerTrial;

        public QualityValue TimePrTrail
        {
            get { return m_timePerTrial; }
            set { SetProperty(value, ref m_timePerTrial); }
        }

        private QualityValue m_falseAlarms;

        public QualityValue FalseAlarms
        {
            get { return m_falseAlarms; }
            set { SetProperty(value, ref m_falseAlarms); }
        }

        private QualityValue m_avgTestRetestDiff;

        public QualityValue AvgTestRetestDiff
        {
            get { return m_avgTestRetestDiff; }
            set { SetProperty(value, ref m_avgTestRetestDiff); }
        }

        private QualityValue m_qcFails;

        public QualityValue QcFails
        {
            get { return m_qcFails; }
            set { SetProperty(value, ref m_qcFails); }
        }

        private QualityValue m_abgAbove35;

        private QualityValue m_abgBelowMinus10;

        public QualityValue AbgBeloweMinus10
        {
            get { return m_abgBelowMinus10; }
            set { SetProperty(value, ref m_abgBelowMinus10); }
        }


        public QualityValue AbgAbove35
        {
            get { return m_abgAbove35; }
            set { SetProperty(value, ref m_abgAbove35); }
        }

        /// <summary>
        /// Stays null until assigned, while each QualityValue field starts with Value and
        /// Percentile at 0.
        /// </summary>
        private string m_status;

        public string Status
        {
            get { return m_status; }
            set { SetProperty(value, ref m_status); }
        }

    }


    /// <summary>
    /// A mutable value type: a default instance has both numbers at 0, and each read or assignment
    /// yields an independent copy.
    /// </summary>
    public struct QualityValue
    {
        private double value;

        public double Value
        {
            get { return value; }
            set { this.value = value; }
        }

        private double percentile;

        public double Percentile
        {
            get { return percentile; }
            set { percentile = value; }
        }
    }
}
