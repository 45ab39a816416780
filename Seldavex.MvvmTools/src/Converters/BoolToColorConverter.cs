/*
 * Picks a configured color from a boolean binding value and returns it either as a Color or as a
 * frozen SolidColorBrush, depending on the target type. A null value picks ColorNull when that is
 * set. Otherwise the value and parameter go through BoolConverter.GetBooleanValue, and a match
 * with m_condition selects ColorTrue, else ColorFalse. BoolToColorNotConverter swaps the two.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Seldavex.MvvmTools.Converters
{
    public class BoolToColorConverter : MarkupExtension, IValueConverter
    {
        protected bool m_condition = true;

        public Color ColorFalse { get; set; }
        public Color ColorTrue { get; set; }
        public Color? ColorNull { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // When ColorNull is unset, a null value falls through to the boolean path below.
            if (value == null && ColorNull.HasValue)
            {
                return GetValue(ColorNull.Value, targetType);
            }

            var val = BoolConverter.GetBooleanValue(value, parameter) == m_condition;
            return GetValue(val ? ColorTrue : ColorFalse, targetType);
        }

        protected object GetValue(Color color, Type targetType)
        {
            if (targetType == typeof(Color))
            {
                return color;
            }
            if (targetType == typeof(Brush))
            {
                Brush brush = new SolidColorBrush(color);
                brush.Freeze();
                return brush;
            }
            // Any other target type, including Object, gets UnsetValue.
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }

    public class BoolToColorNotConverter : BoolToColorConverter
    {
        public BoolToColorNotConverter()
        {
            m_condition = false;
        }
    }
}
