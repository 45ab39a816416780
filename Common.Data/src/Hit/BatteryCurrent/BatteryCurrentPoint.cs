/*
 * Holds one pairing of an integer frequency with a double current, with both values readable and
 * writable through properties that store whatever they are given, unchecked.
 */
namespace Common.Data.Hit.BatteryCurrent {
    /// <summary>
    /// As a struct, assignment copies both fields, so setting a property on a copy leaves the
    /// original unchanged; default instances hold zero frequency and zero current.
    /// </summary>
    public struct BatteryCurrentPoint {
        private int m_frequency;
        private double m_current;

        public BatteryCurrentPoint(int frequency, double current) {
            m_frequency = frequency;
            m_current = current;
        }


        public int Frequency {
            get {
                return m_frequency;
            }
            set {
                m_frequency = value;
            }
        }

        public double Current {
            get {
                return m_current;
            }
            set {
                m_current = value;
            }
        }
    }
}
