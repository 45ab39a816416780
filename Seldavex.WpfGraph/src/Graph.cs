using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.WpfGraph.Holders;

namespace Seldavex.WpfGraph
{
    /// <summary>
    /// A plot with an X and a Y axis. Its items (curves, canvases, elements) sit on the plot area
    /// and place themselves through CalculateScreenX/Y; the graph draws the grid lines, the axis
    /// labels and titles around them. MinY is at the bottom and MaxY at the top, so a range of
    /// 120..-10 draws levels growing downwards.
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class Graph : Border, INotifyPropertyChanged
    {
        /// <summary>
        /// Plot size at which symbols and text are drawn at full size; smaller plots scale them
        /// down.
        /// </summary>
        private const double c_referenceWidth = 400.0;
        private const double c_referenceHeight = 300.0;

        private readonly Grid m_root = new Grid();
        private readonly Canvas m_plot = new Canvas { Background = Brushes.Transparent };
        private readonly Path m_gridPath = new Path { Stroke = Brushes.LightGray, StrokeThickness = 1, SnapsToDevicePixels = true };
        private readonly Canvas m_gridLayer = new Canvas { IsHitTestVisible = false };
        private readonly Canvas m_labelsX = new Canvas();
        private readonly Canvas m_labelsY = new Canvas();
        private readonly TextBlock m_titleX = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, Visibility = Visibility.Collapsed };
        private readonly TextBlock m_titleY = new TextBlock { VerticalAlignment = VerticalAlignment.Center, LayoutTransform = new RotateTransform(-90), Visibility = Visibility.Collapsed };

        public Graph()
        {
            m_root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            m_root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            m_root.ColumnDefinitions.Add(new ColumnDefinition());
            m_root.RowDefinitions.Add(new RowDefinition());
            m_root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            m_root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Place(m_titleY, 0, 0);
            Place(m_labelsY, 1, 0);
            // The grid sits in a canvas so its drawing never takes part in the layout size.
            m_gridLayer.Children.Add(m_gridPath);
            Place(m_gridLayer, 2, 0);
            Place(m_plot, 2, 0);
            Place(m_labelsX, 2, 1);
            Place(m_titleX, 2, 2);
            Child = m_root;

            m_plot.SizeChanged += OnPlotSizeChanged;
            m_plot.MouseMove += OnPlotMouseMove;
            m_plot.MouseDown += OnPlotMouseDown;
            m_plot.MouseUp += OnPlotMouseUp;
            m_plot.MouseWheel += OnPlotMouseWheel;

            MouseActions.CollectionChanged += OnMouseActionsCollectionChanged;
        }

        private void Place(UIElement element, int column, int row)
        {
            Grid.SetColumn(element, column);
            Grid.SetRow(element, row);
            m_root.Children.Add(element);
        }

        #region Items and lookup

        /// <summary>
        /// The items drawn on the plot area.
        /// </summary>
        public UIElementCollection Items => m_plot.Children;

        /// <summary>
        /// Mouse bindings tried in order on each press and release on the plot; the first that
        /// handles the event ends the search.
        /// </summary>
        public ObservableCollection<GraphMouseAction> MouseActions { get; } = new ObservableCollection<GraphMouseAction>();

        private void OnMouseActionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // The actions become logical children so they inherit the DataContext for their
            // bindings.
            if (args.OldItems != null)
                foreach (GraphMouseAction action in args.OldItems)
                    RemoveLogicalChild(action);
            if (args.NewItems != null)
                foreach (GraphMouseAction action in args.NewItems)
                    AddLogicalChild(action);
        }

        /// <summary>
        /// The graph that holds this element, found up the visual tree; null when there is none.
        /// </summary>
        public static Graph FindGraph(DependencyObject element)
        {
            while (element != null)
            {
                if (element is Graph graph)
                    return graph;
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }

            return null;
        }

        /// <summary>
        /// Items register here by type, so an item can reach the others of its kind on the same
        /// graph (e.g. to fade the other curves while one is highlighted).
        /// </summary>
        private readonly Dictionary<Type, object> m_groups = new Dictionary<Type, object>();

        /// <summary>
        /// The items registered under T. A missing group is created when auto is true, else the
        /// result is null.
        /// </summary>
        public IList<T> GetGroup<T>(bool auto = false)
        {
            if (m_groups.TryGetValue(typeof(T), out var group))
                return (IList<T>)group;
            if (!auto)
                return null;

            var newGroup = new List<T>();
            m_groups.Add(typeof(T), newGroup);
            return newGroup;
        }

        public void AddToGroup<T>(T item)
        {
            var group = GetGroup<T>(true);
            if (!group.Contains(item))
                group.Add(item);
        }

        public void RemoveFromGroup<T>(T item)
        {
            GetGroup<T>()?.Remove(item);
        }

        /// <summary>
        /// Freezes the freezable where it can be frozen and returns it, so shared brushes can be
        /// made in one expression.
        /// </summary>
        public static T Freeze<T>(T freezable) where T : Freezable
        {
            if (freezable != null && freezable.CanFreeze)
                freezable.Freeze();
            return freezable;
        }

        #endregion

        #region Axis ranges

        public static readonly DependencyProperty MinXProperty = DependencyProperty.Register(
            nameof(MinX), typeof(double), typeof(Graph), new PropertyMetadata(0.0, OnScalePropertyChanged));

        public double MinX
        {
            get => (double)GetValue(MinXProperty);
            set => SetValue(MinXProperty, value);
        }

        public static readonly DependencyProperty MaxXProperty = DependencyProperty.Register(
            nameof(MaxX), typeof(double), typeof(Graph), new PropertyMetadata(100.0, OnScalePropertyChanged));

        public double MaxX
        {
            get => (double)GetValue(MaxXProperty);
            set => SetValue(MaxXProperty, value);
        }

        public static readonly DependencyProperty MinYProperty = DependencyProperty.Register(
            nameof(MinY), typeof(double), typeof(Graph), new PropertyMetadata(0.0, OnScalePropertyChanged));

        public double MinY
        {
            get => (double)GetValue(MinYProperty);
            set => SetValue(MinYProperty, value);
        }

        public static readonly DependencyProperty MaxYProperty = DependencyProperty.Register(
            nameof(MaxY), typeof(double), typeof(Graph), new PropertyMetadata(100.0, OnScalePropertyChanged));

        public double MaxY
        {
            get => (double)GetValue(MaxYProperty);
            set => SetValue(MaxYProperty, value);
        }

        /// <summary>
        /// A logarithmic X axis, as for frequencies.
        /// </summary>
        public static readonly DependencyProperty LogarithmicXProperty = DependencyProperty.Register(
            nameof(LogarithmicX), typeof(bool), typeof(Graph), new PropertyMetadata(false, OnScalePropertyChanged));

        public bool LogarithmicX
        {
            get => (bool)GetValue(LogarithmicXProperty);
            set => SetValue(LogarithmicXProperty, value);
        }

        private static void OnScalePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            ((Graph)dependencyObject).OnScaleChanged();
        }

        #endregion

        #region Grid and labels

        /// <summary>
        /// Values (any numbers) at which grid lines are drawn across the plot.
        /// </summary>
        public static readonly DependencyProperty GridLinesXProperty = DependencyProperty.Register(
            nameof(GridLinesX), typeof(IEnumerable), typeof(Graph), new PropertyMetadata(null, OnGridCollectionPropertyChanged));

        public IEnumerable GridLinesX
        {
            get => (IEnumerable)GetValue(GridLinesXProperty);
            set => SetValue(GridLinesXProperty, value);
        }

        public static readonly DependencyProperty GridLinesYProperty = DependencyProperty.Register(
            nameof(GridLinesY), typeof(IEnumerable), typeof(Graph), new PropertyMetadata(null, OnGridCollectionPropertyChanged));

        public IEnumerable GridLinesY
        {
            get => (IEnumerable)GetValue(GridLinesYProperty);
            set => SetValue(GridLinesYProperty, value);
        }

        /// <summary>
        /// Values written under the X axis and left of the Y axis.
        /// </summary>
        public static readonly DependencyProperty GridLabelsXProperty = DependencyProperty.Register(
            nameof(GridLabelsX), typeof(IEnumerable), typeof(Graph), new PropertyMetadata(null, OnGridCollectionPropertyChanged));

        public IEnumerable GridLabelsX
        {
            get => (IEnumerable)GetValue(GridLabelsXProperty);
            set => SetValue(GridLabelsXProperty, value);
        }

        public static readonly DependencyProperty GridLabelsYProperty = DependencyProperty.Register(
            nameof(GridLabelsY), typeof(IEnumerable), typeof(Graph), new PropertyMetadata(null, OnGridCollectionPropertyChanged));

        public IEnumerable GridLabelsY
        {
            get => (IEnumerable)GetValue(GridLabelsYProperty);
            set => SetValue(GridLabelsYProperty, value);
        }

        /// <summary>
        /// Axis titles, under the X labels and left of the Y labels.
        /// </summary>
        public static readonly DependencyProperty LabelXProperty = DependencyProperty.Register(
            nameof(LabelX), typeof(string), typeof(Graph), new PropertyMetadata(null, OnLabelPropertyChanged));

        public string LabelX
        {
            get => (string)GetValue(LabelXProperty);
            set => SetValue(LabelXProperty, value);
        }

        public static readonly DependencyProperty LabelYProperty = DependencyProperty.Register(
            nameof(LabelY), typeof(string), typeof(Graph), new PropertyMetadata(null, OnLabelPropertyChanged));

        public string LabelY
        {
            get => (string)GetValue(LabelYProperty);
            set => SetValue(LabelYProperty, value);
        }

        private static void OnLabelPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var graph = (Graph)dependencyObject;
            // An empty title takes no room.
            graph.m_titleX.Text = graph.LabelX;
            graph.m_titleX.Visibility = string.IsNullOrEmpty(graph.LabelX) ? Visibility.Collapsed : Visibility.Visible;
            graph.m_titleY.Text = graph.LabelY;
            graph.m_titleY.Visibility = string.IsNullOrEmpty(graph.LabelY) ? Visibility.Collapsed : Visibility.Visible;
        }

        private static void OnGridCollectionPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var graph = (Graph)dependencyObject;
            // Collections that report changes redraw the grid as they change.
            if (args.OldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= graph.OnGridCollectionChanged;
            if (args.NewValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += graph.OnGridCollectionChanged;
            graph.UpdateGrid();
        }

        private void OnGridCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(UpdateGrid));
                return;
            }

            UpdateGrid();
        }

        private static IEnumerable<double> Values(IEnumerable values)
        {
            if (values == null)
                yield break;
            foreach (var value in values)
                if (value != null)
                    yield return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        private static bool IsWithin(double value, double a, double b)
        {
            return value >= Math.Min(a, b) && value <= Math.Max(a, b);
        }

        private void UpdateGrid()
        {
            var width = m_plot.ActualWidth;
            var height = m_plot.ActualHeight;

            var geometry = new GeometryGroup();
            geometry.Children.Add(new RectangleGeometry(new Rect(0, 0, width, height)));
            foreach (var x in Values(GridLinesX))
            {
                if (!IsWithin(x, MinX, MaxX)) continue;
                var screenX = CalculateScreenX(x);
                geometry.Children.Add(new LineGeometry(new Point(screenX, 0), new Point(screenX, height)));
            }

            foreach (var y in Values(GridLinesY))
            {
                if (!IsWithin(y, MinY, MaxY)) continue;
                var screenY = CalculateScreenY(y);
                geometry.Children.Add(new LineGeometry(new Point(0, screenY), new Point(width, screenY)));
            }

            m_gridPath.Data = Freeze(geometry);

            m_labelsX.Children.Clear();
            var labelsHeight = 0.0;
            foreach (var x in Values(GridLabelsX))
            {
                if (!IsWithin(x, MinX, MaxX)) continue;
                var label = CreateLabel(x);
                Canvas.SetLeft(label, CalculateScreenX(x) - label.DesiredSize.Width / 2);
                m_labelsX.Children.Add(label);
                labelsHeight = Math.Max(labelsHeight, label.DesiredSize.Height);
            }

            m_labelsX.Height = labelsHeight;

            m_labelsY.Children.Clear();
            var labelsWidth = 0.0;
            var yLabels = new List<TextBlock>();
            foreach (var y in Values(GridLabelsY))
            {
                if (!IsWithin(y, MinY, MaxY)) continue;
                var label = CreateLabel(y);
                Canvas.SetTop(label, CalculateScreenY(y) - label.DesiredSize.Height / 2);
                yLabels.Add(label);
                labelsWidth = Math.Max(labelsWidth, label.DesiredSize.Width);
            }

            // The Y labels are right-aligned next to the plot, with a small gap.
            labelsWidth = labelsWidth > 0 ? labelsWidth + 4 : 0;
            foreach (var label in yLabels)
            {
                Canvas.SetLeft(label, labelsWidth - 4 - label.DesiredSize.Width);
                m_labelsY.Children.Add(label);
            }

            m_labelsY.Width = labelsWidth;
        }

        private static TextBlock CreateLabel(double value)
        {
            // Rounded, so values summed up in steps (0.1 + 0.2 ...) read cleanly.
            var label = new TextBlock { Text = value.ToString("0.###", CultureInfo.CurrentCulture) };
            label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return label;
        }

        #endregion

        #region Transforms

        public double CalculateScreenX(double x)
        {
            return GraphScale.ToScreen(x, MinX, MaxX, m_plot.ActualWidth, LogarithmicX, false);
        }

        public double CalculateScreenY(double y)
        {
            return GraphScale.ToScreen(y, MinY, MaxY, m_plot.ActualHeight, false, true);
        }

        public double CalculateGraphX(double screenX)
        {
            return GraphScale.ToGraph(screenX, MinX, MaxX, m_plot.ActualWidth, LogarithmicX, false);
        }

        public double CalculateGraphY(double screenY)
        {
            return GraphScale.ToGraph(screenY, MinY, MaxY, m_plot.ActualHeight, false, true);
        }

        /// <summary>
        /// The plot area in screen units, for items to clip against.
        /// </summary>
        public RectangleGeometry ClipGeometry { get; private set; }

        /// <summary>
        /// The plot area in the coordinates of an item: offsetX/Y are the item's shift in graph
        /// units, screenOffsetX/Y a further shift in screen units.
        /// </summary>
        public Geometry CalculateClipGeometry(double offsetX, double offsetY, double screenOffsetX, double screenOffsetY)
        {
            if (ClipGeometry == null)
                return null;

            var rect = ClipGeometry.Rect;
            // Zero offsets are skipped, since 0 has no screen position on a logarithmic axis.
            var dx = offsetX == 0.0 ? 0.0 : CalculateScreenX(offsetX) - CalculateScreenX(0.0);
            var dy = offsetY == 0.0 ? 0.0 : CalculateScreenY(offsetY) - CalculateScreenY(0.0);
            rect.Offset(dx + screenOffsetX, dy + screenOffsetY);
            return Freeze(new RectangleGeometry(rect));
        }

        /// <summary>
        /// 1 for a plot of the reference size or larger, less for smaller plots. Items scale
        /// symbol sizes and strokes by it. Before the first layout it is 1.
        /// </summary>
        public double ScaleDownFactor => Math.Min(ScaleDownFactorX, ScaleDownFactorY);

        private double ScaleDownFactorX => m_plot.ActualWidth > 0 ? Math.Min(1.0, m_plot.ActualWidth / c_referenceWidth) : 1.0;

        public double ScaleDownFactorY => m_plot.ActualHeight > 0 ? Math.Min(1.0, m_plot.ActualHeight / c_referenceHeight) : 1.0;

        /// <summary>
        /// Raised when the mapping between graph and screen units changes: a new range, axis type
        /// or plot size.
        /// </summary>
        public event Action ScaleChanged;

        private void OnScaleChanged()
        {
            var width = m_plot.ActualWidth;
            var height = m_plot.ActualHeight;
            ClipGeometry = Freeze(new RectangleGeometry(new Rect(0, 0, width, height)));
            OnPropertyChanged(nameof(ClipGeometry));
            UpdateGrid();
            ScaleChanged?.Invoke();
        }

        private void OnPlotSizeChanged(object sender, SizeChangedEventArgs args)
        {
            OnScaleChanged();
            NotifyGraphSize();
        }

        private void NotifyGraphSize()
        {
            (DataContext as IObservableGraphSize)?.ActualSizeChanged(m_plot.ActualWidth, m_plot.ActualHeight, ActualWidth, ActualHeight);
        }

        #endregion

        #region Mouse

        /// <summary>
        /// The last mouse position over the plot, in graph units. Binds two-way by default, so a
        /// view model can follow it.
        /// </summary>
        public static readonly DependencyProperty LastMousePositionProperty = DependencyProperty.Register(
            nameof(LastMousePosition), typeof(Point), typeof(Graph),
            new FrameworkPropertyMetadata(default(Point), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public Point LastMousePosition
        {
            get => (Point)GetValue(LastMousePositionProperty);
            set => SetValue(LastMousePositionProperty, value);
        }

        /// <summary>
        /// Called with the graph X and Y on every mouse move over the plot.
        /// </summary>
        public static readonly DependencyProperty MouseMoveActionProperty = DependencyProperty.Register(
            nameof(MouseMoveAction), typeof(Action<double, double>), typeof(Graph));

        public Action<double, double> MouseMoveAction
        {
            get => (Action<double, double>)GetValue(MouseMoveActionProperty);
            set => SetValue(MouseMoveActionProperty, value);
        }

        /// <summary>
        /// Called with the wheel delta when the wheel turns over the plot.
        /// </summary>
        public static readonly DependencyProperty MouseWheelActionProperty = DependencyProperty.Register(
            nameof(MouseWheelAction), typeof(Action<int>), typeof(Graph));

        public Action<int> MouseWheelAction
        {
            get => (Action<int>)GetValue(MouseWheelActionProperty);
            set => SetValue(MouseWheelActionProperty, value);
        }

        private void UpdateMousePosition(MouseEventArgs args)
        {
            var position = args.GetPosition(m_plot);
            // SetCurrentValue keeps a binding on the property in place.
            SetCurrentValue(LastMousePositionProperty, new Point(CalculateGraphX(position.X), CalculateGraphY(position.Y)));
        }

        private void OnPlotMouseMove(object sender, MouseEventArgs args)
        {
            UpdateMousePosition(args);
            MouseMoveAction?.Invoke(LastMousePosition.X, LastMousePosition.Y);
        }

        private void OnPlotMouseDown(object sender, MouseButtonEventArgs args)
        {
            HandleMouseButton(args, ButtonDirection.Down);
        }

        private void OnPlotMouseUp(object sender, MouseButtonEventArgs args)
        {
            HandleMouseButton(args, ButtonDirection.Up);
        }

        private void HandleMouseButton(MouseButtonEventArgs args, ButtonDirection direction)
        {
            // The position is brought up to date first, so the commands read where the click was.
            UpdateMousePosition(args);
            foreach (var action in MouseActions)
            {
                if (action.Handle(args, direction))
                {
                    args.Handled = true;
                    return;
                }
            }
        }

        private void OnPlotMouseWheel(object sender, MouseWheelEventArgs args)
        {
            MouseWheelAction?.Invoke(args.Delta);
        }

        #endregion

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <inheritdoc />
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // A new DataContext learns the current size at once, once there is one.
            if (e.Property == DataContextProperty && m_plot.ActualWidth > 0)
                NotifyGraphSize();
            // Every dependency property change is reported, so listeners can follow the ranges,
            // the mouse position and IsMouseOver by name.
            OnPropertyChanged(e.Property.Name);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
