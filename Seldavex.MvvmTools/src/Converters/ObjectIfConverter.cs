/*
 * Multi-value converters that choose between a bound object and a fallback. The first value is
 * returned when the second value, a bool, equals the expected condition. Otherwise the result is
 * ContentIfFalse or, if that is null, the converter parameter. The negated variant only flips the
 * expected condition in its constructor.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    public class ObjectIfConverter : MarkupExtension, IMultiValueConverter
    {
        protected bool m_condition = true;
        public object ContentIfFalse { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Any(v => v == System.Windows.DependencyProperty.UnsetValue))
                return System.Windows.DependencyProperty.UnsetValue;

            var obj = values[0];
            var condition = (bool) values[1];
            // Example: values {obj, false} with m_condition true yields ContentIfFalse, or the
            // parameter when ContentIfFalse is null.
            return condition == m_condition ? obj : ContentIfFalse ?? parameter;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    public class ObjectIfNotConverter : ObjectIfConverter
    {
        public ObjectIfNotConverter()
        {
            m_condition = false;
        }
    }
}
