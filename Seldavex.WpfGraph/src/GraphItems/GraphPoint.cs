/*
 * Holds one curve point as X and Y dependency properties plus a LineSegment of its own that a
 * curve places in its figure. Changing X or Y, or attaching the point to a curve, calls that
 * curve's CalculateGraphPoint so the segment follows; a point with no curve only stores its
 * values.
 */
using System.Windows;
using System.Windows.Media;

namespace Seldavex.WpfGraph
{
    /// <summary>
    /// A graph point which you can add to a graph curve. It is just a coordinate but correct updates on correct scaling and panning.
    /// </summary>
    public class GraphPoint : UIElement, IGraphPoint
    {
        #region DependencyProperties

        public static readonly DependencyProperty XProperty = DependencyProperty.Register(nameof(X), typeof(double), typeof(GraphPoint),
            new FrameworkPropertyMetadata(0d, OnXPropertyChangedCallback));
        public static readonly DependencyProperty YProperty = DependencyProperty.Register(nameof(Y), typeof(double), typeof(GraphPoint),
            new FrameworkPropertyMetadata(0d, OnYPropertyChangedCallback));

        #endregion DependencyProperties

        #region Private Fields

        private readonly LineSegment m_lineSegment;
        private IGraphCurve m_graphCurve;

        #endregion Private Fields

        #region Constructor

        public GraphPoint()
        {
            // Created once and returned for the point's whole life, so a curve can find and remove
            // the segment by reference.
            m_lineSegment = new LineSegment { IsStroked = true };
        }

        public GraphPoint(Point point) : this()
        {
            // No curve is attached yet, so these callbacks compute nothing.
            X = point.X;
            Y = point.Y;
        }

        public GraphPoint(double x, double y) : this()
        {
            X = x;
            Y = y;
        }

        #endregion Constructor

        public object ContentTag { get; set; }

        #region Private Methods

        private static void OnXPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            (dependencyObject as GraphPoint)?.Recalculate();
        }

        private static void OnYPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs agrs)
        {
            (dependencyObject as GraphPoint)?.Recalculate();
        }

        #endregion Private Methods

        #region Implements IGraphPoint

        public double X
        {
            get => (double)GetValue(XProperty);
            set => SetValue(XProperty, value);
        }

        public double Y
        {
            get => (double)GetValue(YProperty);
            set => SetValue(YProperty, value);
        }

        public IGraphCurve GraphCurve
        {
            get => m_graphCurve;
            set
            {
                // Assigning the same curve again does nothing; assigning null detaches the point
                // without any calculation.
                if (m_graphCurve == value) return;

                m_graphCurve = value;
                m_graphCurve?.CalculateGraphPoint(this);
            }
        }

        public LineSegment LineSegment => m_lineSegment;

        private void Recalculate()
        {
            m_graphCurve?.CalculateGraphPoint(this);
        }

        public override string ToString()
        {
            // For example, X = 1.5 and Y = 2 give "1.5 : 2", with number formatting following the
            // current culture.
            return $"{X} : {Y}";
        }

        #endregion Implements IGraphPoint
    }
}
