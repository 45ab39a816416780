/*
 * Grid that builds its row and column definitions from compact strings and can place children
 * automatically by their index. Setting Rows or Columns clears the matching definitions and
 * recreates them from GetLengths. When any Auto* property turns on row or column placement,
 * AutoArrange gives each child a row and column derived from its position in Children, appending
 * Auto-sized definitions as needed; it reruns whenever a visual child is added or removed and
 * whenever an Auto* property changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
namespace Seldavex.MvvmTools.Controls
{
    public class AutoGrid : Grid
    {
        /// <summary>
        /// Entries are separated by commas or semicolons; within an entry, colons, hyphens or
        /// slashes separate size, min, max and an optional fourth shared size group name, e.g.
        /// "Auto;2*:50:300;100".
        /// </summary>
        public static readonly DependencyProperty RowsProperty = DependencyProperty.Register(
            nameof(Rows), typeof(string), typeof(AutoGrid), new PropertyMetadata(string.Empty, OnRowsChanged));


        /// <summary>
        /// format: [height|*]:[minHeight=0]:[maxHeight=Infinity]
        /// empty row is AUTO sized
        /// </summary>
        public string Rows
        {
            get => (string)GetValue(RowsProperty);
            set => SetValue(RowsProperty, value);
        }

        /// <summary>
        /// Same format as Rows, applied to column widths.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(
            nameof(Columns), typeof(string), typeof(AutoGrid), new PropertyMetadata(string.Empty, OnColumnsChanged));

        /// <summary>
        /// format: [width|*]:[minWidth=0]:[maxWidth=Infinity]
        /// empty column is AUTO sized
        /// </summary>
        public string Columns
        {
            get => (string)GetValue(ColumnsProperty);
            set => SetValue(ColumnsProperty, value);
        }

        /// <summary>
        /// All six Auto* properties share OnAutoChanged, so changing any of them rearranges every
        /// child.
        /// </summary>
        public static readonly DependencyProperty AutoRowsProperty = DependencyProperty.Register(
            nameof(AutoRows), typeof(bool), typeof(AutoGrid), new PropertyMetadata(false, OnAutoChanged));


        public bool AutoRows
        {
            get => (bool)GetValue(AutoRowsProperty);
            set => SetValue(AutoRowsProperty, value);
        }

        public static readonly DependencyProperty AutoColumnsProperty = DependencyProperty.Register(
            nameof(AutoColumns), typeof(bool), typeof(AutoGrid), new PropertyMetadata(false, OnAutoChanged));


        public bool AutoColumns
        {
            get => (bool)GetValue(AutoColumnsProperty);
            set => SetValue(AutoColumnsProperty, value);
        }

        /// <summary>
        /// Number of consecutive children sharing one row; 0 means one row per child.
        /// </summary>
        public static readonly DependencyProperty AutoRowSpanProperty = DependencyProperty.Register(
            nameof(AutoRowSpan), typeof(int), typeof(AutoGrid), new PropertyMetadata(0, OnAutoChanged));

        public int AutoRowSpan
        {
            get => (int)GetValue(AutoRowSpanProperty);
            set => SetValue(AutoRowSpanProperty, value);
        }

        public static readonly DependencyProperty AutoColumnSpanProperty = DependencyProperty.Register(
            nameof(AutoColumnSpan), typeof(int), typeof(AutoGrid), new PropertyMetadata(0, OnAutoChanged));

        public int AutoColumnSpan
        {
            get => (int)GetValue(AutoColumnSpanProperty);
            set => SetValue(AutoColumnSpanProperty, value);
        }
        
        /// <summary>
        /// When positive, row indices wrap modulo this value after the span division.
        /// </summary>
        public static readonly DependencyProperty AutoRowRollProperty = DependencyProperty.Register(
            nameof(AutoRowRoll), typeof(int), typeof(AutoGrid), new PropertyMetadata(0, OnAutoChanged));

        public int AutoRowRoll
        {
            get => (int)GetValue(AutoRowRollProperty);
            set => SetValue(AutoRowRollProperty, value);
        }

        public static readonly DependencyProperty AutoColumnRollProperty = DependencyProperty.Register(
            nameof(AutoColumnRoll), typeof(int), typeof(AutoGrid), new PropertyMetadata(0, OnAutoChanged));

        public int AutoColumnRoll
        {
            get => (int)GetValue(AutoColumnRollProperty);
            set => SetValue(AutoColumnRollProperty, value);
        }

        private static void OnAutoChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            if (!(d is AutoGrid grid))
                return;

            grid.AutoArrange();
        }

        /// <summary>
        /// Rows are placed when AutoRows is set or a row span or roll is positive; columns
        /// likewise, independently. For example, AutoColumnRoll=3 with AutoRowSpan=3 and seven
        /// children gives columns 0,1,2,0,1,2,0 and rows 0,0,0,1,1,1,2, filling a three-column grid
        /// row by row.
        /// </summary>
        private void AutoArrange()
        {
            if (AutoRows || AutoRowSpan > 0 || AutoRowRoll > 0)
            {
                for (var i = 0; i < Children.Count; i++)
                {
                    var rowIndex = GetRowIndex(this, i);
                    // One Auto row is appended whenever a child's index reaches the current count;
                    // rows already defined keep their sizes.
                    if (rowIndex >= this.RowDefinitions.Count)
                    {
                        this.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    }
                    Grid.SetRow(Children[i], rowIndex);
                }
            }
            if (AutoColumns || AutoColumnSpan > 0 || AutoColumnRoll > 0)
            {
                for (var i = 0; i < Children.Count; i++)
                {
                    var columnIndex = GetColumnIndex(this, i);
                    if (columnIndex >= this.ColumnDefinitions.Count)
                    {
                        ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                    }

                    Grid.SetColumn(Children[i], columnIndex);
                }
            }
        }

        /// <summary>
        /// Runs after the base bookkeeping, so the changed child is already reflected in Children
        /// when positions are recomputed.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            AutoArrange();
        }

        /// <summary>
        /// Clearing drops every row definition, including Auto rows AutoArrange appended; a null or
        /// empty string leaves the grid with none.
        /// </summary>
        static void OnRowsChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs args)
        {
            if (d is not AutoGrid grid)
                return;

            grid.RowDefinitions.Clear();
            var list = GetLengths(args.NewValue?.ToString());
            if (list == null)
                return;
            // The RowDefinitions were just cleared, so this usually appends. Each spec entry
            // defines the row at its own index.
            for (var i = 0; i < list.Count; i++)
            {
                // Roll and span only place children; they do not remap spec entries.
                var rowIndex = i;

                if (rowIndex >= grid.RowDefinitions.Count)
                {
                    grid.RowDefinitions.Add(new RowDefinition()
                    {
                        Height = list[rowIndex].Length,
                        MinHeight = list[rowIndex].MinLength,
                        MaxHeight = list[rowIndex].MaxLength,
                        SharedSizeGroup = list[rowIndex].SharedGroup,
                    });
                }
                else{
                    var row = grid.RowDefinitions[rowIndex];
                    row.Height = list[rowIndex].Length;
                    row.MinHeight = list[rowIndex].MinLength;
                    row.MaxHeight = list[rowIndex].MaxLength;
                    row.Height = list[rowIndex].Length;
                    row.SharedSizeGroup = list[rowIndex].SharedGroup;
                }
            }
        }

        /// <summary>
        /// Mirrors OnRowsChanged for columns, with widths in place of heights.
        /// </summary>
        static void OnColumnsChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs args)
        {
            if (d is not AutoGrid grid)
                return;

            grid.ColumnDefinitions.Clear();

            var list = GetLengths(args.NewValue?.ToString());
            if (list == null)
                return;
            for (var i = 0; i < list.Count; i++)
            {
                var columnIndex = i;
                if (columnIndex >= grid.ColumnDefinitions.Count)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition()
                    {
                        Width = list[columnIndex].Length,
                        MinWidth = list[columnIndex].MinLength,
                        MaxWidth = list[columnIndex].MaxLength,
                        SharedSizeGroup = list[columnIndex].SharedGroup,
                    });
                }
                else
                {
                    var column = grid.ColumnDefinitions[columnIndex];
                    column.Width = list[columnIndex].Length;
                    column.MinWidth = list[columnIndex].MinLength;
                    column.MaxWidth = list[columnIndex].MaxLength;
                    column.SharedSizeGroup = list[columnIndex].SharedGroup;
                }
            }
        }
        /// <summary>
        /// Worked example: AutoRowSpan=2, AutoRowRoll=3, child 7: 7/2=3, then 3%3=0, so row 0.
        /// </summary>
        private static int GetRowIndex(AutoGrid grid, int i)
        {
            var rowIndex = i;
            if (grid.AutoRowSpan != 0)
                rowIndex /= grid.AutoRowSpan;
            if (grid.AutoRowRoll > 0)
                rowIndex %= grid.AutoRowRoll;
            return rowIndex;
        }

        /// <summary>
        /// Same arithmetic as GetRowIndex, using the column span and roll.
        /// </summary>
        private static int GetColumnIndex(AutoGrid grid, int i)
        {
            var columnIndex = i;
            if (grid.AutoColumnSpan != 0)
                columnIndex /= grid.AutoColumnSpan;
            if (grid.AutoColumnRoll > 0)
                columnIndex %= grid.AutoColumnRoll;
            return columnIndex;
        }

        /// <summary>
        /// Returns one tuple per entry, or null for a null or empty string, in which case the
        /// caller leaves the definitions empty.
        /// </summary>
        private static IList<(GridLength Length, double MinLength, double MaxLength, string SharedGroup)> GetLengths(string args)
        {
            if (string.IsNullOrEmpty(args))
                return null;

            var arr = args.Split(',', ';');
            if (arr.Length == 0)
                return null;

            var list = new List<(GridLength Length, double MinLength, double MaxLength, string SharedGroup)>();
            for (var i = 0; i < arr.Length; i++)
            {
                var item = arr[i].Trim();

                // Because a hyphen also separates fields, "100-20-300" reads as size 100, min 20,
                // max 300.
                var spl = item.Split(':', '-', '/');
                item = spl[0];

                var min = 0d;
                // A missing or unparsable min becomes 0, and a missing or unparsable max becomes
                // Infinity. Parsing uses the invariant culture.
                if (spl.Length < 2 || !double.TryParse(spl[1], NumberStyles.Float, CultureInfo.InvariantCulture, out min))
                    min = 0;

                var max = double.PositiveInfinity;
                if (spl.Length < 3 || !double.TryParse(spl[2], NumberStyles.Float, CultureInfo.InvariantCulture, out max))
                    max = double.PositiveInfinity;

                // A fourth field names the SharedSizeGroup; an empty or absent field means none.
                var sharedGroup = spl.Length > 3 && !string.IsNullOrEmpty(spl[3]) ? spl[3] : null;

                // An empty size or any size starting with A or a is Auto, so "auto", "A" and ""
                // all qualify; anything that is neither Auto nor starred must parse as a pixel
                // number or double.Parse throws.
                if (string.IsNullOrEmpty(item) || char.ToUpper(item[0]) == 'A')
                    list.Add((GridLength.Auto, min, max, sharedGroup));
                else if (item.EndsWith("*"))
                {
                    // "2.5*" gives a 2.5 star length and a bare "*" gives 1 star; every asterisk
                    // is removed, and a non-numeric remainder makes double.Parse throw
                    // FormatException.
                    var size = item.Replace("*", "");
                    list.Add((new GridLength(string.IsNullOrEmpty(size) ? 1 : double.Parse(size, CultureInfo.InvariantCulture), GridUnitType.Star),
                        min, max, sharedGroup));
                }
                else
                    list.Add((new GridLength(double.Parse(item, CultureInfo.InvariantCulture), GridUnitType.Pixel), min, max, sharedGroup));
            }

            return list;
        }
    }
}
