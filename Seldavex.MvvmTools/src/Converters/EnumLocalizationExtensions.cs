using System;

namespace Seldavex.MvvmTools.Converters
{
    /// <summary>
    /// The localized text of an enum value, called on the value: <c>ModuleId.Hit.Convert("short")</c>.
    /// </summary>
    public static class EnumLocalizationExtensions
    {
        public static string Convert(this Enum value, string adaptation = null) => EnumLocalizationConverter.Convert(value, adaptation);
    }
}
