/*
 * Declares a transducer. It covers identity and type, names, the standard and coupler in use, and
 * supported frequencies and impedances. It also covers maximum-level and RETSPL lookups,
 * correction terms, calibration data and state, and speech equalization. Calibration values come
 * from an ITransducerCalibration object and from tables keyed by frequency.
 */
using System.Collections.Generic;
using System.Windows;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
    public interface ITransducer
    {
        string Id { get; }
        TransducerType Type { get; }
        TransducerSubType SubType { get; }
        TransducerFlags Flags { get; }

        string Name { get; }
        string LongName { get; }
        string LocalName { get; }
        string LongLocalName { get; }
        string ParentId { get; }
        AudStandard Standard { get; set; }

        IList<int> Frequencies { get; }
        int[] Impedances { get; }
        int? Impedance { get; }

        IList<ICoupler> Couplers { get; }
        ICoupler Coupler { get; set; }

        double GetMaxLevel(SignalType signalType, int frequency, AudioMode audioMode = AudioMode.HL);
        double GetRETSPL(SignalType signalType, int frequency, bool interpolate = true);
        /// <summary>
        /// Unlike the shorter overload, this one takes the standard and coupler id explicitly, and
        /// interpolate defaults to true in both.
        /// </summary>
        double GetRETSPL(AudStandard standard, string couplerId, SignalType signalType, int frequency, bool interpolate = true);

        double GetSignalCorrection(SignalType signalType, int frequency);
        double GetTestCorrection(SignalType signalType, int frequency);

        bool IsCalibrated { get; }
        ITransducerCalibration Calibration { get; set; }
        double? GetCalibrationLevel(int frequency, AudioMode audioMode = AudioMode.HL, string levelKey = null);
        /// <summary>
        /// The table is nested by string key, then by integer frequency.
        /// </summary>
        IDictionary<string, IDictionary<int, double>> CalibrationLevels { get; }
        double GetCalibrationCorrection(SignalType signalType, int frequency, IEnvironmentalConditions environment = null);

        double? GetStandardCalibraton(SignalType signalType, int frequency);
        /// <summary>
        /// The table is nested by SignalType, then by integer frequency.
        /// </summary>
        IDictionary<SignalType, IDictionary<int, double>> StandardCalibration { get; }

        bool IsCalibrating { get; set; }

        IEqualization GetSpeechEqualization(SpeechEqType eqType);
    }


}
