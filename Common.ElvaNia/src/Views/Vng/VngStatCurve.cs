using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

using Common.ElvaNia.Module.ViewModels.Vng;

using Seldavex.MvvmTools.Collections;
using Seldavex.WpfGraph;

namespace Common.ElvaNia.Module.Views.Vng;

/// <summary>
/// Project-specific generic Statustic Curve within the context of a group.
/// </summary>
public class VngStatCurve : GraphCanvas
{
    /// <summary>
    /// Internal transparency values used for faded curves.
    /// </summary>
    private const double c_FadingTransparency = 0.25;

    /// <summary>
    /// Curves and dots live in separate child canvases so they can be cleared, faded and shown
    /// independently; the curves canvas is added first, so dots draw on top.
    /// </summary>
    private readonly GraphCanvas     m_curves   = new GraphCanvas();
    private readonly GraphCanvas     m_dots     = new GraphCanvas();
    
    /// <summary>
    /// Set while ChangeViewModel writes the property back, so the property callback does not
    /// re-enter ChangeViewModel and rebuild a second time.
    /// </summary>
    private          bool            m_suppressChangeViewModel;

    #region Constructors

    static VngStatCurve()
    {
        VngStatCurveViewModelProperty = DependencyProperty.Register( "VngStatCurveViewModel", typeof(IVngStatCurveViewModel), typeof(VngStatCurve),
            new PropertyMetadata( null, OnCurveViewModelPropertyChangedCallback ) );

        // Only the dots canvas receives the new transparency here; the curves canvas is not
        // touched by this callback.
        TransparencyProperty.AddOwner( typeof(VngStatCurve), new PropertyMetadata((s,e) =>
        {
            if( s is VngStatCurve curve )
            {
                curve.m_dots.Transparency = (double)e.NewValue;
            }
        }));
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    public VngStatCurve()
    {
        Add( m_curves );
        Add( m_dots );
    }

    #endregion

    #region Protected methods

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    protected override void OnGraphChanged( Graph oldGraph,
                                 Graph newGraph )
    {
        // Moves this canvas from the old graph's group to the new one; either graph may be null on
        // attach or detach.
        oldGraph?.RemoveFromGroup( this );
        newGraph?.AddToGroup( this );
    }

    #endregion

    #region Public properties

    public virtual IVngStatCurveViewModel VngStatCurveViewModel
    {
        get { return (IVngStatCurveViewModel)GetValue( VngStatCurveViewModelProperty ); }
        set { SetValue( VngStatCurveViewModelProperty, value ); }
    }

    public static readonly DependencyProperty VngStatCurveViewModelProperty;

    #endregion

    #region Object events

    /// <summary>
    /// The callback for the VngStatCurveViewModel property on change event
    /// Unregisters for the property changed event and re-registers for the event
    /// from the new dataContext.
    /// </summary>
    /// <param name="dependencyObject">The VngStatCurve object</param>
    /// <param name="args">DependencyProperty change event arguments</param>
    private static void OnCurveViewModelPropertyChangedCallback( DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args )
    {
        // The callback can be reached from any DependencyObject, so anything other than this type
        // is ignored.
        VngStatCurve view = dependencyObject as VngStatCurve;
        if( view == null ) return;

        // When ChangeViewModel itself set the property, listeners are already being swapped and
        // nothing more is done.
        if( !view.m_suppressChangeViewModel )
        {
            view.ChangeViewModel( args.OldValue as IVngStatCurveViewModel, args.NewValue as IVngStatCurveViewModel );
        }
    }

    /// <summary>
    /// Change listeners on the view model and build graph components 
    /// </summary>
    /// <param name="oldViewModel">old view model being changed</param>
    /// <param name="newViewModel">new view model being changed</param>
    protected virtual void ChangeViewModel( IVngStatCurveViewModel oldViewModel, IVngStatCurveViewModel newViewModel )
    {
        // The graph is cleared only when an old view model existed; the handler is removed so the
        // old model no longer triggers rebuilds.
        if( oldViewModel != null )
        {
            ClearGraph();
            oldViewModel.PropertyChanged -= OnVngStatCurveViewModelPropertyChanged;
        }

        // Writes the value back so a direct call to ChangeViewModel leaves the property matching
        // the model; the flag stops the callback recursing.
        m_suppressChangeViewModel = true;
        VngStatCurveViewModel     = newViewModel;
        m_suppressChangeViewModel = false;

        // A null new model leaves the canvas empty with no subscription.
        if( newViewModel != null )
        {
            newViewModel.PropertyChanged += OnVngStatCurveViewModelPropertyChanged;
            Build();
        }
    }

    /// <summary>
    /// Update the graph components when a view model property changes
    /// </summary>
    /// <param name="sender">object sending event</param>
    /// <param name="args">arguments</param>
    private void OnVngStatCurveViewModelPropertyChanged(
        object                     sender,
        PropertyChangedEventArgs args )
    {
        // View model events may be raised off the UI thread; the handler re-posts itself to the
        // dispatcher before touching any visual.
        if( !Dispatcher.CheckAccess() )
        {
            Dispatcher.BeginInvoke( new Action( () => { OnVngStatCurveViewModelPropertyChanged( sender, args ); } ) );
            return;
        }

        switch( args.PropertyName )
        {
            case "IsFaded":
                // Faded curves use 0.25 opacity, otherwise fully opaque.
                Transparency = VngStatCurveViewModel.IsFaded
                                   ? c_FadingTransparency
                                   : 1;
                break;
            case "IsShown":
                m_dots.IsShown = VngStatCurveViewModel.IsShown;
                break;
            // Changes to line or dot visibility and to the data all need a full rebuild, since
            // Build decides what is added.
            case "ShowLines" or "ShowDots":
                Build();
                break;
            case "VngStatCurveData":
                Build();
                break;
            case "LineThickness":
                // Only existing curves are re-stroked; dots and non-curve children are left as
                // they are.
                foreach( object child in m_curves.Children )
                {
                    if( child is GraphCurve graphCurve )
                    {
                        graphCurve.StrokeThickness = VngStatCurveViewModel.LineThickness;
                    }
                }
                break;
        }
    }

    #endregion

    #region Protected methods

    /// <summary>
    /// Clean up the graph
    /// </summary>
    protected virtual void ClearGraph()
    {
        m_curves.Clear();
        m_dots.Clear();
    }

    /// <summary>
    /// <see cref="VngStatCurveViewModel"/> default method for the graph update logic.
    /// </summary>
    protected virtual void Build()
    {
        // Base rebuild only empties both canvases; derived types call this first and then add
        // their curves and dots.
        ClearGraph();
    }

    /// <summary>
    /// Given an x and y coordinate and size, create a GraphElement with a dot.
    /// If offsetX is enabled, offset the dot on the x axis a few pixels for cosmetic reasons.
    /// </summary>
    /// <param name="x">x value for graph element</param>
    /// <param name="y">y value for graph element</param>
    /// <param name="size">the dot's size/diameter in pixels</param>
    /// <param name="color">the dot color if present; otherwise black</param>
    /// <param name="offsetX">the x offset value in pixels</param>
    /// <returns>The graph element holding the dot</returns>
    protected GraphElement CreateDot(double x, double y, double size = 7, Color? color = default, double offsetX = 0)
    {
        // Colour precedence: explicit argument, then the model's override colour, then the model's
        // colour, then black. The brush is frozen so it can be shared and is immutable.
        var brush = new SolidColorBrush( color ?? VngStatCurveViewModel?.OverrideColor ?? VngStatCurveViewModel?.Color ?? Colors.Black );
        brush.Freeze();

        GraphElement graphElement = new GraphElement
        {
            X = x,
            Y = y,
            OrigoPosition = OPosition.Center,
            Content = new Ellipse { Width = size, Height = size, Fill = brush },
            ClipToGraph = false,
            ScreenOffsetX = offsetX
        };

        return graphElement;
    }

    /// <summary>
    /// Add a dot to the graph at the specified x and y value.
    /// </summary>
    /// <param name="x">the x value</param>
    /// <param name="y">the y value</param>
    /// <param name="size">the dot's size/diameter in pixels</param>
    /// <param name="color">the dot color</param>
    /// <param name="offsetX">the x offset value in pixels</param>
    protected void AddDot(double x, double y, double size, Color color, double offsetX = 0)
    {
        m_dots.Add( CreateDot( x, y, size, color, offsetX ) );
    }

    /// <summary>
    /// Create a GraphCurve for the specified list of GraphPoints.
    /// </summary>
    /// <param name="graphPoints">A list of GraphPoints to create curve from</param>
    /// <param name="strokeThinkness">The curve's stroke thickness</param>
    /// <param name="color">The curve's color</param>
    /// <returns>A GraphCurve for the list of points specified</returns>
    protected GraphCurve CreateCurve( IList<GraphPoint> graphPoints, double strokeThinkness = 2, Color? color = default )
    {
        // Same colour precedence as dots: argument, override colour, model colour, black.
        var brush = new SolidColorBrush( color ?? VngStatCurveViewModel?.OverrideColor ?? VngStatCurveViewModel?.Color ?? Colors.Black  );
        brush.Freeze();

        GraphCurve curve = new GraphCurve
        {
            ClipToGraph = true,
            Stroke = brush,
            StrokeThickness = strokeThinkness,
            GraphPoints = new AsyncObservableCollection<GraphPoint>(graphPoints)
        };

        return curve;
    }

    /// <summary>
    /// Create a GraphCurve for the specified list of GraphPoints.
    /// </summary>
    /// <param name="graphPoints">A list of GraphPoints to create curve from</param>
    /// <param name="color">The curve's color</param>
    /// <returns>A GraphCurve for the list of points specified</returns>
    protected GraphCurve CreateCurve( IList<GraphPoint> graphPoints, Color? color = default )
    {
        // Same as the overload above but with a fixed stroke thickness of 2.
        var brush = new SolidColorBrush( color ?? VngStatCurveViewModel?.OverrideColor ?? VngStatCurveViewModel?.Color ?? Colors.Black  );
        brush.Freeze();

        GraphCurve curve = new GraphCurve
        {
            ClipToGraph = true,
            Stroke = brush,
            StrokeThickness = 2,
            GraphPoints = new AsyncObservableCollection<GraphPoint>(graphPoints)
        };

        return curve;
    }

    /// <summary>
    /// Add a curve from the specified list of GraphPoints
    /// </summary>
    /// <param name="graphPoints">The curve's list of GraphPoints</param>
    /// <param name="strokeThinkness">The curve's stroke thickness</param>
    /// <param name="color">The curve's color</param>
    protected void AddCurve( IList<GraphPoint> graphPoints, double strokeThinkness = 2, Color? color = default )
    {
        AddCurve( CreateCurve( graphPoints, strokeThinkness, color ) );
    }

    /// <summary>
    /// Add a curve from the specified list of GraphPoints
    /// </summary>
    /// <param name="graphPoints">The curve's list of GraphPoints</param>
    /// <param name="color">The curve's color</param>
    protected void AddCurve(IList<GraphPoint> graphPoints, Color? color = default)
    {
        // Calls with only points and a colour resolve here, not to the thickness overload.
        AddCurve(CreateCurve(graphPoints, color));
    }

    /// <summary>
    /// Add a curve from the specified GraphCurve
    /// </summary>
    /// <param name="curve">Curve added to the list of curves</param>
    protected void AddCurve( GraphCurve curve )
    {
        m_curves.Add( curve );
    }

    #endregion
}
