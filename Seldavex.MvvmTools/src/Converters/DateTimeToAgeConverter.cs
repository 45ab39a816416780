/*
 * Turns a DateTime into an age with AgeCalculator.Calculate. The age comes back as an Age object,
 * as whole years for int or double targets, or as display text. Non-DateTime input, a null age and
 * any other target type all give UnsetValue.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using static Seldavex.MvvmTools.Helpers.Implementations.AgeCalculator;

namespace Seldavex.MvvmTools.Converters
{
    public class DateTimeToAgeConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime))
            {
                return DependencyProperty.UnsetValue;
            }

            var age = AgeCalculator.Calculate((DateTime)value);
            if (age == null)
            {
                return DependencyProperty.UnsetValue;
            }

            if (targetType == typeof(Age))
            {
                return age;
            }
            if (targetType == typeof(int) || targetType == typeof(double))
            {
                return age.Years;
            }
            if (targetType == typeof(string))
            {
                // Ages of three years or more show only the years, such as "5". Younger ages add
                // months in brackets, so 1 year and 4 months gives "1 [4]".
                if (age.Years >= 3)
                {
                    return $"{age.Years}";
                }
                return $"{age.Years} [{age.Months}]";
            }
            return DependencyProperty.UnsetValue;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
