namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// A window whose legend lists the curves of a REM test.
    /// </summary>
    public interface IRemLegendViewModel
    {
        BaseRemTestViewModel RemTestViewModel { get; }
    }
}
