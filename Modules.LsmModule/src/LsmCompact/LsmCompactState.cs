namespace Modules.LsmModule.ViewModels.LsmCompact
{
    /// <summary>
    /// What the compact window shows: the audiogram, or the live speech map as peaks or as LTAS.
    /// </summary>
    public enum LsmCompactState
    {
        Undefined,
        Aud,
        Peaks,
        Ltas
    }
}
