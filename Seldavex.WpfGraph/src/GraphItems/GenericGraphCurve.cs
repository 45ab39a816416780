/*
 * Keeps a figure's line segments in step with an observable collection of graph points, where each
 * point owns one LineSegment. The curve inserts, removes and reorders those segments as the
 * collection reports changes, and rebuilds all of them on Reset or when the whole collection is
 * swapped. Setting a point's GraphCurve to this curve lets the point call back into
 * CalculateGraphPoint, which turns graph coordinates into screen coordinates through the inherited
 * CalculatePoint; the first point also sets the figure's StartPoint. The GraphPoints property
 * callback moves the CollectionChanged subscription from the old collection to the new one. When
 * the graph scale changes, every point is recalculated before the base handler runs.
 */
using Seldavex.MvvmTools.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Seldavex.WpfGraph
{
    /// <summary>
    /// Is an implementation of <see cref="BaseGraphCurve"/> but with a collection of graph points.
    /// </summary>
    public class GenericGraphCurve<TGraphPoint> : BaseGraphCurve, IGraphContent, IGraphCurve
        where TGraphPoint : IGraphPoint
    {
        #region Constructor

        public GenericGraphCurve()
        {
            // Assigning through the dependency property runs OnGraphPointsPropertyChangedCallback,
            // which hooks CollectionChanged; Add, Remove and Clear rely on this collection being
            // present.
            GraphPoints = new AsyncObservableCollection<TGraphPoint>();
        }

        /// <summary>
        /// A dynamic curve turns off device-pixel snapping and turns on layout rounding for its
        /// Path.
        /// </summary>
        public GenericGraphCurve(bool dynamicCurve) : this()
        {
            if (dynamicCurve)
            {
                Path.SnapsToDevicePixels = false;
                Path.UseLayoutRounding = true;
            }
        }

        #endregion Constructor

        #region Private Methods

        private void OnGraphPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Items are read through IGraphPoint, so incremental updates work for any
                    // point type.
                    int insertIndex = args.NewStartingIndex;
                    // For GraphPoint, setting GraphCurve calls back into CalculateGraphPoint, so
                    // the segment gets its screen point as it is attached.
                    foreach (IGraphPoint graphPoint in args.NewItems)
                    {
                        graphPoint.GraphCurve = this;
                        // A negative index means the notice gave no position, so the segment is
                        // appended; otherwise indices advance so several added items keep their
                        // order, e.g. start index 2 with two items puts them at 2 and 3.
                        if (insertIndex < 0)
                            Figure.Segments.Add(graphPoint.LineSegment);
                        else
                            Figure.Segments.Insert(insertIndex++, graphPoint.LineSegment);
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    // Segments are found by reference through each point's own LineSegment, so
                    // OldStartingIndex is not needed.
                    foreach (IGraphPoint oldItem in args.OldItems)
                    {
                        Figure.Segments.Remove(oldItem.LineSegment);
                        // Clearing the back reference stops later X/Y changes on the removed point
                        // from recalculating through this curve.
                        oldItem.GraphCurve = null;
                    }

                    // The first remaining point may now be a different one, so the start point is
                    // taken again; if no point is left it keeps its old value.
                    SetStartPoint();

                    break;

                case NotifyCollectionChangedAction.Replace:
                    foreach (IGraphPoint oldItem in args.OldItems)
                    {
                        Figure.Segments.Remove(oldItem.LineSegment);
                        oldItem.GraphCurve = null;
                    }

                    int replaceIndex = args.NewStartingIndex;
                    foreach (IGraphPoint newItem in args.NewItems)
                    {
                        newItem.GraphCurve = this;
                        if (replaceIndex < 0)
                            Figure.Segments.Add(newItem.LineSegment);
                        else
                            Figure.Segments.Insert(replaceIndex++, newItem.LineSegment);
                    }

                    SetStartPoint();

                    break;

                case NotifyCollectionChangedAction.Move:
                    // A Move notice carries one item, which is taken out and put back at its new
                    // position.
                    var movedItem = (IGraphPoint)args.OldItems[0];
                    Figure.Segments.Remove(movedItem.LineSegment);
                    Figure.Segments.Insert(args.NewStartingIndex, movedItem.LineSegment);
                    SetStartPoint();
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // Reset gives no item lists, so the whole figure is rebuilt from GraphPoints.
                    Recalculate();
                    break;
            }
        }

        private void OnGraphPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(Graph.ClipGeometry):
                    {
                        if (m_clipToGraph)
                            UpdateClip();
                        break;
                    }
            }
        }

        #endregion Private Methods

        #region Dependency Property Wrapper

        public static readonly DependencyProperty GraphPointsProperty = DependencyProperty.Register(nameof(GraphPoints), typeof(AsyncObservableCollection<TGraphPoint>), typeof(GenericGraphCurve<TGraphPoint>),
            new FrameworkPropertyMetadata(null, OnGraphPointsPropertyChangedCallback));

        public AsyncObservableCollection<TGraphPoint> GraphPoints
        {
            get => (AsyncObservableCollection<TGraphPoint>)GetValue(GraphPointsProperty);
            set => SetValue(GraphPointsProperty, value);
        }

        private static void OnGraphPointsPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // Detaches from the old collection before attaching to the new one, so a swapped-out
            // collection no longer edits this figure.
            if (!(dependencyObject is GenericGraphCurve<TGraphPoint> genericGraphCurve))
                return;

            if (args.OldValue is AsyncObservableCollection<TGraphPoint> oldPoints)
                oldPoints.CollectionChanged -= genericGraphCurve.OnGraphPointsCollectionChanged;

            if (args.NewValue is AsyncObservableCollection<TGraphPoint> newPoints)
                newPoints.CollectionChanged += genericGraphCurve.OnGraphPointsCollectionChanged;

            genericGraphCurve.Recalculate();
        }

        private void Recalculate()
        {
            // Segments are cleared first, so a null or empty collection leaves an empty figure.
            Figure.Segments.Clear();
            if (GraphPoints == null || GraphPoints.Count == 0)
                return;

            foreach (var item in GraphPoints)
            {
                var gp = (IGraphPoint)item;
                // Each segment's point is computed before it is added; setting GraphCurve
                // afterwards only recalculates a point whose curve actually changes.
                gp.LineSegment.Point = CalculatePoint(gp);
                Figure.Segments.Add(gp.LineSegment);
                gp.GraphCurve = this;
            }
        }

        /// <summary>
        /// With no argument, the first point of the collection supplies the start point.
        /// </summary>
        private void SetStartPoint(IGraphPoint graphPoint = null)
        {
            // If the is no graph point passed as a argument search the first point within the graph point list.
            if (graphPoint == null)
                graphPoint = (IGraphPoint)GraphPoints.FirstOrDefault();

            // Calculate the screen coordinates for the graph point
            if (graphPoint != null)
                Figure.StartPoint = CalculatePoint(graphPoint);
        }

        /// <summary>
        /// Called by points when their coordinates or curve change; the first point sets
        /// Figure.StartPoint as well as the point of its own segment.
        /// </summary>
        public void CalculateGraphPoint(IGraphPoint graphPoint)
        {
            if (Equals(graphPoint, GraphPoints.FirstOrDefault()))
                SetStartPoint(graphPoint);

            graphPoint.LineSegment.Point = CalculatePoint(graphPoint);
        }

        protected override void OnGraphScaleChanged()
        {
            // Scale changes can arrive before any collection is set, so a null collection is
            // skipped.
            if (GraphPoints == null) return;

            foreach (var item in GraphPoints)
            {
                var gp = (IGraphPoint)item;
                CalculateGraphPoint(gp);
            }

            base.OnGraphScaleChanged();
        }

        #endregion Dependency Property Wrapper

        #region Public Methods

        /// <summary>
        /// Correct working add method for the graph point collection which updates the line segments.
        /// </summary>
        public void Add(TGraphPoint point)
        {
            // Changes go through the collection so that its change notice, not this method,
            // updates the segments.
            GraphPoints.Add(point);
        }

        /// <summary>
        /// Remove method for the graph point collection.
        /// </summary>
        public bool Remove(TGraphPoint point)
        {
            return GraphPoints.Remove(point);
        }

        /// <summary>
        /// Replaces all points at once; the figure is rebuilt from the new collection.
        /// </summary>
        public void SetGraphPoints(IEnumerable<TGraphPoint> points)
        {
            // Assigning a new collection runs the property callback, which rewires the
            // subscription and rebuilds the figure.
            GraphPoints = new AsyncObservableCollection<TGraphPoint>(points);
        }

        /// <summary>
        /// Holds back the point collection's change notices while true; setting it back to false
        /// sends one Reset, which rebuilds the figure.
        /// </summary>
        public void SuppressNotifications(bool suppress)
        {
            GraphPoints.SuppressNotifications(suppress);
        }

        /// <summary>
        /// Graph point clear implementation aka line segments.
        /// </summary>
        public override void Clear()
        {
            // Clearing the collection lets the change handler drop the line segments.
            GraphPoints.Clear();
        }

        #endregion Public Methods
    }
}
