/*
 * Fits an exponential curve (y = k1·base^(k2·x)) or a logarithmic curve (y = k1 + k2·log x) to
 * sample points by least squares, then evaluates it. Initialize stores the points and Design sets
 * k1 and k2. GetError and GetCorrelation reread the stored points, so they need a prior
 * Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Seldavex.MvvmTools.Math
{
	using Math = System.Math;

	/// <summary>
	/// Approximates range of data to function with exponential / logarithmic shape
	/// </summary>
	public class ExpLogApproximator
	{
		public enum Type
		{
			Undefined,
			Exp10,
			ExpE,
			Log10,
			LogE,
		}

		public ExpLogApproximator()
		{

		}

		public ExpLogApproximator(
			Type type, 
			IList<double> x, 
			IList<double> y)
		{
			Initialize(type, x, y);
		}

		public ExpLogApproximator(
			Type type, 
			IList<(double x, double y)> data)
		{
			Initialize(type, data);
		}

		public void Initialize(
			Type type, 
			IList<(double x, double y)> data)
		{
			Destroy();

			m_type = type;
			m_data = data;

			Design();
		}

		public void Initialize(
			Type type,
			IList<double> x,
			IList<double> y)
		{
			if (x.Count != y.Count || x.Count == 0)
			{
				throw new ArgumentException("Approximator: invalid data size");
			}

			// Pairs each x with its y and sorts by x, then by y on ties; the sorted copy becomes
			// the stored data.
			Initialize(
				type, 
				x.Select((a, i) => (a, y[i])).OrderBy(b => b).ToArray());
		}

		public void Destroy()
		{
			m_data = null;
		}

		public double this[double x] => GetValue(x);

		public double GetValue(double x)
		{
			switch (m_type)
			{
			// y = k1 * (10 ^ (k2 * x))
			case Type.Exp10: return m_k1 * Math.Pow(10.0, m_k2 * x);
			case Type.ExpE: return m_k1 * Math.Pow(Math.E, m_k2 * x);
			// y = k1 + k2 * log(x)
			case Type.Log10: return m_k1 + m_k2 * Math.Log10(x == 0 ? double.MinValue : x);
			case Type.LogE: return m_k1 + m_k2 * Math.Log(x == 0 ? double.MinValue : x);
			default: return 0.0;
			}
		}

		public double GetError()
		{
			double rms = 0.0;
			for (int i = 0; i < m_data.Count; i++)
			{
				double dy = GetValue(m_data[i].x) - m_data[i].y;
				rms += dy * dy;
			}

			// Root of the summed squared residuals divided by n + 1; e.g. residuals 3 and 4 give 5
			// / 3.
			return Math.Sqrt(rms) / (m_data.Count + 1);
		}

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

			// Pearson correlation between stored y values and fitted values: the covariance term
			// over the root of both variance terms.
			a = sbf - (sb * sf) / n;
			b = (sff - ((sb * sb) / n)) * (sbb - ((sf * sf) / n));
			b = Math.Sqrt(b);

			// Zero variance on either side, such as constant data, is reported as a perfect fit.
			if (b == 0.0)
			{
				return 1.0;
			}

			return a / b;
		}

		/// <summary>
		/// Calculates requested extrapolation function
		/// </summary>
		private void Design()
		{
			switch (m_type)
			{
			case Type.Exp10: ExpDesign(10, x => Math.Log10(x)); break;
			case Type.ExpE: ExpDesign(Math.E, x => Math.Log(x)); break;
			case Type.Log10: LogDesign(10, x => Math.Log10(x)); break;
			case Type.LogE: LogDesign(Math.E, x => Math.Log(x)); break;
			// Undefined has no fitting routine.
			default: throw new ArgumentException("Approximator: invalid type");
			}
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void ExpDesign(double logBase, Func<double, double> logFunc)
		{
			double sx = 0.0, sy = 0.0, sx2 = 0.0, sxy = 0.0;

			int n = m_data.Count;

			for (int i = 0; i < n; i++)
			{
				double xi = m_data[i].x;
				double yi = m_data[i].y;

				sx += xi;
				// Fits a straight line to log(y) against x, so every y must be positive for a
				// finite result.
				sy += logFunc.Invoke(yi);
				sx2 += xi * xi;
				sxy += xi * logFunc.Invoke(yi);
			}

			// y = k1 * (10 ^ (k2 * x))
			m_k2 = ((sx * sy) - (n * sxy)) / ((sx * sx) - (n * sx2));
			// The intercept is log of k1, so raising the base to it gives k1; points (0,1) and
			// (1,10) with base 10 give k2 = 1, k1 = 1.
			m_k1 = Math.Pow(logBase, (sy - m_k2 * sx) / n);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void LogDesign(double a, Func<double, double> logFunc)
		{
			double sx = 0.0, sx2 = 0.0, sy = 0.0, sxy = 0.0;

			int n = m_data.Count;
			for (int i = 0; i < n; i++)
			{
				sx += logFunc.Invoke(m_data[i].x);
				sx2 += Math.Pow(logFunc.Invoke(m_data[i].x), 2);
				sy += m_data[i].y;
				sxy += m_data[i].y * logFunc.Invoke(m_data[i].x);
			}

			// y = k1 + k2 * log(x)
			double det = (n * sx2 - sx * sx);
			// Solves the 2x2 normal equations for y against log x by Cramer's rule; det is zero
			// when all x are equal.
			m_k1 = ((sy * sx2) - (sx * sxy)) / det;
			m_k2 = ((n * sxy) - (sx * sy)) / det;
		}

		private Type m_type;
		private double m_k1, m_k2;

		private IList<(double x, double y)> m_data;
	}
}
