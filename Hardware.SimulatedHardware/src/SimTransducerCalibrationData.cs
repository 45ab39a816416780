/*
 * Simulated transducer calibration that reports every query as calibrated at level 0, while
 * keeping per-ear serials, device serials, calibration dates and environments in dictionaries
 * seeded for both ears. The serial, device serial and date setters raise HasUnsavedData, and Save
 * clears it. Flags and the warning time notify listeners only when their value changes. The
 * calibrated frequency list is cut from a fixed table by the constructor's start and stop, and
 * Export and Import move the object to and from JSON through JsonTools.
 */
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Cores.Core.Common;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Hardware.SimulatedHardware
{
  internal class SimTransducerCalibrationData : PropertyChangeHelper, ITransducerCalibration
  {
    private const string CurrentVersion = "1.0";
    private DateTime? m_lastWarning;
    private bool m_hasBeenWarned;
    private bool m_hasUnsavedData;

    private readonly Dictionary<Earside, string> m_serial = new Dictionary<Earside, string> { { Earside.Left, "1234" }, { Earside.Right, "1234" } };
    private readonly Dictionary<Earside, string> m_deviceSerial = new Dictionary<Earside, string> { { Earside.Left, "1234" }, { Earside.Right, "1234" } };
    private readonly Dictionary<Earside, DateTime> m_lastCalibrated = new Dictionary<Earside, DateTime> { { Earside.Left, DateTime.Today }, { Earside.Right, DateTime.Today } };
    /// <summary>
    /// Shared table from which each instance takes the range given to its constructor.
    /// </summary>
    private static readonly List<int> m_allFrequencies = new List<int> {125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000, 9000, 10000, 11200, 12500, 14000, 16000};
    private readonly Dictionary<Earside, IEnvironmentalConditions> m_environments = new Dictionary<Earside, IEnvironmentalConditions> { { Earside.Left, new EnvironmentalConditions() }, { Earside.Right, new EnvironmentalConditions() } };
    
    /// <summary>
    /// Stays null when the parameterless constructor is used, so GetCalibratedFrequencies then
    /// returns null for Tone and Narrowband.
    /// </summary>
    private readonly List<int> m_frequencies;

    public string HardwareId { get; set; } = "Simulated";
    public string Version { get; set; } = CurrentVersion;

    public SimTransducerCalibrationData()
    {
    }

    public SimTransducerCalibrationData(int startFrequency, int stopFrequency, string transducerId)
    {
      TransducerId = transducerId;
      // Keeps table entries inside the inclusive range, in table order; 250 and 8000 give ten
      // values from 250 to 8000, and 125 and 12500 give fifteen.
      m_frequencies = m_allFrequencies.Where(n => n >= startFrequency && n <= stopFrequency).ToList();
    }

    #region ITransducerCalibration

    public string GetSerial(Earside earside)
    {
      // An ear missing from the map yields null rather than an exception.
      return m_serial.TryGetValue(earside, out string serial) ? serial : null;
    }

    public void SetSerial(Earside earside, string serial)
    {
      HasUnsavedData = true;
      m_serial[earside] = serial;
    }

    public string GetDeviceSerial(Earside earside)
    {
      return m_deviceSerial.ContainsKey(earside) ? m_deviceSerial[earside] : null;
    }

    public void SetDeviceSerial(Earside earside, string serial)
    {
      HasUnsavedData = true;
      m_deviceSerial[earside] = serial;
    }

    public System.DateTime GetTime(Earside earside)
    {
      return m_lastCalibrated.ContainsKey(earside) ? m_lastCalibrated[earside]: new DateTime();
    }

    public System.DateTime GetTime()
    {
      // Returns the earliest date over all ears: with Left on one day and Right a day later, the
      // Left date comes back. On an empty map FirstOrDefault gives a default pair, so the result
      // is DateTime's default value.
      return m_lastCalibrated.OrderBy(n=>n.Value).FirstOrDefault().Value;
    }

    public void SetTime(Earside earside, System.DateTime calibrationDate)
    {
      HasUnsavedData = true;
      if (m_lastCalibrated.ContainsKey(earside))
        m_lastCalibrated[earside] = calibrationDate;
      else
        m_lastCalibrated.Add(earside, calibrationDate);
    }

    public IEnvironmentalConditions GetEnvironment(Earside earside, bool autoCreate = false)
    {
      // Indexes the map directly, so an ear absent from it throws KeyNotFoundException; both ears
      // are present from construction.
      return m_environments[earside];
    }

    public void SetEnvironment(Earside earside, IEnvironmentalConditions environment)
    {
      // Unlike the serial and date setters, this does not mark unsaved data.
      m_environments[earside] = environment;
    }

    public ICalibrationNotes CalibrationNotes { get; set; }

    public Dictionary<Earside, IDictionary<SignalType, IDictionary<int, double>>> CalibrationValues => null;
    public DateTime? LastWarningTime
    {
      get => m_lastWarning;
      set
      {
        // Skips the assignment and the notification when the value is unchanged, including null to
        // null.
        if(value==m_lastWarning)
          return;
        m_lastWarning = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Reads the same field as HasBeenWarned, so the two always agree.
    /// </summary>
    public bool HasBeenWarnedInSession => m_hasBeenWarned;

    public bool HasBeenWarned
    {
      get => m_hasBeenWarned;
      set
      {
        if (value.Equals(m_hasBeenWarned))
          return;
        m_hasBeenWarned = value;
        OnPropertyChanged();
      }
    }

    public bool HasUnsavedData
    {
      get => m_hasUnsavedData;
      // Only this class changes it: the serial and date setters set it and Save clears it.
      private set
      {
        if(value.Equals(m_hasUnsavedData))
          return;
        m_hasUnsavedData = value;
        OnPropertyChanged();
      }
    }

    public string TransducerId { get; set; }

    public AudStandard Standard { get; set; }

    public int? Impedance { get; set; }

    public string CouplerId { get; set; }

    public string NormCouplerId { get; set; }

    /// <summary>
    /// Every IsCalibrated overload and IsCalibrationValid report true, whatever ear, signal,
    /// frequency or period is passed.
    /// </summary>
    public bool IsCalibrated()
    {
      return true;
    }

    public bool IsCalibrated(Earside earside, SignalType signal = SignalType.Tone)
    {
      return true;
    }

    public bool IsCalibrated(Earside earside, SignalType signal, int frequency)
    {
      return true;
    }

    public bool IsCalibrationValid(int calibrationPeriodInMonth, int graceDays)
    {
      return true;
    }

    /// <summary>
    /// Level queries all answer 0.0, never null, and SetLevel stores nothing.
    /// </summary>
    public double? TryGetLevel(Earside earside, SignalType signal, int frequency)
    {
      return 0.0;
    }

    public double? GetLevel(Earside earside, SignalType signal, int frequency, bool approximate = true)
    {
      return 0.0;
    }

    public void SetLevel(Earside earside, SignalType signal, int frequency, double? calibrationValue)
    {
    }

    public void Export(string path)
    {
      // Stamps the current version so the written file carries it; StringEnumConverter writes
      // enums by name.
      Version = CurrentVersion;
      JsonTools.Save(this, path, new StringEnumConverter());
    }

    public bool Import(string path)
    {
      // A missing file returns false without calling Load; otherwise the result is Load's.
      return File.Exists(path) && JsonTools.Load(this, path);
    }

    public bool PrepareSave(IAudiometerCalibrationStorage storage)
    {
      return true;
    }

    public bool Save(IAudiometerCalibrationStorage storage)
    {
      // The storage argument is not used; saving only clears the unsaved flag and reports success.
      HasUnsavedData = false;
      return true;
    }

    public void Clear(Earside earside, SignalType signal)
    {
    }

    public void LoadDefault(Earside earside)
    {
    }

    public IList<int> GetCalibratedFrequencies(Earside earside, SignalType signal)
    {
      // Normalise the signal first, so its calibration-signal form is compared against Tone and
      // Narrowband.
      signal = signal.ToCalibrationSignal();
      // For any other signal returns a new one-element list holding 0.
      return signal == SignalType.Tone || signal == SignalType.Narrowband ? m_frequencies : new List<int>(1) { 0 };
    }

    #endregion

    #region ICalibration

    /// <summary>
    /// Returns this same instance, so changes made through the clone reach the original.
    /// </summary>
    public object Clone() => this;

    public byte[] ToBinary()
    {
      return null;
    }

    public bool FromBinary(byte[] data)
    {
      return false;
    }

    public bool Equals(ITransducerCalibration tc)
    {
      // Equal only to another instance of this class with the same transducer id and matching
      // serial, device serial and date maps; environments, notes and the remaining properties are
      // not compared.
      return tc is SimTransducerCalibrationData other &&
             Equals(this.TransducerId, other.TransducerId) &&
             m_deviceSerial?.EqualDictionary(other.m_deviceSerial) == true &&
             m_serial?.EqualDictionary(other.m_serial)==true &&
             m_lastCalibrated?.EqualDictionary(other.m_lastCalibrated)==true;
    }

    #endregion
  }
}
