using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    /// <summary>
    /// Gives the thickness named by the parameter (a Thickness, a number or text such as "1,2,1,2")
    /// while the bool is true, or while it is false when reversed; otherwise no thickness.
    /// </summary>
    public class BoolToThicknessConverter : MarkupExtension, IValueConverter
    {
        protected bool m_reversed;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (BoolConverter.GetBooleanValue(value) == m_reversed || parameter == null)
                return new Thickness();
            return parameter is Thickness thickness
                ? thickness
                : new System.Windows.ThicknessConverter().ConvertFrom(null, CultureInfo.InvariantCulture, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
