using System;
using System.Globalization;
using Common.Config.Attributes;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using Seldavex.MvvmTools.Services;

namespace Common.Config.Helpers
{
    /// <summary>
    /// A XAML converter that turns a bound settings object into the list of values allowed for the
    /// property named in the ConverterParameter. It delegates to SettingsHelper.AvailableValues and
    /// only supports one-way binding.
    /// </summary>
    [MarkupExtensionReturnType(typeof(bool))]
    public class AvailableValuesConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(parameter is string propName))
                return DependencyProperty.UnsetValue;
            
            // A null result becomes UnsetValue, so the binding falls back to its own default.
            return value.AvailableValues(propName) ?? DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns itself so it can be written inline in XAML without a resource.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
