/*
 * Replaces the alpha of a Color or SolidColorBrush with an opacity taken from the converter
 * parameter, and returns any other value unchanged. The parameter may be an int, double or float,
 * or a string parsed as a double. A null parameter, any other type or unparsable text gives full
 * opacity 1.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Seldavex.MvvmTools.Converters
{
    public class ColorOpacityConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double opacity = 1;
            switch (parameter)
            {
                case null:
                    break;

                case int intVal:
                    opacity = intVal;
                    break;

                case double dblVal:
                    opacity = dblVal;
                    break;

                case float floatVal:
                    opacity = floatVal;
                    break;

                default:

                    // The text is parsed with the current culture. A failed TryParse writes 0, so
                    // opacity is reset to 1 to keep full opacity.
                    if (parameter is string stringParam)
                    {
                        if (!double.TryParse(stringParam, out opacity))
                            opacity = 1;
                    }
                    break;
            }
            switch (value)
            {
                case Color colorValue:
                {
                    Color color = colorValue;
                    // ScA is the alpha channel on a 0 to 1 scale, so a parameter of 0.5 gives a
                    // half-transparent color.
                    color.ScA = (float) opacity;
                    return color;
                }

                case SolidColorBrush brush:
                {
                    Color color = new Color {ScR = brush.Color.ScR, ScG = brush.Color.ScG, ScB = brush.Color.ScB, ScA = (float) opacity};
                    // A frozen brush cannot be modified, so a new frozen brush is built with the
                    // new color. An unfrozen brush is changed in place, and that change affects
                    // everything else using it.
                    if (brush.IsFrozen)
                    {
                        brush = new SolidColorBrush(color);
                        brush.Freeze();
                    }
                    else
                    {
                        brush.Color = color;
                    }

                    return brush;
                }
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
