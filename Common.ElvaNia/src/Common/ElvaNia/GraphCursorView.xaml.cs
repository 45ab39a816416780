/*
 * Overlay drawn over a Graph that tells bindings whether the cursor readout and the cursor lines
 * should be visible. Visibility depends on the mouse being over the graph and strictly inside its
 * X and Y range. When the Graph is replaced, the view moves its subscriptions from the old graph
 * to the new one: PropertyChanged, plus value-changed hooks for LastMousePosition and IsMouseOver.
 * Every relevant change raises notifications for CursorVisibility and CursorLinesVisibility, so
 * bindings re-read these computed properties. ShowCursor, CursorText and CursorTextContent are
 * dependency properties that the XAML binds to.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Common.ElvaNia.Module.ViewModels.Common;
using Seldavex.WpfGraph;

namespace Common.ElvaNia
{
    public partial class GraphCursorView : GraphCanvas
    {
        /// <summary>
        /// Defaults to true, so the cursor lines show unless a binding turns them off.
        /// </summary>
        public static readonly DependencyProperty ShowCursorProperty =
            DependencyProperty.Register("ShowCursor", typeof (bool), typeof (GraphCursorView),
                new PropertyMetadata(true));

        public static readonly DependencyProperty CursorTextProperty =
            DependencyProperty.Register("CursorText", typeof (string), typeof (GraphCursorView));

        public static readonly DependencyProperty CursorTextContentProperty =
            DependencyProperty.Register("CursorTextContent", typeof (object), typeof (GraphCursorView));

        public GraphCursorView() => InitializeComponent();

        /// <summary>
        /// DataContext is set before InitializeComponent, so bindings created while the XAML loads
        /// already see the given context.
        /// </summary>
        public GraphCursorView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        protected override void OnGraphChanged(Graph oldGraph, Graph newGraph)
        {
            base.OnGraphChanged(oldGraph, newGraph);
            // Detaching from the old graph stops a replaced graph from pushing refreshes into this
            // view.
            if(oldGraph != null)
            {
                oldGraph.PropertyChanged -= OnGraphPropertyChanged;
                DependencyPropertyDescriptor.FromProperty(Graph.LastMousePositionProperty, typeof (Graph))
                    .RemoveValueChanged(oldGraph, OnGraphPropertyEventHandler);
                DependencyPropertyDescriptor.FromProperty(IsMouseOverProperty, typeof (Graph))
                    .RemoveValueChanged(oldGraph, OnGraphPropertyEventHandler);
            }

            // Both change channels are used: PropertyChanged covers the axis limits, and the
            // descriptor hooks catch dependency property changes that may not raise
            // PropertyChanged.
            if(newGraph != null)
            {
                newGraph.PropertyChanged += OnGraphPropertyChanged;
                DependencyPropertyDescriptor.FromProperty(Graph.LastMousePositionProperty, typeof (Graph))
                    .AddValueChanged(newGraph, OnGraphPropertyEventHandler);
                DependencyPropertyDescriptor.FromProperty(IsMouseOverProperty, typeof (Graph))
                    .AddValueChanged(newGraph, OnGraphPropertyEventHandler);
            }
        }

        /// <summary>
        /// Ignores the sender and arguments; any change of the watched properties refreshes both
        /// visibilities.
        /// </summary>
        private void OnGraphPropertyEventHandler(object s, EventArgs e)
        {
            OnPropertyChanged("CursorVisibility");
            OnPropertyChanged("CursorLinesVisibility");
        }

        /// <summary>
        /// A non-Graph sender is ignored. Axis limit changes matter as well as mouse changes,
        /// because moving the range can put a still mouse inside or outside it.
        /// </summary>
        private void OnGraphPropertyChanged(object s, PropertyChangedEventArgs e)
        {
            var graph = s as Graph;
            if(graph == null)
                return;
            switch(e.PropertyName)
            {
                case "LastMousePosition":
                case "IsMouseOver":
                case "MinX":
                case "MaxX":
                case "MinY":
                case "MaxY":
                    OnPropertyChanged("CursorVisibility");
                    OnPropertyChanged("CursorLinesVisibility");
                    break;
            }
        }

        public bool ShowCursor { get => (bool) GetValue(ShowCursorProperty); set => SetValue(ShowCursorProperty, value); }

        public string CursorText { get => (string) GetValue(CursorTextProperty); set => SetValue(CursorTextProperty, value); }

        public object CursorTextContent { get => GetValue(CursorTextContentProperty); set => SetValue(CursorTextContentProperty, value); }

        /// <summary>
        /// Unlike the lines, the cursor readout does not depend on ShowCursor.
        /// </summary>
        public Visibility CursorVisibility => IsMouseInGraph ? Visibility.Visible : Visibility.Collapsed;

        public Visibility CursorLinesVisibility => ShowCursor && IsMouseInGraph ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// True only when there is a graph, the mouse is over it, the last mouse position lies
        /// strictly inside both axis ranges, and the graph's view model is not marked as an icon.
        /// </summary>
        private bool IsMouseInGraph
        {
            get
            {
                var graph = Graph;
                if(graph == null)
                    return false;
                if(!graph.IsMouseOver)
                    return false;
                // When the DataContext is not a BaseGraphViewModel, viewModel is null, IsIcon !=
                // true holds, and the mouse counts as inside.
                var viewModel = graph.DataContext as BaseGraphViewModel;
                // Min and Max are taken on each axis so reversed axes work; e.graph. MinY 120, MaxY
                // -10 still accepts Y between -10 and 120. Points exactly on an edge count as
                // outside.
                if(graph.LastMousePosition.Y > Math.Min(graph.MinY, graph.MaxY))
                    if(graph.LastMousePosition.Y < Math.Max(graph.MinY, graph.MaxY))
                        if(graph.LastMousePosition.X > Math.Min(graph.MinX, graph.MaxX))
                            if(graph.LastMousePosition.X < Math.Max(graph.MinX, graph.MaxX))
                                return viewModel?.IsIcon != true;
                return false;
            }
        }
    }
}
