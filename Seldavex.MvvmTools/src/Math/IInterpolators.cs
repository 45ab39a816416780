/*
 * Interpolator kinds enum and a contract where Init takes x and y sample lists and CalculateY
 * evaluates at x.
 */
using System.Collections.Generic;

namespace Seldavex.MvvmTools.Math
{
    public enum InterpolatorType { Undefined, Linear, Log, Cosine, CubicSpline }

    public interface IInterpolator
    {
        void   Init(        IList<double> x, IList<double> y);
        double CalculateY(  double x);
    }
}
