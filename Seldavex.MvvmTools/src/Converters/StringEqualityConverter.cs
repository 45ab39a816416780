/*
 * Compares the bound string with the parameter string, using ordinal comparison that ignores case,
 * and reports whether they match. The Not subclass sets m_condition false, which inverts the
 * result. Results for targets other than bool go through BoolConverter.Convert.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    public class StringEqualityConverter : MarkupExtension, IValueConverter
    {
        protected bool m_condition = true;

        public StringEqualityConverter()
        {
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both must be strings, so a null value or null parameter throws ArgumentException.
            if(!(value is string) || !(parameter is string)) throw new ArgumentException();

            var isEqual = String.Equals((string)parameter, (string)value, StringComparison.OrdinalIgnoreCase) == m_condition;

            if(targetType == typeof(bool) || targetType == typeof(bool?))
            {
                return isEqual;
            }
            else
            {
                return BoolConverter.Convert(isEqual, targetType, null);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if((value is bool || value is bool?) && targetType == typeof(string))
            {
                // Back conversion returns the parameter when the bool equals m_condition, and null
                // otherwise; other value types or target types also give null.
                return (bool)value == m_condition ? parameter : null;
            }

            return null;
        }
    }

    public class StringEqualityNotConverter : StringEqualityConverter
    {
        public StringEqualityNotConverter()
        {
            m_condition = false;
        }
    }
}
