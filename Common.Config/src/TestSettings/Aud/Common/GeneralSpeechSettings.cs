/*
 * Speech-test settings in which the effective equalization type follows a linked
 * GeneralAudSettings object, and the chosen microphone is remembered per audiometer. Assigning
 * GeneralAudSettings moves a PropertyChanged handler from the old object to the new one, so a
 * change of BroadbandEqEnabled re-raises the change for SpeechEqType. MicrophoneIndex looks up the
 * current audiometer through SuiteProps on every read and write, and keys a dictionary by its
 * hardware Id; that dictionary is serialized through a private property. The material and
 * norm-curve sub-settings are created on first read.
 */
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace Common.Config.TestSettings.Aud.Common
{
    public class GeneralSpeechSettings : Settings
    {
        #region Public methods

        #endregion

        #region Public properties

        [DoNotShow]
        [JsonIgnore]
        public GeneralAudSettings GeneralAudSettings
        {
            get => m_generalAudSettings;
            set
            {
                // Returns early for the same object, including both being null, so the handler is
                // never attached twice.
                if (m_generalAudSettings == value)
                {
                    return;
                }

                if (m_generalAudSettings != null)
                {
                    // Detached first, so the old object no longer calls back into this instance.
                    m_generalAudSettings.PropertyChanged -= OnGeneralAudSettingsPropertyChanged;
                }

                m_generalAudSettings = value;

                if (m_generalAudSettings != null)
                {
                    m_generalAudSettings.PropertyChanged += OnGeneralAudSettingsPropertyChanged;
                }
            }
        }

        [Group("Speech_Group")]
        [Label("SpeechEqualization_Desc")]
        [AvailableValuesList(SpeechEqType.None, SpeechEqType.Pure, SpeechEqType.Narrow)]
        [AvailableValueNames("None")]
        [VisibilityBinding("GeneralAudSettings.BroadbandEqEnabled")]
        [AccessLevel(Interfaces.Enums.AccessLevel.Administrator)]
        public SpeechEqType SpeechEqType
        {
            // Parsed as (BroadbandEqEnabled ?? false) ? stored : None. With no linked settings, or
            // with broadband EQ off, it reads None while the stored value is kept; for example, a
            // stored Pure reads None until BroadbandEqEnabled turns true again.
            get => GeneralAudSettings?.BroadbandEqEnabled ?? false ? m_speechEqType : SpeechEqType.None;
            set => SetProperty(value, ref m_speechEqType);
        }

        [Group("Speech_Group")]
        [Label("dBWeighting")]
        [AvailableValuesList(TestAudioMode.Audiometer, TestAudioMode.Specific1, TestAudioMode.Specific2)]
        [AccessLevel(Interfaces.Enums.AccessLevel.Administrator)]
        public TestAudioMode TestAudioMode
        {
            get => m_testAudioMode;
            set => SetProperty(value, ref m_testAudioMode);
        }

        /// <summary>
        /// Private but marked JsonProperty, so Newtonsoft still reads and writes the per-hardware
        /// microphone map.
        /// </summary>
        [JsonProperty]
        [DoNotShow]
        private IDictionary<string,int> Microphones
        {
            get => m_microphones;
            set => m_microphones = value;
        }
      
        [JsonIgnore]
        [Label("Microphone")]
        [AvailableValuesList(0, 1)]
        [AvailableValueNames("1", "2")]
        [View(ViewType.ListRadioButton)]
        [DoNotShow(nameof(MultipleMicrophones))]
        public int MicrophoneIndex
        {
            get
            {
                IAudiometer audiometer = GetAudiometer();
                // Falls back to 0 when no audiometer is found or its Id has no entry yet.
                return audiometer != null && m_microphones.TryGetValue(audiometer.Hardware.Id, out int value) ? value : 0;
            }
            set
            {
                IAudiometer audiometer = GetAudiometer();

                if (audiometer == null)
                {
                    // Without an audiometer there is no key, so the value is dropped and no change
                    // is raised.
                    return;
                }

                if (m_microphones.TryGetValue(audiometer.Hardware.Id, out int current) && current == value)
                {
                    return;
                }

                // The write goes straight to the dictionary rather than through SetProperty, so
                // the change is raised by hand.
                m_microphones[audiometer.Hardware.Id] = value;
                OnPropertyChanged(nameof(MicrophoneIndex));
            }
        }

        [DoNotShow]
        [JsonIgnore]
        public bool MultipleMicrophones => GetAudiometer()?.MicrophoneNumber > 1;

        [DoNotShow]
        public SpeechMaterialSettings SpeechMaterialSettings
        {
            // A null field, including one left by setting null, is replaced with a new instance on
            // the next read.
            get => m_speechMaterialSettings ?? (m_speechMaterialSettings = new SpeechMaterialSettings());
            set => SetProperty(value, ref m_speechMaterialSettings);
        }

        [DoNotShow]
        public Speech.SpeechNormCurveSettings NormCurveSettings
        {
            get => m_speechNormSettings ?? (m_speechNormSettings = new Speech.SpeechNormCurveSettings());
            set => SetProperty(value, ref m_speechNormSettings);
        }

        #endregion

        #region Private methods

        private void OnGeneralAudSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only BroadbandEqEnabled is forwarded, because the SpeechEqType getter is the only
            // member here that reads it.
            if (args.PropertyName == nameof(GeneralAudSettings.BroadbandEqEnabled))
            {
                OnPropertyChanged(nameof(SpeechEqType));
            }
        }

        private IAudiometer GetAudiometer()
        {
            // Each step is null-conditional, so a missing core, hardware or device yields null
            // rather than throwing.
            return SuiteProps.Resolve<IAudCore>()?.Hardware?.Device?.GetInterface<IAudiometer>();
        }

        #endregion

        #region Private data

        private SpeechMaterialSettings m_speechMaterialSettings;
        private Speech.SpeechNormCurveSettings m_speechNormSettings;
        private SpeechEqType m_speechEqType = SpeechEqType.None;
        private TestAudioMode m_testAudioMode = TestAudioMode.Audiometer;
        private GeneralAudSettings m_generalAudSettings;
        private IDictionary<string, int> m_microphones = new Dictionary<string,int>();

        #endregion
    }
}
