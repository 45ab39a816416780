/*
 * Provides the settings manager, transducer manager, transducer, calibration, equalization and SPL
 * meter that the calibration view model tests pass in or register. Each keeps what those tests set
 * or read in plain fields and dictionaries. This state includes settings objects made on first
 * request, the last saved calibration, standard values, and calibration levels by ear, signal and
 * frequency. Most other members return a fixed null, zero, false or true. The tests read the
 * recorded state afterwards to see what the view models stored and saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Access;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Tests.CoresAudCalibrationViewModels
{
    // Internal, like the shared FakeConfiguration: xunit's discovery does not reflect on them.

    /// <summary>Hands out one instance of each settings class and records what is saved.</summary>
    internal class FakeSettingsManager : ISettingsManager
    {
        /// <summary>
        /// One instance per settings type, so every GetSetting call for a type returns the object a
        /// test has already edited.
        /// </summary>
        private readonly Dictionary<Type, IRootSettings> m_settings = new Dictionary<Type, IRootSettings>();
        /// <summary>
        /// Every object passed to SaveSetting, in call order and with duplicates kept.
        /// </summary>
        public readonly List<IRootSettings> Saved = new List<IRootSettings>();

        public T GetSetting<T>() where T : class, IRootSettings =>
            (T)(m_settings.TryGetValue(typeof(T), out var s) ? s : m_settings[typeof(T)] = Activator.CreateInstance<T>());
        public bool SaveSetting<T>(T settings, string fileName = null) where T : class, IRootSettings { Saved.Add(settings); return true; }

        public bool IsReadOnly { get; set; }
        public IUser User { get; set; }
        public void Load(IUser user) { }
        public void Save() { }
        /// <summary>
        /// The overload without a settings object saves nothing, records nothing and reports
        /// failure.
        /// </summary>
        public bool SaveSetting<T>(string fileName = null) where T : class, IRootSettings => false;
        public IList<ModuleId> GetExportModules() => null;
        public bool Export(string filePath, ModuleId[] moduleIds = null) => false;
        public bool Import(string filePath) => false;
        public Func<IRootSettings, bool> CanSaveSettings { get; set; }
    }

    internal class FakeTransducerManager : ITransducerManager
    {
        /// <summary>
        /// Stays null until SaveCalibration runs, which is how the tests see whether OK saved.
        /// </summary>
        public ITransducerCalibration Saved;

        public AudStandard Standard { get; set; }
        public IHardware Hardware { get; set; }
        public void SaveCalibration(ITransducerCalibration calibration) => Saved = calibration;

        public IObservableCollection<ITransducer> Transducers => null;
        public ITransducerOutputMap OutputMap => null;
        public IList<ICoupler> Couplers => null;
        public ITransducer GetTransducer(OutputType output) => null;
        public ITransducer GetTransducer(TransducerType output) => null;
        public ITransducer FindTransducer(string Id) => null;
        public IAudiometerCalibrationStorage CalibrationStorage => null;
        public ITransducer CreateTransducer(string id, TransducerType type, TransducerSubType subType, TransducerFlags flags = TransducerFlags.None) => null;
        public bool ImportCalibration(string path = null) => false;
        public bool ExportCalibration(ITransducer transducer, string path = null) => false;
        public void DeleteCalibration(ITransducerCalibration calibration) { }
    }

    internal class FakeTransducer : ITransducer
    {
        public IList<int> Frequencies { get; set; } = new List<int>();
        public IDictionary<SignalType, IDictionary<int, double>> StandardCalibration { get; set; } = new Dictionary<SignalType, IDictionary<int, double>>();
        /// <summary>
        /// Null when either the signal type or the frequency has no entry: for example Narrowband
        /// at 2000 in the tests.
        /// </summary>
        public double? GetStandardCalibraton(SignalType signalType, int frequency) =>
            StandardCalibration.TryGetValue(signalType, out var values) && values.TryGetValue(frequency, out var v) ? v : (double?)null;
        /// <summary>
        /// Each transducer gets its own new calibration, which the tests cast back to read what was
        /// stored.
        /// </summary>
        public ITransducerCalibration Calibration { get; set; } = new FakeCalibration();
        public bool IsCalibrating { get; set; }
        /// <summary>
        /// A field set in an object initializer and returned for every equalization type.
        /// </summary>
        public IEqualization SpeechEqualization;
        public IEqualization GetSpeechEqualization(SpeechEqType eqType) => SpeechEqualization;
        public string LongLocalName => "TDH39";

        public string Id => "TDH39";
        public TransducerType Type => TransducerType.AC;
        public TransducerSubType SubType => TransducerSubType.SupraAural;
        public TransducerFlags Flags => TransducerFlags.None;
        public string Name => Id;
        public string LongName => Id;
        public string LocalName => Id;
        public string ParentId => null;
        public AudStandard Standard { get; set; }
        public int[] Impedances => null;
        public int? Impedance => null;
        public IList<ICoupler> Couplers => null;
        public ICoupler Coupler { get; set; }
        public double GetMaxLevel(SignalType signalType, int frequency, AudioMode audioMode = AudioMode.HL) => 0;
        public double GetRETSPL(SignalType signalType, int frequency, bool interpolate = true) => 0;
        public double GetRETSPL(AudStandard standard, string couplerId, SignalType signalType, int frequency, bool interpolate = true) => 0;
        public double GetSignalCorrection(SignalType signalType, int frequency) => 0;
        public double GetTestCorrection(SignalType signalType, int frequency) => 0;
        /// <summary>
        /// Counts as calibrated whenever a calibration object is present.
        /// </summary>
        public bool IsCalibrated => Calibration != null;
        public double? GetCalibrationLevel(int frequency, AudioMode audioMode = AudioMode.HL, string levelKey = null) => null;
        public IDictionary<string, IDictionary<int, double>> CalibrationLevels => null;
        public double GetCalibrationCorrection(SignalType signalType, int frequency, IEnvironmentalConditions environment = null) => 0;
    }

    internal class FakeCalibration : ITransducerCalibration
    {
        /// <summary>
        /// Keyed by ear, signal and frequency; a stored value may itself be null.
        /// </summary>
        public readonly Dictionary<(Earside, SignalType, int), double?> Levels = new Dictionary<(Earside, SignalType, int), double?>();
        public readonly Dictionary<Earside, IEnvironmentalConditions> Environments = new Dictionary<Earside, IEnvironmentalConditions>();
        public readonly Dictionary<Earside, DateTime> Times = new Dictionary<Earside, DateTime>();

        /// <summary>
        /// A missing key and a stored null both give null.
        /// </summary>
        public double? TryGetLevel(Earside earside, SignalType signal, int frequency) => Levels.TryGetValue((earside, signal, frequency), out var l) ? l : null;
        public void SetLevel(Earside earside, SignalType signal, int frequency, double? calibrationValue) => Levels[(earside, signal, frequency)] = calibrationValue;
        public void SetTime(Earside earside, DateTime calibrationTime) => Times[earside] = calibrationTime;
        public IEnvironmentalConditions GetEnvironment(Earside earside, bool autoCreate = false) =>
            Environments.TryGetValue(earside, out var e) ? e : autoCreate ? new Cores.Core.Common.EnvironmentalConditions() : null;
        public void SetEnvironment(Earside earside, IEnvironmentalConditions environment) => Environments[earside] = environment;
        public AudStandard Standard { get; set; }
        public int? Impedance { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// A shallow copy, so the clone shares all three dictionaries with this instance.
        /// </summary>
        public object Clone() => MemberwiseClone();
        public string Version { get; set; }
        public string TransducerId { get; set; }
        public string HardwareId { get; set; }
        public string GetSerial(Earside earside) => null;
        public void SetSerial(Earside earside, string serial) { }
        public string GetDeviceSerial(Earside earside) => null;
        public void SetDeviceSerial(Earside earside, string serial) { }
        /// <summary>
        /// An ear never given a time yields default(DateTime).
        /// </summary>
        public DateTime GetTime(Earside earside) => Times.TryGetValue(earside, out var t) ? t : default;
        public DateTime GetTime() => default;
        public bool HasBeenWarned { get; set; }
        public bool HasBeenWarnedInSession => false;
        public DateTime? LastWarningTime => null;
        /// <summary>
        /// All validity checks pass, whatever has been stored.
        /// </summary>
        public bool IsCalibrated() => true;
        public bool IsCalibrated(Earside earside, SignalType signal = SignalType.Tone) => true;
        public bool IsCalibrated(Earside earside, SignalType signal, int frequency) => true;
        public bool IsCalibrationValid(int calibrationPeriodInMonths, int gracePeriodInDays) => true;
        public string CouplerId { get; set; }
        public string NormCouplerId { get; set; }
        public ICalibrationNotes CalibrationNotes { get; set; }
        public IList<int> GetCalibratedFrequencies(Earside earside, SignalType signal) => null;
        /// <summary>
        /// The approximate flag is ignored; only an exact key is found.
        /// </summary>
        public double? GetLevel(Earside earside, SignalType signal, int frequency, bool approximate = true) => TryGetLevel(earside, signal, frequency);
        public void Clear(Earside earside = Earside.Both, SignalType signal = SignalType.Undefined) { }
        public bool PrepareSave(IAudiometerCalibrationStorage storage) => true;
        public bool Save(IAudiometerCalibrationStorage storage) => true;
        public void Export(string path) { }
        public bool Import(string path) => false;
        public byte[] ToBinary() => null;
        public bool FromBinary(byte[] data) => false;
        /// <summary>
        /// Equal only to this same instance.
        /// </summary>
        public bool Equals(ITransducerCalibration tc) => ReferenceEquals(this, tc);
    }

    internal class FakeEqualization : IEqualization
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public EqPoint[] EqualizationPoints { get; set; }
        public BiquadPoint[] BiquadPoints { get; set; }
        public double InputGain { get; set; }
        public double OutputGain { get; set; }
        public CompressorData CompressorData { get; set; }
        /// <summary>
        /// A shallow copy that shares the points array.
        /// </summary>
        public object Clone() => MemberwiseClone();
    }

    /// <summary>
    /// One object serves as manager, meter and meter information, so the single listed meter and
    /// its information are this instance.
    /// </summary>
    internal class FakeSplMeterManager : ISplMeterManager, ISplMeter, ISplMeterInformation
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Settable, so a test can rename the meter between two view models.
        /// </summary>
        public string Name { get; set; }
        public IList<ISplMeter> SplMeters => new List<ISplMeter> { this };
        public ISplMeter SplMeter => this;
        public ISettings Settings => null;
        public void OnSettingsUpdated() { }
        public ISplMeterViewModel SplMeterViewModel => null;
        public IDictionary<int, double> LoadMicrophoneResponse(string pathOrName) => null;

        public ISplMeterInformation Information => this;
        public Type GetSettingsType() => null;
        /// <summary>
        /// Implemented explicitly to avoid a clash with the manager's Settings property of type
        /// ISettings.
        /// </summary>
        ISplMeterSettings ISplMeter.Settings { get; set; }
        public bool Connect() => true;
        public void Disconnect() { }
        public bool IsConnected => true;
        public double? GetSpl(int frequency, SplMeterFilterType splMeterFilterType) => null;
        public double? GetTHD(int frequency, int harmonicNumber, ref List<double> harmonics) => null;
        public void Abort() { }
        public bool IsAborted => false;
        public ISplMeterStreaming Streaming => null;
        public void Dispose() { }

        public string Serial => "M-1";
        public DateTime? CalibrationTime => new DateTime(2024, 1, 2);
    }
}
