using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.Config.Suite
{
    /// <summary>
    /// Suite-wide settings: language and region, and the advanced options.
    /// </summary>
    [SettingFlags(SettingFlags.Common)]
    public class SuiteSettings : RootSettings
    {
        public LocalizationSettings LocalizationSettings { get; set; } = new LocalizationSettings();

        public AdvancedSettings AdvancedSettings { get; set; } = new AdvancedSettings();
    }
}
