/*
 * Shows numbers as text and parses edited text back into the bound numeric type: int, double,
 * float, decimal and their nullable forms. Text that cannot be parsed into the target leaves the
 * source untouched through Binding.DoNothing.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    public class DecimalConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? Binding.DoNothing : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not strings, and string targets, pass back unchanged.
            if(!(value is string stringValue)) return value;
            if(targetType == typeof(string)) return value;

            if(String.IsNullOrEmpty(stringValue))
            {
                // Empty text clears the source: null for a nullable target, the default value for
                // other value types, and a boxed int 0 for reference types.
                return Nullable.GetUnderlyingType(targetType) != null ? (object)null : (targetType.IsValueType ? Activator.CreateInstance(targetType) : 0);
            }

            // Text ending in a decimal separator, such as "12.", or exactly "-0" leaves the source
            // as it is, so no value is written back that would replace that text.
            if(stringValue.EndsWith(".", StringComparison.OrdinalIgnoreCase) || stringValue.EndsWith(",", StringComparison.OrdinalIgnoreCase) ||
               stringValue.Equals("-0", StringComparison.OrdinalIgnoreCase))
                return Binding.DoNothing;

            // Parsing uses the thread's current culture, not the culture argument. A failed parse
            // or an unlisted target type falls through to DoNothing.
            if(targetType == typeof(int) || targetType == typeof(int?))
            {
                if(int.TryParse(stringValue, out int retInt))
                    return retInt;
            }
            else if(targetType == typeof(double) || targetType == typeof(double?))
            {
                if(double.TryParse(stringValue, out double retDouble))
                    return retDouble;
            }
            else if(targetType == typeof(float) || targetType == typeof(float?))
            {
                if(float.TryParse(stringValue, out float retFloat))
                    return retFloat;
            }
            else if(targetType == typeof(decimal) || targetType == typeof(decimal?))
            {
                if(decimal.TryParse(stringValue, out decimal retDecimal))
                    return retDecimal;
            }

            return Binding.DoNothing;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
