/*
 * Draws percentile level distributions from a PercentileCurveViewModel as stacked vertical bars,
 * one bar per data point's frequency and one segment per percentile. Setting the dependency
 * property moves the event subscriptions from the old view model and its curve data to the new
 * one, then calls Update. When Points changes, Update reuses the existing bars by moving their Y
 * ends, or rebuilds them when the point count differs. A change of colors or curve type throws all
 * bars away first. Bars stay in two jagged arrays indexed by point and then percentile. They sit
 * on the canvas only while it is shown, and their stroke width follows the graph's clip width
 * divided by the point count.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

using Common.Data.Rem.Percentile;
using Common.ElvaNia.Module.ViewModels.Percentile;
using Seldavex.WpfGraph;

namespace Common.ElvaNia.Module.Views.Percentile.Curves;

/// <summary>
/// Graph canvas showing percentile level distributions as vertical bins per frequency.
/// Output and input percentiles can be shown separately or together.
/// </summary>
public class PercentileCurve : GraphCanvas
{
    /// <summary>
    /// Each array is indexed [point][percentile]. m_graphLinesOut holds the single curve for every
    /// type except Both, where it holds the output levels and m_graphLinesIn holds the input
    /// levels.
    /// </summary>
    private GraphLine[][] m_graphLinesOut;
    private GraphLine[][] m_graphLinesIn;

    /// <summary>
    /// Stroke thickness for new bars, set by UpdateBinWidth. It stays at 1 until a graph with a
    /// clip geometry and an existing m_graphLinesOut are both available.
    /// </summary>
    private double m_binWidth = 1;

    #region Constructors

    public PercentileCurve()
    {
        
    }
    #endregion

    #region Public static properties

    public static readonly DependencyProperty PercentileCurveViewModelProperty = DependencyProperty.Register(
        "PercentileCurveViewModel", typeof( PercentileCurveViewModel ), typeof(PercentileCurve),
        new PropertyMetadata( null, OnPercentileCurveViewModelPropertyCallback ) );

    #endregion

    #region Object events

    /// <summary>
    ///     The callback for the PercentileCurveViewModel property on change event
    ///     !! This method is called on exit app too.
    /// </summary>
    /// <param name="dependencyObject">The PercentileCurve object</param>
    private static void OnPercentileCurveViewModelPropertyCallback( DependencyObject        dependencyObject,
                                                                    DependencyPropertyChangedEventArgs args )
    {
        PercentileCurve view = dependencyObject as PercentileCurve;
        if( view == null ) return;

        // Unsubscribing from the old view model and its curve data keeps a replaced view model
        // from driving redraws on this view.
        if( args.OldValue is PercentileCurveViewModel oldViewModel )
        {
            oldViewModel.PercentileCurveData.PropertyChanged -= view.OnPercentileCurvePropertyChanged;
            oldViewModel.        PropertyChanged -= view.OnPercentileCurveViewModelPropertyChanged;
        }

        if( args.NewValue is PercentileCurveViewModel newViewModel )
        {
            newViewModel.PercentileCurveData.PropertyChanged += view.OnPercentileCurvePropertyChanged;
            newViewModel.        PropertyChanged             += view.OnPercentileCurveViewModelPropertyChanged;
        }

        // With a null new value, Update removes every bar.
        view.Update();
    }

    /// <summary>
    ///     Property for determing when we need to update the checks based on the view models PropertyChanged event
    /// </summary>
    private void OnPercentileCurveViewModelPropertyChanged( object sender, 
                                         PropertyChangedEventArgs args )
    {
        // PropertyChanged may be raised on a worker thread, and graph lines can only be touched on
        // the UI thread, so the handler posts itself back through the dispatcher.
        if( !Dispatcher.CheckAccess() )
        {
            Dispatcher.BeginInvoke( new Action( () => { OnPercentileCurveViewModelPropertyChanged( sender, args ); } ) );
            return;
        }
        switch( args.PropertyName )
        {
            // Color, opacity and thickness are fixed when a bar is created and UpdateBins only
            // moves Y values, so these changes need a full rebuild from empty arrays.
            case "Colors" or "CurveType" or "PercentileCurveType":
                RemoveCurves(m_graphLinesOut);
                RemoveCurves(m_graphLinesIn);
                m_graphLinesOut = null;
                m_graphLinesIn = null;
                Update();
                break;
        }
    }

    /// <summary>
    /// Helper method for responding to the visibility changed event. Calls add and remove methods.
    /// </summary>
    protected override void OnVisibilityChanged()
    {
        // The arrays survive while the canvas is hidden, so showing it again puts back the same
        // lines without rebuilding them.
        if( IsShown )
        {
            AddCurves(m_graphLinesOut);
            AddCurves(m_graphLinesIn);
        }
        else
        {
            RemoveCurves(m_graphLinesOut);
            RemoveCurves(m_graphLinesIn);
        }
    }

    /// <summary>
    ///     Method that updates the graph lines for the percentile data & curve type.
    ///     If no data exists after updating the bins, remove the graph lines from the curve.
    /// </summary>
    private void UpdateBins(PercentileCurveViewModel remCurveViewModel, 
                            ref GraphLine[][] graphLines, 
                            PercentileCurveType curveType)
    {
        // Missing data clears the bars. Assigning null through the ref parameter empties the
        // caller's field, so the next data arrival goes through GenerateBins.
        if (remCurveViewModel == null || remCurveViewModel.PercentileCurveData.Points == null)
        {
            if (graphLines != null)
            {
                RemoveCurves(graphLines);
                graphLines = null;
            }
            
            return;
        }
        
        // A null array or a different point count needs fresh lines. Otherwise the existing lines
        // are reused and only their vertical extent changes.
        if (graphLines == null || graphLines.Length != PercentileCurveViewModel.PercentileCurveData.Points.Length)
        {
            GenerateBins(remCurveViewModel, ref graphLines, curveType);
            return;
        }
            
        for ( int iCurve = 0; iCurve < PercentileCurveViewModel.PercentileCurveData.Points.Length; iCurve++ )
        {
            GraphLine[] dataBin = graphLines[iCurve];
            PercentileDataPoint remPercentilePoint = PercentileCurveViewModel.PercentileCurveData.Points[iCurve];
            for ( int iPercentile = 0; iPercentile < remPercentilePoint.InputPercentiles.Length; iPercentile++ )
            {
                // Segment k runs from level k-1 to level k, and the first segment starts at 0. For
                // example, levels 40, 55 and 70 give the segments 0–40, 40–55 and 55–70.
                dataBin[iPercentile].Y1 = iPercentile == 0 ? 0 : curveType == PercentileCurveType.Input ?
                                            remPercentilePoint.InputPercentiles[iPercentile - 1] : remPercentilePoint.OutputPercentiles[iPercentile - 1];
                
                dataBin[iPercentile].Y2 = curveType == PercentileCurveType.Input ?
                                            remPercentilePoint.InputPercentiles[iPercentile] : remPercentilePoint.OutputPercentiles[iPercentile];
            }
        }
    }

    /// <summary>
    ///     Method that removes curves from a graph line
    /// </summary>
    private void RemoveCurves(GraphLine[][] graphLines)
    {
        // Every row is walked with the first row's length, so all rows are expected to hold the
        // same number of percentiles.
        if (graphLines == null) return;
        
        for (int i = 0; i < graphLines.Length; i++)
        {
            for (int j = 0; j < graphLines[0].Length; j++)
            {
                Remove(graphLines[i][j]);
            }
        }
    }
    
    /// <summary>
    ///     Method that adds curves to a graph
    /// </summary>
    private void AddCurves(GraphLine[][] graphLines)
    {
        if (graphLines == null) return;
        
        for (int i = 0; i < graphLines.Length; i++)
        {
            for (int j = 0; j < graphLines[0].Length; j++)
            {
                Add(graphLines[i][j]);
            }
        }
    }

    /// <summary>
    ///     Property for determing when we need to update the checks based on the view models PropertyChanged event
    /// </summary>
    private void OnPercentileCurvePropertyChanged( object sender, 
                                          PropertyChangedEventArgs args )
    {
        switch (args.PropertyName)
        {
            // Points changes reaching this view on the UI thread redraw at once; the next case
            // re-posts the same call through the dispatcher from other threads.
            case "Points" when Dispatcher.CheckAccess():
                Update();
                break;
            case "Points":
                Dispatcher.BeginInvoke(new Action(() => { OnPercentileCurvePropertyChanged(sender, args); }));
                break;
        }
    }
    
    /// <summary>
    ///     Derived update implementation. If curveViewModel is null, remove outer and inner curves.
    /// </summary>
    private void Update()
    {
        // With no view model, both arrays are emptied so that a later view model starts from
        // GenerateBins.
        if( PercentileCurveViewModel == null )
        {
            RemoveCurves(m_graphLinesOut);
            RemoveCurves(m_graphLinesIn);
            m_graphLinesOut = null;
            m_graphLinesIn = null;
            return;
        }

        switch( PercentileCurveViewModel.PercentileCurveType )
        {
            // Single input curves also go into m_graphLinesOut. m_graphLinesIn is only filled in
            // Both mode.
            case PercentileCurveType.Input:
            case PercentileCurveType.InputMax:
                UpdateBins(PercentileCurveViewModel, ref m_graphLinesOut,PercentileCurveType.Input);            
                break;
            case PercentileCurveType.Undefined:
            case PercentileCurveType.Output:
            case PercentileCurveType.OutputMax:
            case PercentileCurveType.Pts:
                UpdateBins(PercentileCurveViewModel, ref m_graphLinesOut,PercentileCurveType.Output);            
                break;
            // The output bars are built before the input bars. The input bars get a half-width
            // stroke in CreateBin and in UpdateBinWidth.
            case PercentileCurveType.Both:
                UpdateBins(PercentileCurveViewModel, ref m_graphLinesOut, PercentileCurveType.Output);
                UpdateBins(PercentileCurveViewModel, ref m_graphLinesIn, PercentileCurveType.Input);
                break;
            // Any curve type not listed above throws.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    ///     Method that generates bins for a point and percentile dataset
    /// </summary>
    private void GenerateBins( PercentileCurveViewModel         remCurveViewModel, 
                               ref GraphLine[][] graphLines, 
                               PercentileCurveType curveType)
    {
        // Without a Graph nothing is built. OnGraphChanged calls Update later, so a view model set
        // before the graph still gets its bars.
        if (Graph == null || remCurveViewModel == null ||
            remCurveViewModel.PercentileCurveData.Points == null) return;

        if ( graphLines != null )
        {
            RemoveCurves(graphLines);
        }

        // graphLines is passed by ref to a field, so the field already points at the new array
        // before UpdateBinWidth reads m_graphLinesOut.Length.
        graphLines = new GraphLine[remCurveViewModel.PercentileCurveData.Points.Length][];

        // Only m_binWidth is recalculated here; the new lines pick it up in CreateBin. For
        // example, a clip width of 300 with 30 points gives 10, and 300 with 500 points is raised
        // to the minimum of 1.
        UpdateBinWidth(false);
        
        for ( int i = 0; i < PercentileCurveViewModel.PercentileCurveData.Points.Length; i++ )
        {
            graphLines[i] = new GraphLine[ remCurveViewModel.PercentileCurveData.Percentiles.Length ];
            PercentileDataPoint remPercentilePoint = remCurveViewModel.PercentileCurveData.Points[i];

            // The percentile row is taken from input or output levels by the requested curve type,
            // not by the view model's type.
            double[] levels = curveType == PercentileCurveType.Input 
                ? remPercentilePoint.InputPercentiles 
                : remPercentilePoint.OutputPercentiles;
            
            for ( int j = 0; j < remCurveViewModel.PercentileCurveData.Percentiles.Length; j++ )
            {
                graphLines[i][j] = CreateBin( remPercentilePoint.Frequency, 
                                              remCurveViewModel.PercentileCurveData.Percentiles, 
                                              levels, 
                                              j, 
                                              curveType );
            }
        }

        // Lines are built while hidden but only added when shown; OnVisibilityChanged adds them
        // later.
        if (!IsShown) return;
        
        AddCurves(graphLines);
    }

    /// <summary>
    ///     Creates the vertical graph line for one percentile bin at the given frequency
    /// </summary>
    private GraphLine CreateBin( int frequency, int[] percentiles, double[] levels, int index, PercentileCurveType curveType)
    {
        // This is true only for input bars in Both mode. Those bars get opacity 0.7 and half the
        // stroke width, while every other bar gets 0.6 and the full width.
        bool isSharedRemAndBothCurves = curveType == PercentileCurveType.Input && 
                                        PercentileCurveViewModel.PercentileCurveType == PercentileCurveType.Both;
        
        // The bar is a vertical line at X = frequency, and its stroke thickness gives it the width
        // of a bin.
        GraphLine line = new GraphLine(true)
        {
            X1 = frequency,
            X2 = frequency,
            Y1 = index == 0 ? 0 : levels[ index - 1 ],
            Y2 = levels[ index ],
            Stroke = Graph.Freeze(new SolidColorBrush(GetColor(percentiles[index])) { Opacity = isSharedRemAndBothCurves ? 0.7 : 0.6 }),
            StrokeThickness = m_binWidth * (isSharedRemAndBothCurves ? 0.5 : 1.0),
            ClipToGraph = true
        };

        return line;
    }

    /// <summary>
    ///     Method for getting a percentile color
    /// </summary>
    private Color GetColor( int percentile )
    {
        // Colors come from the view model per percentile value, not per index, so the view model
        // must be set before bars are created.
        return PercentileCurveViewModel.GetColor(percentile);
    }
    /// <summary>
    ///     PercentileCurveViewModel getter/setter property
    /// </summary>
    public PercentileCurveViewModel PercentileCurveViewModel
    {
        get
        {
            return (PercentileCurveViewModel)GetValue( PercentileCurveViewModelProperty );
        }

        set { SetValue( PercentileCurveViewModelProperty, value ); }
    }

    /// <summary>
    /// Detect change of Graph, to update bin sizes
    /// </summary>
    protected override void OnGraphChanged( Graph oldGraph,
                                            Graph newGraph )
    {
        if( oldGraph != null )
        {
            oldGraph.PropertyChanged -= GraphOnPropertyChanged;
        }

        if( newGraph != null )
        {
            newGraph.PropertyChanged += GraphOnPropertyChanged;
            // Bars need a graph; a view model set before the graph came gets its bars now.
            Update();
        }
    }

    private void GraphOnPropertyChanged( object                     sender,
                                         PropertyChangedEventArgs args )
    {
        UpdateBinWidth(true);
    }

    private void UpdateBinWidth( bool updateCurrent )
    {
        // Runs on every graph PropertyChanged. Without output bars or a clip geometry, m_binWidth
        // keeps its previous value.
        if( Children == null || m_graphLinesOut == null || Graph?.ClipGeometry == null ) return;

        // The graph's visible width is split evenly between the points, with a floor of one unit.
        // For example, a width of 400 with 20 points gives 20.
        m_binWidth = Math.Max( Graph.ClipGeometry.Rect.Width / m_graphLinesOut.Length, 1 );
        // GenerateBins passes false because its lines do not exist yet and will read m_binWidth
        // when they are created.
        if( !updateCurrent ) return;

        for( int iPoint = 0; iPoint < m_graphLinesOut.Length; iPoint++ )
        for( int iPercentile = 0; iPercentile < m_graphLinesOut[0].Length; iPercentile++ )
        {
            m_graphLinesOut[iPoint][iPercentile].StrokeThickness = m_binWidth;
        }

        // Input bars only exist in Both mode and are drawn at half width, matching CreateBin.
        if ( m_graphLinesIn == null ) return;
        
        for( int iPoint = 0; iPoint < m_graphLinesIn.Length; iPoint++ )
        for( int iPercentile = 0; iPercentile < m_graphLinesIn[0].Length; iPercentile++ )
        {
            m_graphLinesIn[iPoint][iPercentile].StrokeThickness = m_binWidth * 0.5;
        }
    }
    #endregion
}
