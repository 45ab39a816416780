/*
 * Tinnitus level and noise-shape settings per ear, serialized opt-in so only Level, NoiseShape and
 * SignalType reach JSON. The per-ear and shape properties are read-only views over those arrays
 * and are skipped by JSON and cloning.
 */
using Common.Interfaces.Core.Aud;
using Newtonsoft.Json;

namespace Common.Data.Tinnitus
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TinnitusLevel
    {
        #region Properties

        /// <summary>
        /// Index 0 is left and index 1 is right; the array starts as two nulls, and the ear getters
        /// expect at least two entries.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double?[] Level { get; set; } = new double?[2];

        [JsonIgnore]
        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public double? LeftLevel => Level?[0];

        [JsonIgnore]
        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public double? RightLevel => Level?[1];

        /// <summary>
        /// This is the single-ear value: left if set, else right, and null when both are set. For
        /// example, {null, 30} gives 30 and {20, 30} gives null.
        /// </summary>
        [JsonIgnore]
        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public double? MonouralLevel => IsBinaural ? null : LeftLevel ?? RightLevel;

        [JsonIgnore]
        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public bool IsBinaural => LeftLevel.HasValue && RightLevel.HasValue;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ITinnitusSignal.NoiseShape[] NoiseShape { get; set; }

        [JsonIgnore]
        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public ITinnitusSignal.NoiseShape? NoiseShapeLo => NoiseShape?[0];

        /// <summary>
        /// A single shape entry is linked: low and high share it.
        /// </summary>
        [JsonIgnore]
        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public ITinnitusSignal.NoiseShape? NoiseShapeHi => NoiseShape?.Length > 1 ? NoiseShape[1] : NoiseShapeLo;

        [JsonProperty]
        public ITinnitusSignal.SignalShapeType SignalType { get; set; }

        #endregion
    }
}
