/*
 * Draws a curve layer as one Path child whose geometry holds a single PathFigure, which subclasses
 * reach through Figure to add segments. CalculatePoint turns points in graph units into screen
 * positions by asking the attached Graph for each axis. Stroke is a dependency property that its
 * change callback copies onto the path. Fill and the other stroke settings are plain properties
 * that read and write the path directly, so only Stroke can be a binding target.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Seldavex.WpfGraph
{
   public class BaseGraphCurve:GraphCanvas,IGraphContent 
   {
      #region Stroke DependencyProperty
      public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
         "Stroke", typeof(Brush),typeof(BaseGraphCurve),new             PropertyMetadata(null,OnStrokePropertyChangedCallback));

       
      public Brush Stroke
      {
         get=>(Brush)GetValue(StrokeProperty);
         set=>SetValue(StrokeProperty,value);
      }

      /// <summary>
      /// Runs on every change of Stroke, including through bindings or styles, and is the only
      /// route by which the value reaches m_path; the null default is never pushed because no
      /// change occurs for it.
      /// </summary>
      private static void OnStrokePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
      {
         BaseGraphCurve graphCurve=dependencyObject as BaseGraphCurve;
         if (graphCurve!=null)
            graphCurve.m_path.Stroke=(Brush)args.NewValue;
      }
      #endregion
      public Brush Fill 
      {
         get => m_path.Fill;
         set => m_path.Fill = value;
      }

      #region properties

      public double StrokeThickness 
      {
         get => m_path.StrokeThickness;
         set => m_path.StrokeThickness = value;
      }
      public DoubleCollection StrokeDashArray 
      {
         get => m_path.StrokeDashArray;
         set => m_path.StrokeDashArray = value;
      }

      public PenLineCap StrokeEndLineCap 
      {
         get => m_path.StrokeEndLineCap;
         set => m_path.StrokeEndLineCap = value;
      }
      public PenLineCap StrokeStartLineCap 
      {
         get => m_path.StrokeStartLineCap;
         set => m_path.StrokeStartLineCap = value;
      }
      public PenLineJoin StrokeLineJoin 
      {
         get => m_path.StrokeLineJoin;
         set => m_path.StrokeLineJoin = value;
      }


      #endregion
      protected RectangleGeometry m_graphClip;

      /// <summary>
      /// Specifies the region of the curves visible for the graph. Used to clip curves that are outside this region.
      /// </summary>
      public RectangleGeometry GraphClip
      {
         get { return m_graphClip; }
         set
         {
            // RectangleGeometry is a DependencyObject, whose Equals is reference equality. So
            // assigning the same instance again skips UpdateClip, while a new instance with an
            // identical rectangle still triggers it.
            if (Equals(m_graphClip, value))
               return;

            m_graphClip=value;

            UpdateClip();
         }
      }

      protected Point CalculatePoint(Point point)
      {
         return CalculatePoint(point.X,point.Y);
      }

      protected Point CalculatePoint(IGraphPoint graphPoint)
      {
         return CalculatePoint(graphPoint.X,graphPoint.Y);
      }

      protected Point CalculatePoint(double x,double y)
      {
         // Without an attached Graph there is no scale to map through, so the point becomes (0,0)
         // instead of throwing.
         if (Graph==null)
            return default(Point);

         return new Point(Graph.CalculateScreenX(x),Graph.CalculateScreenY(y));
      }


      protected readonly Path m_path=new Path();

      protected PathFigure Figure { get; }

      public Path Path => m_path;

      #region constructor
      public BaseGraphCurve()
      {
         // Hit testing is off so the curve never takes mouse input from elements beneath it.
         IsHitTestVisible=false;
         HorizontalAlignment=HorizontalAlignment.Stretch;
         VerticalAlignment=VerticalAlignment.Stretch;

         // The figure is wired into the path's geometry once here; afterwards only segments are
         // added to Figure, and the same PathGeometry stays as the path's Data.
         Figure=new PathFigure();
         PathGeometry geoFigure=new PathGeometry();
         geoFigure.Figures.Add(Figure);
         m_path.Data=geoFigure;
         Children.Add(m_path);
      }

      public BaseGraphCurve(bool dynamicCurve):this()
      {
         // For dynamic curves, pixel snapping is turned off and layout rounding on for the path
         // only; the parameterless constructor leaves both untouched.
         if (dynamicCurve)
         {
            Path.SnapsToDevicePixels=false;
            Path.UseLayoutRounding=true;
         }
      }
      #endregion

      #region Transparency DependencyProperty
      private static void OnTransparencyPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
      {
         BaseGraphCurve graphCurve=dependencyObject as BaseGraphCurve;
         if (graphCurve!=null)
            graphCurve.m_path.Opacity=(double)args.NewValue;
      }
      #endregion



   }
}
