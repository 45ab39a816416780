/*
 * Stretches itself over the graph's whole data range. On each scale change it converts the graph's
 * min and max values to screen coordinates, places itself at the smaller corner, and sizes itself
 * to the span plus Expand on every side. Every FrameworkElement child is then made to fill it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.WpfGraph
{
    public class GraphSizedContent : GraphCanvas
    {
        public GraphSizedContent()
        {
            m_clipToGraph = false;
        }

        /// <inheritdoc />
        protected override void OnGraphChanged(Graph oldGraph, Graph newGraph)
        {
            // Layout is recomputed as soon as a graph arrives, instead of waiting for that graph's
            // next scale event.
            if (newGraph != null) OnGraphScaleChanged();
        }

        #region Expand
        /// <summary>
        /// A screen-space margin added on each side of the graph rectangle; changing it re-runs the
        /// layout.
        /// </summary>
        public static readonly DependencyProperty ExpandProperty =
            DependencyProperty.Register("Expand", typeof(double), typeof(GraphSizedContent), new FrameworkPropertyMetadata(0.0, OnExpandPropertyChanged));

        private static void OnExpandPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (!(dependencyObject is GraphSizedContent content)) return;
            content.OnGraphScaleChanged();
        }

        public double Expand
        {
            set => SetValue(ExpandProperty, value);
            get => (double)GetValue(ExpandProperty);
        }
        #endregion
        /// <inheritdoc />
        protected override void OnGraphScaleChanged()
        {
            if (Graph == null) return;
            var x1 = Graph.CalculateScreenX(Graph.MinX);
            var x2 = Graph.CalculateScreenX(Graph.MaxX);
            var y1 = Graph.CalculateScreenY(Graph.MinY);
            var y2 = Graph.CalculateScreenY(Graph.MaxY);
            // Min and Abs make the result independent of axis direction: screen x1=100 and x2=40
            // with Expand=5 give Left 35 and Width 70.
            SetLeft(this, Math.Min(x1, x2) - Expand);
            SetTop(this, Math.Min(y1, y2) - Expand);
            Width = Math.Abs(x2 - x1) + Expand * 2;
            Height = Math.Abs(y2 - y1) + Expand * 2;
            ResizeChildren(0, 0, Width, Height);
            UpdateClip();
        }

        /// <summary>
        /// Each FrameworkElement child is pinned at the given origin with the full size; other
        /// child types are left untouched.
        /// </summary>
        private void ResizeChildren(double x, double y, double width, double height)
        {
            foreach (var child in Children)
            {
                if (child is FrameworkElement fe)
                {
                    SetLeft(fe, x);
                    SetTop(fe, y);
                    fe.Width = width;
                    fe.Height = height;
                }
            }
        }

    }
}
