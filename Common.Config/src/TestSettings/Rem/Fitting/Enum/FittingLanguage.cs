namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
  /// <summary>
  /// Undefined leads as the default zero value.
  /// </summary>
  public enum FittingLanguage
  {
    Undefined,
    NonTonal, // e.g. English
    Tonal, // e.g. Vietnamese, Chinese
    Invalid = -1,
  }
}
