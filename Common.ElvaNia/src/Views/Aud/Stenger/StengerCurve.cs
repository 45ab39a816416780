/*
 * Draws Stenger test points on a graph canvas from a StengerCurveData collection bound through a
 * dependency property. When that property changes, its callback moves the collection and per-point
 * change handlers from the old collection to the new one. Later adds, removes and replaces keep
 * the per-point subscriptions in step. Every relevant change leads to BuildLinesAndSymbols, which
 * removes all the elements it added before and rebuilds them from scratch. For each positive point
 * it draws either one symbol for both sides or a connecting line plus left and right symbols, and
 * for every point it draws a positive or negative marker just below the graph's minimum Y.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Seldavex.WpfGraph;
using System.Windows;
using System.Windows.Media;
using Common.Data.Aud.Stenger;
using System.Windows.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.Data.Helpers;
using GraphCanvas = Seldavex.WpfGraph.GraphCanvas;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using Point = System.Windows.Point;

namespace Common.ElvaNia.Module.Views.Aud.Stenger
{
    public class StengerCurve : GraphCanvas
    {
        #region DependencyProperties

        /// <summary>
        /// Changes are routed to OnCurveDataPropertyChangedCallback. The default is null, so
        /// nothing is drawn until data is assigned.
        /// </summary>
        public static readonly DependencyProperty StengerCurveDataProperty =
            DependencyProperty.Register(
                name: "StengerCurveData",
                propertyType: typeof(StengerCurveData),
                ownerType: typeof(StengerCurve),
                typeMetadata: new FrameworkPropertyMetadata(
                    defaultValue: default(StengerCurveData),
                    flags: FrameworkPropertyMetadataOptions.None,
                    propertyChangedCallback: OnCurveDataPropertyChangedCallback));

        /// <summary>
        /// Gets or sets the curve data.
        /// </summary>
        public StengerCurveData StengerCurveData
        {
            get { return (StengerCurveData)GetValue(StengerCurveDataProperty); }
            set { SetValue(StengerCurveDataProperty, value); }
        }

        #endregion DependencyProperties

        #region  Static Methods

        /// <summary>
        /// The old collection and its points are detached before the new ones are attached, so a
        /// replaced collection no longer triggers rebuilds of this curve. The closing rebuild also
        /// removes what the old data drew.
        /// </summary>
        private static void OnCurveDataPropertyChangedCallback(
           DependencyObject dependencyObject,
           DependencyPropertyChangedEventArgs args)
        {
            StengerCurve curve = dependencyObject as StengerCurve;
            if (curve == null)
            {
                return;
            }

            StengerCurveData oldValue = args.OldValue as StengerCurveData;
            if (oldValue != null)
            {
                oldValue.CollectionChanged -= curve.OnDataPointsCollectionChanged;
                foreach (StengerDataPoint dataPoint in oldValue)
                {
                    dataPoint.PropertyChanged -= curve.OnStengerDataPointPropertyChanged;
                }
            }

            StengerCurveData newValue = args.NewValue as StengerCurveData;
            if (newValue != null)
            {
                newValue.CollectionChanged += curve.OnDataPointsCollectionChanged;
                foreach (StengerDataPoint dataPoint in newValue)
                {
                    dataPoint.PropertyChanged += curve.OnStengerDataPointPropertyChanged;
                }
            }

            curve.BuildLinesAndSymbols();
        }

        #endregion  Static Methods

        /// <summary>
        /// Read once in the constructor from the ForegroundBrush resource. FindResource throws if
        /// that key cannot be found.
        /// </summary>
        private readonly Brush m_lineBrush;

        /// <summary>
        /// These lists track exactly what this curve added to Children, so ClearAll removes only
        /// these elements and leaves any other canvas content alone.
        /// </summary>
        private readonly List<GraphLine> m_lines = new List<GraphLine>();
        private readonly List<UIElement> m_symbols = new List<UIElement>();

        public StengerCurve()
        {
            m_lineBrush = (Brush)FindResource("ForegroundBrush");
            // The canvas is left unclipped, as are all the symbols, because the markers are placed
            // below Graph.MinY.
            ClipToGraph = false;
        }

        private void OnStengerDataPointPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Point events may arrive on another thread. The handler then re-posts itself through
            // BeginInvoke with the same sender and args, so the rebuild runs later on the
            // dispatcher thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new PropertyChangedEventHandler(OnStengerDataPointPropertyChanged), sender, new object[] { args });
                return;
            }

            // Only these four property names trigger a rebuild. Any other property change on a
            // point is ignored.
            switch (args.PropertyName)
            {
                case "LevelLeft":
                case "LevelRight":
                case "Frequency":
                case "IsPositive":
                    BuildLinesAndSymbols();
                    break;
            }
        }

        /// <summary>
        /// Add, Remove and Replace keep the per-point subscriptions in step. Other actions, such as
        /// Reset or Move, leave subscriptions unchanged but still fall through to the rebuild
        /// below.
        /// </summary>
        private void OnDataPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (StengerDataPoint newDataPoint in args.NewItems)
                    {
                        newDataPoint.PropertyChanged += OnStengerDataPointPropertyChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (StengerDataPoint oldDataPoint in args.OldItems)
                    {
                        oldDataPoint.PropertyChanged -= OnStengerDataPointPropertyChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (StengerDataPoint oldDataPoint in args.OldItems)
                    {
                        oldDataPoint.PropertyChanged -= OnStengerDataPointPropertyChanged;
                    }
                    foreach (StengerDataPoint newDataPoint in args.NewItems)
                    {
                        newDataPoint.PropertyChanged += OnStengerDataPointPropertyChanged;
                    }
                    break;
            }

            BuildLinesAndSymbols();
        }

        /// <summary>
        /// Removes from Children only the elements listed in m_lines and m_symbols, then empties
        /// both lists so the next build starts fresh.
        /// </summary>
        private void ClearAll()
        {
            foreach (GraphLine graphLine in m_lines)
            {
                Children.Remove(graphLine);
            }

            m_lines.Clear();

            foreach (UIElement element in m_symbols)
            {
                Children.Remove((element));
            }

            m_symbols.Clear();
        }

        private void BuildLinesAndSymbols()
        {
            // Returns before ClearAll, so elements drawn earlier stay in place while there is no
            // Graph. Graph is also needed for MinY when placing the markers.
            if (Graph == null)
            {
                return;
            }

            ClearAll();

            // Checked after clearing, so null data leaves the canvas free of this curve's
            // elements.
            if (StengerCurveData == null)
            {
                return;
            }

            foreach (StengerDataPoint stengerDataPoint in StengerCurveData)
            {
                if (stengerDataPoint.IsPositive)
                {
                    // When both levels are equal, one StengerBothSymbol replaces the line and the
                    // two side symbols. For example, Frequency 1000 with both levels at 40 gives a
                    // single symbol at (1000, 40).
                    if (stengerDataPoint.LevelLeft == stengerDataPoint.LevelRight)
                    {
                        m_symbols.Add(new GraphContent
                        {
                            X = stengerDataPoint.Frequency,
                            Y = stengerDataPoint.LevelLeft,
                            Content = new StengerBothSymbol(),
                            OrigoPosition = OPosition.Rel0,
                            ClipToGraph = false
                        });
                    }
                    else
                    {
                        // When the levels differ, for example left 30 and right 50 at Frequency
                        // 1000, this draws a line from (1000,30) to (1000,50) plus a left symbol
                        // at 30 and a right symbol at 50.
                        GraphLine line = CreateLine(stengerDataPoint);

                        if (line != null)
                        {
                            m_lines.Add(line);
                        }

                        m_symbols.Add(new GraphContent
                        {
                            X = stengerDataPoint.Frequency,
                            Y = stengerDataPoint.LevelLeft,
                            Content = new StengerLeftSymbol(),
                            OrigoPosition = OPosition.Rel0,
                            ClipToGraph = false
                        });

                        m_symbols.Add(new GraphContent
                        {
                            X = stengerDataPoint.Frequency,
                            Y = stengerDataPoint.LevelRight,
                            Content = new StengerRightSymbol(),
                            OrigoPosition = OPosition.Rel0,
                            ClipToGraph = false
                        });
                    }
                }

                // Every point, positive or not, gets a marker 2.5 units below Graph.MinY:
                // StengerNegativeSymbol when IsPositive is false, otherwise StengerPositiveSymbol.
                // Points that are not positive get only this marker.
                m_symbols.Add(new GraphContent
                {
                    X = stengerDataPoint.Frequency,
                    Y = Graph.MinY - 2.5,
                    Content = !stengerDataPoint.IsPositive
                        ? (object)new StengerNegativeSymbol()
                        : new StengerPositiveSymbol(),
                    OrigoPosition = OPosition.Rel0,
                    ClipToGraph = false
                });
            }

            // Elements are attached to the canvas only after both lists are complete, with all
            // lines first and then all symbols.
            foreach (GraphLine graphLine in m_lines)
            {
                Add(graphLine);
            }

            foreach (UIElement element in m_symbols)
            {
                Add(element);
            }
        }

        /// <summary>
        /// Builds a vertical line at the point's frequency running from the left level to the right
        /// level. Unlike the symbols, it is clipped to the graph and uses Shorten 13.
        /// </summary>
        private GraphLine CreateLine(StengerDataPoint stengerDataPoint)
        {
            return new GraphLine()
            {
                X1 = stengerDataPoint.Frequency,
                X2 = stengerDataPoint.Frequency,
                Y1 = stengerDataPoint.LevelLeft,
                Y2 = stengerDataPoint.LevelRight,
                Shorten = 13,
                Stroke = m_lineBrush,
                StrokeThickness = 3.0,
                ClipToGraph = true
            };
        }
    }
}
