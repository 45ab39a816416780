/*
 * Holds one biquad filter section as six coefficients in a single array, with the A coefficients
 * in slots 0 to 2 and the B coefficients in slots 3 to 5. The A and B getters return new
 * three-element copies. Their setters copy three values into the stored array in place, so AB, A
 * and B all read and write m_coeffs.
 */
using System;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using Common.Interfaces.JsonConverters;


namespace Common.Interfaces.Core.Common
{
    public class BiquadPoint : ICloneable
    {
        public BiquadPoint()
        {
        }
        /// <summary>
        /// Stores the caller's array reference itself, so later changes the caller makes to that
        /// array show through AB, A and B.
        /// </summary>
        public BiquadPoint(double[] ab)
        {
            AB = ab;
        }
        /// <summary>
        /// Copies the first three values of each argument into the default six-slot array, a then
        /// b.
        /// </summary>
        public BiquadPoint(double[] a, double[] b)
        {
            A = a;
            B = b;
        }

        public double[] AB
        {
            get
            {
                return m_coeffs;
            }
            set
            {
                if (m_coeffs != value)
                {
                    m_coeffs = value;
                }

            }
        }
        public double[] A
        {
            get
            {
                double[] aCoefficients = new double[3];
                Array.Copy(m_coeffs, 0, aCoefficients, 0, 3);
                return aCoefficients;
            }
            set
            {		
                Array.Copy(value, 0, m_coeffs, 0, 3);
            }
        }

        public double[] B
        {
            get
            {
                double[] bCoefficients = new double[3];
                Array.Copy(m_coeffs, 3, bCoefficients, 0, 3);
                return bCoefficients;
            }
            set
            {
                Array.Copy(value, 0, m_coeffs, 3, 3);
            }
        }
        public object Clone()
        {
            // The clone gets its own copy of the coefficient array.
            return new BiquadPoint((double[])this.AB.Clone());
        }
        
 
        /// <summary>
        /// Six slots by default: three A coefficients followed by three B coefficients.
        /// </summary>
        private double[] m_coeffs = new double[2 * 3];
    }
}
