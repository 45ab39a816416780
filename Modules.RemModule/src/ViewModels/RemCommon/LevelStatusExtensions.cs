/*
 * Gives LevelStatus values yes/no checks for use in conditions. IsPercent and IsPercentage test
 * the same value, Percentage, so either name gives the same answer.
 */
namespace Modules.RemModule.ViewModels.RemCommon
{
    public static class LevelStatusExtensions
    {
        public static bool IsPercent(this LevelStatus levelStatus)
        {
            return levelStatus == LevelStatus.Percentage;
        }

        public static bool IsPercentage(this LevelStatus levelStatus)
        {
            return levelStatus == LevelStatus.Percentage;
        }

        public static bool IsDB(this LevelStatus levelStatus)
        {
            return levelStatus == LevelStatus.DB;
        }

        public static bool IsHidden(this LevelStatus levelStatus)
        {
            return levelStatus == LevelStatus.Hidden;
        }
    }
}
