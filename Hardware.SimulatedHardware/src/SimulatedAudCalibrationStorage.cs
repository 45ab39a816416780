using Common.Interfaces.Core.Aud;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Hardware.SimulatedHardware
{
  /// <summary>
  /// Calibration storage that serves fixed simulated transducers; the calibrations added to it are
  /// saved to and loaded from one file.
  /// </summary>
  public class SimulatedAudCalibrationStorage : IAudiometerCalibrationStorage
  {
    private const string CalibrationCache = @"Calibration\Cache";
    private readonly List<ITransducerCalibration> m_calibrations = new List<ITransducerCalibration>();
    private ITransducerOutputMap m_outputMap;
    private readonly string m_file;

    // The file is named after the device id, so each device that keeps this storage has its own.
    public SimulatedAudCalibrationStorage(string deviceId = "Simulated")
    {
      m_file = deviceId + ".cal";
    }

    public bool IsReadOnly => false;

    public ITransducerOutputMap OutputMap
    {
      get => m_outputMap;
      set => m_outputMap = value;
    }

    public IEnumerable<ITransducerCalibration> Calibrations => m_calibrations;

    public void Add(ITransducerCalibration data)
    {
      m_calibrations.Add(data);
    }

    public void Remove(string id)
    {
      m_calibrations.RemoveAll(c => c.TransducerId == id);
    }

    public bool Save()
    {
      // Saved under the configured data path with no backup copy. The same path is used by Load.
      return m_calibrations != null && JsonTools.Save(m_calibrations, Path.Combine(SuiteProps.Configuration.DataPath, CalibrationCache, m_file), JsonTools.Flags.NoBackup);
    }

    public bool Load()
    {
      // Reads back the list that Save writes out.
      m_calibrations.Clear();
      return JsonTools.Load(m_calibrations, Path.Combine(SuiteProps.Configuration.DataPath, CalibrationCache, m_file), JsonTools.Flags.NoBackup);
    }

    public virtual List<ITransducerCalibration> GetLegacyCalibrationDatasFromEprom(ITransducerManager transducerManager)
    {
      // Creates new instances on every call, so the caller receives fresh objects each time.
      return new List<ITransducerCalibration>
     {
        new SimTransducerCalibrationData(125,12500, "DD45"),
        new SimTransducerCalibrationData(125,8000, "IP30"),
        new SimTransducerCalibrationData(250,8000, "BC71"),
        new SimTransducerCalibrationData(125,8000, "FF"),
        new SimTransducerCalibrationData(125,8000, "FFAmp")
     };
    }

    public void Clear()
    {
      m_calibrations.Clear();
    }
  }
}
