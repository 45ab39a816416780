/*
 * Backs a dialog that chooses which hardware device serves each of four modules, keeping the
 * actual selection in the hardware manager and the saved defaults in hardware settings. The
 * constructor builds one filtered device collection per hardware key. UpdateDevices and
 * UpdateSelected pick a device per module from those collections. They run again whenever the
 * device list, a saved default or, while the dialog is shown, a physical device changes.
 * CheckHardware reports whether every module that currently needs hardware has a usable device,
 * auto-assigning one where settings allow.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Common.Config.Suite;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using ToolsClr;

namespace SelviTix.Studio.ViewModels;

public class HardwareSelectionViewModel : BaseDialogViewModel
{
    /// <summary>
    /// Distinct hardware keys obtained by mapping each supported module through HardwareNeeded;
    /// these are the keys of m_availableHardwares.
    /// </summary>
    private readonly IList<ModuleId> m_supportedByHardwareModules;
    private readonly ModuleId[] m_supportedModules = { ModuleId.Aud, ModuleId.Rem, ModuleId.Hit, ModuleId.Tinnitus };
    private readonly IHardwareManager m_hardwareManager;
    private readonly ISettingsManager m_settingsManager;
    private readonly HardwareSettings m_hardwareSettings;
    /// <summary>
    /// Exists only while the dialog is shown; created and disposed by the IsShown setter.
    /// </summary>
    private DeviceChangeWatcher m_deviceWatcher;
    private readonly IDictionary<ModuleId, IObservableCollection<IHardware>> m_availableHardwares = new Dictionary<ModuleId, IObservableCollection<IHardware>>();
    private readonly ShownModuleSettings m_shownModuleSettings;
    /// <summary>
    /// Per-module flag telling whether any shown module maps to that module's hardware;
    /// CheckHardware only validates modules flagged true.
    /// </summary>
    private readonly IDictionary<ModuleId, bool> m_needHardware = new Dictionary<ModuleId, bool>();

    public HardwareSelectionViewModel(IHardwareManager hardwareManager, ISettingsManager settingsManager)
    {
        m_hardwareManager = hardwareManager;
        m_settingsManager = settingsManager;
        m_hardwareSettings = settingsManager.GetSetting<HardwareSettings>();
        m_shownModuleSettings = settingsManager.GetSetting<ShownModuleSettings>();
        m_shownModuleSettings.ModuleIds.CollectionChanged += OnModuleIdsCollectionChanged;
        // Distinct lets modules that map to the same hardware key share one filtered collection.
        m_supportedByHardwareModules = m_supportedModules.Select(id => id.HardwareNeeded()).Distinct().ToList();
        foreach (var moduleId in m_supportedModules)
        {
            m_needHardware[moduleId] = m_shownModuleSettings.ModuleIds.Any(n => n.HardwareNeeded() == moduleId);
        }

        // The device list is refreshed before the filtered views and the simulated-device lookup
        // read it.
        m_hardwareManager.UpdateAvailableDevices();
        foreach (var moduleId in m_supportedByHardwareModules)
        {
            // Live view of the manager's devices whose SupportedModules contains this key.
            m_availableHardwares[moduleId] = new FilteredObservableCollection<IHardware>(m_hardwareManager.AvailableDevices, n => n.SupportedModules.Contains(moduleId));
        }

        // Stays null when no simulated device is listed.
        SimulatedHardware = m_hardwareManager.AvailableDevices.FirstOrDefault(n => n.Device.IsSimulated);
        // Needs a collection for every key from the loop above, because UpdateDevices indexes
        // m_availableHardwares by HardwareNeeded of each module.
        UpdateDevices();
        m_hardwareManager.PropertyChanged += OnAvailableDevicesChanged;
        m_hardwareSettings.PropertyChanged += OnHardwareSettingsPropertyChanged;
        m_title = Resources.SelectedHardware;
        // The dialog offers only Refresh and Close.
        m_buttons.Clear();
        m_buttons = new List<DialogButton>
        {
            new(ButtonType.Refresh),
            new(ButtonType.Close)
        };
    }

    public IList<ModuleId> SupportedByHardwareModuleIds => m_supportedByHardwareModules;

    public override bool IsShown
    {
        get => base.IsShown;
        set
        {
            base.IsShown = value;
            if (IsShown)
            {
                // Each showing gets a fresh watcher so device arrivals and removals trigger a
                // refresh while the dialog is open.
                m_deviceWatcher = new DeviceChangeWatcher();
                m_deviceWatcher.DeviceChanged += OnDeviceChanged;
                m_deviceWatcher.Start();
            }
            else if (m_deviceWatcher != null)
            {
                m_deviceWatcher.DeviceChanged -= OnDeviceChanged;
                m_deviceWatcher.Dispose();
                m_deviceWatcher = null;
            }
        }
    }

    private void OnDeviceChanged(bool arrived)
    {
        // The arrived flag is ignored, so any change leads to the same full Refresh, queued on the
        // application dispatcher instead of running in the watcher callback.
        Application.Current.Dispatcher.BeginInvoke(() => { Refresh(); });
    }

    public override void Close(ButtonType buttonType = ButtonType.None)
    {
        switch (buttonType)
        {
            // Refresh returns without calling base.Close, so the dialog stays open.
            case ButtonType.Refresh:
                Refresh();
                return;
            case ButtonType.Save:
                SaveAsDefault();
                break;
            // Holding Ctrl while closing saves the current selection as defaults, just as Save
            // does.
            case ButtonType.Close when KeyboardHelper.IsCtrlDown:
                SaveAsDefault();
                break;
        }

        base.Close(buttonType);
    }

    private void OnModuleIdsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
        NeedAudHardware = m_shownModuleSettings.ModuleIds.Any(n => n.HardwareNeeded() == ModuleId.Aud);
        NeedRemHardware = m_shownModuleSettings.ModuleIds.Any(n => n.HardwareNeeded() == ModuleId.Rem);
        NeedHitHardware = m_shownModuleSettings.ModuleIds.Any(n => n.HardwareNeeded() == ModuleId.Hit);
        // Tinnitus is tested by direct membership, while the other flags go through the
        // HardwareNeeded mapping.
        NeedTinnitusHardware = m_shownModuleSettings.ModuleIds.Contains(ModuleId.Tinnitus);
    }

    private void OnAvailableDevicesChanged(object sender, PropertyChangedEventArgs args)
    {
        // Other manager property changes are ignored.
        if (args.PropertyName == nameof(IHardwareManager.AvailableDevices))
        {
            UpdateDevices();
        }
    }

    private void OnHardwareSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        switch (args.PropertyName)
        {
            case nameof(HardwareSettings.DefaultAudHardware):
            case nameof(HardwareSettings.DefaultRemHardware):
            case nameof(HardwareSettings.DefaultHitHardware):
            case nameof(HardwareSettings.DefaultTinnitusHardware):
                // A changed default re-resolves every module, not only the one whose default
                // changed.
                UpdateSelected();
                break;
        }
    }

    /// <summary>
    /// Invoked at the end of UpdateSelected only; UpdateDevices does not raise it.
    /// </summary>
    public Action SelectedHardwareChanged;

    private void SaveAsDefault()
    {
        foreach (var moduleId in m_supportedModules)
        {
            // Whatever the manager returns for the module with the flag set to true becomes that
            // module's default; Save then persists all settings.
            m_hardwareSettings.SetDefaultHardware(moduleId, m_hardwareManager.GetHardware(moduleId, true));
        }

        m_settingsManager.Save();
    }

    private void UpdateSelected()
    {
        foreach (var moduleId in m_supportedModules)
        {
            var hardwareNeeded = moduleId.HardwareNeeded();
            // Selection order: the saved default if it is in this key's list, else the first
            // simulated device in the list, else null, which is still passed to SetHardware.
            var hardwareAuto = m_availableHardwares[hardwareNeeded].FirstOrDefault(n => n == m_hardwareSettings.GetDefaultHardware(moduleId));
            if (hardwareAuto == null)
            {
                hardwareAuto = m_availableHardwares[hardwareNeeded].FirstOrDefault(n => n.Device.IsSimulated);
            }
            SetHardware(moduleId, hardwareAuto);
        }
        SelectedHardwareChanged?.Invoke();
    }

    private void UpdateDevices()
    {
        foreach (var moduleId in m_supportedModules)
        {
            var hardwareNeeded = moduleId.HardwareNeeded();
            var hardware = m_availableHardwares[hardwareNeeded].FirstOrDefault(n => n == m_hardwareSettings.GetDefaultHardware(moduleId));
            // A simulated default is swapped for the first real device when auto-assign is on.
            // With default S (simulated), list [S, R] and auto-assign enabled, R is chosen.
            if (hardware is { Device.IsSimulated: true } && m_hardwareSettings.AutoAssignHardware)
            {
                var unsimulated = m_availableHardwares[hardwareNeeded].FirstOrDefault(n => !n.Device.IsSimulated);
                if (unsimulated != null)
                {
                    hardware = unsimulated;
                }
            }

            // With no matching default, the current selection is kept; failing that, the first
            // device in the list. If the list is empty, null is passed on.
            hardware ??= GetHardware(moduleId) ?? m_availableHardwares[hardwareNeeded].FirstOrDefault();
            SetHardware(moduleId, hardware);
        }
    }

    private void Refresh()
    {
        // The device list is reloaded before selections are resolved against it.
        m_hardwareManager.UpdateAvailableDevices();
        UpdateDevices();
    }

    public IHardwareManager HardwareManager => m_hardwareManager;

    public HardwareSettings HardwareSettings => m_hardwareSettings;

    public IDictionary<ModuleId, IObservableCollection<IHardware>> AvailableHardwares => m_availableHardwares;

    /// <summary>
    /// These views are indexed by hardware key; there is no Tinnitus counterpart.
    /// </summary>
    public IObservableCollection<IHardware> AvailableAudHardwares => m_availableHardwares[ModuleId.Aud];

    public IObservableCollection<IHardware> AvailableRemHardwares => m_availableHardwares[ModuleId.Rem];

    public IObservableCollection<IHardware> AvailableHitHardwares => m_availableHardwares[ModuleId.Hit];

    public IHardware SimulatedHardware { get; set; }

    public IList<IHardware> SelectedHardware
    {
        get
        {
            // Nulls are skipped and a device shared by several modules appears once, in
            // supported-module order.
            IList<IHardware> all = new List<IHardware>();
            foreach (var hardwareType in m_supportedModules)
            {
                var hw = m_hardwareManager.GetHardware(hardwareType, true);
                if (hw != null && !all.Contains(hw))
                {
                    all.Add(hw);
                }
            }

            return all;
        }
    }

    public IHardware AudHardware
    {
        get => GetHardware(ModuleId.Aud);
        set => SetHardware(ModuleId.Aud, value);
    }

    public IHardware RemHardware
    {
        get => GetHardware(ModuleId.Rem);
        set => SetHardware(ModuleId.Rem, value);
    }

    public IHardware HitHardware
    {
        get => GetHardware(ModuleId.Hit);
        set => SetHardware(ModuleId.Hit, value);
    }

    public IHardware TinnitusHardware
    {
        get => GetHardware(ModuleId.Tinnitus);
        set => SetHardware(ModuleId.Tinnitus, value);
    }

    public bool NeedAudHardware
    {
        get => m_needHardware[ModuleId.Aud];
        // Passes the stored flag as the current value, with the lambda writing the new value into
        // the dictionary.
        set => SetProperty(value, m_needHardware[ModuleId.Aud], () => { m_needHardware[ModuleId.Aud] = value; });
    }

    public bool NeedRemHardware
    {
        get => m_needHardware[ModuleId.Rem];
        set => SetProperty(value, m_needHardware[ModuleId.Rem], () => { m_needHardware[ModuleId.Rem] = value; });
    }

    public bool NeedHitHardware
    {
        get => m_needHardware[ModuleId.Hit];
        set => SetProperty(value, m_needHardware[ModuleId.Hit], () => { m_needHardware[ModuleId.Hit] = value; });
    }

    public bool NeedTinnitusHardware
    {
        get => m_needHardware[ModuleId.Tinnitus];
        set => SetProperty(value, m_needHardware[ModuleId.Tinnitus], () => { m_needHardware[ModuleId.Tinnitus] = value; });
    }

    public IHardware GetHardware(ModuleId moduleId)
    {
        return m_hardwareManager.GetSelectedHardware(moduleId);
    }

    public bool SetHardware(ModuleId moduleId, IHardware hardware)
    {
        // When the manager rejects the selection, no change notification is raised and false is
        // returned.
        if (!m_hardwareManager.SelectHardware(moduleId, hardware))
        {
            return false;
        }

        // Raises the matching module property so bindings re-read it from the manager.
        switch (moduleId)
        {
            case ModuleId.Aud:
                OnPropertyChanged(nameof(AudHardware));
                break;
            case ModuleId.Rem:
                OnPropertyChanged(nameof(RemHardware));
                break;
            case ModuleId.Hit:
                OnPropertyChanged(nameof(HitHardware));
                break;
            case ModuleId.Tinnitus:
                OnPropertyChanged(nameof(TinnitusHardware));
                break;
        }

        return true;
    }

    private bool CheckHardware(ModuleId moduleId)
    {
        // Reads the default from the manager, not from m_hardwareSettings.
        var hw = HardwareManager.GetDefaultHardware(moduleId);
        if (hw != null)
        {
            // A real default, or any default when auto-assign is off, counts as valid.
            if (!hw.Device.IsSimulated || !m_hardwareSettings.AutoAssignHardware)
            {
                return true;
            }
        }

        if (m_hardwareSettings.AutoAssignHardware)
        {
            // With auto-assign on, the manager's candidate with the flag set to false is selected;
            // the result of SetHardware is not checked.
            hw = HardwareManager.GetHardware(moduleId, false);
            if (hw != null)
            {
                SetHardware(moduleId, hw);
                return true;
            }
        }

        return false;
    }

    [SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse")]
    public bool CheckHardware()
    {
        var result = true;
        foreach (var moduleId in m_supportedModules)
        {
            // No early exit: every needed module gets its auto-assignment attempt even after an
            // earlier one failed.
            if (m_needHardware[moduleId] && !CheckHardware(moduleId))
            {
                result = false;
            }
        }

        return result;
    }

    /// <summary>
    /// The view receives this view model through its constructor.
    /// </summary>
    protected override FrameworkElement GenerateView() => new Views.HardwareSelectorView(this);
}
