/*
 * Chooses between the binding parameter and null from the bound value's bool reading, and as its
 * own markup extension it can be written inline in XAML.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    /// <summary>
    /// Gives the parameter while the bool meets the condition, otherwise null.
    /// </summary>
    public class BoolToParameterConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// This field is protected and not readonly, so a derived class can set it to false to give
        /// the parameter while the bool is false.
        /// </summary>
        protected bool m_condition = true;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return BoolConverter.GetBooleanValue(value) == m_condition ? parameter : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
