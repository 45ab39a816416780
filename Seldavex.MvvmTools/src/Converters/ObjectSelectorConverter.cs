using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    /// <summary>
    /// Multi-binding: values[0] is the bool, values[1] the object given when it meets the
    /// condition and values[2] the object given otherwise.
    /// </summary>
    public class ObjectSelectorConverter : MarkupExtension, IMultiValueConverter
    {
        protected bool m_condition = true;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return BoolConverter.GetBooleanValue(values[0]) == m_condition ? values[1] : values[2];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
