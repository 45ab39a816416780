// Stand-in for MathNet.Filtering.FIR.OnlineFirFilter (assembly MathNet.Filtering), outside code no
// registry serves. Written from its callers: a finite impulse response filter that keeps its
// delay line between calls, so a signal can be filtered block by block.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MathNet.Filtering.FIR
{
    /// <summary>
    /// Online FIR filter: y[n] = sum over k of c[k] * x[n - k].
    /// </summary>
    public class OnlineFirFilter
    {
        private readonly double[] m_coefficients;
        private readonly double[] m_buffer;
        private int m_offset;

        public OnlineFirFilter(IList<double> coefficients)
        {
            if (coefficients == null || coefficients.Count == 0)
                throw new ArgumentException("The filter needs at least one coefficient.", nameof(coefficients));

            m_coefficients = coefficients.ToArray();
            m_buffer = new double[m_coefficients.Length];
        }

        /// <summary>
        /// Filters one sample.
        /// </summary>
        public double ProcessSample(double sample)
        {
            m_offset = (m_offset == 0 ? m_buffer.Length : m_offset) - 1;
            m_buffer[m_offset] = sample;

            double result = 0;
            for (int k = 0, i = m_offset; k < m_coefficients.Length; k++, i++)
            {
                if (i == m_buffer.Length)
                    i = 0;
                result += m_coefficients[k] * m_buffer[i];
            }

            return result;
        }

        /// <summary>
        /// Filters a block of samples into a new array.
        /// </summary>
        public double[] ProcessSamples(double[] samples)
        {
            if (samples == null)
                return null;

            var result = new double[samples.Length];
            for (int i = 0; i < samples.Length; i++)
                result[i] = ProcessSample(samples[i]);
            return result;
        }

        /// <summary>
        /// Empties the delay line.
        /// </summary>
        public void Reset()
        {
            Array.Clear(m_buffer, 0, m_buffer.Length);
            m_offset = 0;
        }
    }
}
