/*
 * Averaging methods for measurements, with no explicit numbers, so each value is its position
 * counted from 0.
 */
namespace Common.Interfaces.Core.RemHit
{
    public enum AveragingMode
    {
        None,
        Exponential,
        ExponentialLinear,
        Ltas,
        LtasLinear,
        Rms,
        TimeAverage,
        Iacle,
        Maximum,
        Stabilized,
        FixedTone,
        Hold
    }
}
