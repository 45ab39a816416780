// Stand-in for the audiometer calibration memory of the measuring device (no device is rebuilt). The
// demo device has the transducers of the simulated device (Hardware.SimulatedHardware); for each it keeps what a
// calibration stores: the level of each ear, signal and frequency, the calibration time, the room
// conditions, impedance, standard and serials. They are kept in the file Calibration\Cache\Demo.cal
// under the configuration's data path, so they are read back when the device is opened again. A
// level never calibrated is not there to try (null); the audiometer, as on the simulated device,
// plays it as 0. A transducer counts as calibrated where it holds levels, and its calibration as
// valid while its calibration time is within the period asked for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Hardware.SimulatedHardware;
using Cores.Core.Common;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Hardware.DemoHardware
{
  // The simulated device's storage (Hardware.SimulatedHardware), in the device's own file, of transducers that keep their levels.
  internal class DemoCalibrationStorage : SimulatedAudCalibrationStorage
  {
    public DemoCalibrationStorage(string deviceId) : base(deviceId)
    {
    }

    // The transducers of a device whose memory holds no calibration yet (read by the transducer manager).
    public override List<ITransducerCalibration> GetLegacyCalibrationDatasFromEprom(ITransducerManager transducerManager)
    {
      return new List<ITransducerCalibration>
      {
        new DemoTransducerCalibration("DD45", 125, 12500),
        new DemoTransducerCalibration("IP30", 125, 8000),
        new DemoTransducerCalibration("BC71", 250, 8000),
        new DemoTransducerCalibration("FF", 125, 8000),
        new DemoTransducerCalibration("FFAmp", 125, 8000)
      };
    }
  }

  [JsonObject(MemberSerialization.OptIn)]
  internal class DemoTransducerCalibration : PropertyChangeHelper, ITransducerCalibration
  {
    private static readonly int[] s_frequencies = { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000, 9000, 10000, 11200, 12500 };
    [JsonProperty] private readonly Dictionary<string, double> m_levels = new Dictionary<string, double>();
    [JsonProperty] private readonly Dictionary<Earside, string> m_serials = new Dictionary<Earside, string>();
    [JsonProperty] private readonly Dictionary<Earside, string> m_deviceSerials = new Dictionary<Earside, string>();
    [JsonProperty] private readonly Dictionary<Earside, DateTime> m_times = new Dictionary<Earside, DateTime>();
    [JsonProperty] private readonly Dictionary<Earside, EnvironmentalConditions> m_environments = new Dictionary<Earside, EnvironmentalConditions>();
    [JsonProperty] private List<int> m_frequencies;
    private bool m_hasBeenWarned;

    public DemoTransducerCalibration()
    {
    }

    public DemoTransducerCalibration(string transducerId, int startFrequency, int stopFrequency)
    {
      TransducerId = transducerId;
      m_frequencies = s_frequencies.Where(f => f >= startFrequency && f <= stopFrequency).ToList();
    }

    private static string Key(Earside earside, SignalType signal, int frequency) => $"{earside}/{(int)signal}/{frequency}";

    [JsonProperty] public string Version { get; set; } = "1.0";
    [JsonProperty] public string TransducerId { get; set; }
    [JsonProperty] public string HardwareId { get; set; } = "Demo";
    [JsonProperty] public AudStandard Standard { get; set; }
    [JsonProperty] public int? Impedance { get; set; }
    [JsonProperty] public string CouplerId { get; set; }
    [JsonProperty] public string NormCouplerId { get; set; }
    public ICalibrationNotes CalibrationNotes { get; set; }

    public string GetSerial(Earside earside) => m_serials.TryGetValue(earside, out var serial) ? serial : null;
    public void SetSerial(Earside earside, string serial) => m_serials[earside] = serial;
    public string GetDeviceSerial(Earside earside) => m_deviceSerials.TryGetValue(earside, out var serial) ? serial : null;
    public void SetDeviceSerial(Earside earside, string serial) => m_deviceSerials[earside] = serial;

    public DateTime GetTime(Earside earside) => m_times.TryGetValue(earside, out var time) ? time : default;
    public DateTime GetTime() => m_times.Values.DefaultIfEmpty().Min();
    public void SetTime(Earside earside, DateTime calibrationTime) => m_times[earside] = calibrationTime;

    public bool HasBeenWarned
    {
      get => m_hasBeenWarned;
      set => SetProperty(value, ref m_hasBeenWarned);
    }

    public bool HasBeenWarnedInSession => m_hasBeenWarned;
    public DateTime? LastWarningTime => null;

    // Calibrated where a level is stored (for the transducer, any; for an ear and signal, one of its
    // frequencies); valid until the period's months and the grace days after the oldest
    // calibration time have passed.
    public bool IsCalibrated() => m_levels.Count > 0;
    public bool IsCalibrated(Earside earside, SignalType signal = SignalType.Tone) => m_levels.Keys.Any(k => k.StartsWith($"{earside}/{(int)signal}/"));
    public bool IsCalibrated(Earside earside, SignalType signal, int frequency) => TryGetLevel(earside, signal, frequency) != null;
    public bool IsCalibrationValid(int calibrationPeriodInMonths, int gracePeriodInDays) =>
      DateTime.Now.Date < GetTime().Date.AddMonths(calibrationPeriodInMonths).AddDays(gracePeriodInDays);

    public IEnvironmentalConditions GetEnvironment(Earside earside, bool autoCreate = false)
    {
      if (!m_environments.TryGetValue(earside, out var environment) && autoCreate)
        m_environments[earside] = environment = new EnvironmentalConditions();
      return environment;
    }

    public void SetEnvironment(Earside earside, IEnvironmentalConditions environment) =>
      m_environments[earside] = new EnvironmentalConditions { Temperature = environment.Temperature, Humidity = environment.Humidity, Pressure = environment.Pressure };

    public IList<int> GetCalibratedFrequencies(Earside earside, SignalType signal)
    {
      signal = signal.ToCalibrationSignal();
      return signal == SignalType.Tone || signal == SignalType.Narrowband ? m_frequencies : new List<int>(1) { 0 };
    }

    public double? GetLevel(Earside earside, SignalType signal, int frequency, bool approximate = true) => TryGetLevel(earside, signal, frequency) ?? 0.0;

    public double? TryGetLevel(Earside earside, SignalType signal, int frequency) =>
      m_levels.TryGetValue(Key(earside, signal, frequency), out var level) ? level : (double?)null;

    public void SetLevel(Earside earside, SignalType signal, int frequency, double? calibrationValue)
    {
      if (calibrationValue == null)
        m_levels.Remove(Key(earside, signal, frequency));
      else
        m_levels[Key(earside, signal, frequency)] = calibrationValue.Value;
    }

    public void Clear(Earside earside = Earside.Both, SignalType signal = SignalType.Undefined)
    {
      foreach (var key in m_levels.Keys.Where(k => (earside == Earside.Both || k.StartsWith(earside + "/")) &&
                                                   (signal == SignalType.Undefined || k.Contains("/" + (int)signal + "/"))).ToList())
        m_levels.Remove(key);
    }

    public bool PrepareSave(IAudiometerCalibrationStorage storage) => true;
    public bool Save(IAudiometerCalibrationStorage storage) => true;
    public void Export(string path) => JsonTools.Save(this, path);
    public bool Import(string path) => File.Exists(path) && JsonTools.Load(this, path);
    public byte[] ToBinary() => null;
    public bool FromBinary(byte[] data) => false;
    public bool Equals(ITransducerCalibration tc) => ReferenceEquals(this, tc);
    public object Clone() => this;
  }
}
