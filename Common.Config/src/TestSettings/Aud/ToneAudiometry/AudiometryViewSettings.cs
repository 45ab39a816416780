/*
 * Holds the display switches for the tone audiogram view as flat properties on a Settings object.
 * Each option pairs a private backing field, whose initializer is its default, with a property
 * whose setter goes through the base SetProperty. The Group, Label, AccessLevel and DoNotShow
 * attributes tag each property for whatever reads them. The two JsonIgnore properties at the end
 * only pass through to the speech banana and hearing loss region settings held by m_audSettings,
 * so they are not stored with these flags.
 */
namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    using Attributes;

    public class AudiometryViewSettings : Settings
    {
        #region Private Fields

        /// <summary>
        /// The initializers are the starting values: dual plot, 5 dB levels, speech banana,
        /// phonemes and hearing loss regions are on, and the rest are off.
        /// </summary>
        private bool m_useDualPlot = true;
        private bool m_showUnmaskedPoints;
        private bool m_show5dBLevels = true;
        private bool m_showCommonSounds;
        private bool m_showSpeechBanana = true;
        private bool m_showSpeechPhonemes = true;
        private bool m_shadeHearingLoss;
        /// <summary>
        /// Partly transparent dark red: alpha 0xb4 out of 0xff, red 0x80, with no green or blue.
        /// </summary>
        private System.Windows.Media.Color m_shadeHearingLossColor = System.Windows.Media.Color.FromArgb(0xb4, 0x80, 0x00, 0x00);
        private bool m_showAudioSymbols;
        private bool m_showHearingLossRegions = true;
        private bool m_showTransducerWatermark;

        /// <summary>
        /// This class never assigns it; while it is null, both pass-through properties return null.
        /// </summary>
        internal AudSettings m_audSettings;

        #endregion

        #region Public Properties

        [Group(Groups.View_Group)]
        [Label(Labels.UseDualPlot_Desc)]
        public bool UseDualPlot
        {
            get { return m_useDualPlot; }
            set { SetProperty(value, ref m_useDualPlot); }
        }

        [Group(Groups.View_Group)]
        [Label(Labels.ShowUnmaskedPoints_Desc)]
        public bool ShowUnmaskedPoints
        {
            get { return m_showUnmaskedPoints; }
            set { SetProperty(value, ref m_showUnmaskedPoints); }
        }

        [Group(Groups.View_Group)]
        [Label(Labels.Show5dBLevels_Desc)]
        public bool Show5dBLevels
        {
            get { return m_show5dBLevels; }
            set { SetProperty(value, ref m_show5dBLevels); }
        }

        [Group(Groups.View_Group)]
        [Label(Labels.ShowSpeechBanana_Desc)]
        public bool ShowSpeechBanana
        {
            get { return m_showSpeechBanana; }
            set { SetProperty(value, ref m_showSpeechBanana); }
        }

        [Group(Groups.View_Group)]
        [Label(Labels.ShowSpeechPhonemes_Desc)]
        public bool ShowSpeechPhonemes
        {
            get { return m_showSpeechPhonemes; }
            set { SetProperty(value, ref m_showSpeechPhonemes); }
        }

        [Group(Groups.View_Group)]
        [Label(Labels.ShowHearingLoss_Desc)]
        public bool ShowHearingLoss
        {
            // Reads and writes m_showHearingLossRegions, so this option starts on.
            get { return m_showHearingLossRegions; }
            set { SetProperty(value, ref m_showHearingLossRegions); }
        }

        [Group(Groups.View_Group)]
        [Label(Labels.ShadeHearingLoss)]
        public bool ShadeHearingLoss
        {
            get { return m_shadeHearingLoss; }
            set { SetProperty(value, ref m_shadeHearingLoss); }
        }

        /// <summary>
        /// Has no Label attribute and carries a Technician access level, unlike the other view
        /// options.
        /// </summary>
        [Group(Groups.View_Group)]
        [AccessLevel(global::Common.Interfaces.Enums.AccessLevel.Technician)]
        public System.Windows.Media.Color ShadeHearingLossColor
        {
            get { return m_shadeHearingLossColor; }
            set { SetProperty(value, ref m_shadeHearingLossColor); }
        }

        /// <summary>
        /// It carries DoNotShow like the two pass-through properties, while the other switches
        /// carry a Label.
        /// </summary>
        [Group(Groups.View_Group)]
        [DoNotShow]
        public bool ShowAudioSymbols
        {
            get { return m_showAudioSymbols; }
            set { SetProperty(value, ref m_showAudioSymbols); }
        }

        [Group(Groups.View_Group)]
        [Label(Labels.ShowCommonSounds_Desc)]
        public bool ShowCommonSounds
        {
            get { return m_showCommonSounds; }
            set { SetProperty(value, ref m_showCommonSounds); }
        }

        [Group(Groups.View_Group)]
        [Label(Labels.ShowTransducerWatermark_Desc)]
        public bool ShowTransducerWatermark
        {
            get { return m_showTransducerWatermark; }
            set { SetProperty(value, ref m_showTransducerWatermark); }
        }

        [Newtonsoft.Json.JsonIgnore]
        [DoNotShow]
        public SpeechBananaSettings SpeechBananaSettings
        {
            // The null-conditional gives null instead of throwing when no AudSettings is attached,
            // and JsonIgnore keeps this derived value out of the serialized settings.
            get { return m_audSettings?.SpeechBananaSettings; }
        }

        [Newtonsoft.Json.JsonIgnore]
        [DoNotShow]
        public HearingLossRegionSettings HearingLossRegionSettings
        {
            get { return m_audSettings?.HearingLossRegionSettings; }
        }

        #endregion
    }
}
