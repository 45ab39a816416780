/*
 * Draws vertical grid lines and x-axis labels for a VNG graph on two child canvases that are
 * cleared and refilled together. It finds its VngGraphViewModel through the attached graph's
 * DataContext and listens to both the graph and that view model. Range or label-step changes
 * trigger a full Rebuild. Scrolling with FlowGridX on only shifts this canvas by the offset's
 * remainder within one 1000-unit step and rewrites the existing label texts in Update. The grid
 * then moves with the data while labels show absolute positions.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Common.ElvaNia.Module.ViewModels.Vng;
using Seldavex.WpfGraph;
using Seldavex.MvvmTools;
using Seldavex.MvvmTools.Converters;

namespace Common.ElvaNia.Module.Views.Vng
{
    public class VngGridView : GraphCanvas
    {
        private VngGraphViewModel m_vngGraphViewModel;

        private readonly GraphCanvas m_gridLines = new GraphCanvas();
        private readonly GraphCanvas m_gridLabels = new GraphCanvas();
        /// <summary>
        /// Spacing of grid lines in graph units, and the unit that scroll offsets are split by into
        /// a whole-step part and a remainder.
        /// </summary>
        private int m_lineStepX = 1000;

        public VngGridView()
        {
            Add(m_gridLines);
            Add(m_gridLabels);
            // Grid lines are clipped to the graph area while this canvas itself is not.
            ClipToGraph = false;

            m_gridLines.ClipToGraph = true;
        }

        // ======================================== Events ========================================

        protected override void OnGraphChanged(Graph oldGraph, Graph newGraph)
        {
            // Handlers move from the old graph to the new one, so a replaced graph no longer
            // triggers rebuilds here.
            if (oldGraph != null)
            {
                oldGraph.DataContextChanged -= OnGraphDataContextChanged;
                oldGraph.PropertyChanged -= OnGraphPropertyChanged;
            }

            if (newGraph != null)
            {
                newGraph.PropertyChanged += OnGraphPropertyChanged;
                newGraph.DataContextChanged += OnGraphDataContextChanged;
            }

            // Assigning the property subscribes to the view model and rebuilds, or clears the grid
            // when there is none.
            VngGraphViewModel = (newGraph as FrameworkElement)?.DataContext as VngGraphViewModel;
        }

        private void OnGraphDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            VngGraphViewModel = (Graph as FrameworkElement)?.DataContext as VngGraphViewModel;
        }

        private void OnGraphPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Only x-range changes on the graph itself matter; other graph properties are
                // ignored.
                case "MaxX":
                case "MinX":
                    Rebuild();
                    break;
            }
        }

        private void OnVngGraphViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "TotalGraphOffsetX":
                    // Without flowing, the grid stays fixed and scrolling needs no work.
                    if (!VngGraphViewModel.FlowGridX) { break; }
                    // Only the remainder is applied as a shift; for example an offset of 2300
                    // shifts by 300, while the 2000 is added to the label text in Update.
                    OffsetX = VngGraphViewModel.TotalGraphOffsetX % m_lineStepX;
                    Update();
                    break;

                case "FlowGridX":
                    // Turning flow off resets the shift to 0, so the grid returns to fixed
                    // positions.
                    OffsetX = VngGraphViewModel.FlowGridX ? VngGraphViewModel.TotalGraphOffsetX % m_lineStepX : 0;
                    Update();
                    break;

                case "MinX":
                case "MinY":
                case "MaxX":
                case "MaxY":
                case "LabelStepX":
                    Rebuild();
                    break;
            }
        }

        public VngGraphViewModel VngGraphViewModel
        {
            get { return m_vngGraphViewModel; }
            set
            {
                // Reassigning the same instance returns early, which avoids a second subscription
                // and a needless rebuild.
                if (m_vngGraphViewModel == value) { return; }

                if (m_vngGraphViewModel != null)
                {
                    m_vngGraphViewModel.PropertyChanged -= OnVngGraphViewModelPropertyChanged;
                }

                m_vngGraphViewModel = value;

                if (m_vngGraphViewModel != null)
                {
                    m_vngGraphViewModel.PropertyChanged += OnVngGraphViewModelPropertyChanged;
                }

                Rebuild();
            }
        }

        // ========================================================================================
        // ========================================= Layout =======================================
        // ========================================================================================

        private double TotalGraphOffsetX => VngGraphViewModel.TotalGraphOffsetX;

        /// <summary>
        /// Truncates toward zero to a whole multiple of unit; for example 2300 with 1000 gives
        /// 2000, and -2300 gives -2000.
        /// </summary>
        private int Round(double value, int unit) => unit * ((int)value / unit);

        private void Rebuild()
        {
            // Both canvases are cleared before the null check, so a missing view model leaves an
            // empty grid.
            m_gridLines.Clear();
            m_gridLabels.Clear();
            if (VngGraphViewModel == null) { return; }

            var minXGrid = VngGraphViewModel.MinX;
            var maxXGrid = VngGraphViewModel.MaxX;
            var gridOffsetX = VngGraphViewModel.FlowGridX ? Round(TotalGraphOffsetX, m_lineStepX) : 0;

            var step = m_lineStepX;
            // Positions start at one step and stop after the first step beyond MaxX, leaving one
            // spare line past the right edge to cover the shift, and only positions above MinX are
            // kept; with MinX 0 and MaxX 3500, lines land at 1000, 2000, 3000 and 4000.
            for (var p = (double)step; p < maxXGrid + step; p += step)
            {
                if (p > minXGrid && p < maxXGrid + step)
                {
                    m_gridLines.Add(CreateLine(p));
                }
            }

            // Labels use their own LabelStepX spacing with the same range rules, and their text
            // adds the whole-step part of the scroll offset.
            step = VngGraphViewModel.LabelStepX;
            for (var p = (double)step; p < maxXGrid + step; p += step)
            {
                if (p > minXGrid && p < maxXGrid + step)
                {
                    m_gridLabels.Add(CreateLabel(p, gridOffsetX));
                }
            }
        }

        private void Update()
        {
            if (VngGraphViewModel == null) { return; }

            // With no lines yet there is nothing to relabel, so a full rebuild runs instead.
            if (m_gridLines.Count == 0)
            {
                Rebuild();
                return;
            }

            var step = m_lineStepX;
            var gridOffsetX = VngGraphViewModel.FlowGridX ? Round(TotalGraphOffsetX, step) : 0;
            var roundOffsetX = VngGraphViewModel.FlowGridX ? TotalGraphOffsetX % step : 0;

            // Assumes every label child is a GraphElement holding a TextBlock, as CreateLabel
            // builds them.
            foreach (var child in m_gridLabels.Children)
            {
                var element = child as GraphElement;
                var textBlock = element.Content as TextBlock;
                // A label's text is its x plus the whole-step offset; for example x 1000 with an
                // offset of 2300 shows 3000 as formatted by KiloValueConverter.
                var xUnit = element.X + gridOffsetX;

                // A label is blanked when its position minus the remainder shift exceeds
                // Graph.MaxX - 500, since step / 2 is integer division; this hides labels at or
                // near the right edge.
                if (element.X - roundOffsetX > Graph.MaxX - step / 2)
                {
                    textBlock.Text = string.Empty;
                }
                else
                {
                    textBlock.Text = KiloValueConverter.Convert(xUnit, 1000, true);
                }
            }
        }

        private GraphLine CreateLine(double x)
        {
            var line = new GraphLine
            {
                X1 = x,
                X2 = x,
                Y1 = VngGraphViewModel.MinY,
                Y2 = VngGraphViewModel.MaxY,
                Stroke = Brushes.LightGray
            };

            return line;
        }

        private GraphElement CreateLabel(double x, double intOffset = 0)
        {
            var element = new GraphElement();

            element.X = x;
            // Labels sit on the zero line, anchored at their top middle so the text is centered on
            // its grid position.
            element.Y = VngGraphViewModel.ZeroY;
            element.ScreenOffsetY = 1;
            element.OrigoPosition = OPosition.MiddleTop;
            element.Background = FindResource("AudiogramBackgroundBrush") as Brush;
            // The same half-step rule as Update blanks labels near the view model's MaxX; with
            // MaxX 3500, x 3000 gets text and x 4000 stays empty.
            element.Content = new TextBlock
            {
                Text = (x > VngGraphViewModel.MaxX - m_lineStepX / 2) ? string.Empty : KiloValueConverter.Convert(x + intOffset, 1000, true),
                FontSize = 12 * Graph.ScaleDownFactorY
            };

            return element;
        }

        protected override void OnGraphScaleChanged()
        {
            base.OnGraphScaleChanged();

            foreach (var child in m_gridLabels.Children)
            {
                var element = child as GraphElement;
                var textBox = element.Content as TextBlock;
                // Keeps the label size in step with the graph scale, using the same formula as
                // CreateLabel.
                textBox.FontSize = 12 * Graph.ScaleDownFactorY;
            }
        }
    }
}
