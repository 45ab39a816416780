using System.Windows.Media;

namespace Seldavex.WpfGraph
{
    /// <summary>
    /// A point of a curve in graph coordinates. The curve keeps <see cref="LineSegment"/> at the
    /// point's screen position.
    /// </summary>
    public interface IGraphPoint
    {
        double X { get; }

        double Y { get; }

        LineSegment LineSegment { get; }

        IGraphCurve GraphCurve { get; set; }
    }
}
