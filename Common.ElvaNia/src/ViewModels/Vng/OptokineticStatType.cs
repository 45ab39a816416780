/*
 * Two optokinetic statistic kinds; Gain is the zero default.
 */
namespace Common.ElvaNia.Module.ViewModels.Vng
{
    public enum OptokineticStatType
    {
        Gain,
        Asymmetry,
    }
}
