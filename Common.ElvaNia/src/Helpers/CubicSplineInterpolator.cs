using System.Collections.Generic;

namespace Seldavex.MvvmTools.Math
{
    /// <summary>
    /// Natural cubic spline through the given points (x rising): smooth through every point, with
    /// no curvature at the ends. Outside the points it returns the first or last Y.
    /// </summary>
    public class CubicSplineInterpolator : IInterpolator
    {
        private IList<double> m_x;
        private IList<double> m_y;
        private double[] m_y2;

        public void Init(IList<double> x, IList<double> y)
        {
            m_x = x;
            m_y = y;
            var n = x.Count;
            m_y2 = new double[n];
            if (n < 3)
                return;

            // Tridiagonal solve for the second derivatives; both ends are held at zero.
            var u = new double[n];
            for (var i = 1; i < n - 1; i++)
            {
                var sig = (x[i] - x[i - 1]) / (x[i + 1] - x[i - 1]);
                var p = sig * m_y2[i - 1] + 2.0;
                m_y2[i] = (sig - 1.0) / p;
                var d = (y[i + 1] - y[i]) / (x[i + 1] - x[i]) - (y[i] - y[i - 1]) / (x[i] - x[i - 1]);
                u[i] = (6.0 * d / (x[i + 1] - x[i - 1]) - sig * u[i - 1]) / p;
            }
            m_y2[n - 1] = 0.0;
            for (var k = n - 2; k >= 0; k--)
                m_y2[k] = m_y2[k] * m_y2[k + 1] + u[k];
        }

        public double CalculateY(double x)
        {
            var n = m_x.Count;
            if (n == 0)
                return 0;
            if (x <= m_x[0])
                return m_y[0];
            if (x >= m_x[n - 1])
                return m_y[n - 1];
            if (n < 3)
                return m_y[0] + (m_y[1] - m_y[0]) * (x - m_x[0]) / (m_x[1] - m_x[0]);

            int lo = 0, hi = n - 1;
            while (hi - lo > 1)
            {
                var mid = (hi + lo) >> 1;
                if (m_x[mid] > x)
                    hi = mid;
                else
                    lo = mid;
            }
            var h = m_x[hi] - m_x[lo];
            var a = (m_x[hi] - x) / h;
            var b = (x - m_x[lo]) / h;
            return a * m_y[lo] + b * m_y[hi] + ((a * a * a - a) * m_y2[lo] + (b * b * b - b) * m_y2[hi]) * (h * h) / 6.0;
        }
    }
}
