/*
 * Discovers environment sensor plug-ins, keeps one of them active according to a persisted
 * settings object, and copies its readings into shared environment settings. The constructor reads
 * both settings objects, subscribes to changes of the selected sensor name, then resolves the
 * active sensor; the first resolution loads a built-in placeholder plus every plug-in found beside
 * the application assembly. Setting EnvSensor writes its name into the settings, whose change
 * handler resolves the sensor again by that name. A read runs the sensor's Update on a worker task
 * and applies the results on the dispatcher captured at construction.
 */
using Common.Config;
using Common.Config.Attributes;
using Common.Config.Suite;
using Common.Interfaces.Configuration;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Hardware.EnvSensors.Properties;
using Hardware.EnvSensors.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Hardware.EnvSensors
{



    // *************************************************************************
    public class EnvSensorManager : PropertyChangeHelper, IEnvSensorManager
    {
        // *************************************************************************
        static readonly Version MinimumSupportedVersion = new Version("1.0.0");

        /// <summary>
        /// Only files matching this pattern in the application assembly's folder are probed as
        /// sensor plug-ins.
        /// </summary>
        const string EnvSensorDllFileMask = "*.ens.dll";
        readonly EnvManagerSettings                 m_settings;
        readonly EnvironmentSettings                m_environmentSettings;
        /// <summary>
        /// Null until the first UpdateActiveSensor call loads it; afterwards it starts with the
        /// placeholder sensor, so it is not empty.
        /// </summary>
        List<IEnvSensor>                            m_envSensors;
        IEnvSensor                                  m_envSensor;
        FrameworkElement                            m_envSensorSettingsView;
        /// <summary>
        /// Guards against overlapping reads; set before the worker task starts and cleared in its
        /// continuation or on a synchronous failure.
        /// </summary>
        bool                                        m_isUpdating;


        // *************************************************************************
        public EnvSensorManager(IConfiguration configuration)
        {
            // Captured on the constructing thread so readings taken on a worker task can be
            // applied back on this thread.
            Dispatcher              = Dispatcher.CurrentDispatcher;
            m_environmentSettings   = configuration.SettingsManager.GetSetting<EnvironmentSettings>();
            m_settings              = configuration.SettingsManager.GetSetting<EnvManagerSettings>();
            // Subscribed before the first resolution, so a name written back by the EnvSensor
            // setter during it can re-enter UpdateActiveSensor through this handler.
            m_settings.PropertyChanged += OnSettingsPropertyChanged;

            UpdateActiveSensor();

            // The command runs UpdateSensor, which returns at once when no sensor or the
            // placeholder is active.
            ReadSensorCommand = new Command(UpdateSensor);
        }

        
        // *************************************************************************
        public Dispatcher    Dispatcher                 { get; set; }


        // *************************************************************************
        public IEnvSensor EnvSensor
        {
            get => m_envSensor;
            set
            {
                // When SetProperty reports a change, the name is persisted and the setup page is
                // re-announced, because EnvSensorSetupPage builds its view model from the current
                // sensor's settings.
                if(SetProperty(value, ref m_envSensor))
                {
                    // Stores null when the sensor is cleared.
                    m_settings.SelectedEnvSensorName = m_envSensor?.Name;
                    OnPropertyChanged(nameof(EnvSensorSetupPage));
                }
            }
        }


        // *************************************************************************
        void UpdateActiveSensor()
        {
            if(m_envSensors == null)
                LoadSensors();

            // A saved name matching a loaded sensor's Name selects it; a name no sensor has, for
            // example one whose plug-in file is gone, yields null and falls through.
            EnvSensor   = m_envSensors?.FirstOrDefault(s => s != null && s.Name == m_settings?.SelectedEnvSensorName);
            if(EnvSensor == null)
            {
                // Falls back to the first entry, which after LoadSensors is the placeholder
                // "(none)"; the setter then writes that name back as the selection.
                EnvSensor           = m_envSensors?.FirstOrDefault();
            }
        }


        // *************************************************************************
        void LoadSensors()
        {
            // Collects the names of plug-ins below the minimum version, one per line, for a single
            // message after the scan.
            var obsoleteFileNames   = "";

            // The placeholder goes first so the fallback in UpdateActiveSensor always has an entry
            // to pick.
            m_envSensors = new List<IEnvSensor>
            {
                new DummySensor()
            };

            foreach(var dllFile in Directory.EnumerateFiles(Path.GetDirectoryName(Application.ResourceAssembly.Location), EnvSensorDllFileMask))
            {
                try
                {
                    var assembly    = Assembly.LoadFile(dllFile);
                    if(assembly.GetName().Version < MinimumSupportedVersion)
                    {
                        obsoleteFileNames += Path.GetFileName(dllFile) + "\n";
                        continue;
                    }

                    // Only the first concrete IEnvSensor type of each assembly is used; any others
                    // in it are ignored.
                    var envSensorType   = (from type in assembly.GetTypes()
                                           where typeof(IEnvSensor).IsAssignableFrom(type) && !type.IsAbstract
                                           select type).FirstOrDefault();
                    if( envSensorType == null)
                        continue;

                    // Needs a public parameterless constructor; a failure here, in loading or in
                    // listing types, is swallowed by the empty catch and the file is skipped.
                    if(Activator.CreateInstance(envSensorType) is IEnvSensor sensor)
                        m_envSensors.Add(sensor);
                }
                catch(Exception)
                {
                }
            }


            // One message box lists every obsolete file after the scan instead of one per file.
            if(!string.IsNullOrEmpty(obsoleteFileNames))
                MessageBox.Show("Obsolete ENV Sensor libraries, please update\n\n" + obsoleteFileNames);
        }


        #region DummySensor
        // *************************************************************************
        class DummySensor : IEnvSensor
        {
            /// <summary>
            /// Its Default flags make UpdateSensor skip it, and its null Settings make
            /// EnvSensorSetupPage return null.
            /// </summary>
            public string                               Name                => "(none)";
            public EnvSensorType                        Flags               => EnvSensorType.Default;
            public string                               Serial              => null;
            public DateTime?                            CalibrationTime     => null;
            public double?                              Humidity            => null;
            public double?                              Pressure            => null;
            public double?                              Temperature         => null;
            public ISettings                            Settings            => null;

            public void                                 Update              ()  {   }
            public void                                 Dispose             ()  {   }
        }
        #endregion


        // *************************************************************************
        public ISettings Settings => m_settings;
        internal EnvManagerSettings EnvManagerSettings => m_settings;

        public IList<IEnvSensor> EnvSensors => m_envSensors;



        // *************************************************************************
        void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only a change of the selected name re-resolves the sensor; the loaded list is not
            // reloaded.
            if(args.PropertyName == nameof(m_settings.SelectedEnvSensorName))
                UpdateActiveSensor();
        }


        // *************************************************************************
        public void UpdateSensor()
        {
            // Copied to a local so the task and continuation keep using the sensor that was active
            // when the read began, even if EnvSensor changes meanwhile.
            var envSensor   = EnvSensor;
            // A null sensor or one whose Flags equal Default, such as the placeholder, is never
            // read.
            if((envSensor?.Flags ?? EnvSensorType.Default) == EnvSensorType.Default)
                return;

            // A call while a read is pending returns without queuing another one.
            if(m_isUpdating)
                return;

            m_isUpdating    = true;
            try
            {
                // Update runs on the thread pool; the continuation runs after it whether it
                // succeeded or faulted.
                Task.Run(() => envSensor.Update()).ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {
                        // The first inner exception's message is preferred over the aggregate's
                        // own message.
                        SuiteProps.WarningMessageBox(task.Exception.InnerException?.Message ?? task.Exception.Message);
                    }
                    else
                    {
                        // Readings are applied asynchronously on the captured dispatcher, so the
                        // environment settings change on that thread.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Only readings the sensor supplied overwrite stored values; a sensor
                            // giving temperature and humidity but no pressure leaves the stored
                            // pressure unchanged.
                            if (envSensor.Temperature.HasValue)
                                m_environmentSettings.Temperature = envSensor.Temperature.Value;
                            if (envSensor.Humidity.HasValue)
                                m_environmentSettings.Humidity = envSensor.Humidity.Value;
                            if (envSensor.Pressure.HasValue)
                                m_environmentSettings.Pressure = envSensor.Pressure.Value;
                            // Saved once after all fields are set, then subscribers get the sensor
                            // that was read.
                            m_environmentSettings.SaveToRegistry();
                            SensorUpdated?.Invoke(envSensor);
                        }));
                    }
                    // Cleared for both outcomes so the next call can start a new read.
                    m_isUpdating = false;

                });

            }
            catch(Exception e)
            {
				// Reached only when starting the task or attaching the continuation throws;
				// exceptions inside Update arrive in the continuation instead.
				SuiteProps.WarningMessageBox(e.Message);
                m_isUpdating = false;
            }
        }


        // *************************************************************************
        public event Action<IEnvSensor> SensorUpdated;

        public ICommand ReadSensorCommand { get; }


        // *************************************************************************
        public FrameworkElement EnvSensorSetupView => m_envSensorSettingsView ?? (m_envSensorSettingsView = new EnvSensorSettingsView(this));
        public BaseSetupTabViewModel EnvSensorSetupPage
        {
            get
            {
                // Sensors without settings, such as the placeholder, get no setup page.
                if(EnvSensor?.Settings == null)
                    return null;

                // A new view model is built on every read of this property.
                return new GenericSetupTabViewModel(EnvSensor?.Settings, null, false);
            }
        }
    }


    // *************************************************************************
    // *************************************************************************
    // *************************************************************************
    // *************************************************************************
    public class EnvManagerSettings : RootSettings
    {
        string m_selectedEnvSensorName;

        [View(ViewType.ComboBox)]
        [Label(nameof(SettingsResources.EnvSensor_Desc))]
        [AvailableValuesResolver(null, "Hardware.EnvSensors.EnvSensorManager", "EnvSensorManager.dll", false)]
        public string SelectedEnvSensorName
        {
            get => m_selectedEnvSensorName;
            // Change notification from here drives OnSettingsPropertyChanged in the manager.
            set => SetProperty(value, ref m_selectedEnvSensorName);
        }

        public override object Clone()
        {
            // The copy carries only the selected sensor name.
            return new EnvManagerSettings
            {
                SelectedEnvSensorName = SelectedEnvSensorName
            };
        }



    }
}
