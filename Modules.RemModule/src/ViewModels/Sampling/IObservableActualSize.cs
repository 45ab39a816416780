namespace Modules.RemModule.ViewModels.Sampling
{
    /// <summary>
    /// A view model that is told the size its view is drawn at (bound one way to source from the
    /// view's FrameworkElementHelper.ActualWidth/ActualHeight).
    /// </summary>
    public interface IObservableActualSize
    {
        double ActualWidth { get; set; }
        double ActualHeight { get; set; }
    }
}
