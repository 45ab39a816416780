using System;
using System.Collections.Generic;
using System.Linq;
using Seldavex.MvvmTools.Collections;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Aud
{
    /// <summary>
    /// Class that contains the default for the settings that determine
    /// whether or not an Audiometry test is valid or not.
    /// </summary>
    public class AudComplianceSettings : Settings
    {
        /// <summary>List of all audiometric frequencies to be measured in the AC.</summary>
        private AsyncObservableCollection<int> m_selectedAC = new AsyncObservableCollection<int> {250, 500, 1000, 2000, 3000, 4000, 8000};
        /// <summary>List of all audiometric frequencies to be measured in the BC.</summary>
        private AsyncObservableCollection<int> m_selectedBC = new AsyncObservableCollection<int> {500, 1000, 2000, 4000};
        /// <summary>List of all audiometric frequencies to be measured in the Free-Field.</summary>
        private AsyncObservableCollection<int> m_selectedFF = new AsyncObservableCollection<int>();
        /// <summary>List of all audiometric frequencies to be measured for UCL.</summary>
        private AsyncObservableCollection<int> m_selectedUCL = new AsyncObservableCollection<int> {500, 2000};
        /// <summary>Test Compliance - Interoctave Requirement - Maximum Allowed Intensity (in dB).</summary>
        private int m_iorMaxAllowedIntensity = 20;
        /// <summary>Test Compliance - Interoctave Requirement - Include BC Thresholds.</summary>
        private bool m_iorIncludeBC = true;
        /// <summary>Test Compliance - Interoctave Requirement - Required Frequency Levels.</summary>
        private IDictionary<int, bool> m_requireInterOctaveLevels = new Dictionary<int, bool>
        {
            { 750, true },
            { 1500, true },
            { 3000, true },
            { 6000, true }
        };
        /// <summary>Test Compliance - Bone Needed - Allowed Difference (in dB).</summary>
        private int m_boneNeededAllowedDifference = 15;
        /// <summary>Test Compliance - Bone Needed - Masked Threshold.</summary>
        private bool m_bnMaskedThreshold;
        /// <summary>Test Compliance - Recorded Live - Test Ear Minimum Playing Level (in dB).</summary>
        private int m_rvlMinimumPlaying;
        /// <summary>Test Compliance - PTA/SRT Agreement - Maximum Allowed (in dB).</summary>
        private int m_psaMaximumAllowed = 10;
        /// <summary>Test Compliance - PTA/SRT Agreement - Use Two Values if Off (in dB).</summary>
        private int m_psaUseTwo = 15;
        /// <summary>Test Compliance - Excessive Testing - DNT Pure Tone.</summary>
        private int m_etDNTPureTone = 50;
        /// <summary>Test Compliance - Excessive Testing - DNT Speech.</summary>
        private int m_etDNTSpeech;
        /// <summary>Test Compliance - Effective Masking (AC) - Minimum Masking (in dB).</summary>
        private int m_effectiveMaskingMinimumAC = 25;
        /// <summary>Test Compliance - Effective Masking (AC) - Maximum Masking (in dB).</summary>
        private int m_effectiveMaskingMaximumAC = 70;
        /// <summary>Test Compliance - Effective Masking (AC) - Difference Phones (in dB).</summary>
        private int m_maskingDifferencePhones = 40;
        /// <summary>Test Compliance - Effective Masking (AC) - Difference Inserts (in dB).</summary>
        private int m_maskingDifferenceInserts = 60;
        /// <summary>Test Compliance - Effective Masking (AC) - Minimum Masking Levels.</summary>
        private IDictionary<int, int> m_minMaskingLevels = new Dictionary<int, int>
        {
            { 250, 40 },
            { 500, 40 },
            { 750, 40 },
            { 1000, 35 },
            { 1500, 35 },
            { 2000, 25 },
            { 3000, 25 },
            { 4000, 25 },
            { 6000, 25 },
            { 8000, 70 }
        };
		/// <summary>Test Compliance - Effective Masking (BC) - Masking Required (in dB).</summary>
		private int m_bcMaskingRequired = 15;
		/// <summary>Test Compliance - Effective Masking (BC) - Maximum of at least thresholds to TE.</summary>
		private int m_bcMaxAboveTE = 70;
        /// <summary>Test Compliance - Effective Masking (Speech) - SRT Masking Exceeds (in dB).</summary>
        private int m_srtMaskingExceeds = 60;
        /// <summary>Test Compliance - Effective Masking (Speech) - SRT Minimum Level (in dB).</summary>
        private int m_srtMinLevel = 25;
        /// <summary>Test Compliance - Effective Masking (Speech) - SRT Maximum Level (in dB).</summary>
        private int m_srtMaxLevel = 60;
        /// <summary>Test Compliance - Effective Masking (Speech) - WR Masking Exceeds (in dB).</summary>
        private int m_wrMaskingExceeds = 60;
        /// <summary>Test Compliance - Effective Masking (Speech) - WRTest Minimum Level (in dB).</summary>
        private int m_wrMinLevel = 25;
        /// <summary>Test Compliance - Effective Masking (Speech) - WR Maximum Level (in dB).</summary>
        private int m_wrMaxLevel = 60;

        /// <summary>
        /// List of all audiometric frequencies to be measured in the AC.
        /// </summary>
        /// <value>
        ///     This property is optional. Defaults are "250, 500, 1000, 2000, 3000, 4000, 8000".
        /// </value>
        [Group("Group_RequiredFrequencies")]
        [AvailableValuesList(new object[] { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000, 10000, 12000, 14000, 16000, 18000, 20000 })]
        [View(ViewType.ListCheckbox)]
        [Label("Label_RF_AC")]
        public AsyncObservableCollection<int> RequiredFrequenciesAC
        {
            // The setter goes through SetProperty, so replacing the whole list is a property
            // change. Adding or removing items goes through the collection itself. The default
            // list is 250, 500, 1000, 2000, 3000, 4000 and 8000 Hz, seven entries. The checkbox
            // view offers only the values in AvailableValuesList, and nothing here rejects a value
            // outside that list if one arrives by other means.
            get { return m_selectedAC; }
            // A deserializer that appends to existing collections would add loaded items to the
            // seven defaults already in this field. That is why AudSettings.Clone asks for
            // ObjectCreationHandling.Replace.
            set { SetProperty(value, ref m_selectedAC); }
        }

        /// <summary>
        /// List of all audiometric frequencies to be measured in the BC.
        /// </summary>
        /// <value>
        ///     This property is optional. Defaults are "500, 1000, 2000, 4000".
        /// </value>
        [Group("Group_RequiredFrequencies")]
        [AvailableValuesList(new object[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 })]
        [View(ViewType.ListCheckbox)]
        [Label("Label_RF_BC")]
        public AsyncObservableCollection<int> RequiredFrequenciesBC
        {
            // The bone conduction (BC) default is 500, 1000, 2000 and 4000 Hz. Its selectable
            // values stop at 8000, a narrower range than the air conduction (AC) and UCL lists,
            // which go up to 20000.
            get { return m_selectedBC; }
            set { SetProperty(value, ref m_selectedBC); }
        }

        /// <summary>
        /// List of all audiometric frequencies to be measured in the Free-Field.
        /// </summary>
        /// <value>
        ///     This property is optional and by default, no values are required for the field.
        /// </value>
		[Group("Group_RequiredFrequencies")]
        [AvailableValuesList(new object[] { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 })]
        [View(ViewType.ListCheckbox)]
        [Label("Label_RF_FF")]
        public AsyncObservableCollection<int> RequiredFrequenciesFF
        {
            // The Free-Field list starts empty, so no Free-Field frequency is required unless a
            // user selects one. Code reading this list must treat an empty list as "nothing
            // required", not as a missing setting.
            get { return m_selectedFF; }
            set { SetProperty(value, ref m_selectedFF); }
        }

        /// <summary>
        /// List of all audiometric frequencies to be measured for UCL.
        /// </summary>
        /// <value>
        ///     This property is optional. Defaults are "500, 2000".
        /// </value>
        [Group("Group_RequiredFrequencies")]
        [AvailableValuesList(new object[] { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000, 10000, 12000, 14000, 16000, 18000, 20000 })]
        [View(ViewType.ListCheckbox)]
        [Label("Label_RF_UCL")]
        public AsyncObservableCollection<int> RequiredFrequenciesUCL
        {
            // The UCL default is 500 and 2000 Hz. It offers the same choices as the AC list, from
            // 125 up to 20000.
            get { return m_selectedUCL; }
            set { SetProperty(value, ref m_selectedUCL); }
        }

        /// <summary>
        /// Test Compliance - Interoctave Requirement - Maximum Allowed Intensity (in dB).
        /// </summary>
        /// <value>
        ///     This property is optional. The default is 20 dB.
        /// </value>
        [Group("Group_InteroctaveRequirement")]
        [View(ViewType.IntText)]
        [Label("Label_IOR_MaxAllowedIntensity")]
        public int IORMaxAllowedIntensity
        {
            // A plain dB value with no range check: negative or very large numbers are stored as
            // entered. The default is 20.
            get { return m_iorMaxAllowedIntensity; }
            set { SetProperty(value, ref m_iorMaxAllowedIntensity); }
        }

        /// <summary>
        /// Indicates if the bone conduction thresholds (in addition to the inter-octave thresholds) must
        ///  be tested before an audiometry test is allowed to be accepted.
        /// </summary>
        /// <value>
        ///     This property is optional. The default is True.
        /// </value>
        [Group("Group_InteroctaveRequirement")]
        [View(ViewType.Bool)]
        [Label("Label_IOR_IncludeBC")]
        public bool IORIncludeBC
        {
            // When true, bone conduction thresholds count towards the inter-octave requirement as
            // well as the inter-octave thresholds.
            get { return m_iorIncludeBC; }
            set { SetProperty(value, ref m_iorIncludeBC); }
        }

        /// <summary>
        /// Gets or sets the settings for the interoctave requirement levels.
        /// </summary>
        /// <value>A dictionary containing inter-octave level, inter-octave requirement pairs.</value>
        [JsonIgnore]
        [DoNotShow]
        public IDictionary<int, bool> RequireInterOctaveLevels
        {
            // This map is marked JsonIgnore, so it is never written to or read from JSON. Every
            // loaded or cloned AudSettings gets the field initializer again: 750, 1500, 3000 and
            // 6000 Hz, each true. Edits made at run time are lost by AudSettings.Clone and by a
            // save and reload.
            get { return m_requireInterOctaveLevels; }
            // Assigning null is accepted here, so callers reading the map must allow for a null
            // value after such an assignment.
            set { SetProperty(value, ref m_requireInterOctaveLevels); }
        }

        /// <summary>
        /// Test Compliance - Bone Needed - Allowed difference between AC and BC thresholds (in dB).
        /// </summary>
        /// <value>
        ///     This property is optional. The default is 15 dB.
        /// </value>
        [Group("Group_BoneNeeded")]
        [View(ViewType.IntText)]
        [Label("Label_BN_AllowedDifference")]
        public int BNAllowedDifference
        {
            // This is the allowed gap between AC and BC thresholds in dB, 15 by default. For
            // example, with an AC threshold of 40 and a BC threshold of 20, the gap is 20, which
            // exceeds 15.
            get { return m_boneNeededAllowedDifference; }
            set { SetProperty(value, ref m_boneNeededAllowedDifference); }
        }

        /// <summary>
        /// Flag to indicate that the BC thresholds must be masked in Bone Needed test when necessary.
        /// </summary>
        /// <value>
        ///     This property is optional.
        /// </value>
        [Group("Group_BoneNeeded")]
        [View(ViewType.Bool)]
        [Label("Label_BN_MaskedThreshold")]
        public bool BN_MaskedThreshold
        {
            // This flag defaults to false because the field has no initializer, so masked BC
            // thresholds are off unless enabled.
            get { return m_bnMaskedThreshold; }
            set { SetProperty(value, ref m_bnMaskedThreshold); }
        }

        /// <summary>
        /// Recorded Live - Test Ear Minimum Playing Level.
        /// </summary>
        /// <value>
        ///     This property is optional. The default is 0 dB.
        /// </value>
        [Group("Group_RecordedLive")]
        [View(ViewType.IntText)]
        [Label("Label_RVL_MinimumPlaying")]
        public int RVLMinimumPlaying
        {
            // The field has no initializer, so the default of 0 dB comes from the int default
            // value.
            get { return m_rvlMinimumPlaying; }
            set { SetProperty(value, ref m_rvlMinimumPlaying); }
        }

        /// <summary>
        /// Test Compliance - PTA/SRT Agreement - Maximum Allowed (in dB).
        /// </summary>
        /// <value>
        ///     This property is optional. The default is 10 dB.
        /// </value>
        [Group("Group_PTASRTAgreement")]
        [View(ViewType.IntText)]
        [Label("Label_PSA_MaximumAllowed")]
        public int PSAMaximumAllowed
        {
            // This is the largest PTA/SRT difference in dB that still counts as agreement. The
            // default is 10.
            get { return m_psaMaximumAllowed; }
            set { SetProperty(value, ref m_psaMaximumAllowed); }
        }

        /// <summary>
        /// Test Compliance - PTA/SRT Agreement - Use Two Values if Off (in dB).
        /// </summary>
        /// <value>
        ///     This property is optional. The default is 15 dB.
        /// </value>
        [Group("Group_PTASRTAgreement")]
        [View(ViewType.IntText)]
        [Label("Label_PSA_UseTwo")]
        public int PSAUseTwo
        {
            // The threshold here, 15 by default, is larger than PSAMaximumAllowed, 10 by default.
            // Keeping it above the maximum leaves a band between the two values.
            get { return m_psaUseTwo; }
            set { SetProperty(value, ref m_psaUseTwo); }
        }

        /// <summary>
        /// Test Compliance - Excessive Testing - DNT Pure Tone.
        /// </summary>
        /// <value>
        ///     This property is optional. The default is 50.
        /// </value>
        [Group("Group_ExcessiveTesting")]
        [View(ViewType.IntText)]
        [Label("Label_ET_Maximum")]
        public int ETDNTPureTone
        {
            // This property shares the label key "Label_ET_Maximum" with ETDNTSpeech. The group
            // "Group_ExcessiveTesting" keeps the two apart in the view, but the label text alone
            // does not.
            get { return m_etDNTPureTone; }
            set { SetProperty(value, ref m_etDNTPureTone); }
        }

        /// <summary>
        /// Test Compliance - Excessive Testing - DNT Speech.
        /// </summary>
        /// <value>
        ///     This property is optional. The default is 0.
        /// </value>
        [Group("Group_ExcessiveTesting")]
        [View(ViewType.IntText)]
        [Label("Label_ET_Maximum")]
        public int ETDNTSpeech
        {
            // The field has no initializer, so the default of 0 comes from the int default value.
            get { return m_etDNTSpeech; }
            set { SetProperty(value, ref m_etDNTSpeech); }
        }

        /// <summary>
        /// Test Compliance - Effective Masking (AC) - Minimum Masking (in dB).
        /// </summary>
        /// <value>
        ///     This property is optional. The default is 25.
        /// </value>
        [Group("Group_EffectiveMaskingAC")]
        [View(ViewType.IntText)]
        [Label("Label_EM_MinimumMasking")]
        public int EffectiveMaskingMinimumAC
        {
            // The default is 25 dB. It is the lower end of the AC masking range that
            // EffectiveMaskingMaximumAC closes at 70. No code here makes sure the minimum stays
            // below the maximum.
            get { return m_effectiveMaskingMinimumAC; }
            set { SetProperty(value, ref m_effectiveMaskingMinimumAC); }
        }

        /// <summary>
        /// Test Compliance - Effective Masking (AC) - Maximum Masking (in dB).
        /// </summary>
        /// <value>
        ///     This property is optional. The default is 70.
        /// </value>
        [Group("Group_EffectiveMaskingAC")]
        [View(ViewType.IntText)]
        [Label("Label_EM_MaximumMasking")]
        public int EffectiveMaskingMaximumAC
        {
            // This is the upper end of the AC masking range, 70 dB by default.
            get { return m_effectiveMaskingMaximumAC; }
            set { SetProperty(value, ref m_effectiveMaskingMaximumAC); }
        }

        /// <summary>
        /// Test Compliance - Effective Masking (AC) - Difference Phones (in dB).
        /// </summary>
        /// <value>
        ///     This property is optional. The default is 40.
        /// </value>
        [Group("Group_EffectiveMaskingAC")]
        [View(ViewType.IntText)]
        [Label("Label_EM_DifferencePhones")]
        public int MaskingDifferencePhones
        {
            // The default for headphones is 40 dB. Inserts use their own value, 60 by default, so
            // the transducer in use decides which of the two applies.
            get { return m_maskingDifferencePhones; }
            set { SetProperty(value, ref m_maskingDifferencePhones); }
        }

        /// <summary>
        /// Test Compliance - Effective Masking (AC) - Difference Inserts (in dB).
        /// </summary>
        /// <value>
        ///     This property is optional. The default is 60.
        /// </value>
        [Group("Group_EffectiveMaskingAC")]
        [View(ViewType.IntText)]
        [Label("Label_EM_DifferenceInserts")]
        public int MaskingDifferenceInserts
        {
            // The default for inserts is 60 dB, the counterpart of the headphones value of 40.
            get { return m_maskingDifferenceInserts; }
            set { SetProperty(value, ref m_maskingDifferenceInserts); }
        }

		/// <summary>
		/// Test Compliance - Effective Masking (BC) - Masking Required (in dB).
		/// </summary>
		/// <value>
		///     This property is optional. The default is 15.
		/// </value>
		[Group("Group_EffectiveMaskingBC")]
		[View(ViewType.IntText)]
		[Label("Label_EM_BCGap")]
		public int BCMaskingRequired
		{
			// This is the BC masking value in dB, 15 by default. It is shown under the label key
			// "Label_EM_BCGap".
			get { return m_bcMaskingRequired; }
			set { SetProperty(value, ref m_bcMaskingRequired); }
		}

		/// <summary>
        /// Test Compliance - Effective Masking (AC) - Minimum Masking Levels.
        /// </summary>
		[JsonIgnore]
		[DoNotShow]
        public IDictionary<int, int> MinMaskingLevels
        {
            // Like RequireInterOctaveLevels, this map is JsonIgnore and hidden from the view. It
            // always starts from the field initializer after loading or cloning. Its keys run from
            // 250 to 8000 Hz, for example 1000 maps to 35 and 8000 maps to 70. A frequency missing
            // from the map has no entry at all, so lookups should use TryGetValue.
            get { return m_minMaskingLevels; }
            set { SetProperty(value, ref m_minMaskingLevels); }
        }

		/// <summary>
		/// Test Compliance - Effective Masking (BC) - Maximum above the test ear thresholds (in dB).
		/// </summary>
		/// <value>
		///     This property is optional. The default is 70.
		/// </value>
		[Group("Group_EffectiveMaskingBC")]
		[View(ViewType.IntText)]
		[Label("Label_EM_BCMaxAboveTE")]
		public int MaximumTEBC
		{
			// The property name MaximumTEBC differs from the field name m_bcMaxAboveTE. JSON uses
			// the property name, so renaming this property changes the stored key.
			get { return m_bcMaxAboveTE; }
			set { SetProperty(value, ref m_bcMaxAboveTE); }
		}

		/// <summary>
		/// Test Compliance - Effective Masking (Speech) - SRT Masking Exceeds (in dB).
		/// </summary>
		/// <value>
		///     This property is optional. The default is 60.
		/// </value>
		[Group("Group_EffectiveMaskingSpeech")]
        [View(ViewType.IntText)]
        [Label("Label_EMS_SRTRequired")]
        public int SRTMaskingExceeds
        {
            // SRT and WR each have their own three values. Their defaults are the same (60
            // exceeds, 25 minimum, 60 maximum), but they are stored and edited separately.
            get { return m_srtMaskingExceeds; }
            set { SetProperty(value, ref m_srtMaskingExceeds); }
        }

        /// <summary>
        /// Test Compliance - Effective Masking (Speech) - SRT Minimum Level (in dB).
        /// </summary>
        /// <value>
        ///     This property is optional. The default is 25.
        /// </value>
        [Group("Group_EffectiveMaskingSpeech")]
        [View(ViewType.IntText)]
        [Label("Label_EMS_SRTMin")]
        public int SRTMinLevel
        {
            // This is the lower SRT level in dB, 25 by default. No code here checks it against
            // SRTMaxLevel.
            get { return m_srtMinLevel; }
            set { SetProperty(value, ref m_srtMinLevel); }
        }

        /// <summary>
        /// Test Compliance - Effective Masking (Speech) - SRT Maximum Level (in dB).
        /// </summary>
        /// <value>
        ///     This property is optional. The default is 60.
        /// </value>
        [Group("Group_EffectiveMaskingSpeech")]
        [View(ViewType.IntText)]
        [Label("Label_EMS_SRTMax")]
        public int SRTMaxLevel
        {
            // This is the upper SRT level in dB, 60 by default.
            get { return m_srtMaxLevel; }
            set { SetProperty(value, ref m_srtMaxLevel); }
        }

        /// <summary>
        /// Test Compliance - Effective Masking (Speech) - WR Masking Exceeds (in dB).
        /// </summary>
        /// <value>
        ///     This property is optional. The default is 60.
        /// </value>
        [Group("Group_EffectiveMaskingSpeech")]
        [View(ViewType.IntText)]
        [Label("Label_EMS_WRRequired")]
        public int WRMaskingExceeds
        {
            // This is the WR threshold in dB, 60 by default. It is separate from
            // SRTMaskingExceeds.
            get { return m_wrMaskingExceeds; }
            set { SetProperty(value, ref m_wrMaskingExceeds); }
        }

        /// <summary>
        /// Test Compliance - Effective Masking (Speech) - WR Minimum Level (in dB).
        /// </summary>
        /// <value>
        ///     This property is optional. The default is 25.
        /// </value>
        [Group("Group_EffectiveMaskingSpeech")]
        [View(ViewType.IntText)]
        [Label("Label_EMS_WRMin")]
        public int WRMinLevel
        {
            // This is the lower WR level in dB, 25 by default.
            get { return m_wrMinLevel; }
            set { SetProperty(value, ref m_wrMinLevel); }
        }

        /// <summary>
        /// Test Compliance - Effective Masking (Speech) - WR Maximum Level (in dB).
        /// </summary>
        /// <value>
        ///     This property is optional. The default is 60.
        /// </value>
        [Group("Group_EffectiveMaskingSpeech")]
        [View(ViewType.IntText)]
        [Label("Label_EMS_WRMax")]
        public int WRMaxLevel
        {
            // This is the upper WR level in dB, 60 by default.
            get { return m_wrMaxLevel; }
            set { SetProperty(value, ref m_wrMaxLevel); }
        }

        /// <summary>
        /// Get what tests are available for compliance.
        /// </summary>
        [JsonIgnore]
        [DoNotShow]
        internal IList<TestId> AvailableRequiredTests =>
            Enum.GetValues(typeof(TestId))
                .Cast<TestId>()
                .Where(t => t.ToModuleId() == ModuleId.Aud)
                .ToList();
    }
}
