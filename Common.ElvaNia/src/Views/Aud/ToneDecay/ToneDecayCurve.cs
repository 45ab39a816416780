/*
 * Draws a tone decay trace as line segments between consecutive ToneDecayTimePoint items of a
 * ToneDecayDataPoint collection bound through a dependency property. The property callback moves
 * the collection and point handlers from the old value to the new one. Collection changes attach
 * or detach a handler on the affected points, and relevant point property changes call BuildLines.
 * BuildLines marshals itself onto the UI thread, removes the lines it added before, and builds one
 * segment for each pair of neighbouring points whose times differ. Each segment is coloured by
 * button and signal state.
 */
using Common.Data.Aud.ToneDecay;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Seldavex.MvvmTools.Helpers.Implementations;
using GraphLine = Seldavex.WpfGraph.GraphLine;
using GraphCanvas = Seldavex.WpfGraph.GraphCanvas;

namespace Common.ElvaNia.Module.Views.Aud.ToneDecay
{
    public class ToneDecayCurve : GraphCanvas
    {
        /// <summary>
        /// The default is null, so no lines are drawn until a collection is assigned.
        /// </summary>
        public static readonly DependencyProperty ToneDecayDataPointProperty =
            DependencyProperty.Register(
                name: "ToneDecayDataPoint",
                propertyType: typeof(Common.Data.Aud.ToneDecay.ToneDecayDataPoint),
                ownerType: typeof(ToneDecayCurve),
                typeMetadata: new PropertyMetadata(
                    defaultValue: null,
                    propertyChangedCallback: OnToneDecayDataPointPropertyChangedCallback));

        /// <summary>
        /// Holds only the lines this curve added, so BuildLines can remove its own segments and
        /// nothing else.
        /// </summary>
        private readonly List<GraphLine> m_lines = new List<GraphLine>();

        public ToneDecayDataPoint ToneDecayDataPoint
        {
            get { return (ToneDecayDataPoint)GetValue(dp: ToneDecayDataPointProperty); }
            set { SetValue(dp: ToneDecayDataPointProperty, value: value); }
        }

        /// <summary>
        /// Detaches handlers from the old collection and its points before attaching to the new
        /// ones, then rebuilds once. Points already in the new collection receive
        /// OnToneDecayDataPointPropertyChanged.
        /// </summary>
        private static void OnToneDecayDataPointPropertyChangedCallback(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            ToneDecayCurve toneDecayCurve = dependencyObject as ToneDecayCurve;
            if (toneDecayCurve == null)
            {
                return;
            }

            var oldValue = args.OldValue as ToneDecayDataPoint;
            if (oldValue != null)
            {
                oldValue.CollectionChanged -= toneDecayCurve.OnDataPointsCollectionChanged;
                foreach (ToneDecayTimePoint dataPoint in oldValue)
                {
                    dataPoint.PropertyChanged -= toneDecayCurve.OnToneDecayDataPointPropertyChanged;
                }
            }

            var newValue = args.NewValue as ToneDecayDataPoint;
            if (newValue != null)
            {
                newValue.CollectionChanged += toneDecayCurve.OnDataPointsCollectionChanged;

                foreach (ToneDecayTimePoint timePoint in newValue)
                {
                    timePoint.PropertyChanged += toneDecayCurve.OnToneDecayDataPointPropertyChanged;
                }
            }

            toneDecayCurve.BuildLines();
        }

        /// <summary>
        /// Rebuilds only on Frequency or Level. It does not check the dispatcher itself and relies
        /// on BuildLines to marshal.
        /// </summary>
        private void OnToneDecayDataPointPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "Frequency":
                case "Level":
                    BuildLines();
                    break;
            }
        }

        /// <summary>
        /// When called off the UI thread, re-posts itself asynchronously with the same sender and
        /// args. On the UI thread it rebuilds for Level, Time, IsButtonDown or IsSignalPresented.
        /// </summary>
        private void OnToneDecayTimePointPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new PropertyChangedEventHandler(OnToneDecayTimePointPropertyChanged), sender, new object[] { args });
                return;
            }

            switch (args.PropertyName)
            {
                case "Level":
                case "Time":
                case "IsButtonDown":
                case "IsSignalPresented":
                    BuildLines();
                    break;
            }
        }

        /// <summary>
        /// Points added, removed or replaced after binding get OnToneDecayTimePointPropertyChanged
        /// attached or detached. Every action, including Reset, ends in a rebuild.
        /// </summary>
        private void OnDataPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (ToneDecayTimePoint newItem in notifyCollectionChangedEventArgs.NewItems)
                    {
                        newItem.PropertyChanged += OnToneDecayTimePointPropertyChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (ToneDecayTimePoint oldItem in notifyCollectionChangedEventArgs.OldItems)
                    {
                        oldItem.PropertyChanged -= OnToneDecayTimePointPropertyChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (ToneDecayTimePoint oldItem in notifyCollectionChangedEventArgs.OldItems)
                    {
                        oldItem.PropertyChanged -= OnToneDecayTimePointPropertyChanged;
                    }

                    foreach (ToneDecayTimePoint newItem in notifyCollectionChangedEventArgs.NewItems)
                    {
                        newItem.PropertyChanged += OnToneDecayTimePointPropertyChanged;
                    }
                    break;
            }

            BuildLines();
        }

        private void BuildLines()
        {
            // Uses synchronous Invoke, so a caller on another thread waits until the rebuild has
            // finished.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => { BuildLines(); });
                return;
            }

            // Returns before removing old lines, so existing segments stay while there is no
            // Graph.
            if (Graph == null)
            {
                return;
            }

            foreach (GraphLine line in m_lines)
            {
                Remove(line);
            }
            m_lines.Clear();

            if (ToneDecayDataPoint == null)
            {
                return;
            }

            Brush presentationLineBrush = Brushes.LightSkyBlue;
            Brush buttonDownLineBrush = Brushes.Orange;
            Brush nonPresentationLineBrush = Brushes.Gray;

            ToneDecayTimePoint lastPoint = null;
            foreach (ToneDecayTimePoint timePoint in ToneDecayDataPoint)
            {
                // Each point is paired with the one before it, and equal Time values produce no
                // segment. For times 0, 500, 500 and 1000, segments run from 0 to 0.5 and from 0.5
                // to 1.0, because Time is divided by 1000. The second segment starts at the third
                // point's level.
                if (lastPoint != null && lastPoint.Time != timePoint.Time)
                {
                    // Colour is set by the earlier point first: orange if it has IsButtonDown,
                    // otherwise light sky blue only when both points have IsSignalPresented,
                    // otherwise gray.
                    GraphLine graphLine = new GraphLine()
                    {
                        X1 = lastPoint.Time / 1000.0,
                        X2 = timePoint.Time / 1000.0,
                        Y1 = lastPoint.Level,
                        Y2 = timePoint.Level,
                        StrokeThickness = 4.0,
                        Stroke = lastPoint.IsButtonDown
                            ? buttonDownLineBrush
                            : lastPoint.IsSignalPresented && timePoint.IsSignalPresented
                                ? presentationLineBrush
                                : nonPresentationLineBrush,
                        ClipToGraph = true,
                        ZIndex = 10,
                    };

                    m_lines.Add(item: graphLine);
                }

                lastPoint = timePoint;
            }

            // Segments are attached to the canvas only after the full list is built.
            foreach (GraphLine line in m_lines)
            {
                Add(line);
            }
        }
    }
}
