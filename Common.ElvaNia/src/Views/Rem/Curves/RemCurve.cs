/*
 * Plots a view model's levels against its frequencies as a line, optionally with dot markers and,
 * for an ILsmCurveViewModel, a filled min/max band. Setting RemCurveViewModel goes through
 * ChangeViewModel, which clears and unhooks the old model, then subscribes to the new one and
 * builds points, style and highlight state. Later notifications are moved to the UI thread and
 * handled by property name: structural changes rebuild everything through CreateGraphPoints, while
 * same-length level changes go through UpdateValues. Each curve joins a RemCurve group on its
 * graph, so highlighting one fades the others.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Common.ElvaNia.Module.Helpers;
using Common.ElvaNia.Module.ViewModels.Rem;
using Seldavex.WpfGraph;

namespace Common.ElvaNia.Module.Views.Rem.Curves
{
    public class RemCurve : GraphCurve
    {
        /// <summary>
        /// Used both for IsFaded curves and for the non-highlighted curves in a group.
        /// </summary>
        private const double c_FadingTransparency = 0.25;
        private const double c_DefaultRangeTransparency = 0.3;
        /// <summary>
        /// Dots and range are child elements of this curve only while they hold content; the Clear
        /// helpers detach and empty them.
        /// </summary>
        private readonly GraphCanvas m_dots = new GraphCanvas();
        private readonly GraphCurve m_range = new GraphCurve();
        /// <summary>
        /// Thickness from before highlight widening, kept so it can be restored.
        /// </summary>
        private double? m_savedStrokeThickness = null;
        /// <summary>
        /// Set while ChangeViewModel writes the property itself, so the property callback does not
        /// run ChangeViewModel again.
        /// </summary>
        private bool m_suppressChangeViewModel = false;

        public static readonly DependencyProperty RemCurveViewModelProperty;

        static RemCurve()
        {
            RemCurveViewModelProperty = DependencyProperty.Register("RemCurveViewModel", typeof(IRemCurveViewModel),
                typeof(RemCurve), new PropertyMetadata(null, OnRemCurveViewModelPropertyCallback));

            // Transparency set on the curve is copied to dots and range so all parts fade
            // together.
            TransparencyProperty.AddOwner(typeof(RemCurve), new PropertyMetadata((s, e) =>
            {
                if (s is RemCurve remcurve)
                {
                    remcurve.m_dots.Transparency = (double) e.NewValue;
                    remcurve.m_range.Transparency = (double) e.NewValue;
                }
            }));
        }

        public RemCurve() : this(true)
        {
            
        }

        public RemCurve(bool liveCurve = true) : base(liveCurve)
        {
        }

        protected override void OnGraphChanged(Graph oldGraph, Graph newGraph)
        {
            // Group membership lets UpdateHighlights reach sibling curves on the same graph.
            oldGraph?.RemoveFromGroup(this);
            newGraph?.AddToGroup(this);
        }

        public virtual IRemCurveViewModel RemCurveViewModel
        {
            get => (IRemCurveViewModel)GetValue(RemCurveViewModelProperty);
            set => SetValue(RemCurveViewModelProperty, value);
        }

        private static void OnRemCurveViewModelPropertyCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (!(dependencyObject is RemCurve remCurve))
                return;

            if (!remCurve.m_suppressChangeViewModel)
                remCurve.ChangeViewModel(args.OldValue as IRemCurveViewModel, args.NewValue as IRemCurveViewModel);
        }

        protected virtual void ChangeViewModel(IRemCurveViewModel oldViewModel, IRemCurveViewModel newViewModel)
        {
            if (oldViewModel != null)
            {
                ClearGraph();
                oldViewModel.PropertyChanged -= OnRemCurveViewModelPropertyChanged;
            }

            m_suppressChangeViewModel = true;
            // Writing the property here keeps RemCurveViewModel in step when a subclass calls
            // ChangeViewModel from another property, as TargetCurve does.
            RemCurveViewModel = newViewModel;
            m_suppressChangeViewModel = false;

            if (newViewModel != null)
            {
                newViewModel.PropertyChanged += OnRemCurveViewModelPropertyChanged;

                // Stroke must be set before CreateGraphPoints, because CreateDot clones Stroke for
                // each dot's fill.
                Stroke = Graph.Freeze(new SolidColorBrush(newViewModel.Color ?? Colors.DarkGray));
                CreateGraphPoints(newViewModel);

                StrokeThickness = newViewModel.LineThickness;
                // Dashed curves use 4-unit dashes with 4-unit gaps.
                StrokeDashArray = newViewModel.IsDashed
                    ? new DoubleCollection()
                    { 4, 4 }
                    : null;
                UpdateHighlights();
            }
        }

        /// <summary>
        /// Fast path that writes Y values in place and expects the points and dots to already match
        /// the level count; the Levels handler checks the count before calling it.
        /// </summary>
        protected virtual void UpdateValues(IRemCurveViewModel remCurveViewModel = null)
        {
            if (remCurveViewModel == null)
                remCurveViewModel = RemCurveViewModel;

            double[] levels = remCurveViewModel?.Levels;
            if (levels == null)
                return;

            for (int i = 0; i < levels.Length; ++i)
                GraphPoints[i].Y = levels[i];

            // Dots exist only when ShowDots was set at build time, so they are updated only then.
            if (remCurveViewModel.ShowDots)
            {
                for (int i = 0; i < levels.Length; i++)
                    ((GraphElement)m_dots[i]).Y = levels[i];
            }

            UpdateRange();
        }
        private void OnRemCurveViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Marshal to the UI thread before touching any visual.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => { OnRemCurveViewModelPropertyChanged(sender, args); }));
                return;
            }

            var propName = args.PropertyName;
            switch (propName)
            {
                case nameof(IRemCurveViewModel.IsFaded):
                    // IsFaded picks 0.25, otherwise 1.0.
                    Transparency = RemCurveViewModel.IsFaded ? c_FadingTransparency : 1.0;
                    break;
                case nameof(IRemCurveViewModel.Color):
                    // A new color goes to the line, each dot's outline, and the range fill at half
                    // transparency and its outline.
                    var themeColor = Graph.Freeze(new SolidColorBrush(RemCurveViewModel.Color ?? Colors.DarkGray));
                    this.Stroke = themeColor;
                    foreach (GraphElement dot in m_dots.GraphElements)
                    {
                        Ellipse content = dot.Content as Ellipse;
                        content.Stroke = themeColor;
                    }
                    m_range.Fill = Graph.Freeze(themeColor.SetTransparency(0.5));
                    m_range.Stroke = themeColor;
                    break;
                case nameof(IRemCurveViewModel.LineThickness):
                    StrokeThickness = RemCurveViewModel.LineThickness;
                    break;
                case nameof(IRemCurveViewModel.IsHighlighted):
                    UpdateHighlights();
                    break;
                case nameof(IRemCurveViewModel.Frequencies):
                    CreateGraphPoints();
                    break;
                case nameof(IRemCurveViewModel.Levels):
                    // Same count updates in place, for example 31 points and 31 new levels; null
                    // levels or a new count, say 20, rebuild everything.
                    if (RemCurveViewModel.Levels == null || GraphPoints.Count != RemCurveViewModel.Levels.Length)
                        CreateGraphPoints();
                    else
                        UpdateValues();
                    break;
                case nameof(ILsmCurveViewModel.IsRangeShown):
                    UpdateRange();
                    break;
                case nameof(IRemCurveViewModel.ShowDots):
                    // Dots are created only during a build, so toggling them rebuilds the whole
                    // curve.
                    CreateGraphPoints();
                    break;
                case nameof(IRemCurveViewModel.IsDashed):
                    if (RemCurveViewModel.IsDashed)
                        StrokeDashArray = new DoubleCollection() { 4, 4};
                    else
                        StrokeDashArray = null;
                    break;
            }
        }

        /// <summary>
        /// Virtual so subclasses can clear their own extra parts too.
        /// </summary>
        protected virtual void ClearGraph()
        {
            GraphPoints?.Clear();
            ClearDots();
            ClearRange();
        }

        private void ClearDots()
        {
            // The count check avoids removing a child that was never added.
            if (m_dots.Count != 0)
            {
                Remove(m_dots);
                m_dots.Clear();
            }
        }

        private void ClearRange()
        {
            if (m_range.Count != 0)
            {
                Remove(m_range);
                m_range.Clear();
            }
        }

        /// <summary>
        /// Every build starts from a cleared curve; missing arrays or different lengths leave it
        /// empty.
        /// </summary>
        private void CreateGraphPoints(IRemCurveViewModel remCurveVm = null)
        {
            if (remCurveVm == null)
                remCurveVm = RemCurveViewModel;

            ClearGraph();

            if (remCurveVm?.Levels == null || remCurveVm.Frequencies == null)
                return;
            if (remCurveVm.Levels.Length != remCurveVm.Frequencies.Length)
                return;

            // Bulk adds are wrapped in SuppressNotifications; no path after this returns before
            // the matching false call.
            SuppressNotifications(true);

            for (var i = 0; i < remCurveVm.Levels.Length; i++)
            {
                GraphPoint graphPoint = new GraphPoint(remCurveVm.Frequencies[i], remCurveVm.Levels[i]);
                GraphPoints.Add(graphPoint);
            }

            if (remCurveVm.ShowDots)
            {
                for (var i = 0; i < remCurveVm.Levels.Length; i++)
                {
                    m_dots.Add(CreateDot(remCurveVm.Frequencies[i], remCurveVm.Levels[i]));
                }

                this.Add(m_dots);
            }

            // The band is built only for an LSM model with a Range; UpdateRange also checks
            // IsRangeShown.
            if (remCurveVm is ILsmCurveViewModel lsmCurveVm && lsmCurveVm.Range != null)
                UpdateRange();

            SuppressNotifications(false);
        }

        /// <summary>
        /// The band is one polygon: min values in frequency order, then max values in reverse. With
        /// 3 frequencies, points 0..2 hold min at f0, f1, f2 and points 3..5 hold max at f2, f1,
        /// f0.
        /// </summary>
        private void UpdateRange(ILsmCurveViewModel lsmCurveVm = null)
        {
            if (lsmCurveVm == null)
                lsmCurveVm = RemCurveViewModel as ILsmCurveViewModel;

            if (lsmCurveVm == null || !lsmCurveVm.IsRangeShown || lsmCurveVm.Range == null)
            {
                ClearRange();
                return;
            }

            var range = lsmCurveVm.Range;
            var rangeFrequencies = range.Frequencies;
            var rangeMin = range.Min;
            var rangeMax = range.Max;

            // Rebuild when the point count is not twice the frequency count; otherwise only Y
            // values change.
            if (m_range.GraphPoints.Count != rangeFrequencies.Length * 2)
            {
                SuppressNotifications(true);
                ClearRange();
                m_range.Path.Opacity = c_DefaultRangeTransparency;
                m_range.Fill = Graph.Freeze(new SolidColorBrush((lsmCurveVm.Color ?? Colors.DarkGray).SetTransparency(0.5)));
                m_range.Stroke = Graph.Freeze(new SolidColorBrush(lsmCurveVm.Color ?? Colors.DarkGray));
                for (var i = 0; i < rangeFrequencies.Length; i++)
                    m_range.Add(new GraphPoint(rangeFrequencies[i], rangeMin[i]));
                for (var i = rangeFrequencies.Length - 1; i >= 0; i--)
                    m_range.Add(new GraphPoint(rangeFrequencies[i], rangeMax[i]));
                // Inserted at the position of the curve's own Path, ahead of it in the children
                // order.
                Add(m_range, IndexOf(Path));
                SuppressNotifications(false);
            }
            else
            {
                for (int i = 0; i < rangeFrequencies.Length; i++)
                    m_range.GraphPoints[i].Y = rangeMin[i];
                var rangeMaxIndex = rangeFrequencies.Length - 1;
                // The max half starts right after the min half: with 3 frequencies, index 3 gets
                // rangeMax[2], 4 gets rangeMax[1] and 5 gets rangeMax[0], matching the build
                // order.
                var graphMaxIndex = rangeMax.Length;
                while (rangeMaxIndex >= 0)
                {
                    m_range.GraphPoints[graphMaxIndex].Y = rangeMax[rangeMaxIndex];
                    --rangeMaxIndex;
                    ++graphMaxIndex;
                }
            }
        }

        /// <summary>
        /// A 7x7 ellipse at the data point, filled with a copy of the current stroke and not
        /// clipped to the graph.
        /// </summary>
        private GraphElement CreateDot(double frequency, double level)
        {
            return new GraphElement
            {
                X = frequency,
                Y = level,
                Content = new Ellipse
                {
                    Width = 7,
                    Height = 7,
                    Fill = Stroke.Clone()
                },
                ClipToGraph = false,
                OrigoPosition = OPosition.OriginY,
            };
        }

        /// <summary>
        /// When this curve's model is highlighted, every other grouped curve with a stroke takes
        /// the fading transparency and this one widens by 1.5, for example 2 to 3. Otherwise every
        /// such curve returns to its IsFaded transparency and this one gets its saved thickness
        /// back.
        /// </summary>
        private void UpdateHighlights()
        {
            if (Graph == null)
                return;
            // Highlight changes touch sibling curves, so the method re-posts itself to the graph's
            // dispatcher.
            if (!Graph.Dispatcher.CheckAccess())
            {
                Graph.Dispatcher.BeginInvoke(new Action(UpdateHighlights));
                return;
            }
            var group = Graph.GetGroup<RemCurve>();
            if (group != null)
            {
                var enumerable = group.Where(n => n.Stroke != null);
                foreach (var remCurve in enumerable)
                {
                    if (RemCurveViewModel.IsHighlighted)
                    {
                        if (remCurve != this)
                            remCurve.Transparency = c_FadingTransparency;
                        else
                        {
                            m_savedStrokeThickness = StrokeThickness;
                            StrokeThickness = StrokeThickness * 1.5;
                        }
                    }
                    else
                    {
                        remCurve.Transparency = remCurve.RemCurveViewModel?.IsFaded == true ? c_FadingTransparency : 1.0;
                        if (remCurve == this && m_savedStrokeThickness.HasValue)
                        {
                            StrokeThickness = m_savedStrokeThickness.Value;
                            m_savedStrokeThickness = null;
                        }
                    }
                }
            }
        }
    }
}
