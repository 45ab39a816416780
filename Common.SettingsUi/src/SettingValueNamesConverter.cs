namespace Common.SettingsUi
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Windows.Data;
  using System.Windows.Markup;

  using Common.Localization.Properties;

  using Seldavex.MvvmTools.Converters;

  using ViewModels;


  /// <summary>
  /// Converts setting into tool tip if there is only one name for multiple values.
  /// Default value provided by <see cref="EnumLocalizationConverter"/>
  /// </summary>
  public class SettingValueNamesConverter : MarkupExtension, IMultiValueConverter
  {
    #region Public Methods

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
    public object Convert(object[] values, Type targetType,
      object parameter, CultureInfo culture)
    {
      // Name lookup applies only with a second binding and a string-compatible target. Every other
      // case falls back to enum localization.
      if (values.Length > 1 && (targetType == typeof(string) || targetType == typeof(object)))
      {
        if (values[0] == null)
        {
          return null;
        }

        if (values[1] is BaseSettingViewModel settingViewModel)
        {
          // AvailableValueNames maps values to resource keys, which is how several values can
          // share one displayed name.
          return Convert(values[0], settingViewModel.AvailableValueNames, targetType, parameter, culture);
        }

        if (values[1] is IDictionary<object, string> dictionary)
        {
          return Convert(values[0], dictionary, targetType, parameter, culture);
        }
      }

      // If values is empty this throws. Callers are expected to bind at least one value.
      var result = Seldavex.MvvmTools.Converters.EnumLocalizationConverter.Convert(values[0], targetType, parameter, culture);
      return targetType == typeof(string) ? result.ToString() : result;
    }


    private object Convert(object value, IDictionary<object, string> availableNames, Type targetType, object parameter, CultureInfo culture)
    {
      // The key is looked up in settings resources first, then in general resources, and as a last
      // resort the raw key is shown.
      if (availableNames != null && availableNames.TryGetValue(value, out var resourceKey) && resourceKey != null)
      {
        return SettingsResources.ResourceManager?.GetString(resourceKey, Common.Localization.Properties.Resources.Culture)
               ?? Common.Localization.Properties.Resources.ResourceManager?.GetString(resourceKey, Common.Localization.Properties.Resources.Culture)
               ?? resourceKey;
      }

      var result = EnumLocalizationConverter.Convert(value, targetType, parameter, culture);
      // For string targets, ToString forces the localized result into text even if the converter
      // returned a non-string.
      return targetType == typeof(string) ? result.ToString() : result;
    }


    /// <summary lang="en">
    /// Converts a binding target value to the source binding values.
    /// </summary>
    /// <param name="values">The value that is produced by the binding target.</param>
    /// <param name="targetType">The types to convert to.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>
    /// An array of values that have been converted from the target value back to the source values.
    /// </returns>
    public object[] ConvertBack(object values, Type[] targetType, object parameter, CultureInfo culture)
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
