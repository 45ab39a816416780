/*
 * Places one child element at a point given in graph coordinates on a canvas. X and Y are
 * dependency properties clamped to MinX..MaxX and MinY..MaxY. Once a Graph is attached, each
 * change is mapped through Graph.CalculateScreenX/Y after subtracting OffsetX/OffsetY, written as
 * Canvas.Left/Top, and followed by a clip refresh. OrigoPosition and the screen offsets then shift
 * the element with a negative Margin, so a chosen corner, edge midpoint or center of the child
 * sits on that point. Attaching a graph or a scale change recomputes both screen coordinates.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Seldavex.WpfGraph.Enums;

namespace Seldavex.WpfGraph
{
   public class GraphElement:GraphVisual, INotifyPropertyChanged,IGraphContent
   {
      #region X
      public static readonly DependencyProperty XProperty = DependencyProperty.Register(
         nameof(X), typeof(double), typeof(GraphElement), new FrameworkPropertyMetadata(0.0, OnXPropertyChangedCallback, OnXCoerceValueCallback));

      public double X
      {
         get=>(double)GetValue(XProperty);
         set=>SetValue(XProperty,value);
      }

      private static object OnXCoerceValueCallback(DependencyObject dependencyObject, object baseValue)
      {
         // With MinX 0 and MaxX 10, setting 12 stores 10 and setting -3 stores 0. MaxX is checked
         // last, so if MinX exceeds MaxX the result is MaxX. MinX and MaxX register no callbacks,
         // so changing them later does not re-clamp the current X.
         if (dependencyObject is not GraphElement element)
            return baseValue;
         double x=(double)baseValue;
         if (x<element.MinX)
            x=element.MinX;
         if (x>element.MaxX)
            x=element.MaxX;
         return x;
      }

      private static void OnXPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
      {
         if (dependencyObject is not GraphElement element)
            return;

         // Without a graph only the stored value changes; OnGraphChanged computes the screen
         // position once a graph is attached.
         if (element.Graph!=null)
            element.CalculateCanvasX();
         // Raised in addition to the dependency-property notification so INotifyPropertyChanged
         // listeners see the change too.
         element.OnPropertyChanged(nameof(X));
      }
      #endregion

      #region Y
      public static readonly DependencyProperty YProperty = DependencyProperty.Register(
         nameof(Y), typeof(double), typeof(GraphElement), new FrameworkPropertyMetadata(0.0, OnYPropertyChangedCallback, OnYCoerceValueCallback));

      public double Y
      {
         get => (double)GetValue(YProperty);
         set => SetValue(YProperty, value);
      }
      private static object OnYCoerceValueCallback(DependencyObject dependencyObject, object baseValue)
      {
         // Same clamping as for X, against MinY and MaxY, with MaxY checked last.
         if (dependencyObject is not GraphElement element)
            return baseValue;
         double y=(double)baseValue;
         if (y<element.MinY)
            y=element.MinY;
         if (y>element.MaxY)
            y=element.MaxY;
         return y;
      }

      private static void OnYPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
      {
         if (dependencyObject is not GraphElement element)
            return;

         if (element.Graph!=null)
            element.CalculateCanvasY();
         element.OnPropertyChanged(nameof(Y));
      }
      #endregion


      protected double m_screenX;
      protected virtual double ScreenX
      {
         get => m_screenX;
         set
         {
            // An unchanged value returns early, so Canvas.SetLeft and PropertyChanged run only on
            // real moves.
            if (value==m_screenX)
               return;
            // Both positive and negative infinity are replaced with double.MinValue before being
            // stored and applied.
            if (double.IsInfinity(value))
               value=double.MinValue;
            m_screenX=value;
            Canvas.SetLeft(this,m_screenX);
            OnPropertyChanged(nameof(ScreenX));
         }
      }
      protected double m_screenY;
      protected virtual double ScreenY
      {
         get => m_screenY;
         set
         {
            if (value==m_screenY)
               return;
            // Here both infinities become double.MaxValue, the opposite extreme from ScreenX.
            if (double.IsInfinity(value))
               value=double.MaxValue;
            m_screenY=value;
            Canvas.SetTop(this,m_screenY);
            OnPropertyChanged(nameof(ScreenY));

         }
      }
      private void CalculateCanvasX()
      {
         // OffsetX is in graph units and is subtracted before mapping: X 5 with OffsetX 2 is drawn
         // where graph value 3 maps. This dereferences Graph, so callers test it for null first.
         ScreenX=Graph.CalculateScreenX(X-m_offsetX);
         UpdateClip();
      }

      private void CalculateCanvasY()
      {
         ScreenY=Graph.CalculateScreenY(Y-m_offsetY);
         UpdateClip();
      }

      public OPosition OrigoPosition
      {
         get => m_origoPosition;
         set
         {
            if (value==m_origoPosition)
               return;

            // Only the Margin depends on the anchor, so Canvas.Left and Top keep their computed
            // values.
            m_origoPosition=value;
            UpdateMargin();
            OnPropertyChanged(nameof(OrigoPosition));
         }
      }
      protected OPosition m_origoPosition=OPosition.TopLeft;


      protected double m_offsetX = 0.0;
      /// <summary>
      /// Offset that is added when the graph is drawn. In Graph coordinates.
      /// </summary>
      public double OffsetX
      {
         get { return m_offsetX; }
         set
         {
            if (value==m_offsetX)
               return;

            // No PropertyChanged is raised here. Without a graph, the new offset takes effect only
            // at the next graph or scale change.
            m_offsetX=value;
            if (Graph!=null)
               CalculateCanvasX();
         }
      }

      protected double m_offsetY=0.0;
      /// <summary>
      /// Offset that is added when the graph is drawn. In Graph coordinates.
      /// </summary>
      public double OffsetY
      {
         get { return m_offsetY; }
         set
         {
            if (value==m_offsetY)
               return;

            m_offsetY=value;
            if (Graph!=null)
               CalculateCanvasY();
         }
      }


      protected double m_screenOffsetX = 0.0;
      /// <summary>
      /// Offset that is added when the graph is drawn. In screen coordinates. It has no effect on calculations and should only be used to adjust the visual movement when panning or scaling.
      /// </summary>
      public double ScreenOffsetX
      {
         get { return m_screenOffsetX; }
         set
         {
            if (m_screenOffsetX==value)
               return;
            m_screenOffsetX=value;
            // Applied through Margin, so ScreenX and the graph mapping stay untouched.
            UpdateMargin();
            OnPropertyChanged(nameof(ScreenOffsetX));
         }
      }

      protected double m_screenOffsetY=0.0;
      /// <summary>
      /// Offset that is added when the graph is drawn. In screen coordinates. It has no effect on calculations and should only be used to adjust the visual movement when panning or scaling.
      /// </summary>
      public double ScreenOffsetY
      {
         get { return m_screenOffsetY; }
         set
         {
            if (m_screenOffsetY==value)
               return;

            m_screenOffsetY=value;
            UpdateMargin();
            OnPropertyChanged(nameof(ScreenOffsetY));
         }
      }

      #region MinX DependencyProperty

      /// <summary>
      /// MinX defaults to double.MinValue and MaxX to double.MaxValue, so X is effectively
      /// unclamped until limits are set; the Y limits default the same way.
      /// </summary>
      public static readonly DependencyProperty MinXProperty = DependencyProperty.Register(
         "MinX", typeof(double), typeof(GraphElement), new PropertyMetadata(double.MinValue));

      public double MinX
      {
         get => (double)GetValue(MinXProperty);
         set => SetValue(MinXProperty, value);
      }

      #endregion

      #region MaxX DependencyProperty

      public static readonly DependencyProperty MaxXProperty = DependencyProperty.Register(
         "MaxX", typeof(double), typeof(GraphElement), new PropertyMetadata(double.MaxValue));

      public double MaxX
      {
         get => (double)GetValue(MaxXProperty);
         set => SetValue(MaxXProperty, value);
      }

      #endregion

      #region MinY DependencyProperty

      public static readonly DependencyProperty MinYProperty = DependencyProperty.Register(
         "MinY", typeof(double), typeof(GraphElement), new PropertyMetadata(double.MinValue));

      public double MinY
      {
         get => (double)GetValue(MinYProperty);
         set => SetValue(MinYProperty, value);
      }

      #endregion

      #region MaxY DependencyProperty

      public static readonly DependencyProperty MaxYProperty = DependencyProperty.Register(
         "MaxY", typeof(double), typeof(GraphElement), new PropertyMetadata(double.MaxValue));

      public double MaxY
      {
         get => (double)GetValue(MaxYProperty);
         set => SetValue(MaxYProperty, value);
      }

      #endregion


      /// <summary>
      /// Negative margins pull the child left and up from its Canvas.Left/Top so the chosen anchor
      /// lands on the mapped point. For BottomCenter with a 40x20 child and zero screen offsets,
      /// the margin is (-20,-20,0,0), putting the bottom middle on the point.
      /// </summary>
      protected void UpdateMargin(double width, double height)
      {
         Thickness newMargin;
         switch (m_origoPosition)
         {
            case OPosition.TopCenter:
               newMargin=new Thickness(-width/2+m_screenOffsetX,m_screenOffsetY,0,0);
               break;
            case OPosition.TopRight:
               newMargin=new Thickness(-width+m_screenOffsetX,m_screenOffsetY,0,0);
               break;
            case OPosition.MiddleRight:
               newMargin=new Thickness(-width+m_screenOffsetX,-height/2+m_screenOffsetY,0,0);
               break;
            case OPosition.BottomRight:
               newMargin=new Thickness(-width+m_screenOffsetX,-height+m_screenOffsetY,0,0);
               break;
            case OPosition.BottomCenter:
               newMargin=new Thickness(-width/2+m_screenOffsetX,-height+m_screenOffsetY,0,0);
               break;
            case OPosition.BottomLeft:
               newMargin=new Thickness(m_screenOffsetX,-height+m_screenOffsetY,0,0);
               break;
            case OPosition.MiddleLeft:
               newMargin=new Thickness(m_screenOffsetX,-height/2+m_screenOffsetY,0,0);
               break;
            case OPosition.MiddleCenter:
               newMargin=new Thickness(-width/2+m_screenOffsetX,-height/2+m_screenOffsetY,0,0);
               break;
            // TopLeft and any other value keep the top-left corner on the point, shifted only by
            // the screen offsets.
            default:
               newMargin=new Thickness(m_screenOffsetX,m_screenOffsetY,0,0);
               break;
         }

         // Thickness compares by value, so an identical margin skips both the assignment and the
         // clip update.
         if (Equals(Margin,newMargin))
            return;

         Margin=newMargin;
         UpdateClip();
        
      }

      protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
      {
         base.OnRenderSizeChanged(sizeInfo);
         // A new size moves every anchor except top-left, so the margin is recomputed from the
         // child's DesiredSize.
         UpdateMargin();
      }

      protected override void OnVisibilityChanged()
      {

      }

      protected void UpdateMargin()
      {
         UIElement? associatedObject=Child;
         // Without a child there is nothing to measure, so the margin keeps its last value.
         if (associatedObject==null)
            return;
         double width=associatedObject.DesiredSize.Width;
         double height=associatedObject.DesiredSize.Height;
         UpdateMargin(width,height);
      }

      protected override void OnGraphChanged(Graph? oldGraph, Graph? newGraph)
      {
         // Does not call the base method. On attach it computes the screen position for the first
         // time; when newGraph is null it does nothing.
         if (newGraph!=null)
            OnGraphScaleChanged();
      } 
      protected override void OnGraphScaleChanged()
      {
         if (Graph!=null)
         {
            // Scale changes map X and Y through the graph after subtracting OffsetX and OffsetY.
            ScreenX=Graph.CalculateScreenX(X-m_offsetX);
            ScreenY=Graph.CalculateScreenY(Y-m_offsetY);
         }
         // Called even without a graph, in which case UpdateClip clears the clip.
         UpdateClip();
      }

      protected override void UpdateClip()
      {
         // Clip stays null unless ClipToGraph is set and the graph has a clip geometry.
         if (!ClipToGraph || Graph?.ClipGeometry==null)
         {
            Clip=null;
            return;
         }
         // The graph offsets and the negated on-canvas origin (ScreenX plus Margin.Left, ScreenY
         // plus Margin.Top) are passed in. The clip therefore depends on position and margin,
         // which is why position, margin and scale changes all call UpdateClip.
         Clip=Graph.CalculateClipGeometry(m_offsetX,m_offsetY,-(ScreenX+Margin.Left),-(ScreenY+Margin.Top));
      }
   }
}
