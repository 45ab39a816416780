using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Seldavex.WpfGraph;

namespace Common.ElvaNia.Module.Views.Hit.Curves
{
    /// <summary>
    /// Manages bar offsets on a single graph that uses multiple <see cref="GraphLine"/> objects.
    /// </summary>
    internal class BarOffsetHelper
    {
        /// <summary>
        /// Attached to a Graph so that every line collection on it shares one helper.
        /// </summary>
        public static readonly DependencyProperty BarOffsetHelperProperty = DependencyProperty.RegisterAttached("BarOffsetHelper", typeof(BarOffsetHelper), typeof(BarOffsetHelper), new PropertyMetadata(null));

        private readonly List<List<GraphLine>> m_lines = new List<List<GraphLine>>();

        public static void SetOffsetHelper(Graph graph, BarOffsetHelper value)
        {
            graph.SetValue(BarOffsetHelperProperty, value);
        }

        public static BarOffsetHelper GetOffsetHelper(Graph graph)
        {
            if (graph == null)
            {
                return null;
            }
            return (BarOffsetHelper)graph.GetValue(BarOffsetHelperProperty);
        }

        /// <summary>
        /// Register a collection of <see cref="GraphLine"/> objects with this helper.
        /// </summary>
        /// <param name="lines">The collection of lines to register.</param>
        public void Register(List<GraphLine> lines)
        {
            // Spacing is recomputed across all registered collections on every registration.
            m_lines.Add(lines);
            Redistribute();
        }

        /// <summary>
        ///  Un-register a collection of <see cref="GraphLine"/> objects with this helper.
        /// </summary>
        /// <param name="lines">The collection of lines to un-register.</param>
        public void Unregister(List<GraphLine> lines)
        {
            // After redistribution the removed lines get zero margin, so none stay shifted.
            if (m_lines.Remove(lines))
            {
                Redistribute();
                lines.ForEach(delegate (GraphLine n)
                {
                    n.Margin = new Thickness(0.0);
                });
            }
        }

        /// <summary>
        /// Equally distribute lines at identical X points according to thickness.
        /// </summary>
        public void Redistribute()
        {
            // Hidden lines take no slot and keep whatever margin they last had.
            IEnumerable<GraphLine> visibleLines = from l in m_lines.SelectMany((List<GraphLine> l) => l)
                                                where l.Visibility == Visibility.Visible
                                                select l;
            IEnumerable<IGrouping<double, GraphLine>> linesByX = visibleLines.GroupBy((GraphLine x) => x.X1);
            foreach (IGrouping<double, GraphLine> lineGroup in linesByX)
            {
                List<GraphLine> list = lineGroup.ToList();
                if (list.Count > 1)
                {
                    // Spacing uses the first line's thickness, so bars of mixed thickness can
                    // overlap.
                    double spacing = list.First().StrokeThickness;
                    // Centers the group around X1: with a spacing of 4, three bars start at -4
                    // (-4, 0, 4) and two at -2 (-2, 2).
                    double firstOffset = -((list.Count % 2 == 0) ? ((list.Count / 2) * spacing - spacing / 2.0) : ((list.Count / 2) * spacing));
                    for (int i = 0; i < list.Count; i++)
                    {
                        list[i].Margin = new Thickness(firstOffset + i * spacing, 0.0, 0.0, 0.0);
                    }
                }
                else
                {
                    list.ForEach(delegate (GraphLine l)
                    {
                        l.Margin = new Thickness(0.0);
                    });
                }
            }
        }
    }
}
