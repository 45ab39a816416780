/*
 * Holds the HIT module's per-test options as notifying properties: the automatic test level, a
 * harmonic count, the input/output sweep start level and RMS flag, and a frequency mode with a
 * custom frequency list for each of four tests. Attributes on each property set its group, label,
 * allowed values, editor control and access level in the settings editor. Each mode setter works
 * with a computed Is...CustomFrequenciesEnabled flag that the matching list's VisibilityBinding
 * reads, so a list is shown only while its mode is Custom. The computed flags are JsonIgnore'd and
 * only serve the view. Defaults come from field initializers, so a new instance is complete before
 * any load.
 */
using System.Collections.Generic;

using Common.Config.Attributes;
using Common.Interfaces.Enums;

using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

using Newtonsoft.Json;

namespace Common.Config.TestSettings.Hit
{
    /// <summary>
    /// Plain property bag with no load hook of its own; every stored value keeps whatever JSON or
    /// the editor assigns.
    /// </summary>
    public class HitTestSettings : Settings
    {
        #region Fields - Tests Settings - defaults

        /// <summary>
        /// Automatic test level; the UI offers only 50, 60 and 65, but a value read from JSON is
        /// not checked against that list.
        /// </summary>
        private int m_autoTestLevel = 60;

        /// <summary>
        /// Starting in Hfa mode means IsRefTestGainCustomFrequenciesEnabled is false on a new
        /// instance, so the custom list starts hidden.
        /// </summary>
        private FrequencyToUse m_refTestGainFrequencyToUse = FrequencyToUse.Hfa;
        /// <summary>
        /// Each custom list starts as an empty collection rather than null, so the editor and
        /// callers can add frequencies without a null check; a JSON null could still be assigned
        /// through the setter.
        /// </summary>
        private IObservableCollection<int> m_refTestGainCustomFrequencies = new ObservableCollection<int>();

        /// <summary>
        /// The default of 3 lies inside the slider's 1–5 range; a loaded value is not clamped to
        /// that range here.
        /// </summary>
        private int m_harmonicDistortionNumber = 3;
        /// <summary>
        /// Auto is the first of the two offered modes, so this test also starts with its custom
        /// list hidden.
        /// </summary>
        private FrequencyToUse m_harmonicDistortionFrequencyToUse = FrequencyToUse.Auto;
        private IObservableCollection<int> m_harmonicDistortionCustomFrequencies = new ObservableCollection<int>();

        /// <summary>
        /// Input/output and attack/release both default to Agc, the non-custom choice in their
        /// value lists.
        /// </summary>
        private FrequencyToUse m_inputOutputFrequencyToUse = FrequencyToUse.Agc;
        private IObservableCollection<int> m_inputOutputCustomFrequencies = new ObservableCollection<int>();
        /// <summary>
        /// 50 is the lowest of the offered start levels 50, 55, 60 and 65.
        /// </summary>
        private int m_inputOutputStartLevel = 50;
        private bool m_inputOutputUseTrueRMS;

        private FrequencyToUse m_attackReleaseFrequencyToUse = FrequencyToUse.Agc;
        private IObservableCollection<int> m_attackReleaseCustomFrequencies = new ObservableCollection<int>();
        /// <summary>
        /// A mutable List rather than an observable collection, so the editor is not told about
        /// item changes.
        /// </summary>
        private List<TestId> m_autoRunTests = new List<TestId>();

        #endregion Fields

        #region Public Properties
        #region AUTO TEST        
        /// <summary>
        /// The radio buttons offer only these three levels, and the default of 60 is one of them.
        /// </summary>
        [AvailableValuesList(50, 60, 65)]
        [View(ViewType.ListRadioButton)]
        [Label("TestLevel_Desc")]
        [Group("AutoTest_Group")]
        public int AutoTestLevel
        {
            get => m_autoTestLevel;
            set => SetProperty(value, ref m_autoTestLevel);
        }
        #endregion
        #region Ref Test Gain

        /// <summary>
        /// Each FrequencyToUse setter raises a change notification for the matching
        /// Is...CustomFrequenciesEnabled property, which the view uses to show or hide the custom
        /// frequency list. Without that notification the list's visibility would not update when
        /// the mode changes.
        /// </summary>
        [View(ViewType.ListRadioButton)]
        [AvailableValuesList(FrequencyToUse.Hfa, FrequencyToUse.Custom)]
        [Group("RefTestGain_Group")]
        [Label("FrequencyToUse_Desc")]
        public FrequencyToUse RefTestGainFrequencyToUse
        {
            get => m_refTestGainFrequencyToUse;
            set
            {
                // For example, switching from Hfa to Custom makes SetProperty return true, the
                // flag is re-raised and now reads true, so the list appears; the flag is raised
                // only when SetProperty reports a change.
                if (SetProperty(value, ref m_refTestGainFrequencyToUse))
                {
                    OnPropertyChanged(nameof(IsRefTestGainCustomFrequenciesEnabled));
                }
            }
        }

        /// <summary>
        /// Derived from the mode and never saved; it exists only to drive the VisibilityBinding.
        /// </summary>
        [JsonIgnore]
        [DoNotShow]
        public bool IsRefTestGainCustomFrequenciesEnabled => RefTestGainFrequencyToUse == FrequencyToUse.Custom;

        /// <summary>
        /// The custom frequency lists are limited to 125–12500 in the editor. The setter is
        /// private, so [JsonProperty] is needed for Json.NET to assign the collection on load.
        /// </summary>
        [View(ViewType.IntList, 125, 12500)]
        [Group("RefTestGain_Group")]
        [Label("CustomFrequencies_Desc")]
        [VisibilityBinding(nameof(IsRefTestGainCustomFrequenciesEnabled))]
        [JsonProperty]
        public IObservableCollection<int> RefTestGainCustomFrequencies
        {
            get => m_refTestGainCustomFrequencies;
            // Assigns the field directly instead of calling SetProperty, so replacing the whole
            // list raises no change notification.
            private set => m_refTestGainCustomFrequencies = value;
        }

        #endregion Ref Test Gain

        #region Harmonic Distortion

        [View(ViewType.ListRadioButton)]
        [AvailableValuesList(FrequencyToUse.Auto, FrequencyToUse.Custom)]
        [AvailableValueNames("Auto")]
        [Group("HarmonicDistortion_Group")]
        [Label("FrequencyToUse_Desc")]
        public FrequencyToUse HarmonicDistortionFrequencyToUse
        {
            get => m_harmonicDistortionFrequencyToUse;
            set
            {
                if (SetProperty(value, ref m_harmonicDistortionFrequencyToUse))
                {
                    // Same pattern as the reference test gain mode: the flag is re-raised only
                    // when the mode really changed.
                    OnPropertyChanged(nameof(IsHarmonicDistortionCustomFrequenciesEnabled));
                }
            }
        }

        /// <summary>
        /// Number of harmonics used for distortion, set with a 1–5 slider that only technicians can
        /// see.
        /// </summary>
        [AccessLevel(AccessLevel.Technician)]
        [View(ViewType.Slider, 1, 5, 1)]
        [Group("HarmonicDistortion_Group")]
        [Label("THD Number")]
        public int HarmonicDistortionNumber
        {
            get => m_harmonicDistortionNumber;
            set => SetProperty(value, ref m_harmonicDistortionNumber);
        }

        /// <summary>
        /// True only in Custom mode; Auto keeps the harmonic distortion custom list hidden.
        /// </summary>
        [JsonIgnore]
        [DoNotShow]
        public bool IsHarmonicDistortionCustomFrequenciesEnabled => HarmonicDistortionFrequencyToUse == FrequencyToUse.Custom;

        [View(ViewType.IntList, 125, 12500)]
        [Group("HarmonicDistortion_Group")]
        [Label("CustomFrequencies_Desc")]
        [VisibilityBinding(nameof(IsHarmonicDistortionCustomFrequenciesEnabled))]
        [JsonProperty]
        public IObservableCollection<int> HarmonicDistortionCustomFrequencies
        {
            // Any caller can swap the collection instance, and no change notification is raised
            // for it.
            get => m_harmonicDistortionCustomFrequencies;
            // Unlike the other custom frequency lists, this setter is public.
            set => m_harmonicDistortionCustomFrequencies = value;
        }

        #endregion Harmonic Distortion

        #region Input/Output

        [View(ViewType.ListRadioButton)]
        [AvailableValuesList(FrequencyToUse.Agc, FrequencyToUse.Custom)]
        [Group("InputOutput_Group")]
        [Label("FrequencyToUse_Desc")]
        public FrequencyToUse InputOutputFrequencyToUse
        {
            get => m_inputOutputFrequencyToUse;
            set
            {
                // A changed input/output mode re-raises its flag so the custom list's visibility
                // follows the radio buttons.
                if (SetProperty(value, ref m_inputOutputFrequencyToUse))
                {
                    OnPropertyChanged(nameof(IsInputOutputCustomFrequenciesEnabled));
                }
            }
        }

        /// <summary>
        /// Start level of the input/output sweep; technician access only.
        /// </summary>
        [Group("InputOutput_Group")]
        [View(ViewType.ListRadioButton)]
        [AvailableValuesList(50, 55, 60, 65)]
        [Label("LevelSweepStart_Desc")]
        [AccessLevel(AccessLevel.Technician)]
        public int InputOutputStartLevel
        {
            get => m_inputOutputStartLevel;
            set => SetProperty(value, ref m_inputOutputStartLevel);
        }

        [Group("InputOutput_Group")]
        [Label("Use True RMS")]
        [AccessLevel(AccessLevel.Technician)]
        public bool InputOutputUseTrueRMS
        {
            // Defaults to false because the field has no initializer.
            get => m_inputOutputUseTrueRMS;
            set => SetProperty(value, ref m_inputOutputUseTrueRMS);
        }

        /// <summary>
        /// Recomputed on every read from the current mode, so it cannot drift from
        /// InputOutputFrequencyToUse.
        /// </summary>
        [JsonIgnore]
        [DoNotShow]
        public bool IsInputOutputCustomFrequenciesEnabled => InputOutputFrequencyToUse == FrequencyToUse.Custom;

        [View(ViewType.IntList, 125, 12500)]
        [Group("InputOutput_Group")]
        [Label("CustomFrequencies_Desc")]
        [VisibilityBinding(nameof(IsInputOutputCustomFrequenciesEnabled))]
        [JsonProperty]
        public IObservableCollection<int> InputOutputCustomFrequencies
        {
            get => m_inputOutputCustomFrequencies;
            // Private like the reference test gain list; after construction only Json.NET, through
            // [JsonProperty], can replace it.
            private set => m_inputOutputCustomFrequencies = value;
        }

        #endregion Input/Output

        #region Attack/Release

        [View(ViewType.ListRadioButton)]
        [AvailableValuesList(FrequencyToUse.Agc, FrequencyToUse.Custom)]
        [Group("AttackRelease_Group")]
        [Label("FrequencyToUse_Desc")]
        public FrequencyToUse AttackReleaseFrequencyToUse
        {
            get => m_attackReleaseFrequencyToUse;
            set
            {
                // Attack/release follows the same rule: notify the dependent flag only when the
                // mode actually changed.
                if (SetProperty(value, ref m_attackReleaseFrequencyToUse))
                {
                    OnPropertyChanged(nameof(IsAttackReleaseCustomFrequenciesEnabled));
                }
            }
        }

        /// <summary>
        /// Agc mode keeps this flag false and the attack/release custom list hidden.
        /// </summary>
        [JsonIgnore]
        [DoNotShow]
        public bool IsAttackReleaseCustomFrequenciesEnabled => AttackReleaseFrequencyToUse == FrequencyToUse.Custom;

        [View(ViewType.IntList, 125, 12500)]
        [Group("AttackRelease_Group")]
        [Label("CustomFrequencies_Desc")]
        [VisibilityBinding(nameof(IsAttackReleaseCustomFrequenciesEnabled))]
        [JsonProperty]
        public IObservableCollection<int> AttackReleaseCustomFrequencies
        {
            get => m_attackReleaseCustomFrequencies;
            // Direct field assignment with no notification, matching the other private custom list
            // setters.
            private set => m_attackReleaseCustomFrequencies = value;
        }
        #endregion Attack/Release

        /// <summary>
        /// Saved with the settings but never shown in the editor. Replacing the whole list raises a
        /// change notification, while adding or removing items does not.
        /// </summary>
        [DoNotShow]
        public List<TestId> AutoRunTests { get => m_autoRunTests; set => SetProperty(value, ref m_autoRunTests); }

        #endregion Public Properties
    }
}
