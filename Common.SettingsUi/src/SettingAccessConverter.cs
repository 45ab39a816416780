namespace Common.SettingsUi
{
  using System;
  using System.Globalization;
  using System.Windows.Data;
  using System.Windows.Markup;

  using Common.Interfaces.Access;
  using Common.Interfaces.Setup;
  using Seldavex.MvvmTools.Services;


  /// <summary>
  /// Converts setting into value if operator has access level higher or equal to one of setting.
  /// Settings itself is not converted but required for bindings.
  /// </summary>
  public class SettingAccessConverter : MarkupExtension, IValueConverter
  {
    #region Fields

    private readonly bool m_condition = true;

    #endregion


    #region Public Methods

    /// <summary>
    /// Constructor
    /// </summary>
    public SettingAccessConverter()
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="condition">Result condition</param>
    public SettingAccessConverter(bool condition)
    {
      m_condition = condition;
    }


    /// <summary lang="en">
    /// Converts a value. 
    /// </summary>
    /// <param name="value">The value produced by the binding source.</param>
    /// <param name="targetType">The type of the binding target property.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>
    /// A converted value. If the method returns <see langword="null" />,
    /// the valid null value is used.
    /// </returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Anything that is not ISettings passes through unchanged, for bindings where the source is
      // not yet a settings object.
      if (!(value is ISettings settings))
      {
        return value;
      }

      // Without a string parameter the level of the settings object itself is checked, under the
      // id "This".
      if (!(parameter is string id))
      {
        id = "This";
      }

      var accessManager = SeldavexServiceProvider.ResolveOrDefault<IAccessManager>();
      // With no access manager registered, every setting counts as accessible. Equal levels also
      // grant access.
      var condition = accessManager == null || settings.GetAccessLevel(id) <= accessManager.CurrentAccessLevel;
      // m_condition picks the polarity: true maps access to the true value of the target type,
      // false inverts it (see SettingAccessNotConverter).
      return Seldavex.MvvmTools.Converters.BoolConverter.Convert(condition, targetType, null, m_condition);
    }


    /// <summary lang="en">
    /// Converts a value. 
    /// </summary>
    /// <param name="value">The value that is produced by the binding target.</param>
    /// <param name="targetType">The type to convert to.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>
    /// A converted value. If the method returns <see langword="null" />,
    /// the valid null value is used.
    /// </returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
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
