namespace Seldavex.WpfGraph
{
    /// <summary>
    /// A graph's DataContext that wants to know the graph's size: the plot area and the whole
    /// control, in screen units.
    /// </summary>
    public interface IObservableGraphSize
    {
        void ActualSizeChanged(double graphWidth, double graphHeight, double actualWidth, double actualHeight);
    }
}
