/*
 * Holds the general tone audiometry settings that the settings UI builds from attributes: group,
 * label, view type, offered values and access level. Most properties are plain fields written
 * through SetProperty, and its boolean result is used to act only on a real change. AutoRecord and
 * FrequencyJumpStrategy adjust each other, and FrequencyJumpStrategy also re-announces the
 * computed IntensityDecreaseOnFrequencyChangeEnabled. The frequency-list properties are marked
 * DoNotSave and read and write the shared AudSettingsShared object, which is fetched once from
 * SettingsManager and then cached. The nested SignalSettings and AutoAudiometrySettings objects
 * are created lazily, so their getters never return null.
 */
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using System.Windows;

namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    public class AudiometryGeneralSettings : Settings
    {
        /// <summary>
        /// Initial values that apply until stored settings are loaded over them. The fields
        /// declared further down, next to their properties, start at the type default: false, 0, or
        /// the enum's zero value.
        /// </summary>
        private int m_defaultLevel = 65;
        private int m_levelUnits = 5;
        private int m_levelUnitUpStep = 1;
        private int m_levelUnitDownStep = 2;
        private OutputType m_defaultOutputType = OutputType.Unknown;
        private PulseType m_defaultPulseType = PulseType.Pulse;
        private bool m_autoRecord = true;
        private bool m_autoDeactivateSilentKeys = true;
        private SilentKeyArrowMode m_silentKeyArrowMode = SilentKeyArrowMode.Normal;
        private int m_autoPresentDelay = 250;
        private int m_pulseOnTime = 250;
        private int m_pulseOffTime = 250;
        private int m_warbleFrequency = 5;
        private int m_warbleDeviation = 5;
        private FrequencyJumpStrategy m_frequencyJumpStrategy = FrequencyJumpStrategy.None;
        private bool m_autoPresent = true;

        /// <summary>
        /// Kept empty so the object can be built with the defaults above and then filled property
        /// by property.
        /// </summary>
        public AudiometryGeneralSettings()
        { }

        [Group(Resex.StartUp_Group)]
        [View(ViewType.ComboBox)]
        [AvailableValuesRange(0, 70, 5)]
        [Label(Resex.DefaultLevel_Desc)]
        public int DefaultLevel
        {
            get => m_defaultLevel;

            // Every SetProperty(value, ref field, name) call here stores the value and raises a
            // change notification for the named property. Its bool result is only checked in
            // AutoRecord and FrequencyJumpStrategy.
            set => SetProperty(value, ref m_defaultLevel, nameof(DefaultLevel));
        }

        [Group(Resex.StartUp_Group)]
        [Label(Resex.DefaultOutput_Desc)]
        [AvailableValuesResolver("TransducerOutputs", typeof(AvailableOutputsHelper), false)]
        public OutputType DefaultOutputType
        {
            get => m_defaultOutputType;

            set => SetProperty(value, ref m_defaultOutputType, nameof(DefaultOutputType));
        }

        [Group(Resex.StartUp_Group)]
        [AccessLevel(AccessLevel.User)]
        public bool ResetOutputOnActivate
        {
            get => m_resetOutputOnActivate;

            set => SetProperty(value, ref m_resetOutputOnActivate, nameof(ResetOutputOnActivate));
        }
        /// <summary>
        /// Declared after its property, so it starts as false.
        /// </summary>
        private bool m_resetOutputOnActivate;

        // SignalSettings

        [Group(Resex.Signal_Group)]
        public ToneSignalSettings SignalSettings
        {
            // Lazy creation means callers can always use SignalSettings.X directly. Assigning null
            // only makes the next read build a fresh default instance.
            get
            {
                if (m_toneSignalSettings == null)
                    m_toneSignalSettings = new ToneSignalSettings();

                return m_toneSignalSettings;
            }
            set => SetProperty(value, ref m_toneSignalSettings, nameof(SignalSettings));
        }
        private ToneSignalSettings m_toneSignalSettings;

        /// <summary>
        /// A write-only property kept out of the UI. It forwards the value to
        /// SignalSettings.DefaultSignal and creates SignalSettings first if it does not exist yet,
        /// so the value is stored only in the nested object.
        /// </summary>
        [DoNotShow]
        public SignalType DefaultSignalType { set => SignalSettings.DefaultSignal = value; }

        [Group(Resex.Signal_Group)]
        [Label(Resex.DefaultPulseType_Desc)]
        [AvailableValuesList(PulseType.Pulse, PulseType.Continuous)]
        public PulseType DefaultPulseType
        {
            get => m_defaultPulseType;

            set => SetProperty(value, ref m_defaultPulseType, nameof(DefaultPulseType));
        }

        [Group(Resex.Signal_Group)]
        [Label(Resex.PulseOnTime_Desc)]
        [View(ViewType.Slider, 150, 1000, 1, 50, false)]
        [AccessLevel(AccessLevel.Supervisor)]
        public int PulseOnTime
        {
            get => m_pulseOnTime;

            set => SetProperty(value, ref m_pulseOnTime, nameof(PulseOnTime));
        }

        [Group(Resex.Signal_Group)]
        [Label(Resex.PulseOffTime_Desc)]
        [View(ViewType.Slider, 50, 1000, 1, 50, false)]
        [AccessLevel(AccessLevel.Supervisor)]
        public int PulseOffTime
        {
            get => m_pulseOffTime;

            set => SetProperty(value, ref m_pulseOffTime, nameof(PulseOffTime));
        }

        [Group(Resex.Signal_Group)]
        [Label("Warble Modulation Frequency")]
        [View(ViewType.Slider, 1, 40, 1, 1, false)]
        [AccessLevel(AccessLevel.Developer)]
        public int WarbleModulationFrequency
        {
            get => m_warbleFrequency;

            set => SetProperty(value, ref m_warbleFrequency, nameof(WarbleModulationFrequency));
        }

        [Group(Resex.Signal_Group)]
        [Label("Warble Deviation (%)")]
        [View(ViewType.Slider, 1, 40, 1, 1, false)]
        [AccessLevel(AccessLevel.Developer)]
        public int WarbleDeviationPercent
        {
            get => m_warbleDeviation;

            set => SetProperty(value, ref m_warbleDeviation, nameof(WarbleDeviationPercent));
        }

        [Group(Resex.Signal_Group)]
        [Label("dBWeighting")]
        [AvailableValuesList(TestAudioMode.Nonweighted, TestAudioMode.HfWeighted)]
        [AccessLevel(AccessLevel.Supervisor)]
        public TestAudioMode TestAudioMode
        {
            get => m_testAudioMode;

            set => SetProperty(value, ref m_testAudioMode, nameof(TestAudioMode));
        }
        /// <summary>
        /// Has no initializer, so it starts at TestAudioMode's zero value. That value need not be
        /// one of the two listed in AvailableValuesList.
        /// </summary>
        private TestAudioMode m_testAudioMode;

        [Group(Resex.Signal_Group)]
        [Label("StopMaskingOnFrequencyChange")]
        public bool StopMaskingOnFrequencyChange
        {
            get => m_stopMaskingOnFrequencyChange;

            set => SetProperty(value, ref m_stopMaskingOnFrequencyChange, nameof(StopMaskingOnFrequencyChange));
        }
        private bool m_stopMaskingOnFrequencyChange;

        [Group(Resex.Signal_Group)]
        [Label("AutoLockMaskingLevel")]
        public bool AutoLockMaskingLevel
        {
            get => m_autoLockMaskingLevel;

            set => SetProperty(value, ref m_autoLockMaskingLevel, nameof(AutoLockMaskingLevel));
        }
        private bool m_autoLockMaskingLevel;

        [Group(Resex.Keyboard_Group)]
        [View(ViewType.ComboBox)]
        [AvailableValuesList(1, 2, 5)]
        [Label(Resex.LevelUnits_Desc)]
        public int LevelUnits
        {
            get => m_levelUnits;

            set => SetProperty(value, ref m_levelUnits, nameof(LevelUnits));
        }

        [Group(Resex.Keyboard_Group)]
        [View(ViewType.ComboBox)]
        [AvailableValuesList(1, 2, 3, 4)]
        [Label(Resex.LevelUnitUpStep_Desc)]
        public int LevelUnitUpStep
        {
            get => m_levelUnitUpStep;

            set => SetProperty(value, ref m_levelUnitUpStep, nameof(LevelUnitUpStep));
        }

        [Group(Resex.Keyboard_Group)]
        [View(ViewType.ComboBox)]
        [AvailableValuesList(1, 2, 3, 4)]
        [Label(Resex.LevelUnitDownStep_Desc)]
        public int LevelUnitDownStep
        {
            get => m_levelUnitDownStep;

            set => SetProperty(value, ref m_levelUnitDownStep, nameof(LevelUnitDownStep));
        }

        [Group(Resex.Keyboard_Group)]
        [Label(Resex.ReverseKeyboardArrows_Desc)]
        public bool ReverseArrows
        {
            get => m_reverseArrows;

            set => SetProperty(value, ref m_reverseArrows, nameof(ReverseArrows));
        }
        private bool m_reverseArrows;

        [Group(Resex.Keyboard_Group)]
        [Label("Mouse Sets Cursor")]
        [AccessLevel(AccessLevel.User)]
        public bool MouseSetsCursor
        {
            get => m_mouseSetsCursor;

            set => SetProperty(value, ref m_mouseSetsCursor, nameof(MouseSetsCursor));
        }
        private bool m_mouseSetsCursor;

        [Group(Resex.SignalStart_Group)]
        [Label(Resex.UseArrows_Desc)]
        public bool AutoPresent
        {
            get => m_autoPresent;

            set => SetProperty(value, ref m_autoPresent, nameof(AutoPresent));
        }

        [Group(Resex.SignalStart_Group)]
        [Label(Resex.ArrowsDelay_Desc)]
        [View(ViewType.Slider, 50, 1000, 50)]
        public int AutoPresentDelay
        {
            get => m_autoPresentDelay;

            set => SetProperty(value, ref m_autoPresentDelay, nameof(AutoPresentDelay));
        }

        [Group(Resex.SignalStart_Group)]
        [Label(Resex.ReversePresentInterrupt_Desc)]
        public bool ReversePresentInterrupt
        {
            get => m_reversePresentInterrupt;

            set => SetProperty(value, ref m_reversePresentInterrupt, nameof(ReversePresentInterrupt));
        }
        private bool m_reversePresentInterrupt;

        [Group(Resex.Store_Group)]
        [Label(Resex.AutoRecored_Desc)]
        public bool AutoRecord
        {
            get => m_autoRecord;

            set
            {
                // Acts only when the value actually changed. Switching AutoRecord on resets the
                // jump strategy to None. That does not loop back here, because None does not match
                // the Uhl16/Jenstad19 case in the FrequencyJumpStrategy setter.
                if (SetProperty(value, ref m_autoRecord, nameof(AutoRecord)))
                {
                    if (m_autoRecord)
                    {
                        FrequencyJumpStrategy = FrequencyJumpStrategy.None;
                    }
                }
            }
        }

        [Group(Resex.Store_Group)]
        [Label(Resex.JumpStrategy_Desc)]
        [ExcludedValues(FrequencyJumpStrategy.Undefined)]
        public FrequencyJumpStrategy FrequencyJumpStrategy
        {
            get => m_frequencyJumpStrategy;

            set
            {
                // On a real change, Uhl16 and Jenstad19 force AutoRecord off. AutoRecord = false
                // then makes no further change, because the AutoRecord setter reacts only to true.
                // Other strategies leave AutoRecord as it is.
                if (SetProperty(value, ref m_frequencyJumpStrategy, nameof(FrequencyJumpStrategy)))
                {
                    switch (m_frequencyJumpStrategy)
                    {
                        case FrequencyJumpStrategy.Uhl16:
                        case FrequencyJumpStrategy.Jenstad19:
                            AutoRecord = false;
                            break;
                    }
                    // IntensityDecreaseOnFrequencyChangeEnabled has no setter and no field, so it
                    // is announced here to refresh its binding, which enables or disables the
                    // slider.
                    OnPropertyChanged(nameof(IntensityDecreaseOnFrequencyChangeEnabled));
                }
            }
        }

        [Group(Resex.Store_Group)]
        [Label(Resex.IntensityDecreaseOnFrequencyChange_Desc)]
        [View(ViewType.Slider, 0, 50, 5)]
        [EnabledBinding(nameof(IntensityDecreaseOnFrequencyChangeEnabled))]
        public int IntensityDecreaseOnFrequencyChange
        {
            get => m_intensityDecreaseOnFrequencyChange;

            set => SetProperty(value, ref m_intensityDecreaseOnFrequencyChange, nameof(IntensityDecreaseOnFrequencyChange));
        }
        private int m_intensityDecreaseOnFrequencyChange;

        /// <summary>
        /// Derived from enum order: true for any strategy whose value is greater than None. It is
        /// excluded from the UI and from JSON because it is always recomputed.
        /// </summary>
        [DoNotShow]
        [Newtonsoft.Json.JsonIgnore]
        public bool IntensityDecreaseOnFrequencyChangeEnabled => FrequencyJumpStrategy > FrequencyJumpStrategy.None;

        [Group(Resex.Store_Group)]
        [Label("FreeFieldBinauralScoring")]
        public bool FreeFieldBinauralScoring
        {
            get => m_freeFieldBinauralScoring;

            set => SetProperty(value, ref m_freeFieldBinauralScoring, nameof(FreeFieldBinauralScoring));
        }
        /// <summary>
        /// Silent key and advanced settings follow. The advanced frequency settings are not stored
        /// in this object.
        /// </summary>
        private bool m_freeFieldBinauralScoring;

        //////////////////////////////////////////////////////////
        // Silent Key Settings

        [Group(Resex.SilentKey_Group)]
        [Label(Resex.UseSilentKeys_Desc)]
        public bool UseSilentKeys
        {
            get => m_useSilentKeys;

            set => SetProperty(value, ref m_useSilentKeys, nameof(UseSilentKeys));
        }
        private bool m_useSilentKeys;

        [Group(Resex.SilentKey_Group)]
        [Label(Resex.SilentKeyArrowMode_Desc)]
        [AvailableValuesList(SilentKeyArrowMode.Normal, SilentKeyArrowMode.NoArrows)]
        [View(ViewType.ListRadioButton)]
        public SilentKeyArrowMode SilentKeyArrowMode
        {
            get => m_silentKeyArrowMode;

            set => SetProperty(value, ref m_silentKeyArrowMode, nameof(SilentKeyArrowMode));
        }

        [Group(Resex.SilentKey_Group)]
        [Label(Resex.AutoDeactivate_Desc)]
        public bool AutoDeactivateSilentKeys
        {
            get => m_autoDeactivateSilentKeys;

            set => SetProperty(value, ref m_autoDeactivateSilentKeys, nameof(AutoDeactivateSilentKeys));
        }

        //////////////////////////////////////////////////////////
        // Advanced Settings

        /// <summary>
        /// Gets or sets the list of PTA frequencies.
        /// </summary>
        [Group(Resex.Advanced_Group)]
        [AvailableValuesList(125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000)]
        [View(ViewType.ListCheckbox)]
        [Label(Resex.PtaFrequencies_Desc)]
        [AccessLevel(AccessLevel.Supervisor)]
        [DoNotSave]
        public AsyncObservableCollection<int> PTAFrequencies
        {
            // Reads through to the shared settings instance, so every holder of AudSettingsShared
            // sees the same collection. The DoNotSave attribute keeps it from being stored with
            // this object.
            get => SharedAudSettings().PTAFrequencies;

            // Uses the SetProperty overload that takes the current value and a callback. The
            // callback writes the new collection into the shared settings instead of into a local
            // field, and the change is announced under this property's name.
            set => SetProperty(value, PTAFrequencies, () => SharedAudSettings().PTAFrequencies = value, nameof(PTAFrequencies));
        }

        [Group(Resex.Advanced_Group)]
        [AvailableValuesList(125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000)]
        [View(ViewType.ListCheckbox)]
        [Label(Resex.HFAFrequencies_Desc)]
        [AccessLevel(AccessLevel.Supervisor)]
        [DoNotSave]
        public AsyncObservableCollection<int> HFAFrequencies
        {
            get => SharedAudSettings().HFAFrequencies;

            // Same pattern as PTAFrequencies, backed by the shared HFAFrequencies.
            set => SetProperty(value, HFAFrequencies, () => SharedAudSettings().HFAFrequencies = value, nameof(HFAFrequencies));
        }

        [Group(Resex.Advanced_Group)]
        [AccessLevel(AccessLevel.User)]
        [Label("Enable12500Hz")]
        [DoNotSave]
        public bool EnableMidFrequencies
        {
            get => SharedAudSettings().EnableMidFrequencies;

            // Stored in the shared settings like the frequency lists, so the same value is used
            // wherever AudSettingsShared is read.
            set => SetProperty(value, EnableMidFrequencies, () => SharedAudSettings().EnableMidFrequencies = value, nameof(EnableMidFrequencies));
        }

        [DoNotShow]
        public AutoAudiometrySettings AutoAudiometrySettings
        {
            get
            {
                // Same lazy creation as SignalSettings. Hidden from the UI but not marked
                // DoNotSave or JsonIgnore.
                if (m_autoAudiometrySettings == null)
                    m_autoAudiometrySettings = new AutoAudiometrySettings();

                return m_autoAudiometrySettings;
            }
            set => SetProperty(value, ref m_autoAudiometrySettings, nameof(AutoAudiometrySettings));
        }
        private AutoAudiometrySettings m_autoAudiometrySettings;

        private AudSettingsShared SharedAudSettings()
        {
            // Fetches the shared instance on first use and caches it, so later reads skip
            // SettingsManager. Every shared-backed property goes through this method.
            return m_sharedAudSettings ?? (m_sharedAudSettings = SettingsManager.GetSetting<AudSettingsShared>());
        }
        private AudSettingsShared m_sharedAudSettings;

    }
}
