namespace Common.ElvaNia.Module.ViewModels.Rem
{
    /// <summary>
    /// REM curve data that carries the speech intelligibility index of its levels (0..1).
    /// </summary>
    public interface IRemSII
    {
        double? SII { get; }
    }
}
