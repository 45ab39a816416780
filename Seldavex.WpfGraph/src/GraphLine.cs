/*
 * Draws a straight line on a graph by wrapping a WPF Line as its content and mapping data-space
 * endpoints X1/Y1/X2/Y2 to screen coordinates through the attached Graph. Changes to any endpoint,
 * to Shorten, to the attached graph or to its scale all run Recalculate, which writes only the
 * changed screen values into the inner Line. Stroke, cap, dash and margin properties are forwarded
 * one-way from this element's dependency properties to the inner Line through change callbacks.
 * StrokeThickness and Shorten are plain CLR properties that raise PropertyChanged themselves.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Seldavex.WpfGraph {
    public class GraphLine : GraphVisual, INotifyPropertyChanged, IGraphContent {
        /// <summary>
        /// Each endpoint change recalculates the screen position and then raises PropertyChanged
        /// with the dependency property's registered name.
        /// </summary>
        public static readonly DependencyProperty X1Property = DependencyProperty.Register("X1", typeof(double), typeof(GraphLine), new FrameworkPropertyMetadata(0d, OnXYPropertyChangedCallback));
        public static readonly DependencyProperty Y1Property = DependencyProperty.Register("Y1", typeof(double), typeof(GraphLine), new FrameworkPropertyMetadata(0d, OnXYPropertyChangedCallback));
        public static readonly DependencyProperty X2Property = DependencyProperty.Register("X2", typeof(double), typeof(GraphLine), new FrameworkPropertyMetadata(0d, OnXYPropertyChangedCallback));
        public static readonly DependencyProperty Y2Property = DependencyProperty.Register("Y2", typeof(double), typeof(GraphLine), new FrameworkPropertyMetadata(0d, OnXYPropertyChangedCallback));
        /// <summary>
        /// The default is null, but the inner Line starts with a black brush, so an unset Stroke
        /// still draws black.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(GraphLine), new FrameworkPropertyMetadata(null, OnStrokePropertyChangedCallback));
        public static readonly DependencyProperty StrokeEndLineCapProperty = DependencyProperty.Register("StrokeEndLineCap", typeof(PenLineCap), typeof(GraphLine), new PropertyMetadata(PenLineCap.Flat, OnStrokeEndLineCapPropertyChangedCallback));
        public static readonly DependencyProperty StrokeStartLineCapProperty = DependencyProperty.Register("StrokeStartLineCap", typeof(PenLineCap), typeof(GraphLine), new PropertyMetadata(PenLineCap.Flat, OnStrokeStartLineCapPropertyChangedCallback));
        public static readonly DependencyProperty StrokeDashArrayProperty = DependencyProperty.Register("StrokeDashArray", typeof(DoubleCollection), typeof(GraphLine), new PropertyMetadata(null, OnStrokeDashArrayPropertyChangedCallback));
        /// <summary>
        /// Registered without a change callback, so a new offset only shows up at the next
        /// Recalculate, which a coordinate, Shorten, graph or scale change triggers.
        /// </summary>
        public static readonly DependencyProperty X1PixelOffsetProperty = DependencyProperty.Register(nameof(X1PixelOffset), typeof(double), typeof(GraphLine));
        public static readonly DependencyProperty X2PixelOffsetProperty = DependencyProperty.Register(nameof(X2PixelOffset), typeof(double), typeof(GraphLine));
        /// <summary>
        /// The inner Line is the visual actually drawn; the scaled fields below cache what was last
        /// written to it.
        /// </summary>
        private readonly Line m_line = new Line();
        private double m_scaledX1;
        private double m_scaledY1;
        private double m_scaledX2;
        private double m_scaledY2;
        private double? m_shorten;

        static GraphLine() {
            // Margin is overridden so that setting it on this element also pushes the value onto
            // the inner Line.
            MarginProperty.OverrideMetadata(typeof(GraphLine), new FrameworkPropertyMetadata(new Thickness(), OnMarginPropertyChangedCallback));
        }

        public GraphLine() {
            m_line.StrokeThickness = 1;
            m_line.Stroke = Brushes.Black;
            Content = m_line;
        }

        /// <summary>
        /// Live lines turn pixel snapping off on both this element and the inner Line; other lines
        /// turn it on, while the parameterless constructor leaves both at their defaults.
        /// </summary>
        public GraphLine(bool dynamicLine) : this() {
            if(dynamicLine) {
                m_line.SnapsToDevicePixels = SnapsToDevicePixels = false;
                return;
            }

            m_line.SnapsToDevicePixels = SnapsToDevicePixels = true;
        }

        /// <summary> A pixel offset, in screen space, added to the first end of the line. </summary>
        public double X1PixelOffset {
            get { return (double)GetValue(X1PixelOffsetProperty); }
            set { SetValue(X1PixelOffsetProperty, value); }
        }

        /// <summary> A pixel offset, in screen space, added to the second end of the line. </summary>
        public double X2PixelOffset {
            get { return (double)GetValue(X2PixelOffsetProperty); }
            set { SetValue(X2PixelOffsetProperty, value); }
        }

        private static void OnStrokeStartLineCapPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args) {
            GraphLine d = (GraphLine)dependencyObject;
            d.m_line.StrokeStartLineCap = (PenLineCap)args.NewValue;
        }

        private static void OnStrokeDashArrayPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args) {
            GraphLine d = (GraphLine)dependencyObject;
            d.m_line.StrokeDashArray = (DoubleCollection)args.NewValue;
        }

        private static void OnStrokeEndLineCapPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args) {
            GraphLine d = (GraphLine)dependencyObject;
            d.m_line.StrokeEndLineCap = (PenLineCap)args.NewValue;
        }

        private static void OnStrokePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args) {
            GraphLine d = (GraphLine)dependencyObject;
            Brush brush = args.NewValue as Brush;
            // A null or non-Brush value is ignored, so the inner Line keeps whatever brush it last
            // had.
            if(brush != null) {
                d.m_line.Stroke = brush;
            }
        }

        private static void OnMarginPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args) {
            GraphLine d = (GraphLine)dependencyObject;
            d.m_line.Margin = (Thickness)args.NewValue;
        }

        private static void OnXYPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args) {
            GraphLine d = (GraphLine)dependencyObject;
            d.Recalculate();
            d.OnPropertyChanged(args.Property.Name);
        }

        public double X1 {
            get { return (double)GetValue(X1Property); }
            set { SetValue(X1Property, value); }
        }

        public double Y1 {
            get { return (double)GetValue(Y1Property); }
            set { SetValue(Y1Property, value); }
        }

        public double X2 {
            get { return (double)GetValue(X2Property); }
            set { SetValue(X2Property, value); }
        }

        public double Y2 {
            get { return (double)GetValue(Y2Property); }
            set { SetValue(Y2Property, value); }
        }

        public PenLineCap StrokeEndLineCap {
            get { return (PenLineCap)GetValue(StrokeEndLineCapProperty); }
            set { SetValue(StrokeEndLineCapProperty, value); }
        }

        public PenLineCap StrokeStartLineCap {
            get { return (PenLineCap)GetValue(StrokeStartLineCapProperty); }
            set { SetValue(StrokeStartLineCapProperty, value); }
        }

        public DoubleCollection StrokeDashArray {
            get { return (DoubleCollection)GetValue(StrokeDashArrayProperty); }
            set { SetValue(StrokeDashArrayProperty, value); }
        }

        public Brush Stroke {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        /// <summary>
        /// Stored only on the inner Line rather than as a dependency property; setting an equal
        /// value does nothing and raises no notification.
        /// </summary>
        public double StrokeThickness {
            get { return m_line.StrokeThickness; }
            set {
                if(m_line.StrokeThickness == value) {
                    return;
                }

                m_line.StrokeThickness = value;
                OnPropertyChanged(nameof(StrokeThickness));
            }
        }

        /// <summary>
        /// Length in screen space to shorten the line from each end.
        /// If null then there is no artificial shortening.
        /// </summary>
        public double? Shorten {
            get { return m_shorten; }
            set {
                // Nullable equality is used, so going from null to a value, or back to null,
                // counts as a change.
                if(m_shorten == value) {
                    return;
                }
                m_shorten = value;
                Recalculate();
                OnPropertyChanged(nameof(Shorten));
            }
        }

        protected override void OnGraphChanged(Graph oldGraph, Graph newGraph) {
            // The clip is updated before recalculating, both when attaching to a graph and when
            // changing to a different one.
            UpdateClip();
            Recalculate();
        }

        protected override void OnGraphScaleChanged() {
            Recalculate();
        }

        private void Recalculate() {
            // With no graph attached there is no screen mapping, so the inner Line keeps its
            // previous coordinates until a graph is set.
            if(Graph == null) {
                return;
            }

            if(Shorten == null) {
                // Pixel offsets apply only to X, after the data-to-screen mapping, so they stay
                // the same size at any graph scale.
                ScaledX1 = Graph.CalculateScreenX(X1) + X1PixelOffset;
                ScaledY1 = Graph.CalculateScreenY(Y1);
                ScaledX2 = Graph.CalculateScreenX(X2) + X2PixelOffset;
                ScaledY2 = Graph.CalculateScreenY(Y2);
                return;
            }

            var x1 = Graph.CalculateScreenX(X1) + X1PixelOffset;
            var y1 = Graph.CalculateScreenY(Y1);

            var x2 = Graph.CalculateScreenX(X2) + X2PixelOffset;
            var y2 = Graph.CalculateScreenY(Y2);

            double deltaX = x2 - x1;
            double deltaY = y2 - y1;
            // Distance is measured in screen pixels, so Shorten is a pixel length, independent of
            // the graph's data units.
            double originalDistance = Math.Sqrt(Math.Pow(deltaY, 2) + Math.Pow(deltaX, 2));

            // If the line is not longer than twice Shorten, both ends move to the midpoint, which
            // collapses the line to a point instead of letting the ends cross. For example, with
            // Shorten 5 and a length of 8, the fraction stays 0.5. A zero-length line also takes
            // this path, so there is no division by zero.
            double fraction = 0.5;
            if(originalDistance > Shorten * 2) {
                // For example, with Shorten 5 and a 20 px line, the fraction is 0.25, so each end
                // moves 5 px toward the other and the line drawn is 10 px long.
                fraction = (double)Shorten.Value / originalDistance;
            }

            ScaledX1 = x1 + (deltaX * fraction);
            ScaledX2 = x2 - (deltaX * fraction);

            ScaledY1 = y1 + (deltaY * fraction);
            ScaledY2 = y2 - (deltaY * fraction);
        }

        /// <summary>
        /// These write-only setters skip unchanged values so the inner Line is not touched. The
        /// cached fields start at 0, which matches the Line's own default coordinates.
        /// </summary>
        private double ScaledX1 {
            set {
                if(value == m_scaledX1) {
                    return;
                }
                m_scaledX1 = value;

                m_line.X1 = m_scaledX1;
            }
        }

        private double ScaledY1 {
            set {
                if(value == m_scaledY1) {
                    return;
                }
                m_scaledY1 = value;
                m_line.Y1 = m_scaledY1;
            }
        }

        private double ScaledX2 {
            set {
                if(value == m_scaledX2) {
                    return;
                }
                m_scaledX2 = value;
                m_line.X2 = m_scaledX2;
            }
        }

        private double ScaledY2 {
            set {
                if(value == m_scaledY2) {
                    return;
                }
                m_scaledY2 = value;
                m_line.Y2 = m_scaledY2;
            }
        }
    }
}
