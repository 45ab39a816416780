/*
 * Turns an icon name into a UIElement. GetIcon first creates an instance of the type
 * Common.Icons.<name> from the Icons assembly. If there is no such type, it puts an application
 * Style with that key on a ContentControl, and otherwise it returns null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace Common.Icons
{
  public class IconFromNameConverter : MarkupExtension, IValueConverter
  {
    public static UIElement GetIcon(string name)
    {
      var type = Type.GetType("Common.Icons."+name+", Icons");
      if (type != null)
        return Activator.CreateInstance(type) as UIElement;

      // If the resource found under this key is not a Style, the cast throws.
      var style = (Style)Application.Current.TryFindResource(name);
      if (style != null)
        return new ContentControl { Style = style };

      return null;
    }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is string name)
        return GetIcon(name);

      return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return this;
    }
  }
}
