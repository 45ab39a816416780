/*
 * Groups the hearing loss simulator, hearing aid simulator and speech material settings under one
 * root settings object. Each getter builds its section with defaults when the field is null, so
 * reads never return null. Unlike the real-ear sections, these setters go through SetProperty.
 */
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Simulators.Hls;
using Common.Config.TestSettings.Simulators.Mha;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.Config.TestSettings.Simulators
{
    /// <summary>
    /// Settings of the hearing loss and hearing aid simulators, and the speech material they play.
    /// </summary>
    [SettingFlags(ModuleId.HlsMha)]
    public class SimSettings : RootSettings
    {
        private HlsSettings m_hlsSettings;
        private MhaSettings m_mhaSettings;
        private SpeechMaterialSettings m_speechMaterialSettings;

        [DoNotShow]
        public HlsSettings HlsSettings
        {
            // Assigning null is accepted; the next read then replaces it with a new default
            // HlsSettings and keeps that one.
            get => m_hlsSettings ?? (m_hlsSettings = new HlsSettings());
            set => SetProperty(value, ref m_hlsSettings);
        }

        [DoNotShow]
        public MhaSettings MhaSettings
        {
            get => m_mhaSettings ?? (m_mhaSettings = new MhaSettings());
            set => SetProperty(value, ref m_mhaSettings);
        }

        [DoNotShow]
        public SpeechMaterialSettings SpeechMaterialSettings
        {
            get => m_speechMaterialSettings ?? (m_speechMaterialSettings = new SpeechMaterialSettings());
            set => SetProperty(value, ref m_speechMaterialSettings);
        }
    }
}
