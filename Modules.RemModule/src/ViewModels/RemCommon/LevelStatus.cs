namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// The unit the level control of a REM test shows: dB, dB of a calibrated signal (dBS), dB SPL
    /// of an uncalibrated one, a percentage of the signal's range, or no level at all.
    /// </summary>
    public enum LevelStatus
    {
        DB,
        DBS,
        DBSPL,
        Percentage,
        Hidden
    }
}
