using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace Cores.Core.Aud
{
    /// <summary>
    /// The transducer models the suite knows and their reference threshold levels, public values of
    /// the standards named at each table. A calibration record carries only the transducer id, so
    /// kind, name and reference levels of a transducer come from here.
    /// </summary>
    internal static class ReferenceLevels
    {
        // Speech: 12.5 dB above the 1000 Hz reference (ANSI S3.6).
        private const double SpeechAbove1000Hz = 12.5;

        public static readonly Coupler NbsCoupler = new Coupler("IEC60318-3", "IEC 60318-3 (NBS 9-A)");
        public static readonly Coupler OccludedEarSimulator = new Coupler("IEC60318-4", "IEC 60318-4 (occluded-ear simulator)");
        public static readonly Coupler Ha2Coupler = new Coupler("IEC60318-5", "IEC 60318-5 (HA-2, 2 cm³)");
        public static readonly Coupler MechanicalCoupler = new Coupler("IEC60318-6", "IEC 60318-6 (mechanical coupler)");
        public static readonly Coupler FreeField = new Coupler("FreeField", "Free field, frontal incidence");

        public static readonly IList<ICoupler> Couplers = new ICoupler[] { NbsCoupler, OccludedEarSimulator, Ha2Coupler, MechanicalCoupler, FreeField };

        // RETSPL [dB re 20 µPa] of the RadioEar DD45 in IEC 60318-3 (ISO 389-1:2017, ANSI S3.6-2018).
        private static readonly Dictionary<int, double> s_dd45 = new Dictionary<int, double>
        {
            [125] = 47.5, [250] = 27.0, [500] = 13.0, [750] = 6.5, [1000] = 6.0, [1500] = 8.0,
            [2000] = 8.0, [3000] = 8.0, [4000] = 9.0, [6000] = 20.5, [8000] = 12.0
        };

        // RETSPL of insert earphones (ER-3A type, IP30) in the occluded-ear simulator (ISO 389-2, ANSI S3.6).
        private static readonly Dictionary<int, double> s_insertEarSimulator = new Dictionary<int, double>
        {
            [125] = 28.0, [250] = 17.5, [500] = 9.5, [750] = 6.0, [1000] = 5.5, [1500] = 9.5,
            [2000] = 11.5, [3000] = 13.0, [4000] = 15.0, [6000] = 16.0, [8000] = 15.5
        };

        // RETSPL of the same inserts in the HA-2 2 cm³ coupler with rigid tube (ISO 389-2, ANSI S3.6).
        private static readonly Dictionary<int, double> s_insertHa2 = new Dictionary<int, double>
        {
            [125] = 26.0, [250] = 14.0, [500] = 5.5, [750] = 2.0, [1000] = 0.0, [1500] = 2.0,
            [2000] = 3.0, [3000] = 3.5, [4000] = 5.5, [6000] = 2.0, [8000] = 0.0
        };

        // RETVFL [dB re 1 µN] of a bone vibrator on the mastoid (ISO 389-3, ANSI S3.6).
        private static readonly Dictionary<int, double> s_boneMastoid = new Dictionary<int, double>
        {
            [250] = 67.0, [500] = 58.0, [750] = 48.5, [1000] = 42.5, [1500] = 36.5,
            [2000] = 31.0, [3000] = 30.0, [4000] = 35.5, [6000] = 40.0, [8000] = 40.0
        };

        // Free-field RETSPL, binaural listening, frontal incidence (ISO 389-7:2005).
        private static readonly Dictionary<int, double> s_freeField = new Dictionary<int, double>
        {
            [125] = 22.1, [250] = 11.4, [500] = 4.4, [750] = 2.4, [1000] = 2.4, [1500] = 2.4,
            [2000] = -1.3, [3000] = -5.8, [4000] = -5.4, [6000] = 4.3, [8000] = 12.6
        };

        private static readonly Dictionary<string, Model> s_models = new[]
        {
            new Model("DD45", TransducerType.AC, TransducerSubType.SupraAural, TransducerFlags.None, "RadioEar DD45", null, (NbsCoupler, s_dd45)),
            // ANSI practice calibrates inserts in the HA-2 coupler, ISO practice in the ear simulator.
            new Model("IP30", TransducerType.AC, TransducerSubType.Inserts, TransducerFlags.None, "RadioEar IP30", Ha2Coupler, (OccludedEarSimulator, s_insertEarSimulator), (Ha2Coupler, s_insertHa2)),
            new Model("BC71", TransducerType.BC, TransducerSubType.Undefined, TransducerFlags.Mono, "RadioEar B71", null, (MechanicalCoupler, s_boneMastoid)),
            new Model("BC81", TransducerType.BC, TransducerSubType.Undefined, TransducerFlags.Mono, "RadioEar B81", null, (MechanicalCoupler, s_boneMastoid)),
            new Model("FF", TransducerType.FF, TransducerSubType.Undefined, TransducerFlags.None, "Free field", null, (FreeField, s_freeField)),
            new Model("FFAmp", TransducerType.FF, TransducerSubType.Undefined, TransducerFlags.Powered, "Free field, amplified", null, (FreeField, s_freeField)),
        }.ToDictionary(m => m.Id);

        /// <summary>
        /// The known model of that id, null for any other.
        /// </summary>
        public static Model Find(string id) => id != null && s_models.TryGetValue(id, out var model) ? model : null;

        internal class Model
        {
            private readonly ICoupler m_ansiCoupler;
            private readonly Dictionary<string, IDictionary<SignalType, IDictionary<int, double>>> m_tables;

            public Model(string id, TransducerType type, TransducerSubType subType, TransducerFlags flags, string longName, ICoupler ansiCoupler,
                         params (ICoupler Coupler, Dictionary<int, double> Tone)[] tables)
            {
                Id = id;
                Type = type;
                SubType = subType;
                Flags = flags;
                LongName = longName;
                m_ansiCoupler = ansiCoupler;
                Couplers = tables.Select(t => t.Coupler).ToList();
                m_tables = tables.ToDictionary(t => t.Coupler.Id, t => (IDictionary<SignalType, IDictionary<int, double>>)new Dictionary<SignalType, IDictionary<int, double>>
                {
                    [SignalType.Tone] = t.Tone,
                    [SignalType.Speech] = new Dictionary<int, double> { [0] = t.Tone[1000] + SpeechAbove1000Hz }
                });
            }

            public string Id { get; }
            public TransducerType Type { get; }
            public TransducerSubType SubType { get; }
            public TransducerFlags Flags { get; }
            public string LongName { get; }

            /// <summary>
            /// The couplers tables are given for; the first is the one used unless the standard or
            /// the calibration names another.
            /// </summary>
            public IList<ICoupler> Couplers { get; }

            public ICoupler DefaultCoupler(AudStandard standard) => standard == AudStandard.ANSI && m_ansiCoupler != null ? m_ansiCoupler : Couplers[0];

            /// <summary>
            /// The reference levels (Tone per frequency, Speech at 0 Hz) in that coupler, or in the
            /// standard's coupler when the model has no table for it.
            /// </summary>
            public IDictionary<SignalType, IDictionary<int, double>> Table(AudStandard standard, string couplerId)
            {
                return couplerId != null && m_tables.TryGetValue(couplerId, out var table) ? table : m_tables[DefaultCoupler(standard).Id];
            }
        }
    }
}
