using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.Config.TestSettings.Vo
{
    /// <summary>
    /// Settings of the video otoscopy module.
    /// </summary>
    [UserSpecific]
    [SettingFlags(ModuleId.Vo)]
    public class VoSettings : RootSettings
    {
        private int m_jpegQuality = 90;

        /// <summary>
        /// Quality (0 to 100) of the JPEG images the module stores.
        /// </summary>
        [Label("JpegQuality")]
        [View(ViewType.Slider, 10, 100, 5)]
        public int JpeqQuality { get => m_jpegQuality; set => SetProperty(value, ref m_jpegQuality); }

        [DoNotShow]
        public DrumBeatSettings DrumBeatSettings { get; set; } = new DrumBeatSettings();
    }
}
