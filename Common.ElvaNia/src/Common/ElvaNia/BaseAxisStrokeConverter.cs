using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Common.ElvaNia
{
    /// <summary>
    /// Gridline stroke converter base: subclasses decide which integer positions are primary. It
    /// returns itself from ProvideValue, so XAML can create it inline as a markup extension.
    /// </summary>
    public abstract class BaseAxisStrokeConverter : MarkupExtension, IValueConverter, IMultiValueConverter
    {
        private Brush m_primary;
        private Brush m_secondary;

        protected abstract bool IsPrimary(int value);

        public Brush PrimaryBrush { get; set; }
        public Brush SecondaryBrush { get; set; }

        /// <summary>
        /// Color of the lines of the "Primary" division.
        /// </summary>
        public Color PrimaryColor
        {
            set { PrimaryBrush = new SolidColorBrush(value); }
        }

        /// <summary>
        /// Color of the lines of the "Secondary" division.
        /// </summary>
        public Color SecondaryColor
        {
            set { SecondaryBrush = new SolidColorBrush(value); }
        }

        /// <summary>
        /// Can be used to adjust the multiple of the axis widths.
        /// </summary>
        public double? Multiplier { get; set; }

        /// <summary>
        /// This function will determine whether the given line in the chart is "primary" or "secondary" .  Primary lines
        /// can be thicker or of a different color or other characteristic from secondary lines.
        /// 
        /// This method will call the IsPrimary subclasses should override.
        /// 
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int intValue;
            if (value is int)
                intValue = (int)value;
            else
            {
                double doubleValue;
                if (value is double)
                    doubleValue = (double)value;
                else
                    doubleValue = System.Convert.ToDouble(value);

                // Scales the raw value before the primary test; with Multiplier 1000, 0.25 becomes
                // 250.
                if (Multiplier.HasValue)
                    doubleValue *= Multiplier.Value;
                // Non-zero values with magnitude below 1 always get the secondary brush.
                // Truncating them would give 0, which a subclass may treat as primary; 0.5 would
                // otherwise match 0.
                if (doubleValue != 0 && Math.Abs(doubleValue) < 1)
                    return GetBrush(false);

                // Truncates toward zero, so 250.9 is tested as 250.
                intValue = (int)doubleValue;
            }

            return GetBrush(IsPrimary(intValue));
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // If the first values given is a brush, then that's what we should return. Used for
            // instances where we want to highlight a particular value in the chart.
            var brush = values.FirstOrDefault(v => v is Brush) as Brush;
            if (brush != null)
                return brush;

            // A false bool among the values forces the primary brush. True falls through to the
            // numeric test.
            var isPrimary = values.FirstOrDefault(v => v is bool) as bool?;
            if (isPrimary == false)
                return GetBrush(true);

            // With no IConvertible value, the primary brush is returned.
            var value = values.FirstOrDefault(v => v is IConvertible && !(v is bool));
            if (value == null)
                return GetBrush(true);

            return GetBrush(IsPrimary(System.Convert.ToInt32(value)));
        }

        /// <summary>
        /// Gets the appropriate primary or secondary brush for a gridline.
        /// </summary>
        private Brush GetBrush(bool primary)
        {
            // Both brushes are resolved on first use and cached. Later changes to PrimaryBrush,
            // SecondaryBrush or the colors are not picked up. FindResource throws if the key is
            // missing, so the Black and Gray fallbacks apply only without Application.Current or
            // when the resource is not a Brush.
            if (m_primary == null)
                m_primary = PrimaryBrush
                         ?? Application.Current?.FindResource("AudiogramDarkLineBrush") as Brush
                         ?? Brushes.Black;
            if (m_secondary == null)
                m_secondary = SecondaryBrush
                           ?? Application.Current?.FindResource("AudiogramLightLineBrush") as Brush
                           ?? Brushes.Gray;

            return primary ? m_primary : m_secondary;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
