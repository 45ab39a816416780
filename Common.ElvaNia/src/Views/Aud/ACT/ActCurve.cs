/*
 * Draws a curve for an ActCurveData collection on a graph canvas. It draws one black line through
 * all points and one circular symbol per point, each at x = position + 1 and y = ContrastLevel.
 * Setting ActCurveData unhooks the previous collection and hooks the new one, for both list
 * changes and element property changes. Every relevant change, and every graph scale change,
 * rebuilds the whole drawing from scratch through BuildLinesAndSymbols.
 */
using Common.Data.Aud.ACT;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.WpfGraph;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Application = System.Windows.Application;

namespace Common.ElvaNia.Module.Views.Aud.ACT;

public class ActCurve : GraphCanvas
{
    #region Dependency Properties
    public static readonly DependencyProperty ActCurveDataProperty = DependencyProperty.Register(
        nameof(ActCurveData), typeof(ActCurveData), typeof(ActCurve), new FrameworkPropertyMetadata(
            null, OnActCurveDataPropertyChangedCallback));

    public ActCurveData? ActCurveData { get => (ActCurveData?)GetValue(ActCurveDataProperty); set => SetValue(ActCurveDataProperty, value); }


    public static readonly DependencyProperty SymbolSizeProperty = DependencyProperty.Register(
        nameof(SymbolSize), typeof(double), typeof(ActCurve), new FrameworkPropertyMetadata(
            12.0, OnSymbolSizePropertyChangedCallback));

    public double SymbolSize { get => (double)GetValue(SymbolSizeProperty); set => SetValue(SymbolSizeProperty, value); }
    #endregion


    private static void OnSymbolSizePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
    }

    /// <summary>
    /// Releases the old collection's handler and element observer before attaching new ones, so a
    /// replaced collection no longer causes rebuilds here. The rebuild also runs when the new value
    /// is null, which just clears the drawing.
    /// </summary>
    private static void OnActCurveDataPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        if (dependencyObject is not ActCurve actCurve)
        {
            return;
        }

        if (args.OldValue is ActCurveData oldActCurveData)
        {
            oldActCurveData.CollectionChanged -= actCurve.OnPointsCollectionChanged;

            if (actCurve.m_dataPointsObserver != null)
            {
                actCurve.m_dataPointsObserver.Dispose();
                actCurve.m_dataPointsObserver = null;
            }
        }

        if (args.NewValue is ActCurveData newActCurveData)
        {
            actCurve.m_dataPointsObserver = new CollectionElementPropertyObserver<ActDataPoint>(
                newActCurveData, actCurve.OnActDataPointPropertyChanged);
            newActCurveData.CollectionChanged += actCurve.OnPointsCollectionChanged;
        }

        actCurve.BuildLinesAndSymbols();
    }

    private void OnPointsCollectionChanged(object? sender,
                                           NotifyCollectionChangedEventArgs args)
    {
        // Only Add, Remove, Replace and Reset cause a rebuild; any other action is ignored.
        switch (args.Action)
        {
            case NotifyCollectionChangedAction.Add:
            case NotifyCollectionChangedAction.Remove:
            case NotifyCollectionChangedAction.Replace:
            case NotifyCollectionChangedAction.Reset:
                BuildLinesAndSymbols();
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Observes property changes on each element of the current collection; it is disposed and
    /// cleared when ActCurveData is replaced.
    /// </summary>
    private CollectionElementPropertyObserver<ActDataPoint>? m_dataPointsObserver;

    private void OnActDataPointPropertyChanged(object? sender, PropertyChangedEventArgs args)
    {
        // Only properties that affect a point's position or symbol look cause a rebuild; other
        // property changes are ignored.
        switch (args.PropertyName)
        {
            case nameof(ActDataPoint.ContrastLevel):
            case nameof(ActDataPoint.Heard):
            case nameof(ActDataPoint.Scored):
                BuildLinesAndSymbols();
                return;
        }
    }

    /// <summary>
    /// A single curve instance reused by every rebuild; its points are cleared and refilled each
    /// time.
    /// </summary>
    private readonly GraphCurve m_lineCurve;
    /// <summary>
    /// Symbols added by the last rebuild, kept so the next rebuild can remove them from the canvas.
    /// </summary>
    private readonly List<GraphContent> m_dots = new();

    public ActCurve()
    {
        m_lineCurve = new GraphCurve(false) { Stroke = Brushes.Black, StrokeThickness = 1.5 };
        UseLayoutRounding = true;
        SnapsToDevicePixels = false;
    }

    /// <summary>
    /// Removes items from the canvas before clearing the list, because removal needs the references
    /// held in m_dots.
    /// </summary>
    private void ClearLinesAndSymbols()
    {
        foreach (var item in m_dots)
        {
            Remove(item);
        }
        Remove(m_lineCurve);

        m_dots.Clear();
        m_lineCurve.Clear();
    }

    #region Lines and Symbols
    private void BuildLinesAndSymbols()
    {
        // Without a graph or children there is nothing to draw into, so the existing content is
        // left as it is.
        if (Graph == null || Children == null)
        {
            return;
        }

        ClearLinesAndSymbols();

        if (ActCurveData is not { } actCurveData)
        {
            return;
        }

        if (actCurveData.Count > 0)
        {
            for (var data = 0; data < actCurveData.Count; data++)
            {
                ActDataPoint point = actCurveData[data];

                var item = CreateSymbol(point, data);
                m_dots.Add(item);

                // X is 1-based: index 0 is plotted at x = 1 and index 2 at x = 3, the same mapping
                // CreateSymbol uses.
                m_lineCurve.GraphPoints.Add(new GraphPoint(data + 1, point.ContrastLevel));
            }
        }

        // Added even when the collection is empty, which leaves an empty curve on the canvas.
        Add(m_lineCurve, -1);

        foreach (var item in m_dots)
        {
            Add(item, -1);
        }
    }

    private GraphContent CreateSymbol(ActDataPoint point, int index)
    {
        var grid = new Grid { UseLayoutRounding = true };

        // Green means scored and heard, dark gray means heard but not scored, and any point not
        // heard gets the background brush.
        var ellipse = new Ellipse
        {
            Width = 15,
            Height = 15,
            Stroke = Brushes.Black,
            StrokeThickness = 1,
            Fill = point is { Scored: true, Heard: true } ? Brushes.Green :
                   point.Heard ? Brushes.DarkGray :
                   SuiteProps.ResourceBrush("AudiogramBackgroundBrush")
        };
        grid.Children.Add(ellipse);

        // Points that are both heard and scored also get a check mark in the background colour,
        // centred on the green circle.
        if (point.Scored && point.Heard)
        {
            var textBlock = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 9,
                Foreground = SuiteProps.ResourceBrush("AudiogramBackgroundBrush"),
                Text = "\u2714"
            };
            grid.Children.Add(textBlock);
        }


        // The centre origin places the symbol's middle on (index + 1, ContrastLevel), on the
        // matching vertex of the line.
        return new GraphContent
        {
            Content = grid,
            X = index + 1,
            Y = point.ContrastLevel,
            OrigoPosition = OPosition.Center,
        };
    }
    #endregion

    private double ActualSymbolSize => SymbolSize * (Graph?.ScaleDownFactor ?? 1);

    /// <summary>
    /// A scale change recreates all symbols instead of moving the existing ones.
    /// </summary>
    protected override void OnGraphScaleChanged()
    {
        BuildLinesAndSymbols();
    }
}
