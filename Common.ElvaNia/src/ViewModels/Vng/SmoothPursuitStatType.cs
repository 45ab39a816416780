/*
 * Three smooth pursuit statistic kinds; Gain is the zero default.
 */
namespace Common.ElvaNia.Module.ViewModels.Vng
{
    public enum SmoothPursuitStatType
    {
        Gain,
        Asymmetry,
        Phase,
    }
}
