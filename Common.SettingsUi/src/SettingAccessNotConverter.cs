namespace Common.SettingsUi
{

  /// <summary>
  /// Not <see cref="SettingAccessConverter"/>
  /// </summary>
  public class SettingAccessNotConverter : SettingAccessConverter
  {
    #region Public Methods

    /// <summary>
    /// Constructor
    /// </summary>
    public SettingAccessNotConverter()
      : base(false)
    {
    }

    #endregion
  }

}
