/*
 * Finds SPL meter plug-ins at startup and tracks which one the settings select. The constructor
 * loads every *.sml file beside the application's resource assembly, keeps meters from new-enough
 * assemblies, and reports outdated files once in a message box. SplMeter is looked up by the
 * selected name on each read, and a change of that name in the shared settings is forwarded as a
 * SplMeter change to listeners such as the view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Common.Interfaces.Configuration;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Hardware.SplMeters
{ 
  public class SplMeterManager : PropertyChangeHelper, ISplMeterManager, INotifyPropertyChanged

  {
    private const string SplMeterDllFileMask = "*.sml";
    private readonly SplManagerSettings m_settings;
    private static readonly Version MinimumSupportedVersion = new Version("1.1.1");
    private ISplMeterViewModel m_splMeterViewModel;
    private readonly List<ISplMeter> m_splMeters = new List<ISplMeter>();

    public SplMeterManager(IConfiguration configuration)
    {
      var sourcePath = Path.GetDirectoryName(Application.ResourceAssembly.Location);
      string[] splMeterDlls = Directory.GetFiles(sourcePath, SplMeterDllFileMask);
      m_settings = configuration.SettingsManager.GetSetting<SplManagerSettings>();
      m_settings.PropertyChanged += OnSettingsPropertyChanged;
      var obsoleteFileNames = string.Empty;
      foreach (var dll in splMeterDlls)
      {
        try
        {
          var splMeterAssembly = Assembly.LoadFile(dll);
          var version = splMeterAssembly.GetName().Version;
          if (version < MinimumSupportedVersion)
          {
            obsoleteFileNames += Path.GetFileName(dll) + "\n";
            continue;
          }
          // Each plug-in must define Hardware.SplMeters.SplMeter implementing ISplMeter; a missing
          // type or failed load lands in the empty catch, and that file is dropped without notice.
          if (Activator.CreateInstance(splMeterAssembly.GetType("Hardware.SplMeters.SplMeter")) is ISplMeter splMeter)
          {
            m_splMeters.Add(splMeter);
          }
        }
        catch (Exception)
        {
        }
      }

      if (!string.IsNullOrEmpty(obsoleteFileNames))
      {
        MessageBox.Show("Obsolete SPL Meter libraries, please update\n\n" + obsoleteFileNames);
      }
    }

    private void Update()
    {
      OnPropertyChanged(nameof(SplMeters));
    }

    public IList<ISplMeter> SplMeters => m_splMeters;

    /// <summary>
    /// Null when no loaded meter has the selected name; the first match wins if names repeat.
    /// </summary>
    public ISplMeter SplMeter => m_splMeters.FirstOrDefault(x => x.Name == m_settings.SelectedSplMeterName);

    public ISettings Settings => m_settings;

    internal SplManagerSettings SplManagerSettings => m_settings;

    public ISplMeterViewModel SplMeterViewModel => m_splMeterViewModel ?? (m_splMeterViewModel = new SplMeterViewModel(this));

    public IDictionary<int, double> LoadMicrophoneResponse(string pathOrName)
    {
      return MicrophoneHelper.LoadMicrophoneResponse(pathOrName);
    }

    private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      if (args.PropertyName == nameof(SplManagerSettings.SelectedSplMeterName))
      {
        OnPropertyChanged(nameof(SplMeter));
      }
    }

    public void OnSettingsUpdated()
    {
      foreach (var splMeter in m_splMeters)
      {
        splMeter.Settings = splMeter.Settings; // call set property with same value to update ini file
      }
    }
  }
}
