/*
 * Holds one sample of a tympanometry curve with pressure, impedance and phase, each set through
 * SetProperty. The constructors write the fields directly, and the two-value constructor leaves
 * Phase at 0.
 */
using System;
using Newtonsoft.Json;
using Common.Data.Helpers;

namespace Common.Data.Impedance.Tympanometry
{
    /// <summary>
    /// One point on a tympanometry result.
    /// </summary>
    public class TympDataPoint : ObservableData
    {
        private double m_pressure;
        private double m_impedance;
        private double m_phase;

        public TympDataPoint()
        {
        }
        public TympDataPoint( double pressure, double impedance )
        {
            m_pressure = pressure;
            m_impedance = impedance;
            m_phase = 0;
        }
        public TympDataPoint(double pressure,
            double impedance, double phase)
        {
            m_pressure = pressure;
            m_impedance = impedance;
            m_phase = phase;
        }
        public double Pressure
        {
            get => m_pressure;
            set => SetProperty( value, ref m_pressure, "Pressure" );
        }
        public double Impedance
        {
            get => m_impedance;
            set => SetProperty( value, ref m_impedance, "Impedance" );
        }
        public double Phase
        {
            get => m_phase;
            set => SetProperty( value, ref m_phase, "Phase" );
        }

        /// <summary>
        /// Treats Impedance and Phase as the two sides of a right triangle, so 3 and 4 give 5. With
        /// Phase at 0 it returns the absolute impedance.
        /// </summary>
        public double CalcModulus()
        {
            return Math.Sqrt( Impedance * Impedance + Phase * Phase );
        }
    }
}
