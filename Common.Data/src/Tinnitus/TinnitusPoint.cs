/*
 * Models one tinnitus match point as an observable object that is serialized opt-in to JSON. Three
 * TinnitusLevel objects (pitch, threshold and minimum masking level) each hold a two-slot
 * left/right array plus a noise shape and a signal type. They start out null and are created on
 * demand by the per-ear setters and the noise-shape setters. The Set methods send a value to the
 * left slot, the right slot or both, depending on an ear side, and the Get methods read the slot
 * that GetIndex picks. Each level or comment change recomputes HasData from the stored values, and
 * Description builds the localized one-line summary that ToString returns.
 */
using Common.Data.Aud.Common;
using Common.Data.Helpers;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Newtonsoft.Json;
using System.Linq;

namespace Common.Data.Tinnitus
{
    /// <summary>
    /// One frequency of a tinnitus match: pitch level, threshold and minimum masking level per ear,
    /// with noise shape and signal type.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TinnitusPoint : ObservableData
    {
        #region Fields

        private Earside m_earside;
        private TransducerData m_transducerData;
        private AudioMode m_audioMode;
        private double m_frequency;
        /// <summary>
        /// These three stay null until a per-ear setter, a Set method or a noise-shape setter
        /// writes one of them, and Clear sets them back to null. All readers therefore use
        /// null-conditional access and report null when a level is missing.
        /// </summary>
        private TinnitusLevel m_pitch;
        private TinnitusLevel m_threshold;
        private TinnitusLevel m_mml;
        private TinnitusMatchingSuccess m_matchingSuccess;
        private double? m_pulseTime;
        private string m_comment;

        #endregion

        #region Properties

        [JsonProperty]
        public Earside Earside
        {
            get => m_earside;
            set
            {
                // Read before the change so a notification goes out only when binaural state
                // really flips.
                var oldIsBinaural = IsBinaural;
                if (SetProperty(value, ref m_earside) && oldIsBinaural != IsBinaural)
                {
                    OnPropertyChanged(nameof(IsBinaural));
                }
            }
        }

        /// <summary>
        /// This depends only on the Earside value. TinnitusLevel.IsBinaural is different: it is
        /// true when both of its slots hold a value, so a binaural point with only a left level
        /// still reports true here.
        /// </summary>
        public bool IsBinaural => Earside.IsBinaural();

        /// <summary>
        /// Description prints this value with no decimals, so 1000.4 shows as "1000".
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(JsonNumberPrecisionConverter), 1)]
        public double Frequency
        {
            get => m_frequency;
            set => SetProperty(value, ref m_frequency);
        }

        /// <summary>
        /// A null level is left out of the JSON. Newtonsoft can fill the private setter because the
        /// property carries JsonProperty.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public TinnitusLevel Pitch
        {
            get => m_pitch;
            // Private setters; callers change levels through the per-ear properties or the Set
            // methods so notifications are raised.
            private set => m_pitch = value;
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public TinnitusLevel Threshold
        {
            get => m_threshold;
            private set => m_threshold = value;
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public TinnitusLevel Mml
        {
            get => m_mml;
            private set => m_mml = value;
        }

        /// <summary>
        /// This reads and writes slot 0 of the pitch array, which TinnitusLevel treats as the left
        /// ear.
        /// </summary>
        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public double? LeftLevel
        {
            get => Pitch?.LeftLevel;
            // Creates the pitch level on the first write, so writing null to an empty point still
            // allocates it.
            set => SetProperty(value, LeftLevel, () => { (Pitch ?? (Pitch = new TinnitusLevel())).Level[0] = value; UpdateHasData(); });
        }

        /// <summary>
        /// This writes slot 1 of the pitch array, the right ear. The Pitch object is created first
        /// when it is missing.
        /// </summary>
        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public double? RightLevel
        {
            get => Pitch?.RightLevel;
            set => SetProperty(value, RightLevel, () => { (Pitch ?? (Pitch = new TinnitusLevel())).Level[1] = value; UpdateHasData(); });
        }

        /// <summary>
        /// The threshold pair follows the same pattern as the pitch pair, but against the Threshold
        /// level.
        /// </summary>
        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public double? LeftThreshold
        {
            get => Threshold?.LeftLevel;
            set => SetProperty(value, LeftThreshold, () => { (Threshold ?? (Threshold = new TinnitusLevel())).Level[0] = value; UpdateHasData(); });
        }

        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public double? RightThreshold
        {
            get => Threshold?.RightLevel;
            set => SetProperty(value, RightThreshold, () => { (Threshold ?? (Threshold = new TinnitusLevel())).Level[1] = value; UpdateHasData(); });
        }

        /// <summary>
        /// The minimum masking level pair follows the same pattern, stored in Mml.
        /// </summary>
        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public double? LeftMml
        {
            get => Mml?.LeftLevel;
            set => SetProperty(value, LeftMml, () => { (Mml ?? (Mml = new TinnitusLevel())).Level[0] = value; UpdateHasData(); });
        }

        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public double? RightMml
        {
            get => Mml?.RightLevel;
            set => SetProperty(value, RightMml, () => { (Mml ?? (Mml = new TinnitusLevel())).Level[1] = value; UpdateHasData(); });
        }

        /// <summary>
        /// For binaural points level goes to the left and level2 to the right; for one ear level2
        /// is ignored.
        /// </summary>
        public void SetLevel(Earside earside, double? level, double? level2 = null)
        {
            if (earside.IsBinaural())
            {
                // For a binaural side both slots are overwritten. If level2 is left at its
                // default, the right slot is set to null.
                LeftLevel = level;
                RightLevel = level2;
            }
            else if (earside.IsRight())
            {
                RightLevel = level;
            }
            else
            {
                LeftLevel = level;
            }
            // This recomputes HasData once more after the writes, so it reflects the stored levels
            // whatever the individual setters did.
            UpdateHasData();
        }

        /// <summary>
        /// A one-ear point always reads its own side, whatever is passed; a binaural point uses the
        /// given side, or the default Earside when none is given.
        /// </summary>
        int GetIndex(Earside? earside = null) => Earside.IsBinaural() ? earside.GetValueOrDefault().Index() : Earside.Index();

        /// <summary>
        /// Throws if the stored level array is shorter than the index.
        /// </summary>
        public double? GetLevel(Earside? earside = null) => m_pitch?.Level[GetIndex(earside)];

        /// <summary>
        /// The routing is the same as in SetLevel. A one-ear call touches only one threshold slot
        /// and leaves the other slot as it was.
        /// </summary>
        public void SetThreshold(Earside earside, double? level, double? level2 = null)
        {
            if (earside.IsBinaural())
            {
                LeftThreshold = level;
                RightThreshold = level2;
            }
            else if (earside.IsRight())
            {
                RightThreshold = level;
            }
            else
            {
                LeftThreshold = level;
            }
            UpdateHasData();
        }

        /// <summary>
        /// The slot is chosen as in GetLevel. The result is null when no threshold level has been
        /// created yet.
        /// </summary>
        public double? GetThreshold(Earside? earside = null) => m_threshold?.Level[GetIndex(earside)];

        /// <summary>
        /// The routing is the same as in SetLevel, applied to the minimum masking level slots.
        /// </summary>
        public void SetMml(Earside earside, double? level, double? level2 = null)
        {
            if (earside.IsBinaural())
            {
                LeftMml = level;
                RightMml = level2;
            }
            else if (earside.IsRight())
            {
                RightMml = level;
            }
            else
            {
                LeftMml = level;
            }
            UpdateHasData();
        }

        /// <summary>
        /// The slot is chosen as in GetLevel. The result is null while Mml is still null.
        /// </summary>
        public double? GetMml(Earside? earside = null) => m_mml?.Level[GetIndex(earside)];

        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public ITinnitusSignal.NoiseShape[] PitchNoiseShape
        {
            get => m_pitch?.NoiseShape;
            set
            {
                // Lo and Hi are derived from the shape array, so they are raised only when the
                // array changed.
                if (SetProperty(value, PitchNoiseShape, () => (m_pitch ?? (m_pitch = new TinnitusLevel())).NoiseShape = value))
                {
                    OnPropertyChanged(nameof(PitchNoiseLo));
                    OnPropertyChanged(nameof(PitchNoiseHi));
                }
            }
        }

        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public ITinnitusSignal.NoiseShape[] ThresholdNoiseShape
        {
            get => m_threshold?.NoiseShape;
            set
            {
                // This works like PitchNoiseShape: it creates the threshold level on demand and
                // notifies the derived Lo and Hi values only when the array changed.
                if (SetProperty(value, ThresholdNoiseShape, () => (m_threshold ?? (m_threshold = new TinnitusLevel())).NoiseShape = value))
                {
                    OnPropertyChanged(nameof(ThresholdNoiseLo));
                    OnPropertyChanged(nameof(ThresholdNoiseHi));
                }
            }
        }

        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public ITinnitusSignal.NoiseShape[] MmlNoiseShape
        {
            get => m_mml?.NoiseShape;
            set
            {
                // This works like PitchNoiseShape, applied to the minimum masking level and its Lo
                // and Hi values.
                if (SetProperty(value, MmlNoiseShape, () => (m_mml ?? (m_mml = new TinnitusLevel())).NoiseShape = value))
                {
                    OnPropertyChanged(nameof(MmlNoiseLo));
                    OnPropertyChanged(nameof(MmlNoiseHi));
                }
            }
        }

        /// <summary>
        /// Null pitch or shape compares as false, so such a point is not linked; one shape entry is
        /// linked.
        /// </summary>
        public bool IsLinked => Pitch?.NoiseShape?.Length < 2;

        public ITinnitusSignal.NoiseShape? PitchNoiseLo => Pitch?.NoiseShapeLo;

        /// <summary>
        /// With a one-entry shape array, Hi falls back to Lo, so both report the same shape.
        /// </summary>
        public ITinnitusSignal.NoiseShape? PitchNoiseHi => Pitch?.NoiseShapeHi;

        public ITinnitusSignal.NoiseShape? ThresholdNoiseLo => Threshold?.NoiseShapeLo;

        public ITinnitusSignal.NoiseShape? ThresholdNoiseHi => Threshold?.NoiseShapeHi;

        public ITinnitusSignal.NoiseShape? MmlNoiseLo => Mml?.NoiseShapeLo;

        public ITinnitusSignal.NoiseShape? MmlNoiseHi => Mml?.NoiseShapeHi;

        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public ITinnitusSignal.SignalShapeType PitchSignalType
        {
            // When no pitch level exists, the getter reports the enum's default value.
            get => m_pitch?.SignalType ?? default;
            // Without a pitch level the value is dropped, unlike the level setters, which create
            // one.
            set => SetProperty(value, PitchSignalType, () =>
            {
                if (m_pitch != null)
                {
                    m_pitch.SignalType = value;
                }
            });
        }

        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public ITinnitusSignal.SignalShapeType ThresholdSignalType
        {
            get => m_threshold?.SignalType ?? default;
            // As with PitchSignalType, the value is dropped when no threshold level exists, and
            // the getter then reports the default.
            set => SetProperty(value, ThresholdSignalType, () =>
            {
                if (m_threshold != null)
                {
                    m_threshold.SignalType = value;
                }
            });
        }

        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public ITinnitusSignal.SignalShapeType MmlSignalType
        {
            get => m_mml?.SignalType ?? default;
            // As with PitchSignalType, the value is dropped while Mml is null.
            set => SetProperty(value, MmlSignalType, () =>
            {
                if (m_mml != null)
                {
                    m_mml.SignalType = value;
                }
            });
        }

        /// <summary>
        /// Undefined is left out of Description. Any other value is appended there as localized
        /// text.
        /// </summary>
        [JsonProperty]
        public TinnitusMatchingSuccess MatchingSuccess
        {
            get => m_matchingSuccess;
            set => SetProperty(value, ref m_matchingSuccess);
        }

        [JsonProperty]
        public AudioMode AudioMode
        {
            get => m_audioMode;
            set => SetProperty(value, ref m_audioMode);
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double? PulseTime
        {
            get => m_pulseTime;
            set => SetProperty(value, ref m_pulseTime);
        }

        /// <summary>
        /// TinnitusDataSet.CalibrationDate reads this field's CalibrationDate across all points and
        /// takes the earliest one.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public TransducerData TransducerData
        {
            get => m_transducerData;
            set => SetProperty(value, ref m_transducerData);
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Comment
        {
            get => m_comment;
            set
            {
                // A comment counts as data on its own. Setting or clearing it can therefore flip
                // HasData even when all level slots are empty.
                if (SetProperty(value, ref m_comment))
                {
                    UpdateHasData();
                }
            }
        }

        #endregion

        /// <summary>
        /// Sets fields directly: raises no change notices and leaves HasData as it was.
        /// </summary>
        public void Clear()
        {
            // Earside, Frequency, MatchingSuccess, AudioMode, PulseTime and TransducerData are
            // kept. After Clear, all level, shape and signal-type getters report null or default.
            m_pitch = null;
            m_threshold = null;
            m_mml = null;
            m_comment = null;
        }

        /// <summary>
        /// HasData is rebuilt from the fields each time rather than tracked step by step. For
        /// example, a point with only a pitch noise shape and no levels gets false, and one with
        /// just a right threshold of 20 gets true.
        /// </summary>
        void UpdateHasData()
        {
            // Counts as data when any level slot holds a value or a comment is set; noise shape
            // and signal type alone do not.
            HasData = (m_pitch?.Level?.Any(l => l.HasValue) ?? false) || (m_threshold?.Level?.Any(l => l.HasValue) ?? false) ||
                      (m_mml?.Level?.Any(l => l.HasValue) ?? false) || !string.IsNullOrEmpty(m_comment);
        }

        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public string Description
        {
            get
            { 
                // The summary starts with the frequency and appends comma-separated parts only for
                // values that are present.
                string description = string.Empty;

                // A thin space separates number from unit, e.g. "1000 Hz".
                description += string.Format("{0:F0}{1}{2}", Frequency, '\u2009', Localization.Properties.Resources.Hertz);

                // Only the pitch noise shape is described. Threshold and masking shapes never
                // appear in the text.
                if (PitchNoiseShape != null)
                {
                    // Linked shape prints one value twice, e.g. "Bandwidth: 0.50-0.50".
                    if (IsLinked)
                    {
                        description += string.Format(", {0}: {1:F2}-{2:F2}", Localization.Properties.Resources.Bandwidth, PitchNoiseShape[0].Bandwidth, PitchNoiseShape[0].Bandwidth);
                        description += string.Format(", {0}: {1:F0}-{2:F0}{3}{4}", Localization.Properties.Resources.Slope, PitchNoiseShape[0].Slope, PitchNoiseShape[0].Slope, '\u2009', Localization.Properties.Resources.dB);
                    }
                    else
                    {
                        // Needs two shape entries; a null pitch gives IsLinked false, but that
                        // path runs only when a shape array exists.
                        description += string.Format(", {0}: {1:F2}-{2:F2}", Localization.Properties.Resources.Bandwidth, PitchNoiseShape[0].Bandwidth, PitchNoiseShape[1].Bandwidth);
                        description += string.Format(", {0}: {1:F0}-{2:F0}{3}{4}", Localization.Properties.Resources.Slope, PitchNoiseShape[0].Slope, PitchNoiseShape[1].Slope, '\u2009', Localization.Properties.Resources.dB);
                    }
                }

                // The ear side of the point decides the format. Binaural points show a left/right
                // pair, and one-ear points show a single labeled value.
                if (Earside.IsBinaural())
                {
                    // Only the left side is checked; a missing right value prints as blank.
                    if (LeftLevel.HasValue)
                    {
                        // Values use F0, so a left level of 40.6 and a right level of 42 print as
                        // 41 and 42, each after its short side label.
                        description += string.Format(", {0}: {1}:{2:F0}/{3}:{4:F0}{5}{6}", Localization.Properties.Resources.Level_String, Localization.Properties.Resources.shortLeft_String, LeftLevel,
                                                     Localization.Properties.Resources.shortRight_String, RightLevel, '\u2009', Localization.Properties.Resources.dB);
                    }
                    if (LeftThreshold.HasValue)
                    {
                        description += string.Format(", {0}: {1}:{2:F0}/{3}:{4:F0}{5}{6}", Localization.Properties.Resources.Threshold, Localization.Properties.Resources.shortLeft_String, LeftThreshold,
                                                     Localization.Properties.Resources.shortRight_String, RightThreshold, '\u2009', Localization.Properties.Resources.dB);
                    }
                    if (LeftMml.HasValue)
                    {
                        description += string.Format(", {0}: {1}:{2:F0}/{3}:{4:F0}{5}{6}", Localization.Properties.Resources.MinimumMaskingLevel_Short, Localization.Properties.Resources.shortLeft_String, LeftMml,
                                                     Localization.Properties.Resources.shortRight_String, RightMml, '\u2009', Localization.Properties.Resources.dB);
                    }
                }
                else
                {
                    // Any side that is not left is shown as right.
                    var earsideStr = Earside.IsLeft() ? Localization.Properties.Resources.shortLeft_String : Localization.Properties.Resources.shortRight_String;
                    // GetLevel is called with no side. Because the point is one-ear, GetIndex uses
                    // the point's own side, so the value shown matches earsideStr.
                    if (GetLevel().HasValue)
                    {
                        description += string.Format(", {0}: {1}:{2:F0}{3}{4}", Localization.Properties.Resources.Level_String, earsideStr, GetLevel(), '\u2009', Localization.Properties.Resources.dB);
                    }
                    if (GetThreshold().HasValue)
                    {
                        description += string.Format(", {0}: {1}:{2:F0}{3}{4}", Localization.Properties.Resources.Threshold, earsideStr, GetThreshold(), '\u2009', Localization.Properties.Resources.dB);
                    }
                    if (GetMml().HasValue)
                    {
                        description += string.Format(", {0}: {1}:{2:F0}{3}{4}", Localization.Properties.Resources.MinimumMaskingLevel_Short, earsideStr, GetMml(), '\u2009', Localization.Properties.Resources.dB);
                    }
                }
                // The localized text comes from EnumLocalizationConverter and is appended after a
                // comma.
                if (MatchingSuccess != TinnitusMatchingSuccess.Undefined)
                {
                    description += ", " + Seldavex.MvvmTools.Converters.EnumLocalizationConverter.Convert(MatchingSuccess, null);
                }
                return description;
            }
        }

        /// <summary>
        /// ToString returns the same text as Description, so anything that formats the point as a
        /// string shows this summary.
        /// </summary>
        public override string ToString() => Description;
    }
}
