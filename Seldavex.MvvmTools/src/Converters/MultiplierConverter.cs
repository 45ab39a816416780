/*
 * Scales a numeric binding value by a factor taken from the converter parameter, and divides by it
 * on the way back. The value must be an int or a double; any other type makes the cast throw.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    public class MultiplierConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double multiplier = value is int valueInt ? valueInt : (double)value;
            // For the factor, an int or double parameter is used as it is and a string is parsed
            // with the invariant culture; null or any other type counts as 1. For example, value 3
            // with "2.5" gives 7.5, and ConvertBack turns 7.5 back into 3.
            double multiplicand = parameter is int parameterInt ? parameterInt :
                (parameter as double? ?? double.Parse(parameter as string ?? "1", CultureInfo.InvariantCulture));
            return multiplier * multiplicand;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double multiplier = value is int valueInt ? valueInt : (double)value;
            double multiplicand = parameter is int parameterInt ? parameterInt :
                (parameter as double? ?? double.Parse(parameter as string ?? "1", CultureInfo.InvariantCulture));
            return multiplier / multiplicand;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    public class MultiplierValueConverter : MultiplierConverter
    {
        public MultiplierValueConverter()
        {
        }
    }
}
