/*
 * Converts between core enums and the public API enums. Each pair of enums has a static table
 * keyed by the core value. ToApi finds an entry by key and ToStudio finds one by value, both with
 * a linear scan. A value with no entry converts to the target enum's default instead of throwing.
 * Flag sets are converted bit by bit through their table, and Earside is converted by a plain
 * numeric cast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace StudioAudiometerApi
{
    static class Converters
    {
        /// <summary>
        /// An AudStandard with no entry converts to default(StandardType), which is ANSI (0).
        /// </summary>
        static readonly Dictionary<AudStandard, StandardType> _StandardTypes = new Dictionary<AudStandard, StandardType>() { { AudStandard.ANSI, StandardType.ANSI }, { AudStandard.IEC, StandardType.IEC } };
        public static StandardType ToApi(this AudStandard t) => ToApi(t, _StandardTypes);
        /// <summary>
        /// An unmapped standard converts to the enum's default, Undefined.
        /// </summary>
        public static AudStandard ToStudio(this StandardType t) => ToStudio(t, _StandardTypes);

        /// <summary>
        /// FirstOrDefault on no match yields a default KeyValuePair, so the result is default(To),
        /// e.g. 0 for an enum; a missing key never throws.
        /// </summary>
        public static To ToApi<Ti, To>(Ti t, Dictionary<Ti, To> dic) => dic.FirstOrDefault(x => x.Key.Equals(t)).Value;
        /// <summary>
        /// Searches by value; if two keys shared a value, the first in enumeration order would win.
        /// </summary>
        public static To ToStudio<Ti, To>(Ti t, Dictionary<To, Ti> dic) => dic.FirstOrDefault(x => x.Value.Equals(t)).Key;

        static readonly Dictionary<Common.Interfaces.Enums.TransducerType, TransducerType> _TransducerTypes = new Dictionary<Common.Interfaces.Enums.TransducerType, TransducerType>() { { Common.Interfaces.Enums.TransducerType.AC, TransducerType.AC }, { Common.Interfaces.Enums.TransducerType.BC, TransducerType.BC }, { Common.Interfaces.Enums.TransducerType.FF, TransducerType.FF } };
        public static TransducerType ToApi(this Common.Interfaces.Enums.TransducerType t) => ToApi(t, _TransducerTypes);
        public static Common.Interfaces.Enums.TransducerType ToStudio(this TransducerType t) => ToStudio(t, _TransducerTypes);

        static readonly Dictionary<Common.Interfaces.Enums.TransducerSubType, TransducerSubType> _TransducerSubtypes = new Dictionary<Common.Interfaces.Enums.TransducerSubType, TransducerSubType>() { { Common.Interfaces.Enums.TransducerSubType.Inserts, TransducerSubType.Inserts }, { Common.Interfaces.Enums.TransducerSubType.CircumAural, TransducerSubType.CircumAural }, { Common.Interfaces.Enums.TransducerSubType.SupraAural, TransducerSubType.SupraAural } };
        public static TransducerSubType ToApi(this Common.Interfaces.Enums.TransducerSubType t) => ToApi(t, _TransducerSubtypes);
        public static Common.Interfaces.Enums.TransducerSubType ToStudio(this TransducerSubType t) => ToStudio(t, _TransducerSubtypes);

        static readonly Dictionary<Common.Interfaces.Enums.TransducerFlags, TransducerFlags> _TransducerFlags = new Dictionary<Common.Interfaces.Enums.TransducerFlags, TransducerFlags>() { { Common.Interfaces.Enums.TransducerFlags.Mono, TransducerFlags.IsMono }, { Common.Interfaces.Enums.TransducerFlags.HighFrequency, TransducerFlags.IsHighFrequency }, { Common.Interfaces.Enums.TransducerFlags.Powered, TransducerFlags.IsPowered } };
        /// <summary>
        /// Walks every API flag value. Each is mapped back to its core flag and tested against f;
        /// if any bit is shared, the API flag is set. For example, core Mono|Powered gives
        /// IsMono|IsPowered. API values with no entry, such as None, map to core default 0 and are
        /// never added.
        /// </summary>
        public static TransducerFlags ToApi(this Common.Interfaces.Enums.TransducerFlags f) => Enum.GetValues(typeof(TransducerFlags)).Cast<TransducerFlags>().Aggregate(TransducerFlags.None, (result, flag) => (ToStudio(flag, _TransducerFlags) & f) != 0 ? result |= flag : result);
        /// <summary>
        /// The reverse walk over core flags works the same way; a core flag with no entry maps to
        /// the API default and adds nothing when that default is zero.
        /// </summary>
        public static Common.Interfaces.Enums.TransducerFlags ToStudio(this TransducerFlags f) => Enum.GetValues(typeof(Common.Interfaces.Enums.TransducerFlags)).Cast<Common.Interfaces.Enums.TransducerFlags>().Aggregate(default(Common.Interfaces.Enums.TransducerFlags), (result, flag) => (ToApi(flag, _TransducerFlags) & f) != 0 ? result |= flag : result);

        /// <summary>
        /// A core AudioMode with no entry converts to LevelScaleType.Undefined (0).
        /// </summary>
        static readonly Dictionary<AudioMode, LevelScaleType> _LevelScaleTypes = new Dictionary<AudioMode, LevelScaleType>() { { AudioMode.HL, LevelScaleType.HL }, { AudioMode.SPL, LevelScaleType.SPL } };
        public static LevelScaleType ToApi(this AudioMode t) => ToApi(t, _LevelScaleTypes);
        public static AudioMode ToStudio(this LevelScaleType t) => ToStudio(t, _LevelScaleTypes);

        /// <summary>
        /// Core FFAmp maps to FFA; any other core output with no entry converts to
        /// OutputType.Undefined (0).
        /// </summary>
        static readonly Dictionary<Common.Interfaces.Enums.OutputType, OutputType> _OutputTypes = new Dictionary<Common.Interfaces.Enums.OutputType, OutputType>() { { Common.Interfaces.Enums.OutputType.AC1, OutputType.AC1 }, { Common.Interfaces.Enums.OutputType.AC2, OutputType.AC2 }, { Common.Interfaces.Enums.OutputType.BC, OutputType.BC }, { Common.Interfaces.Enums.OutputType.FF, OutputType.FF }, { Common.Interfaces.Enums.OutputType.FFAmp, OutputType.FFA } };
        public static OutputType ToApi(this Common.Interfaces.Enums.OutputType t) => ToApi(t, _OutputTypes);
        public static Common.Interfaces.Enums.OutputType ToStudio(this OutputType t) => ToStudio(t, _OutputTypes);

        /// <summary>
        /// Core Narrowband maps to NarrowBand; a core signal with no entry, such as Speech,
        /// converts to SignalType.Undefined (0).
        /// </summary>
        static readonly Dictionary<Common.Interfaces.Enums.SignalType, SignalType> _SignalTypes = new Dictionary<Common.Interfaces.Enums.SignalType, SignalType>() { { Common.Interfaces.Enums.SignalType.Tone, SignalType.Tone }, { Common.Interfaces.Enums.SignalType.Warble, SignalType.Warble }, { Common.Interfaces.Enums.SignalType.Narrowband, SignalType.NarrowBand }, { Common.Interfaces.Enums.SignalType.NarrowbandMasking, SignalType.NarrowBandMasking }, { Common.Interfaces.Enums.SignalType.PedN, SignalType.PedN }, { Common.Interfaces.Enums.SignalType.WhiteNoise, SignalType.WhiteNoise }, { Common.Interfaces.Enums.SignalType.PinkNoise, SignalType.PinkNoise }, { Common.Interfaces.Enums.SignalType.SpeechNoise, SignalType.SpeechNoise }, { Common.Interfaces.Enums.SignalType.Microphone, SignalType.Microphone }, { Common.Interfaces.Enums.SignalType.MediaFile, SignalType.MediaFile }, { Common.Interfaces.Enums.SignalType.Custom1, SignalType.Custom1 }, { Common.Interfaces.Enums.SignalType.Custom2, SignalType.Custom2 }};
        public static SignalType ToApi(this Common.Interfaces.Enums.SignalType t) => ToApi(t, _SignalTypes);
        public static Common.Interfaces.Enums.SignalType ToStudio(this SignalType t) => ToStudio(t, _SignalTypes);

        /// <summary>
        /// No table is used: both directions rely on the two enums sharing numeric values, and any
        /// value, named or not, passes through unchanged.
        /// </summary>
        public static Earside ToApi(this Common.Interfaces.Enums.Earside t) => (Earside)t;
        public static Common.Interfaces.Enums.Earside ToStudio(this Earside t) => (Common.Interfaces.Enums.Earside)t;
    }
}
