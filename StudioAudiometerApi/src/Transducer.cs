/*
 * Wraps a core transducer as an API transducer. The constructor copies id, converted type, subtype
 * and flags, names, calibration time and per-ear serial numbers into properties. Any exception
 * while copying is swallowed, so properties after the failing step keep their defaults. RETSPLs is
 * not copied: each read queries the wrapped core transducer again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace StudioAudiometerApi
{
    [DataContract]
    // internal: not in api/sdk

    internal partial class Transducer : IAudiometerTransducer
    {
        /// <summary>
        /// Held so RETSPLs can query the core on every read; the parameterless constructor leaves
        /// it null.
        /// </summary>
        ITransducer m_transducer;

        public Transducer()
        {
        }

        public Transducer(ITransducer transducer)
        {
            try
            {
                m_transducer = transducer;
                Id = transducer.Id;
                Type = Converters.ToApi(transducer.Type);
                SubType = Converters.ToApi(transducer.SubType);
                Name = transducer.LocalName;
                LongName = transducer.LongLocalName;
                Flags = Converters.ToApi(transducer.Flags);
                var calibration = transducer.Calibration;
                // Without calibration data the time is default(DateTime) and SerialNumbers stays
                // null.
                CalibrationTime = calibration?.GetTime() ?? default(DateTime);
                if (calibration != null)
                {
                    // Mono transducers get one serial slot and all others get two, filled by index
                    // converted to an ear.
                    SerialNumbers = new string[transducer.Flags.IsMono() ? 1 : 2];
                    for (int i = 0; i < SerialNumbers.Length; i++)
                    {
                        SerialNumbers[i] = calibration.GetSerial(i.ToEarside()); // private on api/sdk side anyway
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public string Id { [OperationContract] get; [OperationContract] set; }

        public TransducerType Type { [OperationContract] get; [OperationContract] set; }

        public TransducerSubType SubType { [OperationContract] get; [OperationContract] set; }

        public TransducerFlags Flags { [OperationContract] get; [OperationContract] set; }

        public string Name { [OperationContract] get; [OperationContract] set; }

        public string LongName { [OperationContract] get; [OperationContract] set; }

        public DateTime CalibrationTime { [OperationContract] get; [OperationContract] set; }

        /// <summary>
        /// Getter-only, so it can be set only by the constructor; null when there is no calibration
        /// data.
        /// </summary>
        string[] SerialNumbers { get; }

        /// <summary>
        /// Builds a new list on each read: one tone value per transducer frequency, then a speech
        /// value at 0 Hz. For example, frequencies 250 and 1000 give three entries: (250, …),
        /// (1000, …), (0, …).
        /// </summary>
        public IList<(int frequency, double splAtFreq)> RETSPLs
        {
            get
            {
                var result = new List<(int, double)>();
                foreach (var freq in m_transducer.Frequencies)
                {
                    double splAtFreq = m_transducer.GetRETSPL(Common.Interfaces.Enums.SignalType.Tone, freq, true);

                    result.Add((freq, splAtFreq));
                }

                // 0 HZ
                result.Add((0, m_transducer.GetRETSPL(Common.Interfaces.Enums.SignalType.Speech, 0, true)));

                return result;
            }
        }

        /// <summary>
        /// Falls back from Id to Name, then to an empty string, so it never returns null.
        /// </summary>
        public override string ToString()
        {
            return Id ?? Name ?? string.Empty;
        }
    }
}
