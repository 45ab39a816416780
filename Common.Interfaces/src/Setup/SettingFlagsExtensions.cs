namespace Common.Interfaces.Setup;

/// <summary>
/// Extensions for the SettingFlags enum.
/// </summary>
public static class SettingFlagsExtensions
{
    /// <summary>
    /// True when every flag of <paramref name="test"/> is set in <paramref name="flags"/>.
    /// </summary>
    public static bool TestFlags(this SettingFlags flags, SettingFlags test) => (flags & test) == test;
}
