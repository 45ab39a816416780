/*
 * View model for a dialog where the user picks a transducer, output, ear side and impedance, then
 * starts calibration or opens the import, export, setup and information dialogs. The constructor
 * gets its services from the service provider and builds a filtered transducer list. It then picks
 * a starting transducer and adds the buttons. Assigning Transducer rebuilds the Outputs and
 * Impedances lists and raises change notices for the values that depend on it; changing Earside
 * refreshes the serial, date and days-left values. A successful calibration or import sets
 * m_isModified, which turns the close button into Cancel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using Cores.AudCalibration.Views;
using Common.Config.Suite;
using Common.Icons;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;


namespace Cores.AudCalibration.ViewModels
{
    public class TransducerSelectViewModel : BaseDialogViewModel
    {
        private Earside                                m_earside;
        private readonly ITransducerManager            m_transducerManager;
        /// <summary>
        /// Live view of the manager's transducers, narrowed by TransducerFilter.
        /// </summary>
        private readonly FilteredObservableCollection<ITransducer> m_transducers;
        private ITransducer                            m_transducer;
        /// <summary>
        /// Null means every device output is allowed; when null, the Import button is also offered.
        /// </summary>
        private readonly IList<OutputType>             m_allowedOutputs;
        private OutputType                             m_outputType;
        /// <summary>
        /// Only Left and Right are offered; Both is used internally for mono transducers through
        /// ActualEarside.
        /// </summary>
        private readonly IObservableCollection<Earside> m_earsides = new ObservableCollection<Earside> { Earside.Left, Earside.Right };
        private readonly ObservableCollection<OutputType>  m_outputTypes    = new ObservableCollection<OutputType>();
        private readonly ObservableCollection<Int32>       m_impedances     = new ObservableCollection<Int32>();
        /// <summary>
        /// Set after a calibration dialog returns OK or an import succeeds; read by
        /// TranslateButtonType.
        /// </summary>
        private          Boolean                           m_isModified;
        private          Int32?                            m_impedance;
        private readonly ISettingsManager                  m_settingsManager;

        private readonly IHardware                         m_hardware;
        private readonly IHardwarePowerMonitor             m_hardwarePowerMonitor;
        private readonly CalibrationSettings               m_calibrationSettings;
        private readonly ISplMeterManager                  m_splMeterManager;
        private readonly IEnvSensorManager                 m_envSensorManager;
        private readonly GenericSetupTabViewModel          m_environmentSetupPage;
        public TransducerSelectViewModel(IHardware hardware, ISettingsManager settingsManager, ITransducer selectedTransducer = null,
                                         IList<OutputType> allowedOutputs = null)
        {
            m_hardware             = hardware;
            m_hardwarePowerMonitor = hardware.Device.GetInterface<IHardwarePowerMonitor>();
            m_transducerManager    = SeldavexServiceProvider.Resolve<IAudCore>().TransducerManager;
            m_allowedOutputs       = allowedOutputs;

            var config = SeldavexServiceProvider.Resolve<IConfiguration>();
            if (settingsManager == null)
            {
                settingsManager = config.SettingsManager;
            }
            m_settingsManager     = settingsManager;
            m_calibrationSettings = settingsManager.GetSetting<CalibrationSettings>();

            m_calibrationSettings.PropertyChanged += OnCalibrationSettingsPropertyChanged;

            m_transducerManager.Hardware = Hardware;
            m_transducers = new FilteredObservableCollection<ITransducer>(m_transducerManager.Transducers, TransducerFilter);

            // if it is a child of a multi, just use the parent 
            while (selectedTransducer != null && selectedTransducer.Type == TransducerType.MultiChild)
            {
                // Parents are looked up in the filtered list, so a parent that fails
                // TransducerFilter ends the walk with null. The loop stops at the first transducer
                // that is not a multi child.
                selectedTransducer = Transducers.FirstOrDefault(t=> t.Id == selectedTransducer.ParentId);
            }

            // A preselection that fails the filter is dropped, so the fallbacks below are used
            // instead.
            if (selectedTransducer != null && !m_transducers.Contains(selectedTransducer))
            {
                selectedTransducer = null;
            }

            // Assigning Transducer runs its setter, which may already set OutputType from the
            // transducer's valid outputs.
            Transducer = selectedTransducer ?? // if transducer is selected than prefer it or first transducer with serial number of first selected output
                         m_transducers.FirstOrDefault(t => !String.IsNullOrEmpty(t.Calibration?.GetSerial(Earside))) ??
                         m_transducers.FirstOrDefault();

            // Reached when no transducer was chosen (the setter returns early on null) or none of
            // its outputs is valid. It takes the first device output that is allowed, or any
            // output when there is no restriction. If nothing matches, it gets the enum's default
            // value.
            if (OutputType == OutputType.Undefined)
            {
                OutputType = m_hardware.Device.Outputs
                                       .Where(o => m_allowedOutputs?.Contains(o) ?? true)
                                       .FirstOrDefault();
            }

            m_environmentSetupPage = new GenericSetupTabViewModel(source: settingsManager.GetSetting<EnvironmentSettings>());

            m_splMeterManager = SplMeterManagerResolver.Resolve();
            m_envSensorManager = EnvSensorManagerResolver.Resolve();
            // The resolver may return no sensor manager, hence the null check.
            m_envSensorManager?.UpdateSensor();



            Icon = new CalibrationIcon();
            UpdateTitle();

            // The base dialog's buttons are replaced by the set built below.
            Buttons.Clear();
            // Import is only offered when the dialog is not restricted to given outputs.
            if (m_allowedOutputs == null)
            {
                AddButton(ButtonType.Import,
                          new Command(ImportCalibration))
                    .HorizontalAlignment = HorizontalAlignment.Left;
            }
            AddButton(ButtonType.Export,
                      new Command(ExportCalibration))
                .HorizontalAlignment = HorizontalAlignment.Left;

            AddButton(ButtonType.Information,
                      new Command(ShowCalibrationInformation))
                .HorizontalAlignment = HorizontalAlignment.Center;

            var setupButton = AddButton(ButtonType.Setup,
                      new Command(Setup));
            setupButton.HorizontalAlignment = HorizontalAlignment.Center;
            setupButton.Icon = new SettingsIcon();

            // Calibration needs a chosen transducer and output. OutputType.Undefined is assumed to be zero here.
            var calibrateButton = AddButton(ButtonType.Refresh, new Command(Calibrate, () => OutputType != 0 && m_transducer != null));
            calibrateButton.Label = SuiteProps.ResourceString("Calibrate");
            calibrateButton.Icon = new CalibrationIcon();

            AddButton(ButtonType.Close)
                .HorizontalAlignment = HorizontalAlignment.Right;
        }

        /// <summary>
        /// The incoming button type is not consulted. Once something was calibrated or imported,
        /// the closing button reports Cancel; otherwise it reports Close.
        /// </summary>
        protected override ButtonType TranslateButtonType(ButtonType buttonType)
        {
            if (m_isModified)
            {
                return ButtonType.Cancel;
            }
            return ButtonType.Close;
        }

        /// <summary>
        /// A transducer is listed only if it may be calibrated, is not hidden, and fits at least
        /// one candidate output. Candidates are the device outputs, narrowed to powered ones when
        /// power monitoring is supported and to allowed ones when a restriction exists. Example: if
        /// outputs A and B exist but only A is powered, a transducer assignable only to B is left
        /// out.
        /// </summary>
        private Boolean TransducerFilter(ITransducer transducer)
        {
            if (!transducer.Flags.CanCalibrate() || transducer.Flags.IsHidden())
            {
                return false;
            }

            IEnumerable<OutputType> poweredOutputs = m_hardware.Device.Outputs;

            if (m_hardwarePowerMonitor?.IsSupported ?? false)
            {
                poweredOutputs = poweredOutputs.Where(o => m_hardwarePowerMonitor.IsOutputPowered(o));
            }

            if (m_allowedOutputs != null)
            {
                poweredOutputs = poweredOutputs.Where(o => m_allowedOutputs.Contains(o));
            }

            return poweredOutputs.Any(o => o.CanAssignTransducer(transducer.Type, transducer.Flags));
        }

        public ITransducerManager TransducerManager
        {
            get { return m_transducerManager; }
        }

        public IObservableCollection<ITransducer> Transducers
        {
            get { return m_transducers; }
        }

        private void Calibrate()
        {
            // ActualEarside is passed, so a mono transducer is calibrated for Both whatever ear
            // side is selected.
            if (SuiteProps.Dialog.ShowDialog(new CalibrationViewModel(m_transducerManager, ActualEarside, m_outputType, m_transducer, Impedance, m_settingsManager))
                .IsOK())
            {
                m_isModified = true;
            }
        }

        /// <summary>
        /// Searches the root and then the Calibration folder of each drive. All ready removable
        /// drives come before all ready fixed drives. Returns the first path that exists, or null.
        /// </summary>
        private String GetCalImportDrive()
        {
            DriveInfo[] drives = DriveInfo.GetDrives();

            foreach (DriveInfo drive in drives) // first search removable drives
            {
                if (drive.DriveType == DriveType.Removable && drive.IsReady)
                {
                    String path;

                    path = Path.Combine(drive.Name, "*.cal");
                    if (File.Exists(path))
                    {
                        return path;
                    }

                    path = Path.Combine(drive.Name, "Calibration", "*.cal");
                    if (File.Exists(path))
                    {
                        return path;
                    }
                }
            }

            foreach (DriveInfo drive in drives) // now search non removable drives
            {
                if (drive.DriveType != DriveType.Removable && drive.IsReady)
                {
                    String path;

                    path = Path.Combine(drive.Name, "*.cal");
                    if (File.Exists(path))
                    {
                        return path;
                    }

                    path = Path.Combine(drive.Name, "Calibration", "*.cal");
                    if (File.Exists(path))
                    {
                        return path;
                    }
                }
            }

            return null;
        }

        private void ImportCalibration()
        {
            SuiteProps.StartWaitCursor();
            // The manager returns true when something was imported; only then is the dialog marked
            // modified.
            if (m_transducerManager.ImportCalibration(null))
            {
                m_isModified = true;
            }
        }

        private void ExportCalibration()
        {
            SuiteProps.StartWaitCursor();
            m_transducerManager.ExportCalibration(m_transducer, null);
        }

        private void Setup()
        {
            SuiteProps.Dialog.ShowDialog(new CalibrationSetupViewModel(m_settingsManager));
        }

        public OutputType OutputType
        {
            get { return m_outputType; }
            // Stores the value without raising a change notice; the Transducer setter and
            // UpdateTransducerOutputs raise "OutputType" themselves.
            set
            {
                if (value == m_outputType)
                {
                    return;
                }
                m_outputType = value;
            }
        }

        public IObservableCollection<OutputType> Outputs
        {
            get { return m_outputTypes; }
        }

        /// <summary>
        /// Lists every device output that accepts the current transducer. Unlike TransducerFilter,
        /// power state and the allowed-output restriction are not applied here. It needs
        /// m_transducer to be non-null.
        /// </summary>
        private void UpdateTransducerOutputs()
        {
            m_outputTypes.Clear();
            foreach (OutputType outputType in m_hardware.Device.Outputs)
            {
                if (outputType.CanAssignTransducer(m_transducer.Type, m_transducer.Flags))
                {
                    m_outputTypes.Add(outputType);
                }
            }

            // If the current output is not valid for the new transducer, the first valid output is
            // taken, or Undefined when there is none. If the output stays the same, a change notice is
            // still raised so the UI picks up the rebuilt list.
            if (!m_outputTypes.Any(o => o == OutputType))
            {
                if (m_outputTypes.Any())
                {
                    OutputType = m_outputTypes.First();
                }
                else
                {
                    OutputType = OutputType.Undefined;
                }
            }
            else
            {
                OnPropertyChanged("OutputType"); // at this stage just create a change for ui
            }
        }

        public Int32? Impedance
        {
            get { return m_impedance; }
            set { SetProperty(value, ref m_impedance); }
        }

        public IObservableCollection<Int32> Impedances
        {
            get { return m_impedances; }
        }

        /// <summary>
        /// Needs m_transducer to be non-null; a transducer without impedances leaves the list
        /// empty.
        /// </summary>
        private void UpdateImpedances()
        {
            m_impedances.Clear();
            if (m_transducer.Impedances != null)
            {
                foreach (var impedance in m_transducer.Impedances)
                {
                    m_impedances.Add(impedance);
                }
            }

            // With no impedances the selection is null. Otherwise the calibrated impedance is
            // used, or the first listed one if the calibration has none. Example: list {10, 40}
            // and no calibration impedance gives 10. The calibrated value is not checked against
            // the list.
            Impedance = !m_impedances.Any() ? (Int32?)null :
                m_transducer.Calibration?.Impedance ?? m_impedances.First();
        }

        public ITransducer Transducer
        {
            get { return m_transducer; }
            set
            {
                if (value == m_transducer)
                {
                    return;
                }
                m_transducer = value;

                // Assigning null keeps the old output and impedance lists and raises no notices.
                if (m_transducer == null)
                {
                    return;
                }

                // Outputs are rebuilt before the notices below, so the "OutputType" notice reports
                // the value chosen for the new transducer.
                UpdateTransducerOutputs();
                UpdateImpedances();
                OnPropertyChanged("Transducer");
                OnPropertyChanged("IsStereo");
                OnPropertyChanged("Earside");
                OnPropertyChanged("OutputType");
                OnPropertyChanged("Serial");
                OnPropertyChanged("CalibrationDate");
                OnPropertyChanged("DaysLeft");
            }
        }

        public Boolean IsStereo
        {
            // Reads m_transducer without a null check, so it is only meaningful once a transducer
            // is set.
            get { return !m_transducer.Flags.IsMono(); }
        }

        /// <summary>
        /// Ear side used for calibration: Both for a mono transducer, otherwise the selected side.
        /// </summary>
        private Earside ActualEarside
        {
            get
            {
                if (!IsStereo)
                {
                    return Earside.Both;
                }
                return Earside;
            }
        }

        public Earside Earside
        {
            get { return m_earside; }
            set
            {
                if (value == m_earside)
                {
                    return;
                }
                m_earside = value;
                OnPropertyChanged("Earside");
                OnPropertyChanged("IsStereo");
                OnPropertyChanged("Serial");
                OnPropertyChanged("CalibrationDate");
                OnPropertyChanged("DaysLeft");
            }
        }

        public IHardware Hardware
        {
            get { return m_hardware; }
        }

        public IObservableCollection<Earside> Earsides
        {
            get { return m_earsides; }
        }

        public String Serial
        {
            // Null when no transducer or calibration exists. It uses the selected side, not
            // ActualEarside.
            get { return m_transducer?.Calibration?.GetSerial(m_earside); }
            set
            {
                // Writes into the current transducer's calibration for the selected ear side and
                // raises a notice only when the value differs.
                if (value == m_transducer.Calibration.GetSerial(m_earside))
                {
                    return;
                }
                m_transducer.Calibration.SetSerial(m_earside, value);
                OnPropertyChanged("Serial");
            }
        }

        public String CalibrationDate
        {
            // Formatted as a long date in the current culture; null when there is no calibration.
            get { return m_transducer?.Calibration?.GetTime(m_earside).ToLongDateString(); }
        }

        public String DaysLeft
        {
            get
            {
                if (m_transducer?.Calibration == null)
                {
                    return Resources.Expired;
                }
                // The due point is the calibration time plus the configured period in months. days
                // is today's date minus that point, truncated toward zero. Example: due 10 days
                // after today gives -10, so "10" is returned. A due time at noon today gives -0.5,
                // truncated to 0, which counts as expired.
                Int32 days = (Int32)(DateTime.Now.Date - m_transducer.Calibration.GetTime(m_earside).AddMonths(m_calibrationSettings.CalibrationPeriod)).TotalDays;


                if (days >= 0)
                {
                    return Resources.Expired;
                }
                return (-days).ToString(CultureInfo.InvariantCulture);
            }
        }

        private void UpdateTitle()
        {
            // An undefined standard in the settings falls back to the manager's standard.
            AudStandard standard = m_calibrationSettings.AudStandard == AudStandard.Undefined ? m_transducerManager.Standard : m_calibrationSettings.AudStandard;
            Title = $"{standard} {SuiteProps.ResourceString("Calibration")}";
        }

        private void OnCalibrationSettingsPropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of the standard affects the title; other setting changes are ignored.
            if (e.PropertyName == nameof(CalibrationSettings.AudStandard))
            {
                UpdateTitle();
            }
        }

        public GenericSetupTabViewModel EnvironmentSetupPage => m_environmentSetupPage;

        private void ShowCalibrationInformation()
        {
            SuiteProps.Dialog.ShowDialog(new CalibrationInfoViewModel(m_calibrationSettings) {IsCalibrator = true});
        }


        /// <summary>
        /// A new command is built on each read. Unlike the dialog's Import button, ImportCommand is
        /// exposed even when outputs are restricted.
        /// </summary>
        public Command ExportCommand
        {
            get { return new Command(ExportCalibration); }
        }

        public Command ImportCommand
        {
            get { return new Command(ImportCalibration); }
        }

        protected override FrameworkElement GenerateView()
        {
            return new TransducerSelectView(this);
        }
    }
}
