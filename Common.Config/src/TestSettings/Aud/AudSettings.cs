using System.Collections.Generic;
using System.Runtime.Serialization;
using Seldavex.MvvmTools.Collections.Interfaces;
using Common.Config.Attributes;
using Common.Config.TestSettings.Aud.Common;
using Common.Config.TestSettings.Aud.SpeechRecognition;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Config.TestSettings.Aud.WordRecognition;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.JsonConverters;
using Common.SuiteTools;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Aud
{
    /// <summary>
    /// This class contains the settings used by the audiometry modules.
    /// </summary>
    [UserSpecific]
    [SettingFlags(ModuleId.Aud)]
    public partial class AudSettings : RootSettings
    {
        /// <summary>
        /// General Audiometry Test Settings
        /// </summary>
        private GeneralAudSettings m_generalAudSettings;

        /// <summary>
        /// General pure tone view settings that apply to Patient View and Audiometry View.
        /// </summary>
        private AudiometryViewSettings m_audiometryViewSettings;

        /// <summary>
        /// Patient View test settings 
        /// </summary>
        private AudiometryViewSettings m_patientViewSettings;

        /// <summary>
        /// Test Compliance Requirements for Audiometry settings 
        /// </summary>
        private AudComplianceSettings m_audComplianceSettings;

        /// <summary>
        /// General Audiometry Settings on startup that do not show up in the configuration,
        /// since they are automatically set.
        /// </summary>
        private AudiometryGeneralSettings m_audiometryGeneralSettings;

        /// <summary>
        /// What test levels to the load and when speech banana is used.
        /// </summary>
        private SpeechBananaSettings m_speechBananaSettings;
        
        /// <summary>
        /// Settings of what is required for the hearing loss regions.
        /// </summary>
        private HearingLossRegionSettings m_hearingLossRegionSettings;

        /// <summary>
        /// General settings that are used in both speech recognition and word recognition settings.
        /// </summary>
        private GeneralSpeechSettings m_generalSpeechSettings;

        /// <summary>
        /// All settings that apply to the word recognition test in Audiometry
        /// </summary>
        private WordRecognitionSettings m_wordRecognitionSettings;

        /// <summary>
        /// All settings that apply to the speech recognition test in Audiometry
        /// </summary>
        private SpeechRecognitionSettings m_speechRecognitionSettings;

        /// <summary>
        /// Contains a list of tests that shows up when Audiometry starts.
        /// </summary>
        private ShownTestSettings m_shownTestSettings;

        /// <summary>
        /// Default settings for the ACT neurological test.
        /// </summary>
        private ActSettings m_actSettings;

	    /// <summary>
	    /// Default settings used for the ABLB test.
	    /// </summary>
	    private AblbSettings m_ablbSettings;

        /// <summary>
        /// Default settings used for the Tinnitus Matching test.
        /// </summary>
        private TinnitusSettings m_tinnitusSettings;

        /// <summary>
        /// Gets or sets the settings that should apply to all testing
        /// </summary>
        [DoNotShow]
        public GeneralAudSettings GeneralAudSettings
        {
            // Every section getter in this class creates a default instance on first read. A
            // section left out of the JSON, or set to null, therefore comes back with defaults
            // instead of null.
            get { return m_generalAudSettings ?? (m_generalAudSettings = new GeneralAudSettings()); }
            set { m_generalAudSettings = value; }
        }

        /// <summary>
        /// Gets or sets the settings determining when the banana shows up.
        /// </summary>
        [DoNotShow]
        public SpeechBananaSettings SpeechBananaSettings
        {
            get { return m_speechBananaSettings ?? (m_speechBananaSettings = new SpeechBananaSettings()); }
            // SpeechBananaSettings, HearingLossRegionSettings and AudComplianceSettings are set
            // through SetProperty. Most other sections assign their field directly.
            set { SetProperty(value, ref m_speechBananaSettings); }
        }

        /// <summary>
        /// Gets or sets the settings of what is required for the hearing loss regions.
        /// </summary>
        [DoNotShow]
        public HearingLossRegionSettings HearingLossRegionSettings
        {
            get { return m_hearingLossRegionSettings ?? (m_hearingLossRegionSettings = new HearingLossRegionSettings()); }
            set { SetProperty(value, ref m_hearingLossRegionSettings); }
        }

        /// <summary>
        /// Gets or sets pure tone master view settings.
        /// </summary>
        [DoNotShow]
        public AudiometryViewSettings AudiometryViewSettings
        {
            get
            {
                if (m_audiometryViewSettings == null)
                {
                    // The view settings keep a back reference to the owning AudSettings, so a new
                    // instance is linked to this object before it is returned.
                    m_audiometryViewSettings = new AudiometryViewSettings { m_audSettings = this };
                }

                return m_audiometryViewSettings;
            }
            set
            {
                // The back reference is set again on assignment. An instance created by the
                // deserializer or taken from another AudSettings then points at this owner.
                m_audiometryViewSettings = value;
                if (m_audiometryViewSettings != null)
                    m_audiometryViewSettings.m_audSettings = this;
            }
        }

        /// <summary>
        /// Gets or sets the compliance settings for the audiometry tests
        /// </summary>
        [DoNotShow]
        public AudComplianceSettings AudComplianceSettings
        {
            // The compliance section is created on demand with its field defaults.
            get { return m_audComplianceSettings ?? (m_audComplianceSettings = new AudComplianceSettings()); }
            set { SetProperty(value, ref m_audComplianceSettings); }
        }

        /// <summary>
        /// Gets or sets the PatientView Audiometry Settings
        /// </summary>
        [DoNotShow]
        public AudiometryViewSettings PatientViewSettings
        {
            get
            {
                if (m_patientViewSettings == null)
                {
                    // Patient View starts with ShowCommonSounds turned on. The shared Audiometry
                    // View default leaves that property at its own initial value.
                    m_patientViewSettings = new AudiometryViewSettings
                    {
                        m_audSettings = this,
                        ShowCommonSounds = true
                    };
                }
                return m_patientViewSettings;
            }
            set
            {
                // As with AudiometryViewSettings, an assigned instance is linked back to this
                // owner. Null is stored as is, and the next read creates a new default.
                m_patientViewSettings = value;
                if (m_patientViewSettings != null)
                    m_patientViewSettings.m_audSettings = this;
            }
        }

        /// <summary>
        /// Gets or sets general pure tone audiometry settings.
        /// </summary>
        public AudiometryGeneralSettings AudiometryGeneralSettings
        {
            get { return m_audiometryGeneralSettings ?? (m_audiometryGeneralSettings = new AudiometryGeneralSettings()); }
            set { m_audiometryGeneralSettings = value; }
        }

        /// <summary>
        /// Gets or sets the ACT Neurological test settings
        /// </summary>
        [DoNotShow]
        public ActSettings ActSettings
        {
            get { return m_actSettings ?? (m_actSettings = new ActSettings()); }
            set { m_actSettings = value; }
        }

        /// <summary>
        /// Gets or sets the ABLB setting
        /// </summary>
        [DoNotShow]
        public AblbSettings AblbSettings
        {
            get { return m_ablbSettings ?? (m_ablbSettings = new AblbSettings()); }
            set { m_ablbSettings = value; }
        }

        /// <summary>
        /// Gets or sets the general settings that apply to the Speech Recognition and Word Recognition tests.
        /// </summary>
        [DoNotShow]
        public GeneralSpeechSettings GeneralSpeechSettings
        {
            get
            {
                // The new speech settings share the same GeneralAudSettings instance as this
                // object, not a copy. Reading GeneralAudSettings here creates that instance first
                // if it is still null.
                return m_generalSpeechSettings ?? (m_generalSpeechSettings = new GeneralSpeechSettings
                {
                    GeneralAudSettings = GeneralAudSettings
                });

            }
            set
            {
                // After assignment the shared GeneralAudSettings is attached again, so both
                // sections keep referring to one object even after deserialization.
                m_generalSpeechSettings = value;
                if (m_generalSpeechSettings != null)
                    m_generalSpeechSettings.GeneralAudSettings = GeneralAudSettings;
            }
        }

        /// <summary>
        /// Gets or sets the settings related to the Word Recognition test
        /// </summary>
        public WordRecognitionSettings WordRecognitionSettings
        {
            get { return m_wordRecognitionSettings ?? (m_wordRecognitionSettings = new WordRecognitionSettings()); }
            set { m_wordRecognitionSettings = value; }
        }

        /// <summary>
        /// Gets or sets the settings for the Speech Recognition test
        /// </summary>
        public SpeechRecognitionSettings SpeechRecognitionSettings
        {
            get { return m_speechRecognitionSettings ?? (m_speechRecognitionSettings = new SpeechRecognitionSettings()); }
            set { m_speechRecognitionSettings = value; }
        }

        /// <summary>
        /// Gets or sets the list of tests that shows up when Audiometry starts. 
        /// </summary>
        public ShownTestSettings ShownTestSettings
        {
            // A missing list of shown tests starts from GetDefaultTests.
            get { return m_shownTestSettings ?? (m_shownTestSettings = new ShownTestSettings(GetDefaultTests())); }
            set { m_shownTestSettings = value; }
        }

        /// <summary>
        /// Gets or sets the list of Tinnitus-specific settings such as the masker type used and SL levels.
        /// </summary>
        public TinnitusSettings TinnitusSettings
        {
            get { return m_tinnitusSettings ?? (m_tinnitusSettings = new TinnitusSettings()); }
            set { m_tinnitusSettings = value; }
        }

        /// <summary>
        /// Method which is called after deserializing the settings class.
        /// </summary>
        /// <param name="context">The streaming context.</param>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // The getter never returns null here. An empty list that was loaded is filled with the
            // default tests, so Audiometry never starts with no tests shown.
            if (ShownTestSettings.TestsToShow.Count == 0)
            {
                ShownTestSettings.TestsToShow.AddRange(GetDefaultTests());
            }
            // This runs after all members are read. It makes the speech recognition norm settings
            // refer to the same object as the general speech norm curve, so later edits through
            // either path are seen by both.
            SpeechRecognitionSettings.SpeechNormSettings = GeneralSpeechSettings.NormCurveSettings;
        }

        /// <summary>JsonConverter An array of converters used to convert settings to JSON.</summary>
        private JsonConverter[] m_converters;

        /// <summary>
        /// Gets the converters required to convert settings to JSON and back
        /// </summary>
        public override JsonConverter[] GetConverters()
        {
            // The converters are built once per instance and reused by later calls. The generic
            // converter reads the interface type IObservableCollection<TestId> as the concrete
            // observable collection.
            return m_converters ?? (m_converters = new JsonConverter[]
            {
                new TransducerIdConverter(),
                new JsonGenericTypeConverter<IObservableCollection<TestId>, Seldavex.MvvmTools.Collections.ObservableCollection<TestId>>()
            });
        }

        /// <summary>
        /// Clones this object.
        /// </summary>
        /// <remarks>
        /// Still need this, even though it has a base implementation.  (Casting problem.)
        /// </remarks>
        /// <returns>A clone of this object.</returns>
        public override object Clone()
        {
            if (this == null)
                return null;

            // Replace makes the deserializer build new collections and objects instead of filling
            // the ones that field initializers already created. Without it, default lists such as
            // RequiredFrequenciesAC would get the loaded values appended to the defaults.
            var cloneSettings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };

            // The clone is a deep copy by way of a JSON round trip. Members marked JsonIgnore come
            // back with their initial values, not the current ones, and OnDeserialized runs on the
            // copy.
            return JsonConvert.DeserializeObject<AudSettings>(JsonConvert.SerializeObject(this), cloneSettings);
        }
    }
}
