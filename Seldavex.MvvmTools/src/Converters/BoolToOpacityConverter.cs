using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    /// <summary>
    /// Full opacity while the bool meets the condition; otherwise the opacity given as parameter,
    /// or 0 without one.
    /// </summary>
    public class BoolToOpacityConverter : MarkupExtension, IValueConverter
    {
        protected bool m_condition = true;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (BoolConverter.GetBooleanValue(value) == m_condition)
                return 1.0;
            return parameter == null ? 0.0 : System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
