/*
 * Blanks out NaN numbers for display: a boxed double or float NaN becomes an empty string, and
 * every other value passes through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Common.Print.ViewModels.Aud.Tinnitus
{
    public class DoubleNaNConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Only exact double and float types are checked. A nullable double with a value arrives
        /// boxed as double, so it is caught too.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value (an unset level) passes through unchanged.
            if (value?.GetType() == typeof(double) && double.IsNaN((double)value))
            {
                return string.Empty;
            }

            if (value?.GetType() == typeof(float) && float.IsNaN((float)value))
            {
                return string.Empty;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
