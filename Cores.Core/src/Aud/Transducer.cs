using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Cores.Core.Aud
{
    /// <summary>
    /// One transducer of the audiometer: its kind and reference levels come from the known model of
    /// its id, its corrections and frequencies from its calibration. Levels of a signal in HL are
    /// turned into output levels with the reference level (RETSPL) of the standard in use plus the
    /// calibration's correction for the signal.
    /// </summary>
    public class Transducer : ITransducer
    {
        private static readonly Earside[] s_monoEars = { Earside.Both };
        private static readonly Earside[] s_stereoEars = { Earside.Left, Earside.Right };
        private static readonly SignalType[] s_calibrationSignals = { SignalType.Tone, SignalType.Narrowband, SignalType.WhiteNoise, SignalType.SpeechNoise, SignalType.Speech };

        private readonly TransducerManager m_manager;
        private readonly ReferenceLevels.Model m_model;

        public Transducer(TransducerManager manager, string id, TransducerType type, TransducerSubType subType, TransducerFlags flags)
        {
            m_manager = manager;
            Id = id;
            Type = type;
            SubType = subType;
            Flags = flags;
        }

        internal Transducer(TransducerManager manager, ReferenceLevels.Model model)
            : this(manager, model.Id, model.Type, model.SubType, model.Flags)
        {
            m_model = model;
        }

        public string Id { get; }
        public TransducerType Type { get; }
        public TransducerSubType SubType { get; }
        public TransducerFlags Flags { get; }

        public string Name => Id;
        public string LongName => m_model?.LongName ?? Id;
        public string LocalName => Name;
        public string LongLocalName => LongName;

        /// <summary>
        /// Only a part of a multi transducer has a parent; none of the known models is one.
        /// </summary>
        public string ParentId => null;

        public AudStandard Standard { get; set; }

        /// <summary>
        /// The tone frequencies the calibration holds, else those of the reference table.
        /// </summary>
        public IList<int> Frequencies
        {
            get
            {
                var calibrated = Calibration == null ? new List<int>() : Ears.SelectMany(e => Calibration.GetCalibratedFrequencies(e, SignalType.Tone) ?? Enumerable.Empty<int>()).Distinct().OrderBy(f => f).ToList();
                if (calibrated.Count > 0 || !StandardCalibration.TryGetValue(SignalType.Tone, out var tone))
                    return calibrated;
                return tone.Keys.OrderBy(f => f).ToList();
            }
        }

        public int[] Impedances => null;
        public int? Impedance => Calibration?.Impedance;

        public IList<ICoupler> Couplers => m_model?.Couplers ?? new List<ICoupler>();

        /// <summary>
        /// The coupler the calibration was made in; without one, the coupler of the standard.
        /// Setting it writes it into the calibration.
        /// </summary>
        public ICoupler Coupler
        {
            get => Couplers.FirstOrDefault(c => c.Id == Calibration?.CouplerId) ?? m_model?.DefaultCoupler(ActualStandard);
            set
            {
                if (Calibration != null)
                    Calibration.CouplerId = value?.Id;
            }
        }

        /// <summary>
        /// The highest level the device drives this transducer's output to, in the units of the
        /// audio mode; without hardware there is no limit.
        /// </summary>
        public double GetMaxLevel(SignalType signalType, int frequency, AudioMode audioMode = AudioMode.HL)
        {
            var output = m_manager.GetOutput(this);
            if (!(m_manager.Hardware?.Device is IRoutedHardwareDevice device) || output == OutputType.Undefined)
                return double.MaxValue;
            double maxLevel = device.GetMaxLevel(output, signalType, signalType.IsFrequencyDependent() ? frequency : (int?)null);
            if (audioMode.IsHL())
                maxLevel -= GetRETSPL(signalType, frequency);
            if (!audioMode.IsAbsolute())
                maxLevel -= GetSignalCorrection(signalType, frequency);
            return maxLevel;
        }

        public double GetRETSPL(SignalType signalType, int frequency, bool interpolate = true)
        {
            return GetRETSPL(ActualStandard, Coupler?.Id, signalType, frequency, interpolate);
        }

        /// <summary>
        /// Tones and narrowband take the tone reference of the frequency, speech-like signals the
        /// speech reference; other signals and unknown transducers have none (0).
        /// </summary>
        public double GetRETSPL(AudStandard standard, string couplerId, SignalType signalType, int frequency, bool interpolate = true)
        {
            if (m_model == null)
                return 0.0;
            return Lookup(m_model.Table(standard, couplerId), signalType, frequency, interpolate) ?? 0.0;
        }

        public double GetSignalCorrection(SignalType signalType, int frequency)
        {
            return GetCalibrationCorrection(signalType, frequency);
        }

        /// <summary>
        /// The whole offset from a test's HL to the output level: reference plus correction.
        /// </summary>
        public double GetTestCorrection(SignalType signalType, int frequency)
        {
            return GetRETSPL(signalType, frequency) + GetSignalCorrection(signalType, frequency);
        }

        public bool IsCalibrated => !Flags.CanCalibrate() || Calibration?.IsCalibrated() == true;

        public ITransducerCalibration Calibration { get; set; }

        /// <summary>
        /// The calibration's level of the signal named by levelKey (Tone by default) in HL, or in
        /// SPL with the reference level added.
        /// </summary>
        public double? GetCalibrationLevel(int frequency, AudioMode audioMode = AudioMode.HL, string levelKey = null)
        {
            levelKey = levelKey ?? nameof(SignalType.Tone);
            if (!CalibrationLevels.TryGetValue(levelKey, out var levels) || !levels.TryGetValue(frequency, out var level))
                return null;
            return audioMode.IsHL() ? level : level + GetRETSPL((SignalType)Enum.Parse(typeof(SignalType), levelKey), frequency);
        }

        /// <summary>
        /// The calibration's levels per calibration signal (by name) and frequency, each the mean
        /// over the calibrated ears.
        /// </summary>
        public IDictionary<string, IDictionary<int, double>> CalibrationLevels
        {
            get
            {
                var result = new Dictionary<string, IDictionary<int, double>>();
                if (Calibration == null)
                    return result;
                foreach (var signal in s_calibrationSignals)
                {
                    var levels = new Dictionary<int, double>();
                    foreach (var frequency in Ears.SelectMany(e => Calibration.GetCalibratedFrequencies(e, signal) ?? Enumerable.Empty<int>()).Distinct())
                        if (CalibratedLevel(signal, frequency) is double level)
                            levels[frequency] = level;
                    if (levels.Count > 0)
                        result[signal.ToString()] = levels;
                }
                return result;
            }
        }

        /// <summary>
        /// The correction the calibration holds for the signal (through the signal it shares its
        /// calibration with), 0 where it holds none. The calibration's levels already include the
        /// environment they were measured in, so the environment does not change them.
        /// </summary>
        public double GetCalibrationCorrection(SignalType signalType, int frequency, IEnvironmentalConditions environment = null)
        {
            return CalibratedLevel(signalType.ToCalibrationSignal(), signalType.IsFrequencyDependent() ? frequency : 0) ?? 0.0;
        }

        public double? GetStandardCalibraton(SignalType signalType, int frequency)
        {
            return Lookup(StandardCalibration, signalType, frequency, false);
        }

        /// <summary>
        /// The reference levels of the standard and coupler in use: Tone per frequency, Speech at 0 Hz.
        /// </summary>
        public IDictionary<SignalType, IDictionary<int, double>> StandardCalibration =>
            m_model?.Table(ActualStandard, Coupler?.Id) ?? new Dictionary<SignalType, IDictionary<int, double>>();

        public bool IsCalibrating { get; set; }

        /// <summary>
        /// None of the known transducers carries a speech equalization, so speech plays unequalized.
        /// </summary>
        public IEqualization GetSpeechEqualization(SpeechEqType eqType)
        {
            return null;
        }

        public override string ToString() => Id;

        /// <summary>
        /// The transducer's own standard, else the one its calibration was made against.
        /// </summary>
        private AudStandard ActualStandard => Standard != AudStandard.Undefined ? Standard : Calibration?.Standard ?? AudStandard.Undefined;

        private Earside[] Ears => Flags.IsMono() ? s_monoEars : s_stereoEars;

        private double? CalibratedLevel(SignalType signal, int frequency)
        {
            var levels = Ears.Select(e => Calibration?.GetLevel(e, signal, frequency)).Where(l => l.HasValue).Select(l => l.Value).ToList();
            return levels.Count > 0 ? levels.Average() : (double?)null;
        }

        /// <summary>
        /// The table value of the signal at the frequency; between two frequencies of the table it
        /// is interpolated over the log of the frequency, beyond its ends the end value holds.
        /// </summary>
        private static double? Lookup(IDictionary<SignalType, IDictionary<int, double>> table, SignalType signalType, int frequency, bool interpolate)
        {
            IDictionary<int, double> values;
            if (signalType.IsFrequencyDependent())
                table.TryGetValue(SignalType.Tone, out values);
            else if (signalType.IsSpeechlike())
            {
                table.TryGetValue(SignalType.Speech, out values);
                frequency = 0;
            }
            else
                return null;

            if (values == null || values.Count == 0)
                return null;
            if (values.TryGetValue(frequency, out var value))
                return value;
            if (!interpolate)
                return null;

            var frequencies = values.Keys.OrderBy(f => f).ToList();
            if (frequency <= frequencies[0])
                return values[frequencies[0]];
            if (frequency >= frequencies[frequencies.Count - 1])
                return values[frequencies[frequencies.Count - 1]];
            int upper = frequencies.First(f => f > frequency);
            int lower = frequencies.Last(f => f < frequency);
            double t = Math.Log((double)frequency / lower) / Math.Log((double)upper / lower);
            return values[lower] + t * (values[upper] - values[lower]);
        }
    }
}
