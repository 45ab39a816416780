using Common.Interfaces.Enums;

namespace Common.Interfaces.Setup;

/// <summary>
/// Access level of a settings object as a whole (no property name: the object's own entry).
/// </summary>
public static class SettingsAccessLevelExtensions
{
    public static AccessLevel GetAccessLevel(this ISettings settings) => settings.GetAccessLevel(null);

    public static void SetAccessLevel(this ISettings settings, AccessLevel value) => settings.SetAccessLevel(null, value);
}
