/*
 * Multi-value converter, usable inline in XAML because ProvideValue returns the instance itself,
 * that passes the whole bound values array on as its result or yields UnsetValue so the binding
 * falls back.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    public class MultibindNullValueConverter : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any null or unset entry blocks the result; an empty array passes and is returned as
            // is.
            if (value.Any(n => n == null || n == System.Windows.DependencyProperty.UnsetValue))
                return System.Windows.DependencyProperty.UnsetValue;
            return value;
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
}
