namespace Common.SettingsUi
{
  using System;
  using System.Globalization;
  using System.Linq;
  using System.Reflection;
  using System.Windows.Data;
  using System.Windows.Markup;

  using Common.Config.Attributes;
  using Common.SettingsUi.ViewModels;



  /// <summary>
  /// Converts setting into value tool tip.
  /// </summary>
  public class SettingToolTipConverter : MarkupExtension, IValueConverter, IMultiValueConverter
  {
    #region Public Methods

    /// <summary lang="en">
    /// Converts a value. 
    /// </summary>
    /// <param name="value">The value produced by the binding source.</param>
    /// <param name="targetType">The type of the binding target property.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>
    /// A converted value. If the method returns <see langword="null"/>,
    /// the valid null value is used.
    /// </returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // The single-value form has no attribute source, so only a ToolTipPropertyAttribute on the
      // value's own type can supply text.
      return value == null ? (object)null : GetToolTip(null, value);
    }


    /// <summary lang="en">
    /// Converts a value. 
    /// </summary>
    /// <param name="values">The values produced by the binding source.</param>
    /// <param name="targetType">The type of the binding target property.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>
    /// A converted value. If the method returns <see langword="null"/>,
    /// the valid null value is used.
    /// </returns>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // values[0] is the value and values[1] is the optional attribute source. A null first value
      // yields no tool tip even when an attribute source is present.
      return values == null || values[0] == null
        ? null
        : GetToolTip(values[0], values.Length > 1 && values[1] != null ? values[1] : null);
    }



    /// <summary>
    /// Gets tool tip by value and attribute source
    /// </summary>
    /// <param name="value">Value</param>
    /// <param name="attrSource">Attribute source</param>
    /// <returns>Tool tip</returns>
    public static string GetToolTip(object value, object attrSource = null)
    {
      try
      {
        // An explicit ToolTipAttribute on the setting takes precedence. Its PropertyName, when
        // set, is read from the settings object, including non-public and static members, in place
        // of the fixed Text.
        if (attrSource is SettingViewModel svm)
        {
          var toolTip = svm.GetAttribute<ToolTipAttribute>();
          if (toolTip != null)
          {
            string text;
            if (!string.IsNullOrEmpty(toolTip.PropertyName))
            {
              const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic;
              text = svm.Settings.GetType().GetProperty(toolTip.PropertyName, flags)?.GetValue(svm.Settings) as string;
            }
            else
            {
              text = toolTip.Text;
            }

            if (text != null)
            {
              // Runs only for non-null text, so a property that is missing or not a string yields
              // null without a resource lookup.
              svm.ResolveResource(ref text);
            }

            return text;
          }
        }

        // Common tool tip property for value or value fields
        var ttp = Attribute.GetCustomAttribute((attrSource ?? value)?.GetType(), typeof(ToolTipPropertyAttribute)) as ToolTipPropertyAttribute;
        if (ttp != null)
        {
          if (ttp.Text != null)
          {
            return ttp.Text;
          }

          return ttp.PropertyName == null ? null : GetValue(ttp.PropertyName, value) as string;
        }
      }
      catch
      {
      }

      return null;
    }


    private static object GetValue(string property, object value)
    {
      const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic;
      // Dotted paths are walked one segment at a time. Example: "A.B" reads A from value, then B
      // from that result. A null at any step gives null.
      var splitted = property.Split('.');
      var val = value?.GetType().GetProperty(splitted[0], flags)?.GetValue(value);

      return splitted.Length == 1 ? val : GetValue(string.Join(".", splitted.Skip(1)), val);
    }


    /// <summary lang="en">
    /// Converts a binding target value to the source binding values.
    /// </summary>
    /// <param name="values">The value that is produced by the binding target.</param>
    /// <param name="targetType">The type to convert to.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>
    /// An array of values that have been converted from the target value back to the source values.
    /// </returns>
    public object ConvertBack(object values, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }


    /// <summary lang="en">
    /// Converts a binding target value to the source binding values.
    /// </summary>
    /// <param name="value">The value that is produced by the binding target.</param>
    /// <param name="targetTypes">
    /// The array of types to convert to. 
    /// The array length indicates the number and types of values that are suggested for the method to return.
    /// </param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>
    /// An array of values that have been converted from the target value back to the source values.
    /// </returns>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }


    /// <summary lang="en">
    /// When implemented in a derived class, returns an object that is provided as the value of the target property for this markup extension.
    /// </summary>
    /// <param name="serviceProvider">A service provider helper that can provide services for the markup extension.</param>
    /// <returns>
    /// The object value to set on the property where the extension is applied. 
    /// </returns>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return this;
    }

    #endregion
  }

}
