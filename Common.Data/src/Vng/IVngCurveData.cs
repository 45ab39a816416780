using Common.Interfaces.Data;

namespace Common.Data.Vng
{
    /// <summary>
    /// A curve of an eye-tracking test, as held by <see cref="VngDataSet"/>: the sampled curves
    /// and the computed results alike.
    /// </summary>
    public interface IVngCurveData : ICurveData
    {
    }

    /// <summary>
    /// A computed result curve of an eye-tracking test, drawn by the statistic graph.
    /// </summary>
    public interface IVngStatCurveData : ICurveData
    {
    }
}
