/*
 * Hosts a single child in a Border tied to a Graph. That graph is looked up from the visual parent
 * each time the parent changes. The control subscribes to the graph's ScaleChanged and
 * PropertyChanged events, forwards the graph to IGraphContent children and content, and clips
 * itself to the graph's clip geometry when ClipToGraph is on. Visibility is copied onto the child
 * and Transparency onto Opacity. Virtual hooks let subclasses react to graph, scale, visibility
 * and opacity changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.WpfGraph
{
    public class GraphVisual : Border, INotifyPropertyChanged, IGraphContent
    {
        #region Graph
        public static readonly DependencyProperty GraphProperty;
        /// <inheritdoc />
        static GraphVisual()
        {
            GraphProperty = DependencyProperty.Register("Graph", typeof(Graph), typeof(GraphVisual), new FrameworkPropertyMetadata(null, OnGraphPropertyChangedCallback));
            // The callback does not run for the default 0, so Opacity is only touched once
            // Transparency is actually set.
            TransparencyProperty = DependencyProperty.Register("Transparency", typeof(double), typeof(GraphVisual), new PropertyMetadata(0.0, OnTransparencyPropertyChangedCallback));
            // Visibility metadata is overridden only to attach a callback that copies each new
            // value onto the child.
            VisibilityProperty.OverrideMetadata(typeof(GraphVisual), new FrameworkPropertyMetadata(Visibility.Visible, OnVisibilityPropertyChangedCallback));
        }

        public override UIElement Child
        {
            get => base.Child;
            // Assigning the same instance again does nothing. A new child receives the current
            // Graph if it is IGraphContent, and it takes this control's Visibility.
            set
            {
                if (base.Child == value) return;
                base.Child = value;
                if (value is IGraphContent contentContainer) contentContainer.Graph = Graph;
                if (Child != null)
                {
                    Child.Visibility = Visibility;
                }
            }
        }

        public object ContentTag { get; set; }
        protected object m_content;
        /// <summary>
        /// Null clears the child, a UIElement becomes the child, and a string is wrapped in a
        /// TextBlock. Any other type is stored but leaves Child unchanged. Because Equals is
        /// checked first, setting an equal string does not rebuild the TextBlock.
        /// </summary>
        public object Content
        {
            get => m_content;
            set
            {
                if (Equals(m_content, value)) return;
                m_content = value;
                if (m_content == null)
                {
                    Child = null;
                    return;
                }
                if (m_content is UIElement uiElement)
                {
                    Child = uiElement;
                    return;
                }
                if (m_content is string stringContent)
                {
                    Child = new TextBlock { Text = stringContent, SnapsToDevicePixels = true };
                }
            }
        }

        public bool IsShown
        {
            get => Visibility == Visibility.Visible;
            // False maps to Collapsed rather than Hidden, so the control gives up its layout
            // space.
            set => Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public Graph Graph
        {
            get => (Graph)GetValue(GraphProperty);
            set => SetValue(GraphProperty, value);
        }

        /// <summary>
        /// PropertyChanged fires only through this setter; calling Panel.SetZIndex directly raises
        /// no notification here.
        /// </summary>
        public int ZIndex
        {
            get => Panel.GetZIndex(this);
            set
            {
                if (ZIndex == value) return;
                Panel.SetZIndex(this, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Protected so derived constructors can change the default without triggering UpdateClip.
        /// </summary>
        protected bool m_clipToGraph;
        public bool ClipToGraph
        {
            get => m_clipToGraph;
            set
            {
                if (m_clipToGraph == value) return;
                m_clipToGraph = value;
                UpdateClip();
            }
        }

        private static void OnGraphPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (!(dependencyObject is GraphVisual element)) return;
            // The old graph is unsubscribed before the new one is subscribed, so events come only
            // from the current graph. The graph is then pushed to the content, and the
            // OnGraphChanged hook runs, whose base version recomputes the clip.
            if (args.OldValue is Graph oldGraph)
            {
                oldGraph.ScaleChanged -= element.OnGraphScaleChanged;
                oldGraph.PropertyChanged -= element.OnGraphPropertyChanged;
            }

            if (args.NewValue is Graph newGraph)
            {
                newGraph.ScaleChanged += element.OnGraphScaleChanged;
                newGraph.PropertyChanged += element.OnGraphPropertyChanged;
            }

            // This checks m_content, not Child, so a TextBlock built from string content never
            // receives the graph.
            if (element.m_content is IGraphContent content)
            {
                content.Graph = element.Graph;
            }

            element.OnGraphChanged(args.OldValue as Graph, args.NewValue as Graph);
        }

        #endregion
        #region Transparency

        public static readonly DependencyProperty TransparencyProperty;

        private static void OnTransparencyPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // The value goes straight to Opacity, so 1 means fully opaque.
            if (!(dependencyObject is GraphVisual content)) return;
            content.Opacity = (double)args.NewValue;
            content.OnOpacityChanged((double)args.NewValue);
        }

        public double Transparency
        {
            get => (double)GetValue(TransparencyProperty);
            set => SetValue(TransparencyProperty, value);
        }
        #endregion


        private static void OnVisibilityPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (!(dependencyObject is GraphVisual element)) return;
            // Without a child, the OnVisibilityChanged hook is skipped as well.
            if (element.Child == null) return;
            element.Child.Visibility = (Visibility)args.NewValue;
            element.OnVisibilityChanged();
        }

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Of the graph's property changes, only ClipGeometry is acted on, by recomputing the clip.
        /// </summary>
        protected virtual void OnGraphPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Graph.ClipGeometry):
                    UpdateClip();
                    break;
            }
        }

        protected virtual void OnGraphChanged(Graph oldGraph, Graph newGraph)
        {
            UpdateClip();
        }

        protected virtual void OnGraphScaleChanged()
        {
            UpdateClip();
        }

        protected virtual void OnVisibilityChanged()
        {

        }

        /// <summary>
        /// Receives the new Transparency value, which has already been written to Opacity.
        /// </summary>
        protected virtual void OnOpacityChanged(double transparency)
        {

        }
        #endregion
        #region Clip
        /// <summary>
        /// Обновление клипа скетча графом.
        /// </summary>
        protected virtual void UpdateClip()
        {
            // The clip is removed when clipping is off, there is no graph, or the graph has no
            // clip geometry. Otherwise it is rebuilt from CalculateClipGeometry with all four
            // arguments zero.
            if (!m_clipToGraph || Graph == null || Graph.ClipGeometry == null)
            {
                Clip = null;
                return;
            }
            Clip = Graph.CalculateClipGeometry(0, 0, 0, 0);
        }
        #endregion

        /// <inheritdoc />
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            // Graph is overwritten with whatever FindGraph returns for the new parent, so a value
            // set by hand earlier is replaced on every reparent.
            Graph = Graph.FindGraph(VisualParent);
        }

        #region PropertyChanged

        /// <summary>
        /// CallerMemberName supplies the calling property's name, for example "ZIndex" when called
        /// from that setter.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
