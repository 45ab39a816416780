/*
 * Converts between brushes and colors for WPF bindings: a SolidColorBrush gives its Color, and a
 * Color converts back into a new frozen SolidColorBrush. ProvideValue returns the converter
 * itself, so it can be used directly as a markup extension. The two subclasses add nothing but
 * another class name.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Seldavex.MvvmTools.Converters
{
    [ValueConversion(typeof(Brush), typeof(Color))]
    public class BrushToColorConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is SolidColorBrush colorBrush)
            {
                return colorBrush.Color;
            }

            // Any other brush kind, or a value that is not a brush, gives transparent instead of
            // failing.
            return Colors.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is Color color)
            {
                var brush = new SolidColorBrush(color);
                brush.Freeze();
                return brush;
            }

            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    public class ColorToSolidColorBrushConverter : ColorToBrushConverter
    {
        public ColorToSolidColorBrushConverter()
        {
        }
    }

    public class SolidColorBrushToColorConverter : BrushToColorConverter
    {
        public SolidColorBrushToColorConverter()
        {
        }
    }
}
