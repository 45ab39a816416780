using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Seldavex.MvvmTools.Math
{
	using Math = System.Math;

	/// <summary>
	/// Interpolator that performs logarithmic interpolation
	/// between given X and Y data
	/// </summary>
	public class LogInterpolator : IInterpolator
	{
		public LogInterpolator()
		{

		}

		public LogInterpolator(
			IList<double> x,
			IList<double> y)
		{
			Init(x, y);
		}

		public LogInterpolator(LogInterpolator baseInterpolator, IList<double> y)
		{
			// Takes the base interpolator's already-logged x list by reference, so both share it.
			// y must have the same count.
			LogInit(baseInterpolator.m_x, y);
		}

		/// <summary>
		/// Initializes logarithmic interpolator
		/// </summary>
		/// <param name="x">X coordinates for data</param>
		/// <param name="y">Y coordinates for data</param>
		public void Init(IList<double> x, IList<double> y)
		{
			if (x.Count != y.Count || x.Count == 0)
			{
				throw new ArgumentException("LogInterpolator: invalid input arrays");
			}

			// x is stored as natural logs and queries are logged before comparison. All x must be
			// positive and ascending.
			m_x = x.Select(linX => Math.Log(linX)).ToArray();
			m_y = y;
			m_index = 0;
		}

		/// <summary>
		/// logX must already be in natural-log form, as Init produces it.
		/// </summary>
		public void LogInit(IList<double> logX, IList<double> y)
		{
			if (logX.Count != y.Count || logX.Count == 0)
			{
				throw new ArgumentException("LogInterpolator: invalid input arrays");
			}

			m_x = logX;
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
			// With a single point the table is constant.
			if (m_x.Count < 2)
			{
				return m_y[0];
			}

			x = Math.Log(x);
			int count = m_x.Count;
			// The scan restarts from the first point when x lies before the cursor, or when the
			// cursor has moved and x is below the last point.
			if ((m_index < count && x < m_x[m_index]) || (m_index != 0 && x < m_x[count - 1]))
			{
				m_index = 0;
			}

			while (m_index < count && x > m_x[m_index])
			{
				m_index++;
			}

			// Queries at or below the first point, or past the last point, clamp to the end
			// values. There is no extrapolation.
			if (m_index == 0)
			{
				return m_y[0];
			}
			if (m_index == count)
			{
				return m_y[count - 1];
			}

			if (x == m_x[m_index])
			{
				return m_y[m_index];
			}

			// Linear in log x. Between 100 Hz (y 0) and 1000 Hz (y 10), 316 Hz gives about 5.
			double t = (x - m_x[m_index - 1]) / (m_x[m_index] - m_x[m_index - 1]);

			return m_y[m_index - 1] + t * (m_y[m_index] - m_y[m_index - 1]);
		}

		/// <summary>
		/// Performs logarithmic interpolation between x1 and x2
		/// </summary>
		/// <param name="x">X function argument</param>
		/// <param name="x1">Leftside area boundary</param>
		/// <param name="y1">Leftside function value</param>
		/// <param name="x2">Rightside area boundary</param>
		/// <param name="y2">Rightside function value</param>
		/// <returns>Y value</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double CalculateY(double x, double x1, double y1, double x2, double y2)
		{
			// All three x must be positive, and x1 must differ from x2.
			x = Math.Log(x);
			x1 = Math.Log(x1);
			x2 = Math.Log(x2);
			var t = (x - x1) / (x2 - x1);

			return y1 + t * (y2 - y1);
		}

		/// <summary>
		/// Performs logarithmic interpolation between given coordinates
		/// </summary>
		/// <param name="x">X argument value</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double CalculateY(
			double x,
			Func<int> getLength, Func<int, double> getX, Func<int, double> getY)
		{
			int index = 0;
			return CalculateY(x, getLength, getX, getY, ref index);
		}

		/// <summary>
		/// Performs logarithmic interpolation between given coordinates
		/// </summary>
		/// <param name="x">X argument value</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double CalculateY(
			double x,
			Func<int> getLength, Func<int, double> getX, Func<int, double> getY,
			ref int index)
		{
			// index is read and updated. Passing back the last value resumes the forward scan for
			// ascending x. The index never moves backward, so for a smaller x it must be reset to
			// 0.
			var length = getLength.Invoke();

			if (length < 2)
			{
				return getY.Invoke(0);
			}

			// Raw x values are compared here. Logs are taken only when interpolating.
			while (index < length && getX.Invoke(index) < x)
			{
				index++;
			}

			if (index == 0)
			{
				return getY.Invoke(0);
			}
			if (index == length)
			{
				return getY.Invoke(length - 1);
			}

			var x12 = getX.Invoke(index);
			if (x == x12)
			{
				return getY.Invoke(index);
			}

			x = Math.Log(x);
			x12 = Math.Log(x12);
			var x11 = Math.Log(getX.Invoke(index - 1));
			var t = (x - x11) / (x12 - x11);

			return getY.Invoke(index - 1) + t * (getY.Invoke(index) - getY.Invoke(index - 1));
		}

		private IList<double> m_x;
		private IList<double> m_y;

		private int m_index;
	}
}
