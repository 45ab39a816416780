/*
 * Converts between Color values and brushes in bindings. ProvideValue hands back the instance
 * itself, so the converter can be used inline in XAML without a resource.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Seldavex.MvvmTools.Converters
{
    /// <summary>
    /// Turns a Color into a frozen SolidColorBrush, and back; anything else gives null.
    /// </summary>
    [ValueConversion(typeof(Color), typeof(Brush))]
    public class ColorToBrushConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Color color)
            {
                var brush = new SolidColorBrush(color);
                // A frozen brush is read-only and can be shared across threads.
                brush.Freeze();
                return brush;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only solid brushes give a color back.
            return value is SolidColorBrush brush ? brush.Color : (object)null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
