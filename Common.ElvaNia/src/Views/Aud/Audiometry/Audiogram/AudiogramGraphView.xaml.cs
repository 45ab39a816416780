/*
 * Hosts the audiogram graph view and spreads out audiogram symbols that land on the same graph
 * point so they sit side by side instead of stacking. An OffsetHelper is attached to a Graph and
 * keeps a list of OffsetHelperItem entries. Each entry wraps one plotted GraphContent with its ear
 * side, transducer, threshold type and the symbol's alignment and overlap settings. Adding or
 * removing an item re-lays out the items sharing its X and Y, and the public Redistribute re-lays
 * out every point. Layout pairs overlapping symbols, puts threshold symbols in one row of left,
 * centered and right groups, and puts the rest in a centered row below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common.Config.TestSettings;
using Common.Interfaces.Enums;
using Common.Interfaces.Symbol;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SuiteTools;
using Seldavex.WpfGraph;

namespace Common.ElvaNia.Module.Views.Aud.Audiometry.Audiogram
{
    /// <summary>
    ///     Interaction logic for AudiogramGraphView.xaml
    /// </summary>
    public partial class AudiogramGraphView
    {
        #region Constructors

        public AudiogramGraphView()
        {
            InitializeComponent();
        }

        public AudiogramGraphView(AudiogramGraphViewModel viewModel)
        {
            // The view model is assigned before InitializeComponent, so bindings created while the
            // XAML loads already find it as their source.
            DataContext = viewModel;
            InitializeComponent();
        }

        #endregion
    }

    internal class OffsetHelperItem
    {
        /// <summary>
        /// Alignment and overlap settings are copied from the symbol once here. A null symbol
        /// leaves all three null, which later counts as centered and as belonging to no overlap
        /// group.
        /// </summary>
        public OffsetHelperItem(object parent, SymbolKey symbolKey, ISymbol symbol, GraphContent content, Earside earside,
            TransducerType transducerType, ThresholdType thresholdType)
        {
            Parent = parent;
            SymbolKey = symbolKey;
            Content = content;
            Earside = earside;
            TransducerType = transducerType;
            ThresholdType = thresholdType;
            HorizontalAlignment = symbol?.HorizontalAlignment;
            OverlapGroup = symbol?.OverlapGroup;
            OverlapOrder = symbol?.OverlapOrder;
        }


        #region public properties

        public object Parent { get; }
        public SymbolKey SymbolKey { get; }
        public GraphContent Content { get; }
        public Earside Earside { get; }
        public TransducerType TransducerType { get; }
        public ThresholdType ThresholdType { get; }

        public HorizontalAlignment? HorizontalAlignment { get; }
        public int? OverlapGroup { get; }
        public int? OverlapOrder { get; }

        public bool IsHLeft => HorizontalAlignment == System.Windows.HorizontalAlignment.Left;
        /// <summary>
        /// A missing alignment is treated as centered, so items without a symbol land in the center
        /// group.
        /// </summary>
        public bool IsHCentered => HorizontalAlignment == null || HorizontalAlignment == System.Windows.HorizontalAlignment.Center;
        public bool IsHRight => HorizontalAlignment == System.Windows.HorizontalAlignment.Right;
        /// <summary>
        /// Set during layout to the partner drawn at this item's position. The partner is then left
        /// out of the row and copies this item's offsets.
        /// </summary>
        public OffsetHelperItem OverlapItem { get; set; }
        #endregion
    }

    internal class OffsetHelper
    {
        #region public fields

        /// <summary>
        /// Attached property that stores the helper on a Graph; it defaults to null, so
        /// GetOffsetHelper returns null until SetOffsetHelper has been called.
        /// </summary>
        public static readonly DependencyProperty OffsetHelperProperty =
            DependencyProperty.RegisterAttached("OffsetHelper", typeof(OffsetHelper), typeof(OffsetHelper),
                new PropertyMetadata(null));

        #endregion

        #region private fields

        private readonly Graph m_graph;
        private readonly List<OffsetHelperItem> m_symbols = new List<OffsetHelperItem>();
        private readonly List<OffsetHelperItem> m_items = new List<OffsetHelperItem>();
        private readonly GeneralSettings m_genSettings = SuiteProps.GetSetting<GeneralSettings>();

        #endregion

        #region constructors

        public OffsetHelper(Graph graph)
        {
            m_graph = graph;
        }

        #endregion

        #region public properties

        public List<OffsetHelperItem> Items
        {
            get { return m_items; }
        }

        #endregion

        #region private properties

        /// <summary>
        /// Falls back to false when no GeneralSettings instance was returned.
        /// </summary>
        private bool SwitchDualGraphs => m_genSettings?.SwitchDualGraphs ?? false;

        #endregion

        #region public methods

        public void Add(OffsetHelperItem item, bool redistribute = true)
        {
            m_items.Add(item);
            // Keeps the list ordered by ear side, descending instead of ascending when dual graphs
            // are switched. The list is re-sorted on every add.
            m_items.Sort((a, b) => SwitchDualGraphs ? b.Earside.CompareTo(a.Earside) : a.Earside.CompareTo(b.Earside));
            if (redistribute) Redistribute(item);
        }

        /// <summary>
        /// Matches parents by reference and does not re-lay out the remaining items. The result
        /// reports whether the list had any items beforehand, not whether any matched.
        /// </summary>
        public bool RemoveAll(object parent)
        {
            if (m_items.Count > 0)
            {
                // Delete
                m_items.RemoveAll(i => i.Parent == parent);
                return true;
            }

            return false;
        }

        public bool Remove(OffsetHelperItem item, bool redistribute = true)
        {
            // The removed item's own X and Y pick which remaining items are re-laid out, so it
            // needs no place in the list for that step.
            if (m_items.Remove(item))
            {
                if (redistribute)
                {
                    Redistribute(item);
                }

                var content = item.Content.Content as FrameworkElement;
                if (content != null)
                {
                    // Clears any margin the removed symbol's element carries.
                    content.Margin = new Thickness(0);
                }

                return true;
            }

            return false;
        }

        /// <summary>Helper for setting <see cref="OffsetHelperProperty"/> on <paramref name="graph"/>.</summary>
        /// <param name="graph"><see cref="Graph"/> to set <see cref="OffsetHelperProperty"/> on.</param>
        /// <param name="value">OffsetHelper property value.</param>
        public static void SetOffsetHelper(Graph graph, OffsetHelper value)
        {
            graph.SetValue(OffsetHelperProperty, value);
        }

        /// <summary>Helper for getting <see cref="OffsetHelperProperty"/> from <paramref name="graph"/>.</summary>
        /// <param name="graph"><see cref="Graph"/> to read <see cref="OffsetHelperProperty"/> from.</param>
        /// <returns>OffsetHelper property value.</returns>
        public static OffsetHelper GetOffsetHelper(Graph graph)
        {
            return (OffsetHelper)graph.GetValue(OffsetHelperProperty);
        }

        #endregion

        #region private methods

        internal static double ItemWidth(OffsetHelperItem item)
        {
            // Yields the element's Width property and falls back to 0 when the content is not a
            // FrameworkElement.
            return (item.Content.Content as FrameworkElement)?.Width ?? 0.0;
        }

        internal static double ItemHeight(OffsetHelperItem item)
        {
            return (item.Content.Content as FrameworkElement)?.Height ?? 0.0;
        }

        void ProcessOverlapGroups(List<OffsetHelperItem> itemsAtSamePoint)
        {
            var removeItems = new List<OffsetHelperItem>();

            // Items sharing an OverlapGroup value are paired in list order: first with second,
            // third with fourth, and so on. An odd last item stays unpaired.
            var groups = itemsAtSamePoint.Where(n => n.OverlapGroup.HasValue).GroupBy(n => n.OverlapGroup);
            foreach (var group in groups)
            {
                var i = 0;

                while (true)
                {
                    var tuple = group.Skip(i * 2).Take(2).ToList();
                    if (tuple.Count <= 1)
                        break;

                    // The first item of the pair keeps its place in the row and the second is
                    // recorded as its overlap partner. Find returns tuple[0] itself here.
                    itemsAtSamePoint.Find(n => n == tuple[0]).OverlapItem = tuple[1];
                    removeItems.Add(tuple[1]);

                    for (var j = 0; j < 2; j++)
                    {
                        if (tuple[j].OverlapOrder.HasValue)
                        {
                            // OverlapOrder becomes the z-index, deciding which symbol of the pair
                            // is drawn on top.
                            tuple[j].Content.ZIndex = tuple[j].OverlapOrder.Value;
                        }
                    }

                    i++;
                }
            }

            // Partners are removed after the loop so the groups being enumerated are not changed
            // while in use.
            removeItems.ForEach(item => itemsAtSamePoint.Remove(item));
        }

        /// <summary>
        /// Passed by ref so each Arrange call continues from where the previous one left the
        /// running left position.
        /// </summary>
        private struct LocalValues
        {
            public double left, itemWidth, top, itemHeight;
        }

        private void Redistribute(List<OffsetHelperItem> itemsAtSamePoint)
        {
            if (itemsAtSamePoint.Count == 0) return;

            ProcessOverlapGroups(itemsAtSamePoint);

            // Threshold items go into the top row. All other items are ordered by threshold type
            // for the row below.
            var thresholdsHL = itemsAtSamePoint.Where(n => n.ThresholdType.IsThreshold()).ToList();

            var nonThresholds = itemsAtSamePoint.Where(n => !n.ThresholdType.IsThreshold()).OrderBy(n => n.ThresholdType)
                .ToList();

            // Each slot uses the widest and tallest symbol at the point, so mixed sizes still get
            // evenly spaced slots.
            var local = new LocalValues()
            {
                itemWidth = itemsAtSamePoint.Max(n => ItemWidth(n)),
                itemHeight = itemsAtSamePoint.Max(n => ItemHeight(n))
            };

            var left = thresholdsHL.Where(n => n.IsHLeft).ToList();
            var center = thresholdsHL.Where(n => n.IsHCentered).ToList();
            var right = thresholdsHL.Where(n => n.IsHRight).ToList();

            local.left = 0.0;
            if (center.Any())
            {
                // Centers the center group on zero and shifts the start further left by one slot
                // per left-aligned item. With 3 centered items of width 20 and none on the left,
                // the start is -20, giving centers at -20, 0 and 20.
                local.left = -(center.Count - 1) * local.itemWidth / 2.0;
                if (left.Any())
                    local.left -= left.Count * local.itemWidth;
            }
            else if (left.Any())
            {
                if (right.Any())
                    local.left = -(left.Count - 0.5) * local.itemWidth;
                else
                    local.left = -(left.Count - 1) * local.itemWidth;
            }

            local.top = 0.0;
            var offset = local.itemWidth * 0.2;
            // When left is the only group holding a single item, it is nudged left by 20% of the
            // width; otherwise the nudge is to the right. rightOffset mirrors this for the right group.
            var leftOffset = left.Count - 1 + right.Count + center.Count == 0 ? -offset : offset;
            // Continuing that example, the offset is 4. The left item gets +4 and lands at -16,
            // and the right item gets -4 and lands at -4, so their centers end at -6 and 6.
            var rightOffset = right.Count - 1 + left.Count + center.Count == 0 ? offset : -offset;
            Arrange(left, leftOffset, 0.0, ref local);
            Arrange(center, 0.0, 0.0, ref local);
            Arrange(right, rightOffset, 0.0, ref local);

            // The second row restarts centered on zero and sits 80% of the symbol height below the
            // threshold row. When there are no threshold items it takes the top row instead.
            local.left = -(nonThresholds.Count - 1) * local.itemWidth / 2.0;
            if (thresholdsHL.Count > 0)
            {
                local.top += local.itemHeight * 0.8;
            }

            Arrange(nonThresholds, 0.0, 0.0, ref local);
        }

        public void Redistribute()
        {
            // Groups by the X and Y values, so items with equal coordinates share one layout even
            // when their content objects differ.
            var groups = from n in this.m_items
                         group n by new { n.Content.X, n.Content.Y };

            foreach (var group in groups)
            {
                this.Redistribute(group.OrderBy(n => n.TransducerType).ToList());
            }
        }

        private void Redistribute(OffsetHelperItem item)
        {
            // Items are ordered by transducer type, which fixes their left-to-right order inside
            // each group.
            var itemsAtSamePoint = (from n in m_items
                where n.Content != null && n.Content.X == item.Content.X &&
                      n.Content.Y == item.Content.Y
                orderby n.TransducerType
                select n).ToList();
            Redistribute(itemsAtSamePoint);
        }

        private static void Arrange(IList<OffsetHelperItem> items, double offsetX, double offsetY,
            ref LocalValues local)
        {
            // A negative nudge doubles with each item. A positive nudge is first multiplied by the
            // item count and then halved with each item. With two items and nudge 4, the offsets
            // are 8 and then 4.
            var offsetFactor = 2.0; // two for each iteration.

            if (offsetX > 0.0)
            {
                offsetX *= items.Count;
                offsetFactor = 0.5;
            }

            foreach (var item in items)
            {
                // Subtracting half the slot width turns the slot's center position into the offset
                // of the symbol's left edge. The top edge is computed the same way below.
                item.Content.ScreenOffsetX = local.left - local.itemWidth / 2.0 + offsetX;
                item.Content.ScreenOffsetY = local.top - local.itemHeight / 2.0 + offsetY;

                var overlap = item.OverlapItem;
                if (overlap != null)
                {
                    // The overlap partner shares the exact offsets, so the pair is drawn in a
                    // single slot.
                    overlap.Content.ScreenOffsetX = item.Content.ScreenOffsetX;
                    overlap.Content.ScreenOffsetY = item.Content.ScreenOffsetY;
                }

                local.left = local.left + local.itemWidth;
                offsetX *= offsetFactor;
            }
        }

        #endregion
    }
}
