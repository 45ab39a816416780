using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Seldavex.MvvmTools.Math
{
	using Math = System.Math;

	/// <summary>
	/// Approximates data to polynomial function
	/// </summary>
	public class PolynomialApproximator
	{
		/// <summary>
		/// Creates new instance
		/// </summary>
		public PolynomialApproximator()
		{

		}

		/// <summary>
		/// Creates and initializes new instance
		/// </summary>
		/// <param name="x">Data x values</param>
		/// <param name="y">Data y values</param>
		/// <param name="polynomOrder">Order of the approximating polynomial</param>
		public PolynomialApproximator(
			IList<double> x,
			IList<double> y,
			int polynomOrder = 3)
		{
			Initialize(x, y, polynomOrder);
		}

		/// <summary>
		/// Creates and initializes new instance
		/// </summary>
		/// <param name="data">Data x-y values</param>
		/// <param name="polynomOrder">Order of the approximating polynomial</param>
		public PolynomialApproximator(
			IList<(double x, double y)> data, 
			int polynomOrder = 3)
		{
			Initialize(data, polynomOrder);
		}

		/// <summary>
		/// Initializes the instance according ot the given parameters
		/// </summary>
		/// <param name="data">Data x-y values</param>
		/// <param name="polynomOrder">Order of the approximating polynomial</param>
		public void Initialize(
			IList<(double x, double y)> data, 
			int polynomOrder)
		{
			Destroy();

			// m_order holds the coefficient count, one more than the degree. Degree 3 gives 4
			// coefficients.
			m_order = polynomOrder + 1;
			m_data = data;

			Design();
		}

		/// <summary>
		/// Initializes the instance according ot the given parameters
		/// </summary>
		/// <param name="x">Data x values</param>
		/// <param name="y">Data y values</param>
		/// <param name="polynomOrder">Order of the approximating polynomial</param>
		public void Initialize(
			IList<double> x,
			IList<double> y,
			int polynomOrder)
		{
			if (x.Count != y.Count || x.Count == 0)
			{
				throw new ArgumentException("Approximator: invalid data size");
			}

			Initialize(
				x.Select((a, i) => (a, y[i])).OrderBy(b => b).ToArray(),
				polynomOrder);
		}

		/// <summary>
		/// Releases internal resources
		/// </summary>
		public void Destroy()
		{
			// Afterwards GetValue, GetError and GetCorrelation must wait for Initialize to run
			// again.
			Cleanup();

			m_coeffs = null;
			m_data = null;
		}

		/// <summary>
		/// Provides access to the approximated value at the given point
		/// </summary>
		/// <param name="x">Input X value</param>
		/// <returns>Approximated Y value</returns>
		public double this[double x] => GetValue(x);

		/// <summary>
		/// Calculates approximated value
		/// </summary>
		/// <param name="x">Input X value</param>
		/// <returns>Approximated Y value</returns>
		public double GetValue(double x)
		{
			double v = 0.0;
			// Horner evaluation from the highest coefficient: c0 + x*(c1 + x*(c2 + ...)).
			for (int j = m_order - 1; j > 0; j--)
			{
				v = (v + m_coeffs[j]) * x;
			}
			return (v + m_coeffs[0]);
		}

		/// <summary>
		/// Calculates approximation error
		/// </summary>
		public double GetError()
		{
			double rms = 0.0;
			for (int i = 0; i < m_data.Count; i++)
			{
				double dy = GetValue(m_data[i].x) - m_data[i].y;
				rms += dy * dy;
			}

			// Same measure as the exponential/log fitter: root of the summed squared residuals
			// over n + 1.
			return Math.Sqrt(rms) / (m_data.Count + 1);
		}

		/// <summary>
		/// Calculates correlation of the function
		/// </summary>
		public double GetCorrelation()
		{
			double a, b, sb = 0.0, sf = 0.0, sff = 0.0, sbb = 0.0, sbf = 0.0;
			int n = m_data.Count;
			for (int i = 0; i < n; i++)
			{
				a = m_data[i].y;
				b = GetValue(m_data[i].x);
				sb += a;
				sf += b;
				sff += a * a;
				sbb += b * b;
				sbf += a * b;
			}

			a = sbf - (sb * sf) / n;
			b = (sff - ((sb * sb) / n)) * (sbb - ((sf * sf) / n));
			b = Math.Sqrt(b);

			if (b == 0.0)
			{
				return 1.0;
			}

			return a / b;
		}

		/// <summary>
		/// Estimates the coefficients of approximating polynomial
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void Design()
		{
			// A degree of -1 would leave no coefficients.
			if (m_order == 0)
			{
				throw new ArgumentException("Approximator: invalid polynom order");
			}

			var order = m_order;
			m_coeffs = new double[order];
			m_left = new double[order * 2];
			m_right = new double[order];
			m_matrix = new double[order, order];

			for (int i = 0; i < m_data.Count; ++i)
			{
				var x = m_data[i].x;
				var y = m_data[i].y;
				var f = 1.0;

				// Builds sums of x^0..x^(2*order-1) in m_left and sums of y*x^0..y*x^(order-1) in
				// m_right. These are the moments of the normal equations.
				for (int j = 0; j < (order << 1); ++j)
				{
					if (j < order)
					{
						m_right[j] += y;
						y *= x;
					}

					m_left[j] += f;
					f *= x;
				}
			}

			for (int i = 0; i < order; i++)
			{
				for (int j = 0; j < order; j++)
				{
					// Entry (i, j) of the normal matrix is the sum of x^(i+j).
					m_matrix[i, j] = m_left[i + j];
				}
			}

			// Solving overwrites m_matrix and m_right in place. Only the coefficients are kept
			// afterwards.
			DesignGauss(order, m_matrix, m_right, m_coeffs);
			Cleanup();
		}

		/// <summary>
		/// Gaussian elimination with no row swaps. It needs at least as many distinct x values as
		/// coefficients, or a pivot becomes zero.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void DesignGauss(int order, double[,] left, double[] right, double[] result)
		{
			for (int i = 0; i < order - 1; i++)
			{
				for (int j = i + 1; j < order; j++)
				{
					// The negated multiplier is stored in the eliminated slot below the diagonal.
					// Back substitution reads only the diagonal and the entries above it.
					left[j, i] = -left[j, i] / left[i, i];
					for (int k = i + 1; k < order; k++)
					{
						left[j, k] += left[j, i] * left[i, k];
					}
					right[j] += left[j, i] * right[i];
				}
			}

			// Back substitution from the last unknown upward.
			result[order - 1] = right[order - 1] / left[order - 1, order - 1];
			for (int i = order - 2; i >= 0; i--)
			{
				var y = right[i];
				for (int j = i + 1; j < order; j++)
				{
					y -= result[j] * left[i, j];
				}
				result[i] = y / left[i, i];
			}
		}

		private void Cleanup()
		{
			m_left = null;
			m_right = null;
			m_matrix = null;
		}

		private int m_order;
		private double[] m_coeffs, m_left, m_right;
		private double[,] m_matrix;

		private IList<(double x, double y)> m_data;
	}
}
