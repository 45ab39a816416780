using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Common.ElvaNia.Module.ViewModels.Hit;
using Seldavex.WpfGraph;

namespace Common.ElvaNia.Module.Views.Hit.Curves
{
    /// <summary>
    /// This class is used in the Hit control to represent the HTL curve of the right or left ear.
    /// </summary>
    public class HitCurve : LiveGraphCurve
    {
        /// <summary>
        /// Transparency value for the faded data.
        /// </summary>
        private const double c_FadingTransparency = 0.25;

        #region FrequencyBar

        /// <summary>
        /// The horizontal line drawn at the line level of the curve.
        /// </summary>
        private GraphLine m_graphLine;

        /// <summary>
        /// The vertical line that represents a frequency bar of a frequency that have no threshold.
        /// </summary>
        private GraphLine m_frequencyBar;

        #endregion FrequencyBar

        #region Bar

        /// <summary>
        /// The visual round dots of each threshold.
        /// </summary>
        private List<GraphContent> m_dots;

        /// <summary>
        /// The vertical lines for when thresholds are represented as bars.
        /// </summary>
        private List<GraphLine> m_barLines;

        #endregion Bar

        #region HitCurveViewModel

        /// <summary>
        /// Identifies the <see cref="HitCurveViewModel"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HitCurveViewModelProperty = DependencyProperty.Register(
            "HitCurveViewModel",
            typeof(IHitCurveViewModel),
            typeof(HitCurve),
            new PropertyMetadata(null, OnHitCurveViewModelPropertyCallback)
        );

        /// <summary>
        /// Gets or sets the view model to bind to.
        /// </summary>
        public IHitCurveViewModel HitCurveViewModel
        {
            get { return (IHitCurveViewModel)GetValue(HitCurveViewModelProperty); }
            set { SetValue(HitCurveViewModelProperty, value); }
        }

        /// <summary>
        /// Called when the <see cref="HitCurveViewModelProperty"/> is changed.
        /// </summary>
        /// <param name="dependencyObject">The object this instance belongs to.</param>
        /// <param name="args">The type <see cref="DependencyPropertyChangedEventArgs"/> containing the event date.</param>
        private static void OnHitCurveViewModelPropertyCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // The callback is static, so the instance comes from the dependency object; any other
            // owner type is ignored.
            var self = dependencyObject as HitCurve;
            if (self == null)
            {
                return;
            }

            // Detaches from the old view model before attaching the new one, so a replaced view
            // model no longer drives this curve through PropertyChanged.
            var oldValue = args.OldValue as IHitCurveViewModel;
            if (oldValue != null)
            {
                self.GraphPoints.Clear();

                if (self.Graph != null)
                {
                    self.m_dots?.ForEach(n => self.Remove(n));
                    self.m_barLines?.ForEach(n => self.Remove(n));
                }

                self.m_dots?.Clear();
                self.m_barLines?.Clear();
                
                oldValue.PropertyChanged -= self.OnHitCurveViewModelPropertyChanged;
            }

            var newValue = args.NewValue as IHitCurveViewModel;
            if (newValue != null)
            {
                // Subscribes first so that changes raised while the visuals are being built below
                // are not missed.
                newValue.PropertyChanged += self.OnHitCurveViewModelPropertyChanged;

                if (newValue.Color.HasValue)
                {
                    // Colour is applied before the points and dots are built, because CreateDot
                    // fills each dot with the current Stroke.
                    self.Stroke = Graph.Freeze(new SolidColorBrush(newValue.Color.Value));
                }

                self.CreateGraphPoints(newValue);
                self.CreateLine(newValue);
                self.CreateFrequencyBar(newValue);

                self.StrokeThickness = newValue.LineThickness;

                // Highlighting runs after StrokeThickness is set, so the highlighted curve
                // thickens from the view model's thickness and not from a stale value.
                self.UpdateHighlighting();
                
                // CreateLine builds the line from the view model, but its colour and thickness are
                // set again here only when a line exists.
                if (self.m_graphLine != null)
                {
                    if (newValue.Color.HasValue)
                    {
                        self.m_graphLine.Stroke = Graph.Freeze(new SolidColorBrush(newValue.Color.Value));
                    }
                    
                    self.m_graphLine.StrokeThickness = newValue.LineThickness;
                }
            }
        }

        #endregion HitCurveViewModel

        #region UseDots

        /// <summary>
        /// Identifies the <see cref="UseDots"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty UseDotsProperty = DependencyProperty.Register(
            "UseDots",
            typeof(bool),
            typeof(HitCurve),
            new PropertyMetadata(false, OnUseDotsPropertyCallback)
        );

        /// <summary>
        /// Gets or sets if the levels should be shown as dots.
        /// </summary>
        public bool UseDots
        {
            get { return (bool)GetValue(UseDotsProperty); }
            set { SetValue(UseDotsProperty, value); }
        }

        /// <summary>
        /// Called when the <see cref="UseDotsProperty"/> is changed.
        /// </summary>
        /// <param name="dependencyObject">The object this instance belongs to.</param>
        /// <param name="args">The type <see cref="DependencyPropertyChangedEventArgs"/> containing the event date.</param>
        private static void OnUseDotsPropertyCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var self = dependencyObject as HitCurve;
            if (self == null)
            {
                return;
            }

            // Remove old visual elements
            if ((bool)args.OldValue && self.m_dots != null)
            {
                // Without a graph the dots were never added, so only the list is dropped.
                if (self.Graph != null)
                {
                    self.m_dots.ForEach(n => self.Remove(n));
                }

                self.m_dots.Clear();
                self.m_dots = null;
            }

            // Create new visual elements
            if ((bool)args.NewValue)
            {
                // The list starts empty and is filled by rebuilding the points.
                self.m_dots = new List<GraphContent>();
                self.CreateGraphPoints(self.HitCurveViewModel);
            }

            self.UpdateValues();
        }

        /// <summary>
        /// Updates the rendering of the curve.
        /// </summary>
        private void UpdateValues()
        {
            UpdateValues(this.HitCurveViewModel);
        }

        /// <summary>
        /// Updates the rendering of the curve with the values in the specified view model.
        /// </summary>
        private void UpdateValues(IHitCurveViewModel hitCurveViewModel)
        {
            // Without Y values there is nothing to position, so the visuals keep their last state.
            if (hitCurveViewModel?.Y == null)
            {
                return;
            }

            if (hitCurveViewModel.IsFrequencyBar)
            {
                // Update frequency bar
                if (m_frequencyBar == null)
                {
                    CreateFrequencyBar(hitCurveViewModel);
                }
                else
                {
                    // A frequency bar uses only the first frequency and level; the bar stays
                    // vertical because X1 and X2 are always equal.
                    m_frequencyBar.X1 = m_frequencyBar.X2 = hitCurveViewModel.X[0];
                    m_frequencyBar.Y1 = hitCurveViewModel.Y[0];
                }

                return;
            }
            else if (hitCurveViewModel.ShowBars)
            {
                // Update bars
                if (m_barLines == null)
                {
                    CreateBarLines(hitCurveViewModel);
                }
                else
                {
                    // This assumes the bar list has one entry per Y value; a longer Y array than
                    // the bars would index past the list.
                    for (var i = 0; i < hitCurveViewModel.Y.Length; i++)
                    {
                        m_barLines[i].Y2 = hitCurveViewModel.Y[i];
                    }
                }
            }
            else
            {
                // Update GraphPoints and Dots
                for (var i = 0; i < hitCurveViewModel.Y.Length; i++)
                {
                    // Only levels change here; frequencies stay, so the point count must already
                    // match Y, which the "Y" handler checks before calling this.
                    this.GraphPoints[i].Y = hitCurveViewModel.Y[i];
                    if (m_dots != null)
                    {
                        m_dots[i].Y = hitCurveViewModel.Y[i];
                    }
                }
            }

            if (hitCurveViewModel.LineLevel != null && m_graphLine != null)
            {
                m_graphLine.Y1 = hitCurveViewModel.LineLevel.Value;
                m_graphLine.Y2 = hitCurveViewModel.LineLevel.Value;
            }
        }

        #endregion UseDots

        #region Graph

        /// <summary>
        /// This method gets called when the <see cref="GraphCanvas.Graph"/> has changed.
        /// </summary>
        protected override void OnGraphChanged(Graph oldGraph, Graph newGraph)
        {
            if (oldGraph != null)
            {
                // The group is what UpdateHighlighting walks, so leaving it stops this curve from
                // being faded by its neighbours.
                oldGraph.RemoveFromGroup(this);

                // Remove from bar offset helper
                var barOffsetHelper = BarOffsetHelper.GetOffsetHelper(oldGraph);
                if (barOffsetHelper != null)
                {
                    barOffsetHelper.Unregister(m_barLines);
                }

                oldGraph.PropertyChanged -= OnGraphPropertyChanged;
            }

            if (newGraph != null)
            {
                newGraph.AddToGroup(this);

                // Add to bar offset helper
                if (BarOffsetHelper.GetOffsetHelper(newGraph) == null)
                {
                    BarOffsetHelper.SetOffsetHelper(newGraph, new BarOffsetHelper());
                }

                if (m_barLines != null)
                {
                    BarOffsetHelper.GetOffsetHelper(newGraph).Register(m_barLines);
                }

                newGraph.PropertyChanged += OnGraphPropertyChanged;
            }
        }

        /// <summary>
        /// Updates the rendering of this graph.
        /// </summary>
        /// <param name="sender">The object that issued the event.</param>
        /// <param name="args">The type <see cref="PropertyChangedEventArgs"/> containing the event date.</param>
        private void OnGraphPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "MinY":
                    if (m_barLines != null)
                    {
                        // Bars start at the graph's lower bound, so they follow every change of
                        // MinY.
                        m_barLines.ForEach(n => n.Y1 = Graph.MinY);
                    }
                    break;
            }
        }

        /// <summary>
        /// Updates the rendering of the curve based on the changed property on the view model.
        /// </summary>
        /// <param name="sender">The object that issued the event.</param>
        /// <param name="args">The type <see cref="PropertyChangedEventArgs"/> containing the event date.</param>
        private void OnHitCurveViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // View model events may come from another thread; handling is moved to the UI thread
            // before any visual is touched.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnHitCurveViewModelPropertyChanged(sender, args)));
                return;
            }

            switch (args.PropertyName)
            {
                case "IsFaded":
                    // Fading shows at 25% opacity; the static Transparency callback passes the
                    // same value on to the dots and bars.
                    this.Transparency = HitCurveViewModel.IsFaded ? c_FadingTransparency : 1;
                    break;
                case "Color":
                    if (HitCurveViewModel.Color != null)
                    {
                        // Update stroke of curve and dots
                        this.Stroke = Graph.Freeze(new SolidColorBrush(HitCurveViewModel.Color ?? Colors.Black));

                        // Dot outlines are recoloured here, but their Fill keeps the brush taken
                        // from Stroke when they were made.
                        m_dots?.ForEach(dot => { (dot.Content as Shape).Stroke = Graph.Freeze(new SolidColorBrush(HitCurveViewModel.Color ?? Colors.Black)); });

                        m_barLines?.ForEach(n => { n.Stroke = Graph.Freeze(new SolidColorBrush(HitCurveViewModel.Color ?? Colors.Black)); });
                    }
                    break;
                case "IsHighlighted":
                    UpdateHighlighting();
                    break;
                case "X":
                    // Render new GraphPoints
                    CreateGraphPoints(HitCurveViewModel);

                    // Update LineLevel
                    CreateLine(HitCurveViewModel);
                    break;
                case "Y":
                    if (HitCurveViewModel.IsFrequencyBar)
                    {
                        UpdateValues(HitCurveViewModel);
                    }
                    else
                    {
                        // A changed count of levels needs a full rebuild; an equal count only
                        // moves the existing visuals.
                        if (this.GraphPoints.Count != HitCurveViewModel?.Y?.Length)
                        {
                            CreateGraphPoints(HitCurveViewModel);
                        }
                        else
                        {
                            UpdateValues(HitCurveViewModel);
                        }
                    }
                    break;
                case "IsFrequencyBar":
                    // Only removal is handled here; a frequency bar is created on the next "Y"
                    // change through UpdateValues.
                    if (!HitCurveViewModel.IsFrequencyBar && m_frequencyBar != null)
                    {
                        Remove(m_frequencyBar);
                        m_frequencyBar = null;
                    }
                    break;
                case "LineLevel":
                    CreateLine(HitCurveViewModel);
                    break;
                case "IsShown":
                    // Hidden rather than Collapsed, so the elements keep their place while
                    // invisible.
                    var visibility = HitCurveViewModel.IsShown ? Visibility.Visible : Visibility.Hidden;

                    if (m_graphLine != null)
                    {
                        m_graphLine.Visibility = visibility;
                    }

                    if (m_frequencyBar != null)
                    {
                        m_frequencyBar.Visibility = visibility;
                    }

                    m_dots?.ForEach(n => { n.Visibility = visibility; });

                    m_barLines?.ForEach(n => { n.Visibility = visibility; });

                    // Update visible bars
                    BarOffsetHelper.GetOffsetHelper(this.Graph)?.Redistribute();

                    break;
                case "LineThickness":
                    this.StrokeThickness = HitCurveViewModel.LineThickness;
                    break;
            }
        }

        /// <summary>
        /// Creats the horizontal line with the specified view model values.
        /// </summary>
        private void CreateLine(IHitCurveViewModel hitCurveViewModel)
        {
            // The old line is always removed first, so at most one level line exists per curve.
            if (m_graphLine != null)
            {
                this.Remove(m_graphLine);
            }
            m_graphLine = null;

            // The check reads the bound view model while the values come from the argument; both
            // are the same object in every call shown.
            if (HitCurveViewModel.LineLevel != null)
            {
                // Update LineLevel
                {
                    m_graphLine = new GraphLine
                    {
                        Stroke = Graph.Freeze(new SolidColorBrush(hitCurveViewModel.Color ?? Colors.Black)),
                        StrokeThickness = hitCurveViewModel.LineThickness,
                        X1 = hitCurveViewModel.X.First(),
                        X2 = hitCurveViewModel.X.Last(),
                        Y1 = hitCurveViewModel.LineLevel.Value,
                        Y2 = hitCurveViewModel.LineLevel.Value
                    };

                    Add(m_graphLine);
                }
            }
        }

        /// <summary>
        /// Creats the frequency bar with the specified view model values.
        /// </summary>
        private void CreateFrequencyBar(IHitCurveViewModel hitCurveViewModel)
        {
            if (m_frequencyBar != null)
            {
                this.Remove(m_frequencyBar);
            }
            m_frequencyBar = null;

            if (hitCurveViewModel.IsFrequencyBar && hitCurveViewModel.Y != null)
            {
                m_frequencyBar = new GraphLine
                {
                    Stroke = Graph.Freeze(new SolidColorBrush(hitCurveViewModel.Color ?? Colors.Black)),
                    StrokeThickness = 9,
                    StrokeStartLineCap = PenLineCap.Round,
                    X1 = hitCurveViewModel.X[0],
                    Y1 = hitCurveViewModel.Y[0],
                    X2 = hitCurveViewModel.X[0],
                    Y2 = -120
                };

                Add(m_frequencyBar);
            }
        }

        /// <summary>
        /// Creates the collection of vertical lines from the specified view model values.
        /// </summary>
        private void CreateBarLines(IHitCurveViewModel hitCurveViewModel)
        {
            if (m_barLines != null)
            {
                m_barLines.ForEach(n => Remove(n));
                BarOffsetHelper.GetOffsetHelper(this.Graph)?.Unregister(m_barLines);
            }

            m_barLines = null;

            if (hitCurveViewModel.ShowBars)
            {
                if (hitCurveViewModel?.Y != null)
                {
                    // The bar count follows X; Y must be at least as long as X or the loop throws.
                    m_barLines = new List<GraphLine>(hitCurveViewModel.X.Length);
                    for (int i = 0; i < hitCurveViewModel.X.Length; i++)
                    {
                        var barLine = CreateBarLine(hitCurveViewModel.X[i], hitCurveViewModel.Y[i], hitCurveViewModel);

                        m_barLines.Add(barLine);

                        Add(barLine);
                    }

                    // Register the bar lines with the offset helper
                    BarOffsetHelper.GetOffsetHelper(this.Graph)?.Register(m_barLines);
                }
            }
        }

        #endregion Graph

        #region GraphPoints and Dots

        /// <summary>
        /// Creates data points from the specified view model values.
        /// </summary>
        /// <param name="hitCurveViewModel">The view model that holds data to use.</param>
        private void CreateGraphPoints(IHitCurveViewModel hitCurveViewModel)
        {
            try
            {
                // Notifications are suppressed while the point list is emptied and refilled, and
                // the finally block turns them back on even if building fails.
                this.SuppressNotifications(true);

                this.GraphPoints.Clear();

                if (this.Graph != null)
                {
                    if (m_dots != null)
                    {
                        m_dots.ForEach(n => this.Remove(n));
                        m_dots.Clear();
                    }
                    if (m_barLines != null)
                    {
                        m_barLines.ForEach(n => this.Remove(n));
                        BarOffsetHelper.GetOffsetHelper(this.Graph)?.Unregister(m_barLines);
                        m_barLines = null;
                    }
                }

                if (hitCurveViewModel?.Y == null)
                {
                    return;
                }


                // Points and dots use the shorter of X and Y, so arrays of unequal length do not
                // throw here.
                int n_elements = Math.Min(hitCurveViewModel.Y.Length, hitCurveViewModel.X.Length);

                // Create bar lines
                if (hitCurveViewModel.ShowBars)
                {
                    CreateBarLines(hitCurveViewModel);
                }
                else
                {
                    // Create GraphPoints
                    for (var i = 0; i < n_elements; ++i)
                    {
                        var graphPoint = new GraphPoint(hitCurveViewModel.X[i], hitCurveViewModel.Y[i]);

                        this.GraphPoints.Add(graphPoint);
                    }
                }

                // Create Dots
                if (m_dots != null)
                {
                    // Dots are built for bars too, so UseDots shows dots on top of either
                    // representation.
                    for (var i = 0; i < n_elements; i++)
                    {
                        m_dots.Add(CreateDot(hitCurveViewModel.X[i], hitCurveViewModel.Y[i]));
                    }

                    // Without a graph the dots are only listed; they are not shown until the
                    // points are rebuilt.
                    if (this.Graph != null)
                    {
                        m_dots.ForEach(n => this.Add(n));
                    }
                }
            }
            finally
            {
                SuppressNotifications(false);
            }
        }

        /// <summary>
        /// Creates a dot, the level of a threshold.
        /// </summary>
        /// <param name="frequency">The frequency to use.</param>
        /// <param name="level">The level (sensitivity) to use.</param>
        /// <returns>The <see cref="GraphContent"/> object that represents the specified threshold level.</returns>
        private GraphContent CreateDot(double frequency, double level)
        {
            var result = new GraphContent()
            {
                X = frequency,
                Y = level
            };

            // Dot
            result.OrigoPosition = OPosition.CenterCenter;
            result.Content = new Ellipse
            {
                // Dots should behave like constans sizes
                Width = 10,
                Height = 10,
                Fill = this.Stroke
            };

            return result;
        }

        /// <summary>
        /// Creates a vertical line.
        /// </summary>
        /// <param name="x">The x position od the threshold.</param>
        /// <param name="y">The y (level, sensitivity) position of the threshold.</param>
        /// <param name="hitCurveViewModel">The view model that holds the information to use.</param>
        /// <returns>The <see cref="GraphLine"/> object that represents the vertical line.</returns>
        private GraphLine CreateBarLine(double x, double y, IHitCurveViewModel hitCurveViewModel)
        {
            var result = new GraphLine
            {
                Stroke = Graph.Freeze(new SolidColorBrush(hitCurveViewModel.Color ?? Colors.Black)),
                StrokeThickness = hitCurveViewModel.BarWidth,
                StrokeStartLineCap = PenLineCap.Round,
                X1 = x,
                X2 = x,
                Y1 = Graph?.MinY ?? -120,
                Y2 = y,
                ClipToGraph = true
            };

            return result;
        }

        #endregion GraphPoints and Dots

        #region SetHighLighting

        /// <summary>
        /// Stored stroke thickness to revert back to normal.
        /// </summary>
        private double? m_savedStrokeThickness;

        /// <summary>
        /// Updates the colors of the frequency curves to configure themselves for high lighting.
        /// </summary>
        private void UpdateHighlighting()
        {
            if (this.Graph == null)
            {
                return;
            }

            // Other curves in the group are changed here, so the work is moved to the graph's
            // dispatcher thread.
            if (!Graph.Dispatcher.CheckAccess())
            {
                Graph.Dispatcher.BeginInvoke(new Action(UpdateHighlighting));
                return;
            }

            // All HitCurves on the same graph are handled together: highlighting one fades all the
            // others.
            var curves = Graph.GetGroup<HitCurve>(false);

            if (curves == null)
            {
                return;
            }

            foreach (var curve in curves.Where(n => n.Stroke != null))
            {
                // Update all curve's transparency
                if (HitCurveViewModel.IsHighlighted)
                {
                    if (curve != this)
                    {
                        curve.Transparency = c_FadingTransparency;

                        if (curve.m_graphLine != null)
                        {
                            curve.m_graphLine.Transparency = curve.Transparency;
                        }

                        curve.m_barLines?.ForEach(n => n.Transparency = curve.Transparency);
                    }
                    else
                    {
                        // Make this the line thicker than others
                        m_savedStrokeThickness = StrokeThickness;
                        StrokeThickness *= 1.5;
                    }
                }
                else
                {
                    // When the highlight ends, each curve returns to its own faded state instead
                    // of full opacity.
                    curve.Transparency = curve.HitCurveViewModel?.IsFaded == true ? c_FadingTransparency : 1;

                    if (curve == this)
                    {
                        // Put line thickness back to normal
                        if (m_savedStrokeThickness != null)
                        {
                            StrokeThickness = m_savedStrokeThickness.Value;
                            m_savedStrokeThickness = null;
                        }
                    }


                    if (curve.m_graphLine != null)
                    {
                        curve.m_graphLine.Transparency = curve.Transparency;
                    }

                    curve.m_barLines?.ForEach(n => n.Transparency = curve.Transparency);
                }
            }
        }

        #endregion SetHighLighting

        #region Transparency

        /// <summary>
        /// Adds this type as owner of the transparency property so that dots and bars follow the fading of the curve.
        /// </summary>
        static HitCurve()
        {
            // The shared Transparency property gets a callback on this type, so dots and bars
            // follow the curve's opacity without extra calls.
            GraphCanvas.TransparencyProperty.AddOwner(typeof(HitCurve), new PropertyMetadata(
                    (s, e) =>
                    {
                        var self = s as HitCurve;
                        // Update, if curve is fade
                        self.m_dots?.ForEach(d => (d.Content as Shape).Opacity = (double)e.NewValue);
                        self.m_barLines?.ForEach(n => n.Opacity = (double)e.NewValue);
                    })
            );
        }

        #endregion Transparency
    }
}
