/*
 * Edits the calibration and environment settings in a dialog and can undo those edits on cancel.
 * The constructor loads both settings objects from the settings manager and wraps each in a setup
 * page. It also resolves an optional SPL meter manager and an optional environment sensor manager.
 * OnInitDialog clones every settings object it can reach, and OnCancel copies those clones back by
 * runtime type. Activate and Deactivate attach and detach the meter handlers, and Deactivate saves
 * the environment settings. The equipment name, serial and calibration date either follow the
 * current meter or are filled from it on request.
 */
using System.Collections.Generic;
using System.ComponentModel;

using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;

using Common.Config.Suite;
using Common.Icons;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Common.SuiteTools;

namespace Cores.AudCalibration.ViewModels
{
    public class CalibrationSetupViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// Clones taken by OnInitDialog: calibration, then environment, then the meter and sensor
        /// settings when those managers exist; OnCancel tells them apart only by runtime type.
        /// </summary>
        List<object> m_savedData;
        readonly ISettingsManager m_settingsManager;
        readonly CalibrationSettings m_calibrationSettings;
        readonly EnvironmentSettings m_environmentSettings;
        readonly ISplMeterManager m_splMeterManager;
        readonly IEnvSensorManager m_envSensorManager;

        readonly GenericSetupTabViewModel m_calibrationSetupPage;
        readonly GenericSetupTabViewModel m_environmentSetupPage;
        readonly GenericSetupTabViewModel m_calEquipmentSetupPage;

        public CalibrationSetupViewModel(ISettingsManager settingsManager)
        {
            m_settingsManager = settingsManager;
            // The assignment inside the argument stores the setting in the field and passes that
            // same instance, so the page edits the live settings object rather than a copy.
            m_calibrationSetupPage = new GenericSetupTabViewModel(source: m_calibrationSettings = settingsManager.GetSetting<CalibrationSettings>());
            m_environmentSetupPage = new GenericSetupTabViewModel(source: m_environmentSettings = settingsManager.GetSetting<EnvironmentSettings>());

            m_splMeterManager = SeldavexServiceProvider.ResolveOrDefault<ISplMeterManager>();
            if (m_splMeterManager != null)
            {
                // The equipment page exists only when a meter manager was resolved; otherwise
                // CalEquipmentSetupPage stays null.
                m_calEquipmentSetupPage = new GenericSetupTabViewModel(source: m_calibrationSettings.EquipmentSettings);
                // If the stored equipment name differs from the connected meter's name, the stored
                // equipment data is reset. For example, a stored name with no meter attached
                // compares against null, so the name becomes empty and the serial and date are
                // cleared.
                if (!Equals(m_calibrationSettings.EquipmentSettings?.Name, m_splMeterManager.SplMeter?.Name))
                {
                    UpdateEquipmentSettings();
                }
            }

            m_envSensorManager = SeldavexServiceProvider.ResolveOrDefault<IEnvSensorManager>();

            Icon = new CalibrationIcon();
            Title = SuiteProps.ResourceString(nameof(Resources.Calibration));
            HideSeparator = true;

            // Drops any default buttons so the dialog offers exactly OK and Cancel.
            Buttons.Clear();
            AddButton(ButtonType.OK);
            AddButton(ButtonType.Cancel);
        }

        protected override void Activate()
        {
            if (SplMeterViewModel != null)
            {
                if (m_splMeterManager != null)
                {
                    m_splMeterManager.PropertyChanged += OnSplMeterManagerPropertyChanged;
                }
                SplMeterViewModel.Filter = null;
                SplMeterViewModel.UseCustom = true;
                // Removing the handler before adding it keeps a single subscription even if
                // Activate runs more than once.
                SplMeterViewModel.ReadSplMeterInformation -= ReadSplMeter;
                SplMeterViewModel.ReadSplMeterInformation += ReadSplMeter;
            }
        }

        protected override void Deactivate()
        {
            if (SplMeterViewModel != null)
            {
                SplMeterViewModel.ReadSplMeterInformation -= ReadSplMeter;
            }
            if (m_splMeterManager != null)
            {
                m_splMeterManager.PropertyChanged -= OnSplMeterManagerPropertyChanged;
            }
            // Only the environment settings are saved here; calibration settings are not written
            // by this method.
            m_settingsManager.SaveSetting(m_environmentSettings);
        }

        void OnSplMeterManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only a change of the attached meter itself resets the equipment data; other property
            // changes are ignored.
            if (args.PropertyName == nameof(ISplMeterManager.SplMeter))
            {
                UpdateEquipmentSettings();
            }
        }

        void UpdateEquipmentSettings()
        {
            // The name follows the new meter, or becomes empty with no meter. Serial and date are
            // cleared so values from a previous meter do not stay attached to a different one.
            m_calibrationSettings.EquipmentSettings.Name = m_splMeterManager?.SplMeter?.Name ?? string.Empty;
            m_calibrationSettings.EquipmentSettings.Serial = string.Empty;
            m_calibrationSettings.EquipmentSettings.CalibrationDate = null;
        }

        void ReadSplMeter()
        {
            // With a meter present, the serial and calibration date come from its Information,
            // falling back to empty and null when that is missing; with no meter, all three fields
            // are cleared.
            if (m_splMeterManager?.SplMeter != null)
            {
                using (new WaitCursor())
                {
                    m_calibrationSettings.EquipmentSettings.Name = m_splMeterManager.SplMeter.Name;
                    m_calibrationSettings.EquipmentSettings.Serial = m_splMeterManager.SplMeter.Information?.Serial ?? string.Empty;
                    m_calibrationSettings.EquipmentSettings.CalibrationDate = m_splMeterManager.SplMeter.Information?.CalibrationTime;
                }
            }
            else
            {
                m_calibrationSettings.EquipmentSettings.Name = string.Empty;
                m_calibrationSettings.EquipmentSettings.Serial = string.Empty;
                m_calibrationSettings.EquipmentSettings.CalibrationDate = null;
            }
        }

        public bool IsSplManagerAvailable => m_splMeterManager != null;

        public ISplMeterManager SplMeterManager => m_splMeterManager;

        public IEnvSensorManager EnvSensorManager => m_envSensorManager;

        public CalibrationSettings CalibrationSettings => m_calibrationSettings;

        public GenericSetupTabViewModel CalibrationSetupPage => m_calibrationSetupPage;

        public GenericSetupTabViewModel EnvironmentSetupPage => m_environmentSetupPage;

        public GenericSetupTabViewModel CalEquipmentSetupPage => m_calEquipmentSetupPage;

        /// <summary>
        /// Null when no meter manager was resolved, which makes Activate skip all meter wiring.
        /// </summary>
        public ISplMeterViewModel SplMeterViewModel => m_splMeterManager?.SplMeterViewModel;

        protected override bool OnInitDialog()
        {
            // Snapshot for Cancel, taken once when the dialog opens; returning true lets
            // initialisation proceed.
            m_savedData = new List<object>
            {
                m_calibrationSettings.Clone(),
                m_environmentSettings.Clone()
            };
            if (m_splMeterManager != null)
            {
                m_savedData.Add(m_splMeterManager.Settings.Clone());
            }
            if (m_envSensorManager != null)
            {
                m_savedData.Add(m_envSensorManager.Settings.Clone());
            }
            return true;
        }

        protected override void OnCancel()
        {
            foreach (var data in m_savedData)
            {
                // Exact type comparison means a subclass instance would match none of the
                // branches. The meter and sensor branches are checked only after the two settings
                // types.
                if (data.GetType() == typeof(CalibrationSettings))
                {
                    JsonTools.Copy(data, m_calibrationSettings);
                }
                else if (data.GetType() == typeof(EnvironmentSettings))
                {
                    JsonTools.Copy(data, m_environmentSettings);
                }
                else if (m_splMeterManager != null && data.GetType() == m_splMeterManager.Settings.GetType())
                {
                    JsonTools.Copy(data, m_splMeterManager.Settings);
                }
                else if (m_envSensorManager != null && data.GetType() == m_envSensorManager.Settings.GetType())
                {
                    JsonTools.Copy(data, m_envSensorManager.Settings);
                }
            }
            // Cancel detaches the meter handler itself, so a later meter change no longer rewrites
            // the restored equipment data.
            if (m_splMeterManager != null)
            {
                m_splMeterManager.PropertyChanged -= OnSplMeterManagerPropertyChanged;
            }
        }

        protected override System.Windows.FrameworkElement GenerateView()
        {
            return new Views.CalibrationSettingsView(this);
        }
    }
}
