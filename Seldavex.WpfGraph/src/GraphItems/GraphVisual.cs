using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Seldavex.WpfGraph.GraphItems
{
   /// <summary>
   /// The base class of all content in Graph. It takes care of the following:
   ///
   /// 
   /// All layers is added to the graph using the method AddGraphContent.
   /// It is possible if the content wants to do stuff when added to the graph, by implementing IGraphContent.
   /// If IGraphContent is implemented the graph is pushed to the object. Graph is accessed as a instance variable.
   /// </summary>
   public class GraphVisual:System.Windows.Controls.Border, INotifyPropertyChanged,IGraphContent
   {
      /// <summary>
      /// Assigning Graph moves the scale and property-change subscriptions from the old graph to
      /// the new one.
      /// </summary>
      public static readonly DependencyProperty GraphProperty = DependencyProperty.Register(
         nameof(Graph), typeof(Graph),typeof(GraphVisual), new FrameworkPropertyMetadata(default(Graph?),OnGraphPropertyChangedCallback));

      static GraphVisual()
      {
         // The change callback runs only on an actual change. Until Transparency is set, the
         // element keeps its own Opacity despite the 0.0 default.
         TransparencyProperty = DependencyProperty.Register(
            "Transparency",typeof(double),typeof(GraphVisual),new             PropertyMetadata(0.0,OnTransparencyPropertyChangedCallback));

         // Visibility is overridden so that each change is copied onto Child.
         VisibilityProperty.OverrideMetadata(typeof(GraphVisual),
            new FrameworkPropertyMetadata(Visibility.Visible,OnVisibilityPropertyChangedCallback));
      }


      /// <summary>
      /// The object that is visible in this GraphVisual
      /// </summary>
      public override UIElement? Child
      {
         get => base.Child;
         set
         {
            if (ReferenceEquals(base.Child,value))
               return;

            base.Child=value;

            // A new child takes this visual's current visibility, since later changes are
            // forwarded only when Visibility itself changes.
            if (Child!=null)
               base.Child.Visibility=Visibility;
         }
      }

      public object? ContentTag { get; set; }

      protected object? m_content;

      /// <summary>
      /// Should the visualization be clipped to inside the graph. If false you can have data displayed outside the
      /// graphs transparent part. The creator of the graph needs to handle this with custom clipping.
      /// </summary>
      protected bool m_clipToGraph;
      public bool ClipToGraph
      {
         get { return m_clipToGraph; }
         set
         {
            if (m_clipToGraph==value)
               return;

            m_clipToGraph=value;
            UpdateClip();
         }
      }

      public new object? Content
      {
         get=>m_content;
         set
         {
            if (Equals(m_content,value))
               return;

            m_content=value;
            // Null clears Child, a UIElement becomes Child, and a string is shown in a TextBlock.
            // Any other value is stored but leaves Child as it was.
            if (m_content==null)
            {
               Child=null;
            }
            if (m_content is UIElement element)
            {
               Child=element;
            }
            else if (m_content is string text)
            {
               Child=new System.Windows.Controls.TextBlock()
               {
                  Text=text,
                  SnapsToDevicePixels=true
               };
            }
         }
      }

      public bool IsShown
      {
         get => Visibility == Visibility.Visible;
         // Hiding collapses the visual, so it takes no layout space.
         set => Visibility = value ? Visibility.Visible : Visibility.Collapsed;
      }

      public Graph? Graph
      {
         get => (Graph?)GetValue(GraphProperty);
         set => SetValue(GraphProperty, value);
      }


      public int ZIndex
      {
         get=>System.Windows.Controls.Panel.GetZIndex(this);
         set
         {
            if (ZIndex==value)
               return;
            System.Windows.Controls.Panel.SetZIndex(this,value);

            // ZIndex is an attached Panel property and raises no PropertyChanged by itself, hence
            // the explicit notification.
            OnPropertyChanged();
         }
      }

      private static void OnGraphPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
      {
         if (dependencyObject is not GraphVisual visual)
            return;
         // The old graph is unhooked first, so its events no longer reach this visual and it no
         // longer holds a reference to it.
         if (args.OldValue is Graph oldGraph)
         {
            oldGraph.ScaleChanged -= visual.OnGraphScaleChanged;
            oldGraph.PropertyChanged -= visual.OnGraphPropertyChanged;
         }

         if (args.NewValue is Graph newGraph)
         {
            newGraph.ScaleChanged += visual.OnGraphScaleChanged;
            newGraph.PropertyChanged += visual.OnGraphPropertyChanged;
         }


         // Content that implements IGraphContent receives the same graph.
         if (visual.m_content is IGraphContent iGraphContent)
            iGraphContent.Graph=visual.Graph;

         // Runs after the subscriptions and content are updated, so overrides see the new state.
         visual.OnGraphChanged((Graph?)args.OldValue,(Graph?)args.NewValue);
      }

      private static void OnTransparencyPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
      {
         if (dependencyObject is GraphVisual element)
         {
            element.Opacity=(double)args.NewValue;
            element.OnOpacityChanged((double)args.NewValue);
         }
      }

      /// <summary>
      /// Sets the opacity/transparency for this GraphElement. The transparency is from 0-1,  0 is transparent and 1 is opaque.
      /// </summary>
      public double Transparency
      {
         get => (double)GetValue(TransparencyProperty);
         set => SetValue(TransparencyProperty, value);
      }
      public static readonly DependencyProperty TransparencyProperty;

      private static void OnVisibilityPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
      {
         if (dependencyObject is not GraphVisual visual)
            return;
         if (visual.Child==null)
            return;


         visual.Child.Visibility=(Visibility)args.NewValue;
         visual.OnVisibilityChanged();
      }

      protected virtual void OnGraphPropertyChanged(object? sender, PropertyChangedEventArgs e)
      {
         // Only a change of the graph's clip geometry needs a new clip.
         if (e.PropertyName==nameof(Graph.ClipGeometry))
            UpdateClip();
      }

      protected virtual void OnGraphChanged(Graph? oldGraph, Graph? newGraph)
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

      protected virtual void OnOpacityChanged(double transparency)
      {
      }

      protected virtual void UpdateClip()
      {
         // Without clipping enabled, a graph or a clip geometry, any previous clip is removed.
         if (!ClipToGraph || Graph==null || Graph.ClipGeometry==null)
         {
            Clip=null;
            return;
         }

         // The base visual passes no offsets. GraphElement passes its own position instead.
         Clip=Graph.CalculateClipGeometry(0,0,0,0);
      }

      protected override void OnVisualParentChanged(DependencyObject oldParent)
      {
         base.OnVisualParentChanged(oldParent);

         // The graph is looked up again on every reparenting, which also moves the subscriptions
         // through the Graph callback.
         Graph=Graph.FindGraph(VisualParent);
      }

      /// <summary>
      /// Notifies a property has changed
      /// </summary>
      /// <param name="propertyName">Name of the property that has changed</param>
      protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName=null)
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }

      public event PropertyChangedEventHandler? PropertyChanged;
   }
}
