using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Seldavex.MvvmTools.Math
{
	using Math = System.Math;

	/// <summary>
	/// Interpolator that performs cosine interpolation
	/// between given X and Y data
	/// </summary>
	public class CosineInterpolator : IInterpolator
	{
		public CosineInterpolator(bool log = false)
		{
			m_log = log;
		}

		public CosineInterpolator(
			IList<double> x, 
			IList<double> y, 
			bool log = false)
		{
			// Only this constructor checks the sizes. Init accepts any lists.
			if (x.Count != y.Count || x.Count == 0)
			{
				throw new ArgumentException("CosineInterpolator: invalid input arrays");
			}

			m_log = log;

			Init(x, y);
		}

		/// <summary>
		/// Initializes cosine interpolator
		/// </summary>
		/// <param name="x">X coordinates for data</param>
		/// <param name="y">Y coordinates for data</param>
		public void Init(IList<double> x, IList<double> y)
		{
			if (m_log)
			{
				// In log mode x is stored as natural logs and queries are logged too, so all x
				// must be positive.
				m_x = x.Select(linX => Math.Log(linX)).ToList();
			}
			else
			{
				m_x = x;
			}
			m_y = y;
			m_index = 0;
		}

		public double this[double x] => CalculateY(x);

		/// <summary>
		/// Performs interpolation
		/// </summary>
		/// <param name="x">X function argument</param>
		/// <returns>Y value</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public double CalculateY(double x)
		{
			if (m_log)
			{
				x = Math.Log(x);
			}

			// The cursor persists between calls and restarts at 0 only when x lies before it, so
			// ascending queries scan forward.
			if (m_index >= m_x.Count || x < m_x[m_index])
			{
				m_index = 0;
			}

			int count = m_x.Count;
			while (m_index < count && x > m_x[m_index])
			{
				m_index++;
			}

			// Queries outside the table clamp to the end values.
			if (m_index == 0)
			{
				return m_y[0];
			}
			if (m_index >= count)
			{
				return m_y[count - 1];
			}

			if (x == m_x[m_index])
			{
				return m_y[m_index];
			}

			// interpolate
			var t = (x - m_x[m_index - 1]) / (m_x[m_index] - m_x[m_index - 1]);
			// Cosine weight: t = 0.5 gives 0.5 and t = 0.25 gives about 0.146. The curve is
			// flatter near each point than linear interpolation.
			var c2 = (1.0 - Math.Cos(t * Math.PI)) / 2.0; // cos
			var c1 = 1.0 - c2;
			return m_y[m_index - 1] * c1 + m_y[m_index] * c2;
		}

		private int m_index;
		private IList<double> m_x;
		private IList<double> m_y;

		private readonly bool m_log;
	}
}
