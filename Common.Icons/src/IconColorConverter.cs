/*
 * Shifts a Color or SolidColorBrush lighter or darker by adding one amount to each scRGB channel,
 * and returns a Color or a new brush depending on the target type. ProvideValue returns the
 * instance itself, so the converter can be written inline as a markup extension.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Common.Icons
{
  [ValueConversion(typeof(Color), typeof(Color))]
  public class IconColorConverter : MarkupExtension, IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Получить цвет
      Color color;
      if (value is Color)
      {
        Color c = (Color) value;
        color = c;
      }
      else
      {
        var brush = value as System.Windows.Media.SolidColorBrush;
        if (brush != null)
          color = brush.Color;
        else
          return null;
      }

      // Осветлить/затемнить
      float k = 0.15f;
      // A string that fails to parse sets k to 0, which leaves the colour unchanged. Any other
      // parameter keeps the 0.15 default.
      if ((parameter is double) || (parameter is float))
        k = System.Convert.ToSingle(parameter);
      else if (parameter is string s)
      {
        // Вычислить коэффициент осветления\затемнения
        float.TryParse(s, out k);
      }

      var newColor = CalcColor(color, k);

      // Выдать результат
      if (targetType == typeof(Color))
        return newColor;
      // Only an exact Color or Brush target gets a value. Any other target type gives null.
      if (targetType == typeof(Brush))
        return new SolidColorBrush(newColor);
      return null;
    }

    /// <summary>
    /// Alpha is kept, and each channel is clamped to 0..1. With k = 0.15, a channel of 0.9 becomes
    /// 1 rather than 1.05.
    /// </summary>
    private Color CalcColor(Color color, float k)
    {
      // Вычислить и вернуть осветлённый/затемнённый цвет
      return Color.FromScRgb(
        color.ScA,
        Math.Max(0, Math.Min(1, color.ScR + k)),
        Math.Max(0, Math.Min(1, color.ScG + k)),
        Math.Max(0, Math.Min(1, color.ScB + k)));
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return value;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return this;
    }
  }
}
