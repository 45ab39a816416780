/*
 * Gates a multi-binding on null or unset inputs. With m_condition true, any null or
 * DependencyProperty.UnsetValue element makes the result UnsetValue; otherwise the input array
 * itself is returned. The Not subclass sets m_condition false, so any real value triggers
 * UnsetValue and only inputs that are all missing pass.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    public class MultiNullValueConverter : MarkupExtension, IMultiValueConverter
    {
        protected bool m_condition = true;

        public MultiNullValueConverter()
        {
        }

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // An empty array passes through.
            if(value.Any(n => ((n == null || n == DependencyProperty.UnsetValue) == m_condition))) return DependencyProperty.UnsetValue;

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

    public class MultiNullNotValueConverter : MultiNullValueConverter
    {
        public MultiNullNotValueConverter()
        {
            m_condition = false;
        }
    }
}
