namespace Common.SettingsUi
{
  using System.Text;

  /// <summary>
  /// Splits a property or resource key into words for display when no translation is found,
  /// e.g. "MaxLevelDb" gives "Max Level Db" and "UseHTTPProxy" gives "Use HTTP Proxy".
  /// </summary>
  public static class SplitWordConverter
  {
    public static string Split(string name)
    {
      if (string.IsNullOrEmpty(name))
      {
        return name;
      }

      var text = name.Replace('_', ' ');
      var result = new StringBuilder(text.Length + 8);
      for (var i = 0; i < text.Length; i++)
      {
        var c = text[i];
        if (i > 0 && char.IsUpper(c) && text[i - 1] != ' ')
        {
          var previous = text[i - 1];
          var nextIsLower = i + 1 < text.Length && char.IsLower(text[i + 1]);
          // A new word starts at an upper-case letter after a lower-case letter or digit, or at
          // the last capital of an abbreviation that is followed by a lower-case letter.
          if (char.IsLower(previous) || char.IsDigit(previous) || (char.IsUpper(previous) && nextIsLower))
          {
            result.Append(' ');
          }
        }

        result.Append(c);
      }

      return result.ToString();
    }
  }
}
