/*
 * Draws one half of an attack/release envelope as a graph curve, copying points from an
 * AttackReleaseCurveViewModel into GraphPoints and keeping them in step with its collections and
 * properties. Assigning the view model runs the property callback: it detaches from the old model,
 * clears points and dots, then loads either the attack or the release points depending on
 * CurveType. Release points are shifted left by the release start X, so the release curve starts
 * at zero. Highlighting works across every curve in the graph's group, which each curve joins in
 * OnGraphChanged.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Seldavex.WpfGraph;
using Common.ElvaNia.Module.ViewModels.Hit.AttackRelease;
using System.Collections.Generic;
using System.Windows.Shapes;


namespace Common.ElvaNia.Module.Views.Hit.Curves
{
    public class AttackReleaseCurve : GraphCurve
    {
        /// <summary>
        /// No change callback is registered, so CurveType is read only when the view model is
        /// assigned; set it first, because changing it later does not reload the points.
        /// </summary>
        public static readonly DependencyProperty CurveTypeProperty = DependencyProperty.Register("CurveType", typeof(CurveTypes), typeof(AttackReleaseCurve));

        public CurveTypes CurveType
        {
            get { return (CurveTypes)GetValue(CurveTypeProperty); }
            set { SetValue(CurveTypeProperty, value); }
        }

        public enum CurveTypes
        {
            Attack,
            Release
        }

        /// <summary>
        /// Group membership is what lets UpdateHighlighting find the sibling curves through
        /// GetGroup.
        /// </summary>
        protected override void OnGraphChanged(Graph oldGraph, Graph newGraph)
        {
            if (oldGraph != null)
                oldGraph.RemoveFromGroup(this);

            if (newGraph != null)
                newGraph.AddToGroup(this);
        }

        /// <summary>
        /// Used both for curves whose model is faded and for the other curves while one curve is
        /// highlighted.
        /// </summary>
        private const double c_FadingTransparency = 0.25;
        /// <summary>
        /// Start and end marker dots. They are created in the view model callback but are added to
        /// the graph only while the curve is highlighted.
        /// </summary>
        private readonly List<GraphContent> m_dots = new List<GraphContent>();
        /// <summary>
        /// Base thickness from the model; highlighting multiplies StrokeThickness by 1.2, and
        /// un-highlighting restores this value.
        /// </summary>
        private double m_savedStrokeThickness;
     

        public static readonly DependencyProperty AttackReleaseCurveViewModelProperty = DependencyProperty.Register("AttackReleaseCurveViewModel", typeof(AttackReleaseCurveViewModel), typeof(AttackReleaseCurve), new PropertyMetadata(null, OnCurveViewModelPropertyChangedCallback));
        public AttackReleaseCurveViewModel AttackReleaseCurveViewModel
        {
            get { return (AttackReleaseCurveViewModel)GetValue(AttackReleaseCurveViewModelProperty); }
            set { SetValue(AttackReleaseCurveViewModelProperty, value); }
        }

        private static void OnCurveViewModelPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var self = dependencyObject as AttackReleaseCurve;

            if (self == null)
                return;

            var oldVM = args.OldValue as AttackReleaseCurveViewModel;

            if (oldVM != null)
            {
                self.GraphPoints.Clear();
                // Dots can only be removed from a graph, so they are detached when one is present
                // and the list is cleared either way.
                if (self.Graph != null) self.m_dots.ForEach(n => self.Remove(n));
                self.m_dots.Clear();
                oldVM.PropertyChanged -= self.OnCurveViewModelPropertyChanged;
                if (oldVM.AttackPoints != null) oldVM.AttackPoints.CollectionChanged -= self.OnPointsCollectionChanged;
                if (oldVM.ReleasePoints != null) oldVM.ReleasePoints.CollectionChanged -= self.OnPointsCollectionChanged;
            }

            var curveVM = args.NewValue as AttackReleaseCurveViewModel;

            if (curveVM != null)
            {
                curveVM.PropertyChanged += self.OnCurveViewModelPropertyChanged;
                self.Stroke = Graph.Freeze(new SolidColorBrush(curveVM.Color ?? Colors.Black));
                self.StrokeThickness = self.m_savedStrokeThickness = curveVM.LineThickness;
                // m_dots is still empty here, so this call only updates stroke thickness and
                // transparency across the group.
                self.UpdateHighlighting();

                self.GraphPoints.Clear();

                if (self.CurveType == CurveTypes.Attack && curveVM.AttackPoints != null)
                {
                    curveVM.AttackPoints.CollectionChanged += self.OnPointsCollectionChanged;

                    // The bulk copy is bracketed by SuppressNotifications(true/false), the same
                    // pairing used for Reset in OnPointsCollectionChanged.
                    self.SuppressNotifications(true);

                    foreach (var p in curveVM.AttackPoints)
                    {
                        self.GraphPoints.Add(new GraphPoint(p.X, p.Y));
                    }

                    self.SuppressNotifications(false);

                    if (curveVM.AttackStartPoint != null) self.m_dots.Add(self.CreateDot(curveVM.AttackStartPoint.Value, curveVM.Color));
                    if (curveVM.AttackEndPoint != null) self.m_dots.Add(self.CreateDot(curveVM.AttackEndPoint.Value, curveVM.Color));
                }

                if (self.CurveType == CurveTypes.Release && curveVM.ReleasePoints != null)
                {
                    curveVM.ReleasePoints.CollectionChanged += self.OnPointsCollectionChanged;

                    // Example: ReleaseStartPoint X = 2.0 maps a point (2.5, 0.8) to (0.5, 0.8);
                    // with no start point the offset is 0.
                    var startP = curveVM.ReleaseStartPoint != null ? curveVM.ReleaseStartPoint.Value.X : 0;

                    self.SuppressNotifications(true);

                    foreach (var p in curveVM.ReleasePoints)
                    {
                        self.GraphPoints.Add(new GraphPoint(p.X - startP, p.Y));
                    }

                    self.SuppressNotifications(false);

                    // The dots are shifted by the same release offset as the line points.
                    if (curveVM.ReleaseStartPoint != null) self.m_dots.Add(self.CreateDot(curveVM.ReleaseStartPoint.Value.X - startP, curveVM.ReleaseStartPoint.Value.Y, curveVM.Color));
                    if (curveVM.ReleaseEndPoint != null) self.m_dots.Add(self.CreateDot(curveVM.ReleaseEndPoint.Value.X - startP, curveVM.ReleaseEndPoint.Value.Y, curveVM.Color));
                }
            }
        }

        private GraphContent CreateDot(Point p, Color? color)
        {
            return CreateDot(p.X, p.Y, color);
        }

        private GraphContent CreateDot(double time, double level, Color? color)
        {
            var shape = new GraphContent { X = time, Y = level, OrigoPosition = OPosition.RightBottom };

            // 7×7 circle filled with the model colour scaled by 1.5 through Color.Multiply, or
            // black when the model has no colour.
            shape.Content = new Ellipse() { Width = 7, Height = 7,
                Fill = color != null ? Graph.Freeze(new SolidColorBrush(Color.Multiply(color.Value, 1.5f))) : Brushes.Black };

            return shape;
        }

        /// <summary>
        /// Only Add and Reset are handled; Remove, Replace and Move leave GraphPoints unchanged.
        /// Release points are shifted by the same release offset used at first load.
        /// </summary>
        private void OnPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The offset is read from the model's current ReleaseStartPoint on every event, not
            // cached from the first load.
            var offset = CurveType == CurveTypes.Release && AttackReleaseCurveViewModel.ReleaseStartPoint != null ? AttackReleaseCurveViewModel.ReleaseStartPoint.Value.X : 0;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:

                    // NewItems must hold Point values. They are appended at the end of GraphPoints
                    // whatever the event's starting index.
                    foreach (Point p in e.NewItems)
                    {
                        GraphPoints.Add(new GraphPoint(p.X - offset, p.Y));
                    }

                    break;

                case NotifyCollectionChangedAction.Reset:

                    SuppressNotifications(true);

                    GraphPoints.Clear();

                    // sender is the collection that raised the event, and it is re-read in full to
                    // rebuild the curve.
                    foreach (Point p in sender as IEnumerable<Point>)
                    {
                        GraphPoints.Add(new GraphPoint(p.X - offset, p.Y));
                    }

                    SuppressNotifications(false);

                    break;
            }
        }

        private void OnCurveViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Events raised off the UI thread are re-posted to this element's dispatcher, and the
            // method then runs again with the same arguments.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnCurveViewModelPropertyChanged(sender, args)));
                return;
            }

            switch (args.PropertyName)
            {
                case "IsFaded":

                    // A faded curve drops to 0.25 transparency; otherwise it is fully opaque.
                    Transparency = AttackReleaseCurveViewModel.IsFaded ? c_FadingTransparency : 1;

                    break;

                case "Color":

                    Stroke = Graph.Freeze(new SolidColorBrush(AttackReleaseCurveViewModel.Color ?? Colors.Black));

                    // Existing dots take the plain Stroke brush, not the 1.5× colour that
                    // CreateDot uses.
                    foreach (var dot in m_dots)
                    {
                        var shape = dot.Content as System.Windows.Shapes.Shape;

                        if (shape != null)
                        {
                            shape.Fill = Stroke;
                        }
                    }

                    break;

                case "IsHighlighted":

                    UpdateHighlighting();

                    break;

                case "LineThickness":

                    StrokeThickness = m_savedStrokeThickness = AttackReleaseCurveViewModel.LineThickness;

                    break;

                case "IsShown":

                    // IsShown only hides or shows the dots through opacity; the line itself is not
                    // changed.
                    m_dots.ForEach(n => n.Opacity = AttackReleaseCurveViewModel.IsShown ? 1 : 0);

                    break;
            }
        }

        private void UpdateHighlighting()
        {
            if (Graph == null)
                return;

            if (!Graph.Dispatcher.CheckAccess())
            {
                Graph.Dispatcher.BeginInvoke(new Action(UpdateHighlighting));
                return;
            }

            var group = Graph.GetGroup<AttackReleaseCurve>(auto: false);

            // With no group, no curves are touched and the dots are neither added nor removed.
            if (group == null)
                return;

            // Curves without a stroke are skipped. A curve counts as this one's match when its
            // DataContext is this view model. Example while highlighted: the match goes from
            // thickness 2 to 2.4, and every other curve gets transparency 0.25.
            foreach (var c in group.Where(n => n.Stroke != null))
            {
                if (AttackReleaseCurveViewModel.IsHighlighted)
                {
                    if (c.DataContext == AttackReleaseCurveViewModel)
                    {
                        c.StrokeThickness *= 1.2;
                    }
                    else
                    {
                        c.Transparency = c_FadingTransparency;
                    }
                }
                else
                {
                    // When un-highlighting, each curve recomputes its transparency from its own
                    // model's IsFaded; only the matching curve gets its saved thickness back.
                    c.Transparency = c.AttackReleaseCurveViewModel?.IsFaded == true ? c_FadingTransparency : 1;

                    if (c.DataContext == AttackReleaseCurveViewModel)
                        c.StrokeThickness = m_savedStrokeThickness;
                }
            }

            // Dots appear on the graph only while this model is highlighted and are removed again
            // when it is not.
            if (AttackReleaseCurveViewModel.IsHighlighted)
            {
                if (Graph != null && m_dots.Count > 0)
                    m_dots.ForEach(n => Add(n, -1));
            }
            else
            {
                if (Graph != null && m_dots.Count > 0)
                    m_dots.ForEach(n => Remove(n));
            }
        }
    }
}
