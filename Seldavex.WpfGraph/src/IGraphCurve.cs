namespace Seldavex.WpfGraph
{
    /// <summary>
    /// A curve that places its points on the screen.
    /// </summary>
    public interface IGraphCurve
    {
        void CalculateGraphPoint(IGraphPoint graphPoint);
    }
}
