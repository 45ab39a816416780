namespace Modules.AudModule.Tinnitus.ViewModels
{
    /// <summary>
    /// What a tinnitus store records for the selected signal: its pitch, its threshold or its
    /// minimum masking level.
    /// </summary>
    public enum TinnitusMode
    {
        Pitch,
        Threshold,
        MML
    }
}
