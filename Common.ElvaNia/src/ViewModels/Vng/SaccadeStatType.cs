/*
 * Saccade statistic kinds; Usual is first, so it is the zero default.
 */
namespace Common.ElvaNia.Module.ViewModels.Vng
{
    public enum SaccadeStatType
    {
        Usual,

        UsualLeft,

        UsualRight,

        Latency,

        Velocity,

        Accuracy,
    }
}
