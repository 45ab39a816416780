/*
 * Draws a bar plot on a graph canvas with one vertical line per level, each standing at its
 * frequency and running from a fixed bottom of -120 up to the level. Assigning a view model
 * subscribes to its PropertyChanged, and each Levels notification goes back through UpdateBins.
 * UpdateBins rebuilds the line array when the count changes and otherwise only moves each line's
 * top end. Line thickness is recomputed from the graph's width when the graph raises
 * PropertyChanged. Lines join or leave the canvas as IsShown changes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Common.ElvaNia.Module.ViewModels.Rem;
using Seldavex.WpfGraph;

namespace Common.ElvaNia.Module.Views.Rem.Curves
{
    public class RemBinCurve : GraphCanvas
    {
        public static readonly DependencyProperty RemCurveViewModelProperty = DependencyProperty.Register("RemCurveViewModel",
            typeof(IRemCurveViewModel), typeof(RemBinCurve), new PropertyMetadata(null, OnRemCurveViewModelPropertyChangedCallback));

        private static void OnRemCurveViewModelPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (!(dependencyObject is RemBinCurve remBinCurve))
                return;

            // Unhook the previous model first so a replaced model no longer redraws this canvas.
            if (args.OldValue is IRemCurveViewModel oldRemCurveViewModel)
                oldRemCurveViewModel.PropertyChanged -= remBinCurve.OnRemCurveViewModelPropertyChanged;
            var newRemCurveViewModel = args.NewValue as IRemCurveViewModel;
            if (newRemCurveViewModel != null)
                newRemCurveViewModel.PropertyChanged += remBinCurve.OnRemCurveViewModelPropertyChanged;

            // Runs even when the new value is null, which removes any drawn lines.
            remBinCurve.UpdateBins(newRemCurveViewModel);
        }

        /// <summary>
        /// Lines stay in m_graphLines while hidden; only their membership in the canvas follows
        /// IsShown.
        /// </summary>
        protected override void OnVisibilityChanged()
        {
            if (m_graphLines == null)
                return;

            if (IsShown)
            {
                foreach (GraphLine graphLine in m_graphLines)
                    Add(graphLine);
            }
            else
            {
                foreach (GraphLine graphLine in m_graphLines)
                    Remove(graphLine);
            }
        }

        private void UpdateBins(IRemCurveViewModel remCurveViewModel)
        {
            // With no model or no levels, lines are removed and forgotten, so the next non-null
            // levels rebuild from scratch.
            if (remCurveViewModel?.Levels == null)
            {
                if (Children != null && m_graphLines != null)
                {
                    foreach (var graphLine in m_graphLines)
                        Remove(graphLine);
                    m_graphLines = null;
                }
                return;
            }

            // For example, 31 new levels over 31 existing lines only set each Y2, while 10 new
            // levels over 31 lines regenerate every line.
            if (m_graphLines == null || m_graphLines.Length != RemCurveViewModel.Levels.Length)
                GenerateBins(remCurveViewModel);
            else
            {
                for (var i = 0; i < RemCurveViewModel.Levels.Length; ++i)
                    m_graphLines[i].Y2 = RemCurveViewModel.Levels[i];
            }
        }

        private void OnRemCurveViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Notifications may arrive off the UI thread; the handler re-posts itself to the
            // dispatcher before touching lines.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => { OnRemCurveViewModelPropertyChanged(sender, args); }));
                return;
            }

            var propName = args.PropertyName;
            switch (propName)
            {
                case nameof(IRemCurveViewModel.Levels):
                    UpdateBins(RemCurveViewModel);
                    break;
            }
        }

        private void GenerateBins(IRemCurveViewModel remCurveViewModel)
        {
            if (Children == null || remCurveViewModel?.Levels == null)
                return;

            if (m_graphLines != null)
            {
                // Clear previously drawn lines
                foreach (GraphLine graphLine in m_graphLines)
                    Children.Remove(graphLine);
            }

            // Create line objects and add to canvas
            m_graphLines = new GraphLine[remCurveViewModel.Levels.Length];
            // Width is computed after the array exists, because it needs its length, and before
            // CreateBin reads m_binWidth; false skips restyling lines not yet created.
            UpdateBinWidth(false);
            for (var frequencyIndex = 0; frequencyIndex < RemCurveViewModel.Levels.Length; frequencyIndex++)
            {
                m_graphLines[frequencyIndex] =
                    CreateBin(remCurveViewModel.Frequencies[frequencyIndex], remCurveViewModel.Levels[frequencyIndex]);
            }

            // When hidden, bars are built but kept off the canvas until OnVisibilityChanged adds
            // them.
            if (!IsShown)
                return;
            foreach (GraphLine graphLine in m_graphLines)
                Children.Add(graphLine);
        }

        private GraphLine CreateBin(double frequency, double level)
        {
            GraphLine bin = new GraphLine(false)
            {
                X1 = frequency,
                X2 = frequency,
                Y1 = -120,
                Y2 = level,
                Stroke = Brushes.Black,
                StrokeThickness = m_binWidth,
                ClipToGraph = true
            };

            return bin;
        }

        public IRemCurveViewModel RemCurveViewModel
        {
            get => (IRemCurveViewModel)GetValue(RemCurveViewModelProperty);
            set => SetValue(RemCurveViewModelProperty, value);
        }

        /// <summary>
        /// Follow the current graph so its property changes resize the bars.
        /// </summary>
        protected override void OnGraphChanged(Graph oldGraph, Graph newGraph)
        {
            if (oldGraph != null)
                oldGraph.PropertyChanged -= OnGraphPropertyChanged;
            if (newGraph != null)
                newGraph.PropertyChanged += OnGraphPropertyChanged;
        }

        private void OnGraphPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Any graph property change triggers this, not only width changes.
            UpdateBinWidth(true);
        }

        private void UpdateBinWidth(bool updateCurrent)
        {
            if (Graph == null || m_graphLines == null)
                return;

            // Clamped to 1..3: 600 wide with 31 bars gives 600/124 ≈ 4.84, capped to 3; 200 wide
            // gives 1.61, rounded to 2; 50 wide gives 0.40, rounded to 0, raised to 1.
            m_binWidth = Math.Max(1, Math.Round(Math.Min(3, Graph.ActualWidth / (m_graphLines.Length * 4)),
                MidpointRounding.AwayFromZero));

            if (!updateCurrent)
                return;

            foreach (var graphLine in m_graphLines)
                graphLine.StrokeThickness = m_binWidth;
        }

        /// <summary>
        /// Stays 1 until both a graph and lines exist.
        /// </summary>
        private double m_binWidth = 1;
        
        /// <summary>
        /// Null means no bars; otherwise entry i draws Levels[i].
        /// </summary>
        private GraphLine[] m_graphLines;
    }
}
