/*
 * Sample-by-sample filters with Reset; the generic form obtains a double from each T through getX.
 */
namespace Seldavex.MvvmTools.Math;

public interface IMathFilter
{
    double Process(double sample);
    void Reset();
}

public interface IMathFilter<T>
{
    T    Process(T sample, System.Func<T, double> getX);
    void Reset(); 
}
