using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Visibility = System.Windows.Visibility;
using Panel = System.Windows.Controls.Panel;

namespace Seldavex.WpfGraph
{
    /// <summary>
    /// A class which you can use to write directly items into the graph. The item dependency properties need to be even overridden if they are dependency properties in the child class.
    /// </summary>
    public class GraphCanvas : Canvas, IGraphContent
    {
        #region Protected Fields

        /// <summary>
        /// Offsets in graph units. The canvas Left is screen(0) minus screen(offset). For example,
        /// if graph 0 maps to 50 and graph 10 maps to 150, an OffsetX of 10 gives a Left of -100.
        /// </summary>
        protected double m_offsetX;
        protected double m_offsetY;

        #endregion Protected Fields

        #region Dependency Properties

        public static readonly DependencyProperty GraphProperty;
        public static readonly DependencyProperty TransparencyProperty;

        #endregion Dependency Properties

        #region Public Properties

        /// <summary>
        /// The graph which argument the data should match.
        /// Implements INotifyPropertyChanged for view to get notified.
        /// </summary>
        public Graph Graph
        {
            get => (Graph)GetValue(GraphProperty);
            set => SetValue(GraphProperty, value);
        }

        #endregion Public Properties

        #region Protected Fields

        /// <summary>
        /// Defaults to true. While it is true, Add turns off clipping on each added child so the
        /// child is not clipped a second time.
        /// </summary>
        protected bool m_clipToGraph = true;

        #endregion Protected Fields

        #region Constructor

        public GraphCanvas()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
        }

        /// <summary>
        /// isDynamic true turns off device-pixel snapping and turns on layout rounding.
        /// </summary>
        public GraphCanvas(bool isDynamic) : this()
        {
            if (isDynamic)
            {
                SnapsToDevicePixels = false;
                UseLayoutRounding = true;
            }
        }


        static GraphCanvas()
        {
            GraphProperty = DependencyProperty.Register(nameof(Graph), typeof(Graph), typeof(GraphCanvas),
                new FrameworkPropertyMetadata(null, OnGraphPropertyChangedCallback));

            TransparencyProperty = DependencyProperty.Register(nameof(Transparency), typeof(double), typeof(GraphCanvas),
                new PropertyMetadata(0d, OnTransparencyPropertyChangedCallback));

            // Overridden so each visibility change also raises OnVisibilityChanged and a change
            // notification for IsShown. The default stays Visible.
            VisibilityProperty.OverrideMetadata(typeof(GraphCanvas), new FrameworkPropertyMetadata(Visibility.Visible, OnVisibilityPropertyChangedCallback));
        }

        private static void OnGraphPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (!(dependencyObject is GraphCanvas graphCanvas))
                return;

            // Unhook from the old graph before hooking the new one, so scale and clip events reach
            // this canvas from one graph only.
            if (args.OldValue is Graph oldGraph)
            {
                oldGraph.ScaleChanged -= graphCanvas.OnGraphScaleChanged;
                oldGraph.PropertyChanged -= graphCanvas.OnGraphPropertyChanged;
            }

            if (args.NewValue is Graph newGraph)
            {
                newGraph.ScaleChanged += graphCanvas.OnGraphScaleChanged;
                newGraph.PropertyChanged += graphCanvas.OnGraphPropertyChanged;

                // Position and clip right away rather than waiting for the next scale change. This
                // is skipped when the new graph is null, because OnGraphScaleChanged reads Graph.
                graphCanvas.OnGraphScaleChanged();
            }

            // Children that are IGraphContent always follow this canvas's graph, including a
            // change to null.
            foreach (var item in graphCanvas.Children)
            {
                if (item is IGraphContent graphContent)
                    graphContent.Graph = graphCanvas.Graph;
            }

            graphCanvas.OnGraphChanged(args.OldValue as Graph, args.NewValue as Graph);
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            // The graph is looked up again on every reparenting, which replaces any Graph set
            // earlier.
            Graph = Graph.FindGraph(VisualParent);
        }

        private void OnGraphPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Only a clip geometry change matters here; scale changes come through
                // ScaleChanged.
                case nameof(Graph.ClipGeometry):
                    UpdateClip();
                    break;
            }
        }

        private static void OnVisibilityPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (dependencyObject is GraphCanvas graphCanvas)
            {
                graphCanvas.OnVisibilityChanged();
                graphCanvas.OnPropertyChanged(nameof(IsShown));
            }
        }

        /// <summary>
        /// Visibility property wrapper for the graph data trigger.
        /// </summary>
        public bool IsShown
        {
            get => Visibility == Visibility.Visible;
            // false maps to Hidden, so the canvas keeps its layout space.
            set => Visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        private static void OnTransparencyPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (dependencyObject is GraphCanvas graphCanvas)
            {
                // The value is used directly as Opacity, so 1 is fully opaque. The default of 0 is
                // never pushed to Opacity, because this runs only on a change.
                graphCanvas.Opacity = (double)args.NewValue;
                graphCanvas.OnOpacityChanged((double)args.NewValue);
            }
        }

        public double Transparency
        {
            get => (double)GetValue(TransparencyProperty);
            set => SetValue(TransparencyProperty, value);
        }

        /// <summary>
        /// Gets/Sets the z-index of this graph element within its panel.
        /// </summary>
        public int ZIndex
        {
            get => Panel.GetZIndex(this);
            set => Panel.SetZIndex(this, value);
        }


        /// <summary>
        /// Gets/Sets whether this graph element should be clipped to the ClipGeometry from the <see cref="Graph"/>.
        /// </summary>
        public bool ClipToGraph
        {
            get => m_clipToGraph;
            set
            {
                // Skips re-clipping when the value does not change.
                if (m_clipToGraph == value)
                    return;

                m_clipToGraph = value;
                UpdateClip();
            }
        }

        /// <summary>
        /// Get/Set a custom object on the graph item which you can use to link it with a object
        /// </summary>
        public object ContentTag { get; set; }

        #endregion Public Properties

        #region Public Events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// On graph scale changed.
        /// </summary>
        protected virtual void OnGraphScaleChanged()
        {
            // Expects Graph to be non-null. It is called only on a graph's ScaleChanged, or after
            // a non-null graph has been assigned.
            SetLeft(this, Graph.CalculateScreenX(0) - Graph.CalculateScreenX(m_offsetX));
            SetTop(this, Graph.CalculateScreenY(0) - Graph.CalculateScreenY(m_offsetY));

            UpdateClip();
        }

        protected virtual void OnOpacityChanged(double transparency)
        {
        }

        protected virtual void OnVisibilityChanged()
        {
        }

        #endregion Public Events

        public double OffsetX
        {
            get => m_offsetX;
            set
            {
                if (value == m_offsetX) return;

                m_offsetX = value;
                // Same Left calculation as OnGraphScaleChanged, so the offset takes effect at
                // once.
                if (Graph != null)
                    SetLeft(this, Graph.CalculateScreenX(0) - Graph.CalculateScreenX(m_offsetX));

                UpdateClip();
            }
        }

        public double OffsetY
        {
            get => m_offsetY;
            set
            {
                if (value == m_offsetY) return;

                m_offsetY = value;
                if (Graph != null)
                    SetTop(this, Graph.CalculateScreenY(0) - Graph.CalculateScreenY(m_offsetY));
                UpdateClip();
            }
        }

        protected virtual void OnGraphChanged(Graph oldGraph, Graph newGraph)
        {
        }
        #region Private Methods

        /// <summary>
        /// Update the clip geometry for the graph.
        /// </summary>
        protected virtual void UpdateClip()
        {
            // Clip only when clipping is on and the graph has a geometry; otherwise any earlier
            // clip is removed.
            if (m_clipToGraph && Graph?.ClipGeometry != null)
                Clip = Graph.CalculateClipGeometry(m_offsetX, m_offsetY, 0d, 0d);
            else
                Clip = null;
        }

        #endregion Private Methods

        #region Implements IGraphElement

        /// <summary>
        /// Gets the actual Element List
        /// </summary>
        public IList Elements => Children;

        /// <summary>
        /// Enumerating throws InvalidCastException if any child is not a GraphElement.
        /// </summary>
        public IEnumerable<GraphElement> GraphElements => Children.Cast<GraphElement>();


        /// <summary>
        /// Gets the amount of items within the points list.
        /// </summary>
        public int Count => Children.Count;

        /// <summary>
        /// Gets/Sets a specific graph point from the points list.
        /// </summary>
        /// <param name="i">The index position within the list.</param>
        /// <returns>The graph point on that position within the list.</returns>
        public UIElement this[int i]
        {
            get => Children[i];
            set => Children[i] = value;
        }

        /// <summary>
        /// Add a UIElement to this canvas.
        /// </summary>
        /// <param name="uiElement">The UI element to be added.</param>
        public void Add(UIElement uiElement)
        {
            // Only checked when adding; changing ClipToGraph later does not touch existing
            // children.
            if (m_clipToGraph)
            {
                if (uiElement is IGraphContent graphContent)
                    graphContent.ClipToGraph = false;
            }

            Children.Add(uiElement);
        }

        /// <summary>
        /// Add a UIElement at a position in this canvas; -1 (or any index out of range) appends it.
        /// </summary>
        public void Add(UIElement uiElement, int index)
        {
            if (m_clipToGraph)
            {
                if (uiElement is IGraphContent graphContent)
                    graphContent.ClipToGraph = false;
            }

            if (index < 0 || index > Children.Count)
                Children.Add(uiElement);
            else
                Children.Insert(index, uiElement);
        }

        public void Add(GraphElement element)
        {
            if (m_clipToGraph)
                element.ClipToGraph = false;

            Children.Add(element);
        }

        /// <summary>
        /// Returns true/false whether this canvas contains a UIElement
        /// </summary>
        /// <param name="element">The UI element.</param>
        /// <returns>True if element is in the list, else false.</returns>
        public bool Contains(UIElement element)
        {
            return Children.Contains(element);
        }

        /// <summary>
        /// The position of a UIElement in this canvas, -1 when it is not there.
        /// </summary>
        public int IndexOf(UIElement element)
        {
            return Children.IndexOf(element);
        }

        /// <summary>
        /// Remove a UIElement from this canvas.
        /// </summary>
        /// <param name="element">The UI element to be removed.</param>
        public void Remove(UIElement element)
        {
            Children.Remove(element);
        }

        /// <summary>
        /// Remove the UIElement at that position from this canvas.
        /// </summary>
        /// <param name="index">The position of the UI Element to be removed.</param>
        public void RemoveAt(int index)
        {
            Children.RemoveAt(index);
        }

        /// <summary>
        /// Clear the list of graph points aka <see cref="UIElement"/>s.
        /// </summary>
        public virtual void Clear()
        {
            // Virtual so curves can clear their points instead.
            Children.Clear();
        }

        /// <summary>
        /// Called when a property changes its value.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Implements IGraphElement
    }
}
