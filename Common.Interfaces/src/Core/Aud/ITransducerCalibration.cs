using System;
using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
    /// <summary>
    /// Provides interface to a (audiometer) transducer calibration.
    /// </summary>
    public interface ITransducerCalibration: INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// Format version of the calibration record, kept with the data so stored and imported
        /// calibrations can be told apart.
        /// </summary>
        string Version { get; set; }

        // META DATA
        string TransducerId { get; set; }
        /// <summary>
        /// Identifies the hardware the calibration belongs to, alongside the transducer id above.
        /// </summary>
        string HardwareId { get; set; }

        /// <summary>
        /// Gets serial number of a transducer at the earside 'earside'.
        /// </summary>
        /// <param name="earside">Ear side.</param>
        /// <returns>Serial number.</returns>
        string GetSerial(Earside earside);

        /// <summary>
        /// Sets serial number of a transducer at the earside 'earside'.
        /// </summary>
        /// <param name="earside">Ear side.</param>
        /// <param name="serial">Serial number.</param>
        void SetSerial(Earside earside, string serial);


        /// <summary>
        /// Serial of the device the transducer was calibrated with, kept per ear side and separate
        /// from the transducer's own serial.
        /// </summary>
        string GetDeviceSerial(Earside earside);
        void SetDeviceSerial(Earside earside, string serial);

        /// <summary>
        /// Gets time at which the transducer is calibrated 'transducer' in the earside 'earside'.
        /// </summary>
        /// <param name="earside">Ear side.</param>
        /// <returns>Calibration time.</returns>
        DateTime GetTime(Earside earside);

        ///<summary>
        /// Gets the most recent date of calibration
        ///</summary>
        /// <returns>DateTime object indicating the date of calibration</returns>
        DateTime GetTime();

        /// <summary>
        /// Sets time of the calibration of the earside 'earside'.
        /// </summary>
        /// <param name="earside">Ear side.</param>
        /// <param name="calibrationTime">Calibration time.</param>
        void SetTime(Earside earside, DateTime calibrationTime);

        /// <summary>
        /// Standard the levels were calibrated against; reference levels differ between standards,
        /// so levels are only meaningful with it.
        /// </summary>
        AudStandard Standard { get; set; }
        /// <summary>
        /// Set once the user has been told the calibration is due, so the warning is not repeated
        /// every start.
        /// </summary>
        bool HasBeenWarned { get; set; }
        /// <summary>
        /// Read-only because it reflects only the current session and is not settable by callers.
        /// </summary>
        bool HasBeenWarnedInSession { get; }
        /// <summary>
        /// Null when no warning has been shown yet.
        /// </summary>
        DateTime? LastWarningTime { get; }
        
        ///<summary>
        /// Checks whether all the transducer was calibrated
        ///</summary>
        ///<returns>Boolean value indicating the whether</returns>
        bool IsCalibrated();

        /// <summary>
        /// Indicates whether the earside 'earside' of the transducer 'transducer' contains enough data to be calibrated.
        /// </summary>
        /// <param name="earside">Ear side.</param>
        /// <param name="signal">A signal you want to check.</param>
        /// <returns>A boolean value indicating whether the earside is calibrated.</returns>
        bool IsCalibrated(Earside earside, SignalType signal = SignalType.Tone);
        /// <summary>
        /// Per-frequency check; unlike the overload above it has no default signal, so callers must
        /// name one.
        /// </summary>
        bool IsCalibrated(Earside earside, SignalType signal, int frequency);

        /// <summary>
        /// Checks whether the calibration is valid
        /// </summary>
        /// <param name="calibrationPeriodInMonths">How many months after the calibration the transducer must be recalibrated</param>
        /// <param name="gracePeriodInDays">Grace period in days</param>
        /// <returns>A boolean value indicating whether the calibration is still valid</returns>
        bool IsCalibrationValid(int calibrationPeriodInMonths, int gracePeriodInDays);

        /// <summary>
        /// Obtains transducer impedance.
        /// </summary>
        int? Impedance { get; set; }

        /// <summary>
        /// Obtains coupler id.
        /// </summary>
        string CouplerId { set; get; }

        /// <summary>
        /// Obtains coupler id that was used for normalization.
        /// </summary>
        string NormCouplerId { set; get; }

        /// <summary>
        /// Gets environmental condition for the transducer calibration.
        /// </summary>
        /// <param name="earside">Ear side.</param>
        /// <param name="autoCreate">Flag to auto create.</param>
        /// <returns>Environment conditions.</returns>
        IEnvironmentalConditions GetEnvironment(Earside earside, bool autoCreate = false);

        /// <summary>
        /// Sets environment condition for the transducer calibration.
        /// </summary>
        /// <param name="earside">Ear side.</param>
        /// <param name="environment">Environment conditions.</param>
        void SetEnvironment(Earside earside, IEnvironmentalConditions environment);


        /// <summary>
        /// Who calibrated and with what equipment; reporting data only, no levels depend on it.
        /// </summary>
        ICalibrationNotes CalibrationNotes { get; set; }

        /// <summary>
        /// Gets all the tone frequencies for the calibration.
        /// </summary>
        /// <param name="earside">Ear side.</param>
        /// <param name="signal">A type for understanding of calibration.</param>
        /// <returns>A collection of frequenices.</returns>
        IList<int> GetCalibratedFrequencies(Earside earside, SignalType signal);

        /// <summary>
        /// Level a transducer 'transducer' is calibrated  'earside' ear for a channel 'signal'  and a frequency 'frequency'.
        /// </summary>
        /// <param name="earside">Ear side.</param>
        /// <param name="signal">Channel type.</param>
        /// <param name="frequency">Calibration frequency.</param>
        /// <param name="approximate">Value is approximated from the nearest value from the lower frequency.
        /// We use this since we do not calibrate all transducers for every frequency, and we don't
        /// want values off the scale that go up to infinity.</param>
        double? GetLevel(Earside earside, SignalType signal, int frequency, bool approximate = true);

        /// <summary>
        /// Sets the calibration value 'calibrationValue' to an transducer 'transducer' in  earside 'earside' for a  signal 'signal' and a frequency 'frequency'
        /// </summary>
        /// <param name="earside">Ear side.</param>
        /// <param name="signal">Channel type.</param>
        /// <param name="frequency">Calibration frequency.</param>
        /// <param name="calibrationValue">Calibration value.</param>
        void SetLevel(Earside earside, SignalType signal, int frequency, double? calibrationValue);

        /// <summary>
        /// This method is similar to GetLevel, but returns value for exact frequency,
        /// not taking into account nominal frequencies not represented in the calibration.
        /// E.f. If ISO nominal frequencies are used for calibration (for HDA200)
        /// we will return value for, let's say frequency 750 Hz, without approximation with 1000 Hz.
        /// </summary>
        /// <returns>A double value or null representing level for the transducer</returns>
        double? TryGetLevel(Earside earside, SignalType signal, int frequency);

        /// <summary>
        /// Clears calibration levels for the transducer 'transducer', earside 'earside' and the signal 'signal'. If earside or a signal is Interfaces.Enums.Earside.both or Interfaces.Enums.SignalType.undefined, all values for the transducer will be cleared.
        /// </summary>
        /// <param name="earside">Ear side.</param>
        /// <param name="signal">Channel type.</param>
        void Clear(Earside earside = Earside.Both, SignalType signal = SignalType.Undefined);

        /// <summary>
        /// Save is split in two steps so the storage can be prepared, and a failure reported,
        /// before anything is written.
        /// </summary>
        bool PrepareSave(IAudiometerCalibrationStorage storage);
        bool Save(IAudiometerCalibrationStorage storage);
        void Export(string path);
        bool Import(string path);
        Byte[] ToBinary();
        bool FromBinary(Byte[] data);
        /// <summary>
        /// Compares calibration content against another calibration; ICloneable copies are expected
        /// to compare equal.
        /// </summary>
        bool Equals(ITransducerCalibration tc);
    }
}
