namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
  /// <summary>
  /// The module a fitting session runs in: real-ear (REM) or hearing-instrument test box (HIT).
  /// </summary>
  public enum FittingModuleType
  {
    Rem,
    Hit,
  }
}
