/*
 * Caloric statistic kinds; RightCool is first, so it is the zero default.
 */
namespace Common.ElvaNia.Module.ViewModels.Vng
{
    public enum CaloricStatType
    {
        RightCool,
        LeftCool,
        RightWarm,
        LeftWarm,
        PodView,
        Butterfly,
    }
}
