/*
 * Gaze statistic kinds; Usual is first, so it is the zero default.
 */
namespace Common.ElvaNia.Module.ViewModels.Vng
{
    public enum GazeStatType
    {
        Usual,

        UsualLeft,

        UsualRight,

        Spv,
    }
}
