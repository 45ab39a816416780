/*
 * Holds the options for an automated tone audiometry run, each a property whose attributes set its
 * group, label, view type, allowed values or slider range and default. The value setters store
 * through SetProperty from the Settings base. The four timing setters also clamp their input and
 * push dependent timings upward: SignalDuration feeds SilenceMin and ResponseTimeOut, and
 * SilenceMin feeds SilenceMax. The constructor writes fields directly, so its defaults must
 * already satisfy those timing relations.
 */
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;


namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    /// <summary>
    /// Settings for automated tone audiometry, shown at the User access level. The timing
    /// properties keep SilenceMax &gt;= SilenceMin &gt;= SignalDuration and ResponseTimeOut &gt;=
    /// SignalDuration; the setters enforce this, so assignments must go through the properties, not
    /// the fields.
    /// </summary>
    [AccessLevel(AccessLevel.User)]
    public class AutoAudiometrySettings : Settings
    {
        /// <summary>
        /// Skips the clamping setters, so these numbers must already be in order: signal 1500,
        /// silence 1500 to 2500, response 3000. Booleans not set here (TestBothEars,
        /// ShortenAscending, ShortenBracketing, PlaySounds, the previous-threshold flag) stay
        /// false.
        /// </summary>
        public AutoAudiometrySettings()
        {
            // Six of the eleven frequencies offered by TestFrequencies' attribute list, including
            // 1000, which that property marks as required.
            m_testFrequencies = new AsyncOrderedObservableCollection<int> { 250, 500, 1000, 2000, 4000, 8000 };
            m_testMethod = AutoAudiometryTestMethod.ThreeMinuteTest;
            m_repeat1KHz = true;
            m_ascendingDownStepSize = 10;
            m_ascendingUpStepSize = 5;
            m_loggingLevel = 1;
            m_bracketingStepSize = 5;
            m_maxDeviation = 10;
            m_signalType = SignalType.Continuous;
            m_pulseType = PulseType.Fast;
            m_signalDuration = 1500;
            m_silenceMin = 1500;
            // Reads the SilenceMin getter, which returns m_silenceMin, so it must come after the
            // line above; it gives 1500 + 1000 = 2500, matching SilenceMax's Default attribute.
            m_silenceMax = SilenceMin + 1000;
            m_responseTimeOut = 3000;
            m_releaseTimeOut = 10000;
            // 120 is the top of the MaxLevelAc slider (60 to 120) and 70 lies inside the
            // MaxLevelBc slider (40 to 80); neither setter checks these ranges.
            m_maxLevelAc = 120;
            m_maxLevelBc = 70;
        }

        private AsyncOrderedObservableCollection<int> m_testFrequencies;
        private AutoAudiometryTestMethod m_testMethod;
        private bool m_repeat1KHz;
        private bool m_testBothEars;
        private int m_ascendingDownStepSize;
        private int m_ascendingUpStepSize;
        private int m_loggingLevel;
        private bool m_shortenAscending;
        private bool m_shortenBracketing;
        private int m_bracketingStepSize;
        private int m_maxDeviation;
        private SignalType m_signalType;
        private PulseType m_pulseType;
        private int m_signalDuration;
        private int m_silenceMin;
        private int m_silenceMax;
        private int m_responseTimeOut;
        private int m_releaseTimeOut;
        private int m_maxLevelAc;
        private int m_maxLevelBc;
        private bool m_playSounds;
        private bool m_startAtPreviousThreshold;

        #region Test Method

        /// <summary>
        /// Assignment replaces the whole collection instance; adding or removing items changes the
        /// existing collection without passing through this setter.
        /// </summary>
        [Group("Test_Group")]
        [AvailableValuesList(125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000)]
        [RequiredValues(1000)]
        [View(ViewType.ListCheckbox)]
        [Label("TestFrequencies_Desc")]
        public AsyncOrderedObservableCollection<int> TestFrequencies
        {
            get { return m_testFrequencies; }
            set { SetProperty(value, ref m_testFrequencies); }
        }

        [Group("Test_Group")]
        [AvailableValuesList(AutoAudiometryTestMethod.ThreeMinuteTest, AutoAudiometryTestMethod.ContinuousTest)]
        [View(ViewType.ListRadioButton)]
        [Label("TestMethod_Desc")]
        public AutoAudiometryTestMethod TestMethod
        {
            get { return m_testMethod; }
            set { SetProperty(value, ref m_testMethod); }
        }


        [Group("Test_Group")]
        [Label("Repeat1KHz_Desc")]
        public bool Repeat1KHz
        {
            get { return m_repeat1KHz; }
            set { SetProperty(value, ref m_repeat1KHz); }
        }

        [Group("Test_Group")]
        [Label("TestBothEars_Desc")]
        public bool TestBothEars
        {
            get { return m_testBothEars; }
            set { SetProperty(value, ref m_testBothEars); }
        }

        /// <summary>
        /// Backed by m_startAtPreviousThreshold and false by default, since the constructor never
        /// sets it.
        /// </summary>
        [Group("Test_Group")]
        [Label("StartAtPreviousThreshold_Desc")]
        public bool StartAtPreviousThreshod
        {
            get { return m_startAtPreviousThreshold; }
            set { SetProperty(value, ref m_startAtPreviousThreshold); }
        }
        #endregion
        #region Feedback
        /// <summary>
        /// Starts at 1, the middle of the three allowed levels 0, 1 and 2.
        /// </summary>
        [Group("Feedback")]
        [View(ViewType.ComboBox)]
        [AvailableValuesList(0, 1, 2)]
        [Label("LoggingLevel_Desc")]
        public int LoggingLevel
        {
            get { return m_loggingLevel; }
            set { SetProperty(value, ref m_loggingLevel); }
        }


        [Group("Feedback")]
        [Label("PlaySounds_Desc")]
        public bool PlaySounds
        {
            get { return m_playSounds; }
            set { SetProperty(value, ref m_playSounds); }
        }

        #endregion
        #region Ascending Settings

        /// <summary>
        /// Starts at 10, while AscendingUpStepSize starts at 5, both from the allowed 1, 2, 5 and
        /// 10.
        /// </summary>
        [Group("AscendingSettings_Group")]
        [AvailableValuesList(1, 2, 5, 10)]
        [View(ViewType.ComboBox)]
        [Label("DescendingStepSize_Desc")]
        public int AcscendingDownStepSize
        {
            get { return m_ascendingDownStepSize; }
            set { SetProperty(value, ref m_ascendingDownStepSize); }
        }


        [Group("AscendingSettings_Group")]
        [AvailableValuesList(1, 2, 5, 10)]
        [View(ViewType.ComboBox)]
        [Label("AscendingStepSize_Desc")]
        public int AscendingUpStepSize
        {
            get { return m_ascendingUpStepSize; }
            set { SetProperty(value, ref m_ascendingUpStepSize); }
        }

        [Group("AscendingSettings_Group")]
        [Label("Shorten_Desc")]
        public bool ShortenAscending
        {
            get { return m_shortenAscending; }
            set { SetProperty(value, ref m_shortenAscending); }
        }
        #endregion
        #region Bracketing Settings
        [Group("BracketingSettings_Group")]
        [AvailableValuesList(1, 2, 5, 10)]
        [View(ViewType.ComboBox)]
        [Label("LevelStep_Desc")]
        public int BracketingStepSize
        {
            get { return m_bracketingStepSize; }
            set { SetProperty(value, ref m_bracketingStepSize); }
        }

        [Group("BracketingSettings_Group")]
        [Label("Shorten_Desc")]
        public bool ShortenBracketing
        {
            get { return m_shortenBracketing; }
            set { SetProperty(value, ref m_shortenBracketing); }
        }
        #endregion
        #region Advanced
        /// <summary>
        /// Offered as whole numbers 1 to 20 in steps of 1; the constructor starts it at 10.
        /// </summary>
        [Group("Advanced_Group")]
        [AvailableValuesRange(1, 20, 1)]
        [View(ViewType.ComboBox)]
        [Label("MaxDeviation_Desc")]
        public int MaxDeviation
        {
            get { return m_maxDeviation; }
            set { SetProperty(value, ref m_maxDeviation); }
        }
        #endregion
        #region Signal

        /// <summary>
        /// The constructor picks Continuous rather than the listed Default entry.
        /// </summary>
        [Group("Signal_Group")]
        [AvailableValuesList(SignalType.Default, SignalType.Continuous, SignalType.Pulsed)]
        [AvailableValueNames("Default")]
        [View(ViewType.ListRadioButton)]
        [Label("SignalType_Desc")]
        public SignalType SignalType
        {
            get { return m_signalType; }
            set { SetProperty(value, ref m_signalType); }
        }


        /// <summary>
        /// Starts at Fast; like SignalType it also lists a Default entry.
        /// </summary>
        [Group("Signal_Group")]
        [Label("PulseType_Desc")]
        [View(ViewType.ListRadioButton)]
        [AvailableValuesList(PulseType.Default, PulseType.Fast, PulseType.Slow)]
        [AvailableValueNames("Default")]
        public PulseType PulseType
        {
            get { return m_pulseType; }
            set { SetProperty(value, ref m_pulseType); }
        }

        [Group("Timing_Group")]
        [Label("SignalDuration_Desc")]
        [Default(1500)]
        [View(ViewType.Slider, 1000, 2000, 100, true)]
        public int SignalDuration
        {
            get { return m_signalDuration; }
            set
            {
                // Dependents are checked only when the value actually changed. Raising it drags
                // the others up through their setters: 1500 to 2000 moves SilenceMin to 2000
                // (SilenceMax 2500 stays) and leaves ResponseTimeOut at 3000. Lowering it moves
                // nothing back down.
                if (SetProperty(value, ref m_signalDuration))
                {
                    if (m_silenceMin < m_signalDuration) SilenceMin = m_signalDuration;
                    if (m_responseTimeOut < m_signalDuration) ResponseTimeOut = m_signalDuration;
                }
            }
        }

        [Group("Timing_Group")]
        [Label("SilenceDurationMin_Desc")]
        [Default(1500)]
        [View(ViewType.Slider, 1000, 5000, 100, true)]
        public int SilenceMin
        {
            get { return m_silenceMin; }
            set
            {
                // Clamps up to the signal duration before storing, so with SignalDuration 1800 an
                // assignment of 1200 stores 1800.
                if (value < m_signalDuration) value = m_signalDuration;
                if (SetProperty(value, ref m_silenceMin))
                {
                    // Goes through the SilenceMax setter, so the raise is notified like any other
                    // change; SilenceMin 3000 with SilenceMax 2500 makes both 3000.
                    if (m_silenceMax < m_silenceMin) SilenceMax = m_silenceMin;
                }
            }
        }

        [Group("Timing_Group")]
        [Label("SilenceDurationMax_Desc")]
        [Default(2500)]
        [View(ViewType.Slider, 1000, 5000, 100, true)]
        public int SilenceMax
        {
            get { return m_silenceMax; }
            set
            {
                // Clamps to the current SilenceMin; with SilenceMin 1500, assigning 1000 stores
                // 1500.
                if (value < m_silenceMin) value = m_silenceMin;
                SetProperty(value, ref m_silenceMax);
            }
        }

        [Group("Timing_Group")]
        [Label("ResponseTimeout_Desc")]
        [Default(3000)]
        [View(ViewType.Slider, 1000, 5000, 100, true)]
        public int ResponseTimeOut
        {
            get { return m_responseTimeOut; }
            set
            {
                // Compared with SignalDuration only; the silence values play no part here.
                if (value < m_signalDuration) value = m_signalDuration;
                SetProperty(value, ref m_responseTimeOut);
            }
        }
        /// <summary>
        /// Carries its own Technician access level, unlike the User level on the class. Its setter
        /// applies no clamp, and the 5000 to 20000 range appears only in the slider attribute.
        /// </summary>
        [Group("Timing_Group")]
        [Label("Handswitch release timeout")]
        [Default(10000)]
        [View(ViewType.Slider, 5000, 20000, 1000, true)]
        [AccessLevel(AccessLevel.Technician)]
        public int ReleaseTimeOut
        {
            get { return m_releaseTimeOut; }
            set
            {
                SetProperty(value, ref m_releaseTimeOut);
            }
        }

        /// <summary>
        /// Stores nothing: the getter always returns null and assignments are discarded, so only
        /// its attributes, a reset button in Timing_Group, give it meaning.
        /// </summary>
        [Group("Timing_Group")]
        [Label("ResponseTimeout_Desc")]
        [View(ViewType.ResetButton)]
        public GroupReset TimingGroupReset
        {
            get { return null; }
            set { }
        }

        [Group("MaxLevels_Group")]
        [Label("Ac_Desc")]
        [View(ViewType.Slider, 60, 120, 5, true)]
        public int MaxLevelAc
        {
            get { return m_maxLevelAc; }
            set
            {
                SetProperty(value, ref m_maxLevelAc);
            }
        }

        [Group("MaxLevels_Group")]
        [Label("Bc_Desc")]
        [View(ViewType.Slider, 40, 80, 5, true)]
        public int MaxLevelBc
        {
            get { return m_maxLevelBc; }
            set
            {
                SetProperty(value, ref m_maxLevelBc);
            }
        }
        #endregion
    }

}
