/*
 * Backs the SPL meter selection view. Picking a name writes it into the manager's settings, which
 * makes the manager raise a SplMeter change; this model's handler then rebuilds the device setup
 * page from the newly selected meter's settings and re-raises its own dependent properties. Filter
 * and UseCustom shape the list of offered names, and ReadSplMeterCommand fires whatever handlers
 * are attached to ReadSplMeterInformation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.Interfaces.Configuration;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Services;
using Hardware.SplMeters.Views;

namespace Hardware.SplMeters
{
  public class SplMeterViewModel : PropertyChangeHelper, ISplMeterViewModel, INotifyPropertyChanged
  {
    private readonly SplMeterManager m_splMeterManager;
    private ISetupTab m_splMeterDeviceSetupPage;
    private FrameworkElement m_splMeterSettingsView;
    private Func<ISplMeter, bool> m_filter;
    private bool m_useCustom;

    public SplMeterViewModel(SplMeterManager splMeterManager = null)
    {
      SeldavexServiceProvider.Resolve<IConfiguration>();

      // Without a passed-in manager, the registered ISplMeterManager is used, but only when it is
      // a SplMeterManager; otherwise no change handler is attached and no setup page is built.
      m_splMeterManager = splMeterManager ?? SeldavexServiceProvider.ResolveOrDefault<ISplMeterManager>() as SplMeterManager;
      if (m_splMeterManager != null)
      {
        m_splMeterManager.PropertyChanged += OnSplMeterManagerPropertyChanged;
        if (SplMeter != null)
        {
          m_splMeterDeviceSetupPage = new GenericSetupTabViewModel(m_splMeterManager.SplMeter.Settings);
        }
      }
      ReadSplMeterCommand = new Command(() => { _ReadSplMeterInformation?.Invoke(); });
    }

    public ISplMeterManager SplMeterManager => m_splMeterManager;

    public ISplMeter SplMeter => m_splMeterManager?.SplMeter;

    public ISetupTab SplMeterDeviceSetupPage
    {
      get => m_splMeterDeviceSetupPage;
      set => SetProperty(value, ref m_splMeterDeviceSetupPage);
    }

    private void OnSplMeterManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      if (args.PropertyName == nameof(SplMeterManager.SplMeter))
      {
        // A fresh setup page is built for each change, or cleared when the new name matches no
        // meter.
        SplMeterDeviceSetupPage = m_splMeterManager.SplMeter != null ? new GenericSetupTabViewModel(m_splMeterManager.SplMeter.Settings) : null;

        OnPropertyChanged(nameof(SelectedSplMeterName));
        OnPropertyChanged(nameof(SplMeter));
        OnPropertyChanged(nameof(CanReadInformation));
      }
    }

    public Func<ISplMeter, bool> Filter
    {
      get => m_filter;
      set
      {
        if (SetProperty(value, ref m_filter))
        {
          Update();
        }
      }

    }

    public bool UseCustom
    {
      get => m_useCustom;
      set
      {
        if (SetProperty(value, ref m_useCustom))
        {
          Update();
        }
      }
    }

    private void Update()
    {
      OnPropertyChanged(nameof(AvailableSplMeterNames));
      OnPropertyChanged(nameof(SelectedSplMeterName));
    }

    /// <summary>
    /// True only when the meter exposes Information and at least one handler is attached, so the
    /// custom add and remove below raise this property to keep bindings current.
    /// </summary>
    public bool CanReadInformation => SplMeter?.Information != null && _ReadSplMeterInformation != null;

    private event Action _ReadSplMeterInformation;

    public event Action ReadSplMeterInformation
    {
      add
      {
        _ReadSplMeterInformation += value;
        OnPropertyChanged(nameof(CanReadInformation));
      }
      remove
      {
        _ReadSplMeterInformation -= value;
        OnPropertyChanged(nameof(CanReadInformation));
      }
    }

    public IList<string> AvailableSplMeterNames
    {
      get
      {
        // Example: with meters A and B, a filter keeping only B, and UseCustom on, the list is the
        // custom label followed by B.
        var names = (m_filter != null ? m_splMeterManager.SplMeters.Where(x =>m_filter(x)).Select(x => x.Name) : m_splMeterManager.SplMeters.Select(x => x.Name))?.ToList();
        if (m_useCustom)
        {
          names?.Insert(0, Resources.Custom);
        }
        return names;
      }
    }
    public string SelectedSplMeterName
    {
      get => m_splMeterManager.SplManagerSettings.SelectedSplMeterName;
      // The name lives in the shared settings rather than in this model, so other readers of those
      // settings see the same selection.
      set => SetProperty(value, SelectedSplMeterName, () => m_splMeterManager.SplManagerSettings.SelectedSplMeterName = value);
    }


    public ICommand ReadSplMeterCommand { get; }

    public FrameworkElement SplMeterSetupView => m_splMeterSettingsView ?? (m_splMeterSettingsView = new SplMeterSettingsView(this));
  }
}
