/*
 * FIR filter whose delay line, sized at construction, keeps recent inputs between calls; each
 * output is the dot product of the coefficients with that history.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Seldavex.MvvmTools.Math
{
	/// <summary>
	/// Finite impulse response filter
	/// </summary>
	public class FIRFilter : IMathFilter
	{
		public FIRFilter(int order)
		{
			m_z = new double[order];
		}

		public FIRFilter(IList<double> a)
			: this(a.Count)
		{
			m_a = a;
		}

		public void Reset()
		{

		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public double Process(double x)
		{
			return Process(x, m_a);
		}

		public double this[double x] => Process(x, m_a);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public double Process(double x, IList<double> a)
		{
			double result = 0.0;
			// Walking down from the oldest tap lets each slot copy its newer neighbour before that
			// neighbour is overwritten. With a = {0.5, 0.5}, inputs 2 then 4 give 1 then 3.
			for (int i = a.Count - 1; i >= 0; i--)
			{
				m_z[i] = i > 0 ? m_z[i - 1] : x;
				result += a[i] * m_z[i];
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public IList<double> Process(IList<double> x)
		{
			double[] y = new double[x.Count];
			for (int i = 0; i < x.Count; i++)
			{
				y[i] = Process(x[i]);
			}
			return y;
		}

		private readonly IList<double> m_z, m_a;
	}
}
