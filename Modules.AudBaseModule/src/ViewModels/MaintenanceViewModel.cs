/*
 * Runs an audiometer's daily maintenance listening check as a dialog. For each calibrated
 * transducer selected for an enabled output, and each configured level above -100, it builds a
 * table line of frequency points, and it reloads today's saved results when the device matches.
 * Activate snapshots the audiometer and routes tone to the first transducer. The operator answers
 * each tone with the patient response button or the H and Space keys, while two shared timers turn
 * silence into a no-response and a held button into a distortion. Each answer marks cells,
 * alternates ears on two-channel outputs, and steps through frequencies, lines and transducers
 * with tone cues; FinishMaintenanceTesting then merges the results into AudMaintenanceData and
 * saves them. When the check is unfinished, Deactivate saves the remaining points as skipped, and
 * it restores the audiometer state it snapshotted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Common.Config.Suite;
using Common.Config.TestSettings.Common;
using Common.Data.External;
using Common.Icons;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SuiteTools;
using Cores.Core.Aud;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;
using Modules.AudBaseModule.Views;

namespace Modules.AudBaseModule.ViewModels
{
    /// <summary>
    /// The m_ fields below act as one state machine. m_checkStarted says whether a line is running;
    /// m_tableLineIndex, m_testingFrequency and m_currentChannel say which cell is sounding;
    /// m_transducerIndex says which transducer is routed.
    /// </summary>
    public class MaintenanceViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// Key passed with every telemetry start, end and event this dialog sends.
        /// </summary>
        private const string c_TelemetryKey = "AudMaintenance";

        private readonly IAudiometer m_audiometer;
        /// <summary>
        /// Two entries from the settings, low level first and high level second;
        /// InitializeTableLines makes one line per entry that is above -100.
        /// </summary>
        private readonly List<int> m_levels_AC;
        private readonly List<int> m_levels_BC;

        /// <summary>
        /// Lines are added in TreansducerMap order and, within a transducer, low level before high
        /// level, so a line's LineIndex equals its position here.
        /// </summary>
        private readonly ObservableCollection<MaintenanceTableLineViewModel> m_tableLines =
            new AsyncObservableCollection<MaintenanceTableLineViewModel>();

        private readonly BaseAudViewModel m_module;
        private readonly MaintenanceSettings m_settings;
        /// <summary>
        /// Holds only calibrated transducers of enabled outputs; its TreansducerMap order defines
        /// the transducer indexes used throughout this class.
        /// </summary>
        private readonly TransducerMapping m_transducerMapping;
        /// <summary>
        /// Sorted ascending in the constructor; GetNextSignalFrequency picks the AC or BC list from
        /// the current transducer's type.
        /// </summary>
        internal List<int> m_enabledACFrequencies;
        internal List<int> m_enabledBCFrequencies;
        /// <summary>
        /// Index into both TreansducerMap and Transducers, which share one order because
        /// Transducers is projected from the map.
        /// </summary>
        internal int m_transducerIndex = 0;

        /// <summary>
        /// Static and rebuilt per dialog instance; while it runs it measures how long the button is
        /// held, and its 2-second tick records a distortion.
        /// </summary>
        private static DispatcherTimer m_distortionTimer;
        /// <summary>
        /// Static; started by TimerResets(true) whenever a tone is presented, and on tick it
        /// records a no-response unless the button is held.
        /// </summary>
        private static DispatcherTimer m_noResponseTimer;

        /// <summary>
        /// Snapshot taken in Activate and restored in Deactivate, so the audiometer returns to the
        /// setup it had before the check.
        /// </summary>
        private AudiometerState m_audiometerState;
        /// <summary>
        /// True while a line is running; key presses and button events read it to decide between
        /// answering a tone and starting a line.
        /// </summary>
        private bool m_checkStarted;
        /// <summary>
        /// Either 0 or 1; selects which audiometer channel sounds. SwitchEar flips it with XOR, so
        /// two flips return it to 0.
        /// </summary>
        private int m_currentChannel = 0;
        /// <summary>
        /// True once results are saved, or when the loaded data has no untested point. Deactivate
        /// skips, saves and warns only while it is false, and the button handler ignores input
        /// while it is true.
        /// </summary>
        private bool m_finishedTest;
        private IList<int> m_frequencies;
        /// <summary>
        /// Set by a press before a line starts, so that only a full press and release starts the
        /// line; cleared each time the next tone is triggered.
        /// </summary>
        private bool m_hasBeenPressed = false;
        private bool m_isActive;
        /// <summary>
        /// Value of the button's IsEnabled when Activate ran, put back in Deactivate.
        /// </summary>
        private bool m_patientResponseEnabled;
        private bool m_showedSkipWarning;
        private bool m_showInstructions;
        /// <summary>
        /// Raised once per point that was not yet skipped when a whole line is skipped, so one line
        /// can add several; at 7 or more the service warning is shown once.
        /// </summary>
        private int m_skippedLines;
        private int m_tableLineIndex = 0;

        /// <summary>
        /// A value of 0 means no frequency has been chosen on the current line yet;
        /// GetNextSignalFrequency then starts from the lowest remaining frequency.
        /// </summary>
        private int m_testingFrequency = 0;
        private int m_testingLevel = 0;
        private IList<ITransducer> m_transducers;

        /// <summary>
        /// Builds everything from the stored MaintenanceSettings and the module's available
        /// outputs. When no calibrated transducer is found, it asks the base dialog to close with
        /// Cancel and sets m_finishedTest, so Deactivate neither saves nor warns.
        /// </summary>
        public MaintenanceViewModel(IAudiometer audiometer, BaseAudViewModel module)
        {
            m_title = Resources.MaintenanceTesting_Title;
            m_icon = new MaintenanceIcon();

            m_audiometer = audiometer;
            m_checkStarted = false;
            m_module = module;

            m_settings = SuiteProps.Resolve<ISettingsManager>().GetSetting<MaintenanceSettings>();
            // This call may show a warning box about unselected or uncalibrated transducers before
            // the dialog itself appears.
            m_transducerMapping = GetSelectedTransducers(m_settings, module.OutputsViewModel.AvailableOutputTypes);
            Transducers = m_transducerMapping.TreansducerMap.Select(a => a.Item2).ToList();
            if (Transducers.Count == 0)
            {
                m_finishedTest = true;
                base.Close(ButtonType.Cancel);
            }

            m_enabledACFrequencies = m_settings.EnabledACFrequencies.ToList();
            m_enabledBCFrequencies = m_settings.EnabledBCFrequencies.ToList();

            // Sorting here keeps every later Except result ascending, because Except keeps the
            // order of its first sequence.
            m_enabledACFrequencies.Sort();
            m_enabledBCFrequencies.Sort();

            m_levels_BC = new List<int>(2)
            {
                m_settings.BCLevelLow,
                m_settings.BCLevelHigh
            };

            m_levels_AC = new List<int>(2)
            {
                m_settings.ACLevelLow,
                m_settings.ACLevelHigh
            };

            // Column frequencies are the union of the AC list, the BC list, or both, depending on
            // which transducer kinds are present. For example, AC {250, 1000} and BC {500, 1000}
            // give {250, 500, 1000}.
            var freq = new List<int>();

            if (Transducers.Any(t => t.Type.IsAC()))
            {
                freq.AddRange(m_enabledACFrequencies);
            }

            if (Transducers.Any(t => t.Type.IsBC()))
            {
                freq.AddRange(m_enabledBCFrequencies);
            }

            freq = freq.Distinct().ToList();
            freq.Sort();

            Frequencies = freq;

            // Must follow the setup of Frequencies, the level lists and the mapping, because the
            // line view models are built from them.
            BuildTableLines();

            // The window's own close is disabled, so leaving goes through Close and its prompts.
            DisableSystemClose = true;

            Buttons.Clear();
            // Help is enabled only while the instructions are hidden, and the Back button,
            // labelled OK, only while they are shown; Close turns Back into hiding the
            // instructions.
            Buttons.Add(new DialogButton(ButtonType.Help, null, () => !ShowInstructions)
                {Label = Resources.Help, HorizontalAlignment = HorizontalAlignment.Left});
            Buttons.Add(new DialogButton(ButtonType.Back, null, () => ShowInstructions) {Label = Resources.Ok});
            Buttons.Add(new DialogButton(ButtonType.Cancel) {HorizontalAlignment = HorizontalAlignment.Right});
            // Opens the help topic for this check.
            HelpCommand = new Command(() => { module.ModuleController.ShowHelp("Aud.DailyCheck"); });
        }

        public IAudiometer Audiometer
        {
            get { return m_audiometer; }
        }

        public IList<int> Frequencies
        {
            get { return m_frequencies; }
            private set { SetProperty(value, ref m_frequencies); }
        }

        public int Level
        {
            get { return m_testingLevel; }
            private set { SetProperty(value, ref m_testingLevel); }
        }

        public bool ShowedSkipWarning
        {
            get => m_showedSkipWarning;
            internal set => SetProperty(value, ref m_showedSkipWarning);
        }

        public bool ShowInstructions
        {
            get => m_showInstructions;
            set
            {
                if (SetProperty(value, ref m_showInstructions))
                {
                    Update();
                }
            }
        }

        public int SkippedLines
        {
            get => m_skippedLines;
            internal set => SetProperty(value, ref m_skippedLines);
        }

        public IList<MaintenanceTableLineViewModel> TableLines
        {
            get { return m_tableLines; }
        }

        public IList<ITransducer> Transducers
        {
            get { return m_transducers; }
            private set { SetProperty(value, ref m_transducers); }
        }

        private ISignalChannel Channel0
        {
            get { return m_audiometer.Channels[0]; }
        }

        private ISignalChannel Channel1
        {
            get { return m_audiometer.Channels[1]; }
        }

        /// <summary>
        /// Follows m_currentChannel, so it names the other audiometer channel after each SwitchEar.
        /// </summary>
        private ISignalChannel SignalChannel
        {
            get { return m_audiometer.Channels[m_currentChannel]; }
        }

        private IPatientResponse PatientResponse
        {
            get { return m_audiometer.PatientResponse; }
        }

        /// <summary>
        /// Static entry point. It returns false only for a simulated device, and true otherwise,
        /// whether or not the dialog was shown. The dialog is shown when a calibrated transducer is
        /// selected for an enabled output and the check is due: nothing saved, a save from an
        /// earlier day, a manual open, a selected transducer missing from the saved data, or a
        /// different audiometer name or serial.
        /// </summary>
        public static bool Open(IAudiometer audiometer, BaseAudViewModel module, bool manualOpen = false)
        {
            //Do not show if simulated
            if (audiometer.Hardware.Device.IsSimulated)
            {
                return false;
            }

            // Loads the saved results of the last check; they are compared below with today's date
            // and with this device.
            var data = new AudMaintenanceData();
            data.Load();

            // Returns -1 when no calibrated selected transducer exists, and then no dialog opens;
            // this call can already show the transducer warning boxes.
            var unTestedCount = GetUntestedTransducersCount(data, module.OutputsViewModel.AvailableOutputTypes);
            // CompareOrdinal gives 0 for two nulls and a non-zero value when only one side is
            // null, so missing saved device details count as a mismatch unless the hardware value
            // is null too.
            var audiometerNameIsSame = string.CompareOrdinal(data?.Audiometer?.Name, audiometer.Hardware.Name) == 0;
            var audiometerSerialIsSame =
                string.CompareOrdinal(data?.Audiometer?.Serial, audiometer.Hardware.Device.Serial) == 0;

            if (unTestedCount != -1)
            {
                //First time, test date is old, audiometer or transducer not present.
                if (data.TestTime == DateTime.MinValue || data.TestTime.Date != DateTime.Today || manualOpen ||
                    unTestedCount > 0 ||
                    !audiometerNameIsSame || !audiometerSerialIsSame)
                {
                    // A new view model is built on each open, so the table is rebuilt from the
                    // saved data every time.
                    SuiteProps.Dialog.ShowDialog(new MaintenanceViewModel(audiometer, module));
                }
            }

            return true;
        }

        /// <summary>
        /// Back only hides the instructions. OK asks whether to clear all points; on yes it clears
        /// them and keeps the dialog open, and on no nothing happens. Any other button stops the
        /// timers and, if points are pending, asks once whether to skip them, cancelling the close
        /// on no; otherwise it saves the results and closes.
        /// </summary>
        public override void Close(ButtonType buttonType)
        {
            if (buttonType == ButtonType.Back)
            {
                ShowInstructions = false;
                return;
            }

            if (buttonType.IsOK())
            {
                var response = SuiteProps.QuestionMessageBox(Resources.MaintenanceTesting_MsgBox_Clear_Detail,
                    Resources.MaintenanceTesting_MsgBox_Clear_Title,
                    MessageBoxButton.YesNo);

                if (response)
                {
                    ClearAllTestPoints();
                    return;
                }
            }
            else if (!buttonType.IsOK())
            {
                TimerResets();

                foreach (var mtlvm in m_tableLines)
                {
                    // A point is pending when it is neither skipped, heard, no-response nor
                    // distorted. The same filter recurs in SkipTableLine,
                    // CheckFinishedMaintenanceTesting, FindNextActiveIndex,
                    // SetCurrentSignalChannel and the cell updates.
                    if (mtlvm.Points
                        .Where(s => s.SkipFrequency == false && s.Status == false && s.IsNoResponse != true &&
                                    s.IsDistorted != true)
                        .Select(ap => ap).FirstOrDefault() != null)
                    {
                        var response = SuiteProps.QuestionMessageBox(Resources.MaintenanceTesting_MsgBox_Exit_Detail,
                            Resources.MaintenanceTesting_MsgBox_Exit_Title,
                            MessageBoxButton.YesNo);

                        if (response)
                        {
                            // After this every unheard point is skipped, so no later line matches
                            // the pending filter and the question is not asked again.
                            SkipAllRemainingTestPoints();
                        }
                        else
                        {
                            //stop close
                            return;
                        }
                    }
                }

                // Saves before closing, so the skipped points are written together with today's
                // results.
                FinishMaintenanceTesting();
                base.Close(buttonType);
            }
        }

        /// <summary>
        /// Keyboard form of the button. While a line runs, H records heard and Space records
        /// distorted, and the next tone follows; otherwise H starts the next line. Returns true
        /// only when the key was used.
        /// </summary>
        public override bool HandleKeyDown(Key key, bool isRepeat)
        {
            // The button is disabled for the duration, so OnPatientResponsePropertyChanged ignores
            // button changes while the key is processed; each return path re-enables it.
            m_audiometer.PatientResponse.IsEnabled = false;

            if (m_checkStarted)
            {
                if (key == Key.H || key == Key.Space)
                {
                    // Stops a distortion wait started by a held button, so the key's answer is the
                    // only one recorded for this tone.
                    m_distortionTimer.Stop();

                    if (key == Key.H)
                    {
                        UpdateTestingCellStatus(ResponseType.Heard);
                    }
                    else if (key == Key.Space)
                    {
                        // Marks the cells distorted and plays the two-pulse distortion cue; unlike
                        // H, this path does not start the no-response timer itself.
                        ProcessDistortedAudio();
                    }

                    // Moves to the other ear or to the next frequency, which also presents the
                    // next tone.
                    TriggerNextSignalAudio();

                    m_audiometer.PatientResponse.IsEnabled = true;
                    return true;
                }
            }
            else
            {
                if (key == Key.H)
                {
                    // Starts the line at the next pending point, doing what a button press and
                    // release would do.
                    TriggerStartTestLine();

                    m_audiometer.PatientResponse.IsEnabled = true;
                    return true;
                }
            }

            m_audiometer.PatientResponse.IsEnabled = true;
            return false;
        }

        /// <summary>
        /// Toggles a whole line. When every point is already skipped, it restores them to untested,
        /// leaving ignored frequencies skipped. Otherwise it skips all points, counts them and
        /// warns once at 7; if this is the line under test, it ends the line and saves when nothing
        /// is pending anywhere.
        /// </summary>
        internal void SkipTableLine(MaintenanceTableLineViewModel line)
        {
            m_module.TelemetryControl?.Event(c_TelemetryKey, "SkipTableLine",
                new List<(string, object)> {("Level", line.Level.ToString())});

            // Cleared so that Deactivate again skips, saves and warns if the dialog closes without
            // finishing; the skip branch below may set it again through FinishMaintenanceTesting.
            m_finishedTest = false;

            if (line.Points.All(s => s.SkipFrequency == true))
            {
                foreach (var point in line.Points)
                {
                    var ignoreFrequency = point.IgnoreFrequency;
                    // IgnoreFrequency points stay skipped and keep their skip button hidden, as in
                    // ClearLine.
                    point.SkipFrequency = ignoreFrequency;
                    point.ShowSkipButton = !ignoreFrequency;
                }

                line.SkipBtnState = true;
            }
            else
            {
                foreach (var point in line.Points)
                {
                    if (point.SkipFrequency == false)
                    {
                        // Counts points, not lines: skipping a line with 8 untested points adds 8
                        // and reaches the warning at once.
                        m_skippedLines++;
                    }

                    point.IsNoResponse = false;
                    point.IsDistorted = false;
                    point.IsPresented = false;
                    point.SkipFrequency = true;
                    point.Status = false;
                    point.ShowSkipButton = false;
                }

                if (m_skippedLines >= 7 && !m_showedSkipWarning)
                {
                    m_showedSkipWarning = true;
                    SuiteProps.WarningMessageBox(Resources.MaintenanceTesting_SkipServiceWarning,
                        Resources.MaintenanceTesting_Title);
                }

                // SkipBtnState is false after a skip; it is set back to true when the line is
                // restored above or cleared in ClearLine.
                line.SkipBtnState = false;

                //Check for transition to next step on current line
                if (line.LineIndex == m_tableLineIndex)
                {
                    // Resetting the frequency and the started flag ends the running line, so the
                    // next press and release starts at the next pending line.
                    m_testingFrequency = 0;
                    m_checkStarted = false;

                    foreach (var mtlvm in m_tableLines)
                    {
                        if (mtlvm.Points
                            .Where(s => s.SkipFrequency == false && s.Status == false && s.IsNoResponse != true &&
                                        s.IsDistorted != true)
                            .Select(ap => ap).FirstOrDefault() != null)
                        {
                            // A point on some line is still pending, so results are not saved yet.
                            return;
                        }
                    }

                    //Test is finished write data (last table line was skipped)
                    FinishMaintenanceTesting();
                }
            }
        }

        internal TransducerMapping TransducerMapping
        {
            get { return m_transducerMapping; }
        }

        /// <summary>
        /// Guarded by m_isActive, so a second activation neither snapshots the audiometer again nor
        /// subscribes twice.
        /// </summary>
        protected override void Activate()
        {
            if (m_isActive)
            {
                return;
            }

            //Make sure test tones are stopped
            SignalChannel.IsSignalPresented = false;

            m_module.TelemetryControl?.EventStart(c_TelemetryKey);

            base.Activate();

            using (new SuspendUpdate(m_audiometer))
            {
                // The snapshot is taken before anything is changed, so Deactivate can restore the
                // setup from before the check; the module's selected test is deactivated before
                // the channels are rerouted.
                m_audiometerState = new AudiometerState(m_audiometer);

                m_module.SelectedTest.Deactivate(false);

                // Both channels start on the first mapped transducer with a tone signal, left ear
                // on channel 0 and right ear on channel 1.
                var defaultMap = m_transducerMapping.TreansducerMap.FirstOrDefault();

                m_audiometer.Channels[0].OutputChannel =
                    new OutputChannel(defaultMap.Item1, defaultMap.Item2, Earside.Left);
                m_audiometer.Channels[0].SignalType = SignalType.Tone;

                m_audiometer.Channels[1].OutputChannel =
                    new OutputChannel(defaultMap.Item1, defaultMap.Item2, Earside.Right);
                m_audiometer.Channels[1].SignalType = SignalType.Tone;
            }

            // Saved before the button is forced on below, so Deactivate can restore the user's own
            // setting.
            m_patientResponseEnabled = m_audiometer.PatientResponse.IsEnabled;

            // A fresh activation starts each line from its lowest remaining frequency.
            m_testingFrequency = 0;

            //Start
            UpdatePatientResponseButton(true);

            // The handler ignores events until m_isActive is set on the next line.
            PatientResponse.PropertyChanged += OnPatientResponsePropertyChanged;

            m_isActive = true;
        }

        /// <summary>
        /// The save path runs even when the dialog never became active: an unfinished check has its
        /// remaining points skipped and saved, and the user is told. Only an active dialog then
        /// undoes Activate: telemetry, base state, handler, button state, audiometer state and the
        /// selected test.
        /// </summary>
        protected override void Deactivate()
        {
            if (!m_finishedTest)
            {
                SkipAllRemainingTestPoints();
                FinishMaintenanceTesting();

                SuiteProps.MessageBox(Resources.MaintenanceTesting_MsgBox_Warn_Detail,
                    Resources.MaintenanceTesting_MsgBox_Warn_Title);
            }

            if (!m_isActive)
            {
                return;
            }

            m_module.TelemetryControl?.EventEnd(c_TelemetryKey);

            base.Deactivate();

            // Cleared before unsubscribing and before the button changes below, so the handler
            // ignores any event these raise.
            m_isActive = false;

            PatientResponse.PropertyChanged -= OnPatientResponsePropertyChanged;

            if (PatientResponse != null)
            {
                UpdatePatientResponseButton(false);
            }

            m_audiometer.PatientResponse.IsEnabled = m_patientResponseEnabled;

            // The restore is told whether channel 0 now carries a microphone signal; a null
            // channel counts as false.
            m_audiometerState.Restore(m_audiometer, m_audiometer.Channels[0]?.SignalType.IsMicrophone() == true);

            // Hands the audiometer back to the module's test that Activate deactivated.
            m_module.SelectedTest.Activate(false);
        }

        /// <summary>
        /// Null-safe because both timers are created lazily, by InitDistortionTimer and by
        /// TimerResets.
        /// </summary>
        private static void ClearTimers()
        {
            m_distortionTimer?.Stop();
            m_noResponseTimer?.Stop();
        }

        /// <summary>
        /// Turns the saved transducer selection into one keyed by output types this hardware has.
        /// Entries for outputs it lacks are folded in: SubPort selections join AC2 and
        /// UnaidedSpeaker selections join AidedSpeaker through MergeUnique, and any other missing
        /// output is dropped. Returns null when the hardware or a saved selection is absent.
        /// </summary>
        private static IDictionary<OutputType, IList<ITransducer>> FixSelectedTransducers(MaintenanceSettings settings)
        {
            if (AvailableOutputsHelper.Hardware == null || settings.SelectedTransducers == null)
            {
                return null;
            }

            var selectedTransducers = new Dictionary<OutputType, IList<ITransducer>>();
            // Outputs present on the connected hardware, as reported by AvailableOutputsHelper.
            var availableOutputTypes = AvailableOutputsHelper.TransducerOutputs.Cast<OutputType>();
            foreach (var sTrans in settings.SelectedTransducers)
            {
                if (availableOutputTypes.Contains(sTrans.Key))
                {
                    // Copied with ToList, so a later merge into this key does not change the
                    // settings' own list.
                    selectedTransducers[sTrans.Key] = sTrans.Value.ToList();
                }
                else
                {
                    if (sTrans.Key == OutputType.SubPort)
                    {
                        if (!selectedTransducers.ContainsKey(OutputType.AC2) ||
                            selectedTransducers[OutputType.AC2] == null)
                        {
                            selectedTransducers[OutputType.AC2] = new List<ITransducer>();
                        }

                        selectedTransducers[OutputType.AC2].MergeUnique(sTrans.Value);
                    }
                    else if (sTrans.Key == OutputType.UnaidedSpeaker)
                    {
                        if (!selectedTransducers.ContainsKey(OutputType.AidedSpeaker) ||
                            selectedTransducers[OutputType.AidedSpeaker] == null)
                        {
                            selectedTransducers[OutputType.AidedSpeaker] = new List<ITransducer>();
                        }

                        selectedTransducers[OutputType.AidedSpeaker].MergeUnique(sTrans.Value);;
                    }
                }
            }

            return selectedTransducers;
        }

        /// <summary>
        /// Walks the audiometer's output types in enum order and keeps every calibrated transducer
        /// selected for an enabled output, paired with that output. It shows at most one warning,
        /// then returns the pairs with flags for nothing selected and nothing calibrated; it
        /// returns null when the selection or the output list is missing.
        /// </summary>
        private static TransducerMapping GetSelectedTransducers(MaintenanceSettings settings,
            IObservableCollection<OutputType> audiometerAvailableOutputTypes)
        {
            var availableTransducers = FixSelectedTransducers(settings);
            // Ordering by enum value fixes the transducer order, and with it the order of the
            // table lines and the transducer-change cues.
            var availableOutputTypes = audiometerAvailableOutputTypes?.OrderBy(o => o);

            if (availableTransducers == null || availableOutputTypes == null)
            {
                return null;
            }

            var calibratedTransducers = new List<(OutputType, ITransducer)>();

            var foundCalibrated = false;
            var foundTransducers = false;

            foreach (var outputType in availableOutputTypes)
            {
                if (!settings.EnabledOutputs.Contains(outputType) ||
                    !availableTransducers.ContainsKey(outputType))
                {
                    continue;
                }

                foreach (var transducer in availableTransducers[outputType])
                {
                    if (transducer == null)
                    {
                        continue;
                    }

                    // A non-null selected transducer counts as found even when uncalibrated, but
                    // only calibrated ones enter the map. For example, a single uncalibrated
                    // headphone gives the calibration warning, while an empty selection gives the
                    // selection warning.
                    foundTransducers = true;

                    if (transducer.IsCalibrated)
                    {
                        foundCalibrated = true;
                        calibratedTransducers.Add((outputType, transducer));
                    }
                }
            }

            ShowTransducerWarnings(!foundCalibrated, !foundTransducers);

            return new TransducerMapping {TreansducerMap = calibratedTransducers, IsNotCalibrated = !foundCalibrated, IsNotSelected = !foundTransducers};
        }

        /// <summary>
        /// The selection warning takes precedence; the calibration warning shows only when
        /// something was selected.
        /// </summary>
        private static void ShowTransducerWarnings(bool showCalibrationWarning, bool showTransducerWarning)
        {
            if (showTransducerWarning)
            {
                SuiteProps.WarningMessageBox(Resources.MaintenanceTesting_NoSelectedTransducers,
                    Resources.MaintenanceTesting_Title);
                return;
            }

            if (showCalibrationWarning)
            {
                SuiteProps.WarningMessageBox(Resources.MaintenanceTesting_NoCalibratedTransducers,
                    Resources.MaintenanceTesting_Title);
            }
        }

        /// <summary>
        /// Counts selected calibrated transducers whose Id is not among the transducer IDs in the
        /// saved data, comparing IDs as strings. Returns -1 when there is no such transducer, for
        /// example with no settings, no outputs or no calibrated selection. Example: selected {A,
        /// B} with saved {A} gives 1.
        /// </summary>
        private static int GetUntestedTransducersCount(AudMaintenanceData data, IObservableCollection<OutputType> outputTypes)
        {
            var maintenanceSettings = SeldavexServiceProvider.Resolve<ISettingsManager>()?.GetSetting<MaintenanceSettings>();
            var selectedTransducerIds = new List<string>();
            var transducerMapping = GetSelectedTransducers(maintenanceSettings, outputTypes);
            selectedTransducerIds = transducerMapping?.TreansducerMap.Select(id => id.Item2.Id.ToString()).ToList();

            if (selectedTransducerIds == null || selectedTransducerIds.Count == 0)
            {
                return -1;
            }

            // A missing data object or transducer list counts as nothing tested, so every selected
            // transducer is untested.
            var testedTransducerIds = data?.Transducers?.Select(n => n.TransducerId) ?? new List<string>();

            // Except also removes duplicates, so a transducer selected on two outputs counts once.
            return selectedTransducerIds.Except(testedTransducerIds)
                .Count();
        }

        /// <summary>
        /// Plays a cue on channel 0 through the current transducer: a pause of delay ms, then count
        /// pulses, each beepDelay ms on and beepDelay ms off. It blocks the calling thread
        /// throughout; with the defaults that is 450 + 3 × 2 × 250 = 1950 ms. Bone conduction
        /// always plays at 40, whatever level is passed.
        /// </summary>
        private void Beep(int level = 60, int frequency = 1000, int count = 3, int delay = 450, int beepDelay = 250,
            Earside earside = Earside.Both)
        {
            // Stops both timers, so no response or distortion is recorded while the cue plays.
            TimerResets();

            var transducer = m_transducerMapping.TreansducerMap[m_transducerIndex];

            using (new SuspendUpdate(m_audiometer))
            {
                m_audiometer.Channels[0].IsSignalPresented = false;
                m_audiometer.Channels[1].IsSignalPresented = false;

                m_audiometer.Channels[0].OutputChannel =
                    new OutputChannel(transducer.Item1, transducer.Item2, earside);
                m_audiometer.Channels[0].SignalType = SignalType.Tone;
                m_audiometer.Channels[0].PulseType = PulseType.Continuous;

                if (m_audiometer.Channels[0].OutputChannel.Transducer.Type == TransducerType.BC)
                {
                    level = 40;
                }

                // The level is also capped at the channel's maximum for this frequency.
                SetMaxLevelAndFrequency(level, frequency, m_audiometer.Channels[0]);
            }

            Thread.Sleep(delay);

            for (var i = 0; i < count; i++)
            {
                m_audiometer.Channels[0].IsSignalPresented = true;

                //250ms seems to be a good interval for counting the beep pulses.
                Thread.Sleep(beepDelay);

                m_audiometer.Channels[0].IsSignalPresented = false;

                Thread.Sleep(beepDelay);
            }
        }

        /// <summary>
        /// Plays count tones through the current transducer on both ears, halving from 3952 Hz, or
        /// doubling from 494 Hz when ascending. With count 4 that is 3952, 1976, 988, 494 or the
        /// reverse. Each tone lasts delay ms, so the defaults block for 800 ms, and bone conduction
        /// plays at 40.
        /// </summary>
        private void BeepFrequency(int level = 60, int count = 4, int delay = 200, bool ascending = false)
        {
            TimerResets();

            int frequency;

            using (new SuspendUpdate(m_audiometer))
            {
                m_audiometer.Channels[0].IsSignalPresented = false;
                m_audiometer.Channels[1].IsSignalPresented = false;

                var transducer = m_transducerMapping.TreansducerMap[m_transducerIndex];
                m_audiometer.Channels[0].OutputChannel =
                    new OutputChannel(transducer.Item1, transducer.Item2, Earside.Both);
                m_audiometer.Channels[0].SignalType = SignalType.Tone;
                m_audiometer.Channels[0].PulseType = PulseType.Continuous;
                frequency = ascending ? 494 : 3952;

                if (m_audiometer.Channels[0].OutputChannel.Transducer.Type == TransducerType.BC)
                {
                    level = 40;
                }

                SetMaxLevelAndFrequency(level, frequency, m_audiometer.Channels[0]);
                m_audiometer.Channels[0].IsSignalPresented = true;
            }

            Thread.Sleep(delay);

            var freqScalar = ascending ? 2.0 : 0.5;

            for (var i = 1; i < count; ++i)
            {
                // Each step derives from the channel's current frequency; the int cast truncates,
                // which with the default count of 4 never drops a fraction.
                var tempFreq = (int) (m_audiometer.Channels[0].Frequency * freqScalar);

                SetMaxLevelAndFrequency(level, tempFreq, m_audiometer.Channels[0]);

                Thread.Sleep(delay);
            }

            m_audiometer.Channels[0].IsSignalPresented = false;
        }

        /// <summary>
        /// Turning on presents a pulsed tone on the chosen channel only and starts the no-response
        /// wait; turning off silences both channels. Either way, the chosen channel is left set to
        /// a pulsed tone.
        /// </summary>
        private void BeepPresentation(bool presentSignal, int onChannel = 0)
        {
            using (new SuspendUpdate(m_audiometer))
            {
                if (!presentSignal)
                {
                    m_audiometer.Channels[onChannel].IsSignalPresented = false;
                    m_audiometer.Channels[onChannel == 0 ? 1 : 0].IsSignalPresented = false;
                }
                else
                {
                    m_audiometer.Channels[onChannel].IsSignalPresented = presentSignal;
                    m_audiometer.Channels[onChannel == 0 ? 1 : 0].IsSignalPresented = !presentSignal;

                    TimerResets(true);
                }

                m_audiometer.Channels[onChannel].SignalType = SignalType.Tone;
                m_audiometer.Channels[onChannel].PulseType = PulseType.Pulse;
            }
        }

        /// <summary>
        /// Device name and serial; FinishMaintenanceTesting compares them with the saved data to
        /// decide between merging and replacing.
        /// </summary>
        private DeviceDetails BuildAudiometerContents()
        {
            return new DeviceDetails
            {
                Name = m_audiometer.Hardware.Name,
                Serial = m_audiometer.Hardware.Device.Serial
            };
        }

        /// <summary>
        /// Starts fresh lines when nothing was saved, when the save is from an earlier day, or when
        /// neither the name nor the serial of the saved audiometer matches. Otherwise today's saved
        /// results are reloaded into the lines. Instructions are shown on first use.
        /// </summary>
        private void BuildTableLines()
        {
            var maintenanceData = new AudMaintenanceData();
            maintenanceData.Load();

            ShowInstructions = maintenanceData.IsFirstTime;

            // first time using the daily check, or it's a different day.
            if (maintenanceData.TestTime == DateTime.MinValue || maintenanceData.TestTime.Date != DateTime.Now.Date)
            {
                InitializeTableLines();
            }
            else //continue data from the saved file...
            {
                //Sanity check is audiometer the same?
                if (maintenanceData.Audiometer.Name == Audiometer.Hardware.Name ||
                    maintenanceData.Audiometer.Serial == Audiometer.Hardware.Device.Serial)
                {
                    // Here a match on either name or serial is enough to reload, while
                    // FinishMaintenanceTesting merges only when both match and otherwise replaces
                    // the saved results.
                    InitializeTableLines(maintenanceData);
                }
                else
                {
                    //Audiometer Details do not match, this qualifies as an initial setup.
                    InitializeTableLines();
                }
            }
        }

        /// <summary>
        /// Converts a line's points into saved records, leaving out ignored frequencies. Failed
        /// means no response or distorted, and Passed is simply not Failed, so a skipped point is
        /// also recorded with Passed true and with Skipped set.
        /// </summary>
        private List<TestedPoint> BuildTestedPoints(List<MaintenancePointViewModel> points)
        {
            var skippedFrequencies = new List<TestedPoint>();

            foreach (var f in points.Where(f => !f.IgnoreFrequency))
            {
                var failed = f.IsNoResponse == true || f.IsDistorted == true;

                skippedFrequencies.Add(new TestedPoint
                {
                    Distorted = f.IsDistorted.GetValueOrDefault(),
                    Earside = f.Earside,
                    Failed = failed,
                    Frequency = f.Frequency.GetValueOrDefault(),
                    NoResponse = f.IsNoResponse.GetValueOrDefault(),
                    Passed = !failed,
                    Skipped = f.SkipFrequency.GetValueOrDefault()
                });
            }

            return skippedFrequencies;
        }

        private List<MaintenanceTestResult> BuildTestStatusContents()
        {
            var statuses = new List<MaintenanceTestResult>();

            foreach (var line in m_tableLines)
            {
                // A line is complete only when every point was heard or is ignored; skipped,
                // no-response or distorted points leave it incomplete.
                var completedPoint = line.Points.All(p => p.Status == true || p.IgnoreFrequency);
                var testedPoints = BuildTestedPoints(line.Points);

                statuses.Add(new MaintenanceTestResult
                {
                    Completed = completedPoint,
                    Level = line.Level,
                    TransducerMap = line.TransducerMap,
                    Points = testedPoints
                });
            }

            return statuses;
        }

        /// <summary>
        /// One record per mapped transducer, holding its output type as text, its Id and its
        /// calibration serial for both ears; FinishMaintenanceTesting merges these into the saved
        /// list.
        /// </summary>
        private List<TransducerDetails> BuildTransducerContents()
        {
            var details = new List<TransducerDetails>();

            foreach (var transducerMap in m_transducerMapping.TreansducerMap)
            {
                details.Add(new TransducerDetails
                {
                    OutputType = transducerMap.Item1.ToString(),
                    TransducerId = transducerMap.Item2.Id,
                    Serial = transducerMap.Item2.Calibration.GetSerial(Earside.Both)
                });
            }

            return details;
        }

        /// <summary>
        /// True when no line has a pending point; the index found is only compared with -1.
        /// </summary>
        private bool CheckFinishedMaintenanceTesting()
        {
            var finishedTest = false;
            int testingIdx = -1;

            for (var idx = 0; idx < m_tableLines.Count; ++idx)
            {
                //Check if there is a table line that needs tested
                if (m_tableLines[idx].Points
                    .Where(s => s.SkipFrequency == false && s.Status == false && s.IsNoResponse != true &&
                                s.IsDistorted != true)
                    .Select(ap => ap).ToList().Count > 0)
                {
                    testingIdx = idx;
                }
            }

            if (testingIdx == -1)
            {
                finishedTest = true;
            }

            return finishedTest;
        }

        /// <summary>
        /// For a single-channel output it presents the tone on channel 0 again straight away,
        /// restarting the no-response wait. For two-channel outputs it does nothing, and SwitchEar
        /// presents the next tone instead.
        /// </summary>
        private bool CheckIsMonophonic()
        {
            var isMonophonic = SignalChannel.OutputChannel.OutputType.IsMonophonic();

            if (isMonophonic)
            {
                using (new SuspendUpdate(m_audiometer))
                {
                    BeepPresentation(true);
                }
            }

            return isMonophonic;
        }

        /// <summary>
        /// Silences the current channel, stops both timers and returns to the state before any line
        /// started.
        /// </summary>
        private void StopTest()
        {
            SignalChannel.IsSignalPresented = false;

            TimerResets();

            m_testingFrequency = 0;
            m_checkStarted = false;
            m_currentChannel = 0;
        }

        /// <summary>
        /// Reached from the OK button's confirmation. Every counter and flag returns to its start
        /// value, every line is cleared, and the first transducer is routed to both channels at
        /// level 0.
        /// </summary>
        private void ClearAllTestPoints()
        {
            StopTest();

            m_tableLineIndex = 0;
            m_testingFrequency = 0;
            m_transducerIndex = 0;
            m_currentChannel = 0;
            m_skippedLines = 0;
            m_checkStarted = false;
            m_finishedTest = false;
            m_showedSkipWarning = false;

            foreach (var line in m_tableLines)
            {
                ClearLine(line);
            }

            UpdateActiveTransducer();
        }

        /// <summary>
        /// Returns every point to untested; ignored frequencies stay skipped and keep their skip
        /// button hidden.
        /// </summary>
        internal void ClearLine(MaintenanceTableLineViewModel line)
        {
            line.SkipEnabled = true;
            line.SkipBtnState = true;
            foreach (var points in line.Points)
            {
                var ignoreFrequency = points.IgnoreFrequency;
                points.IsNoResponse = false;
                points.IsDistorted = false;
                points.IsPresented = false;
                points.SkipFrequency = ignoreFrequency;
                points.ShowSkipButton = !ignoreFrequency;
                points.Status = false;
            }
        }

        private void DistortedAudioPresentation()
        {
            //Backup signal settings
            using (new SuspendUpdate(m_audiometer))
            {
                Channel0.IsSignalPresented = false;
                Channel1.IsSignalPresented = false;
            }

            // Both channels' output, signal, pulse, frequency and level are copied, because Beep
            // reroutes channel 0. The cue is two 750 ms pulses at level 60 and 1 kHz, blocking for
            // 450 + 2 × 2 × 750 = 3450 ms, and the copies are then written back.
            var outputChannel0 = m_audiometer.Channels[0].OutputChannel;
            var signalType0 = m_audiometer.Channels[0].SignalType;
            var pulseType0 = m_audiometer.Channels[0].PulseType;
            var frequency0 = m_audiometer.Channels[0].Frequency;
            var level0 = m_audiometer.Channels[0].Level;

            var outputChannel1 = m_audiometer.Channels[1].OutputChannel;
            var signalType1 = m_audiometer.Channels[1].SignalType;
            var pulseType1 = m_audiometer.Channels[1].PulseType;
            var frequency1 = m_audiometer.Channels[1].Frequency;
            var level1 = m_audiometer.Channels[1].Level;

            //Present warning
            Beep(60, 1000, 2, 450, 750);

            //Restore signal settings
            using (new SuspendUpdate(m_audiometer))
            {
                m_audiometer.Channels[0].OutputChannel = outputChannel0;
                m_audiometer.Channels[0].SignalType = signalType0;
                m_audiometer.Channels[0].PulseType = pulseType0;
                m_audiometer.Channels[0].Frequency = frequency0;
                m_audiometer.Channels[0].Level = level0;

                m_audiometer.Channels[1].OutputChannel = outputChannel1;
                m_audiometer.Channels[1].SignalType = signalType1;
                m_audiometer.Channels[1].PulseType = pulseType1;
                m_audiometer.Channels[1].Frequency = frequency1;
                m_audiometer.Channels[1].Level = level1;
            }
        }

        /// <summary>
        /// Fires when a tone got no answer within WaitSeconds. If the button is still held, the
        /// release path of the button handler decides instead; otherwise the cells are marked
        /// no-response and the next tone follows.
        /// </summary>
        private void ElapsedNoResponseTimer(object sender, EventArgs eventArgs)
        {
            //Timer elapsed, no response update cells.
            m_noResponseTimer.Stop();

            //Stop playing tone
            BeepPresentation(false);

            //Crucial Condition: We _NEED_ to make sure the user didn't press the button then don't. Skip it and move forward.
            if (!PatientResponse.IsPushed)
            {
                UpdateTestingCellStatus(ResponseType.NoResponse);
                TriggerNextSignalAudio();
            }
        }

        /// <summary>
        /// Returns the index of the first line with a pending point, or 0 when no line has one;
        /// both branches after the first match stop the loop.
        /// </summary>
        private int FindNextActiveIndex()
        {
            var idx = 0;
            var foundFirstTable = false;

            for (var lineIndex = 0; lineIndex < m_tableLines.Count; lineIndex++)
            {
                if (m_tableLines[lineIndex].Points
                        .Where(s => s.SkipFrequency == false && s.Status == false && s.IsNoResponse != true &&
                                    s.IsDistorted != true)
                        .Select(ap => ap)
                        .ToList().Count <= 0)
                {
                    continue;
                }

                if (!foundFirstTable)
                {
                    foundFirstTable = true;
                    idx = lineIndex;
                }

                var transducerIndex = m_transducers.FindIndex(t => t.Id == m_tableLines[lineIndex].TransducerId);
                if (m_transducerIndex != transducerIndex)
                {
                    //New transducer was found, break, do not continue.
                    break;
                }

                //If it is the same transducer, dont change the idx
                idx = lineIndex;
                break;
            }

            return idx;
        }

        /// <summary>
        /// Writes the current results, after stopping the timers and setting m_finishedTest. When
        /// saved data for the same name and serial is from today, it merges: unsaved transducers
        /// are appended, and each line's result either replaces the saved one with the same output
        /// type, transducer and level or is added. In any other case the saved device, transducers
        /// and results are replaced as a whole.
        /// </summary>
        private void FinishMaintenanceTesting()
        {
            m_finishedTest = true;

            //Stop timers
            ClearTimers();

            var existingData = new AudMaintenanceData();
            existingData.Load();

            //New tested Contents.
            var newDeviceDetails = BuildAudiometerContents();
            var newTransducerContents = BuildTransducerContents();
            var newTestedStatusContents = BuildTestStatusContents();

            if (existingData.Audiometer != null &&
                newDeviceDetails.Serial == existingData.Audiometer.Serial &&
                newDeviceDetails.Name == existingData.Audiometer.Name)
            {
                if (DateTime.Now.Date == existingData.TestTime.Date)
                {
                    //Create sanity list
                    var transducersInExistingList = existingData.Transducers.Select(n => new 
                        {TransducerId = n.TransducerId, OutputType = n.OutputType});

                    //Pick and choose all new transducers into the saved data
                    foreach (var newTransducers in newTransducerContents)
                    {
                        // Anonymous types compare by value, so Contains matches ID and output type
                        // together. The projection is lazy, so entries appended earlier in this
                        // loop are seen too.
                        if (transducersInExistingList.Contains(new 
                            {TransducerId = newTransducers.TransducerId, OutputType = newTransducers.OutputType}))
                        {
                            continue;
                        }
                        
                        existingData.Transducers.Add(new TransducerDetails
                        {
                            OutputType = newTransducers.OutputType,
                            TransducerId = newTransducers.TransducerId,
                            Serial = newTransducers.Serial
                        });
                    }
                    
                    //Add the latest result into the existing test status.
                    foreach (var testedPoint in newTestedStatusContents)
                    {
                        var foundResultIdx = existingData.TestStatus.FindIndex(np =>
                            np.TransducerMap.Item1 == testedPoint.TransducerMap.Item1
                            && np.TransducerMap.Item2 == testedPoint.TransducerMap.Item2
                            && np.Level == testedPoint.Level);

                        if (foundResultIdx == -1)
                        {
                            //Add new result.
                            existingData.TestStatus.Add(new MaintenanceTestResult
                            {
                                Completed = testedPoint.Completed,
                                TransducerMap = testedPoint.TransducerMap,
                                Level = testedPoint.Level,
                                Points = testedPoint.Points
                            });
                        }
                        else
                        {
                            // A line tested again today overwrites its earlier result; saved
                            // results for lines not in this dialog are kept.
                            existingData.TestStatus[foundResultIdx] = testedPoint;
                        }
                    }
                }
                else
                {
                    existingData.TestStatus = newTestedStatusContents;
                    existingData.Transducers = newTransducerContents;
                    existingData.Audiometer = newDeviceDetails;
                }
            }
            else
            {
                existingData.TestStatus = newTestedStatusContents;
                existingData.Transducers = newTransducerContents;
                existingData.Audiometer = newDeviceDetails;
            }

            existingData.Save();
        }

        /// <summary>
        /// Picks the next frequency on the current line. Frequencies that were heard, distorted, or
        /// skipped but not ignored are removed from the enabled AC or BC list, while no-response
        /// ones stay. It takes the lowest remaining when none was chosen or the last remaining one
        /// was just tested, otherwise the next higher one, and 0 when none fits. Example: enabled
        /// {500, 1000, 2000, 4000}, with 500 and 1000 heard and current 1000, gives 2000.
        /// </summary>
        private int GetNextSignalFrequency()
        {
            var passedFrequencies = m_tableLines[m_tableLineIndex].Points
                .Where(tf => tf.Status == true || (!tf.IgnoreFrequency && tf.SkipFrequency == true) ||
                             tf.IsDistorted == true)
                .Select(f => f.Frequency != null ? f.Frequency.GetValueOrDefault() : 0);

            List<int> remainingFreq;
            if (Transducers[m_transducerIndex].Type == TransducerType.BC)
            {
                remainingFreq = m_enabledBCFrequencies.Except(passedFrequencies).ToList();
            }
            else
            {
                remainingFreq = m_enabledACFrequencies.Except(passedFrequencies).ToList();
            }

            var lastFreq = remainingFreq.LastOrDefault();
            // Wrapping to the lowest is how MoveToNextFrequency detects the end of a line:
            // remaining {1000, 4000} with current 4000 returns 1000, which is not above the
            // previous frequency.
            if (m_testingFrequency == 0 || m_testingFrequency == lastFreq)
            {
                m_testingFrequency = remainingFreq.FirstOrDefault();
            }
            else
            {
                m_testingFrequency = remainingFreq.FirstOrDefault(f => f > m_testingFrequency);
            }

            return m_testingFrequency;
        }

        /// <summary>
        /// Also moves m_tableLineIndex to the next pending line; the level is that of the line's
        /// first point, or 0 when the line has no points.
        /// </summary>
        private double GetSignalLevel()
        {
            m_tableLineIndex = FindNextActiveIndex();

            var p = m_tableLines[m_tableLineIndex].Points.FirstOrDefault();

            return p != null ? p.Level.Value : 0.0;
        }

        /// <summary>
        /// Bone conduction transducers use the BC pair, and every other transducer uses the AC
        /// pair.
        /// </summary>
        private List<int> GetTransducerLevels(ITransducer t)
        {
            return t.Type.IsBC() ? m_levels_BC : m_levels_AC;
        }

        /// <summary>
        /// Where any point of a frequency was presented, every point at that frequency is skipped,
        /// including a heard one. For example, a heard left ear and a presented but unanswered
        /// right ear at 1000 Hz both end up skipped.
        /// </summary>
        private void IncompletePairingCorrection(List<MaintenancePointViewModel> points)
        {
            foreach (var grp in points.GroupBy(f => f.Frequency))
            {
                if (grp.Any(p => p.IsPresented == true))
                {
                    //skip all other frequencies (incomplete pair)
                    grp.ToList().ForEach(b => { b.SkipFrequency = true; });
                }
            }
        }
        
        /// <summary>
        /// The timer is static and is made again for each dialog instance, so its Tick is bound to
        /// the current instance's handler.
        /// </summary>
        private void InitDistortionTimer()
        {
            // The previous instance's timer is stopped before it is replaced, so its Tick, bound
            // to that instance, no longer fires; the new timer waits 2 seconds.
            if (m_distortionTimer == null || !ReferenceEquals(m_distortionTimer.Tag, this))
            {
                m_distortionTimer?.Stop();
                m_distortionTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(2.0),
                    Tag = this
                };
                m_distortionTimer.Tick += OnDistortionTimerTick;
            }
        }

        /// <summary>
        /// Creates one line per transducer and level above -100. With saved data, a line whose
        /// output type, transducer and level match a saved result is rebuilt from it, using the AC
        /// or BC frequency list for that output; all other lines start empty. m_finishedTest is
        /// then true only if no point has Status false.
        /// </summary>
        private void InitializeTableLines(AudMaintenanceData maintenanceData = null)
        {
            var idx = 0;

            foreach (var transducerMap in m_transducerMapping.TreansducerMap)
            {
                foreach (var level in GetTransducerLevels(transducerMap.Item2))
                {
                    // A level at or below -100 gets no line and uses up no index.
                    if (level <= -100)
                    {
                        continue;
                    }

                    if (maintenanceData != null)
                    {
                        //the chosen saved level + transducer map pair was found get it's index otherwise -1
                        var statusIndex = maintenanceData.TestStatus.FindIndex(n => n.TransducerMap.Item1 == transducerMap.Item1
                                                                     && n.TransducerMap.Item2 == transducerMap.Item2
                                                                     && n.Level == level);

                        if (statusIndex < 0)
                        {
                            m_tableLines.Add(new MaintenanceTableLineViewModel(this, idx, transducerMap, level,
                                Frequencies));
                        }
                        else
                        {
                            var isBcTransducers = maintenanceData.TestStatus[statusIndex].TransducerMap.Item1.IsBC();
                            var transducerFrequencies = isBcTransducers ? m_enabledBCFrequencies : m_enabledACFrequencies;

                            m_tableLines.Add(
                                new MaintenanceTableLineViewModel(this, maintenanceData.TestStatus[statusIndex], Frequencies,
                                    transducerFrequencies)
                                {
                                    LineIndex = idx
                                });
                        }
                    }
                    else
                    {
                        m_tableLines.Add(new MaintenanceTableLineViewModel(this, idx, transducerMap, level,
                            Frequencies));
                    }

                    // Only created lines advance idx, so LineIndex stays equal to the line's
                    // position in m_tableLines.
                    ++idx;
                }
            }

            //if no untested points remain, the test is considered completed.
            var untestedFound = false;
            foreach (var line in m_tableLines)
            {
                foreach (var point in line.Points)
                {
                    if (point.Status == false)
                    {
                        untestedFound = true;
                    }
                }
            }

            m_finishedTest = !untestedFound;
        }

        /// <summary>
        /// Returns true when the current line has no further frequency: either the next pick is not
        /// above the frequency now on the channel, or none is left. Otherwise both channels move to
        /// the new frequency and it returns false. With skippedTest set, the line is skipped
        /// instead.
        /// </summary>
        private bool MoveToNextFrequency(bool skippedTest)
        {
            if (skippedTest)
            {
                return SkippedTest();
            }

            var prevFrequency = SignalChannel.Frequency;
            m_testingFrequency = GetNextSignalFrequency();

            // Equal or lower means GetNextSignalFrequency wrapped, so the line is done; resetting
            // to 0 makes the next line start from its lowest frequency.
            if (prevFrequency >= m_testingFrequency)
            {
                m_testingFrequency = 0;
                return true;
            }

            //set a zero test frequency, still need to review next level.
            if (m_testingFrequency == 0)
            {
                return true;
            }

            using (new SuspendUpdate(m_audiometer))
            {
                // Only the frequency changes; the level set when the line started is kept.
                Channel0.Frequency = m_testingFrequency;
                Channel1.Frequency = Channel0.Frequency;
            }

            return false;
        }

        /// <summary>
        /// The button was held for 2 seconds: both timers stop and the sounding cells are recorded
        /// as distorted. The next tone follows when the button is released.
        /// </summary>
        private void OnDistortionTimerTick(object sender, EventArgs eventArgs)
        {
            TimerResets();

            ProcessDistortedAudio();
        }

        /// <summary>
        /// Reacts only to IsPushed changes of an enabled button on an active, unfinished dialog.
        /// During a line, a press starts the distortion timer, and the release records heard if
        /// that timer is still running and then triggers the next tone. Before a line, a press
        /// followed by a release starts it.
        /// </summary>
        private void OnPatientResponsePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (!m_isActive)
            {
                return;
            }

            if (!(sender is IPatientResponse response))
            {
                return;
            }

            if (string.CompareOrdinal(args.PropertyName, "IsPushed") != 0)
            {
                return;
            }

            if (!response.IsEnabled)
            {
                return;
            }

            //Timers control auto finish.
            if (m_finishedTest)
            {
                return;
            }

            //If the maintenance check has started we need to until the button is pressed to continue.
            if (m_checkStarted)
            {
                if (!response.IsPushed)
                {
                    // A running timer means the release came within 2 seconds. After a tick the
                    // cells are already distorted, and only the next tone is triggered.
                    if (m_distortionTimer.IsEnabled)
                    {
                        //Stop distortion timer and count as hard to hear. 
                        m_distortionTimer.Stop();

                        UpdateTestingCellStatus(ResponseType.Heard);
                    }

                    TriggerNextSignalAudio();
                }
                else
                {
                    // Restarts the 2-second countdown on each press.
                    m_distortionTimer.Start();
                }

                return;
            }

            //If maintenance check has not started, and the button was released, start the maintenance check
            if (!m_checkStarted && !response.IsPushed && m_hasBeenPressed)
            {
                // Checked before the press branch, so a release without an earlier press is
                // ignored.
                TriggerStartTestLine();
            }

            if (!m_checkStarted && response.IsPushed && !m_hasBeenPressed)
            {
                m_hasBeenPressed = true;
            }
        }

        /// <summary>
        /// Records the distortion without restarting the no-response wait, plays the cue, and
        /// reports frequency, level, transducer name and audiometer name to telemetry.
        /// </summary>
        private void ProcessDistortedAudio()
        {
            UpdateTestingCellStatus(ResponseType.Distorted, false);
            DistortedAudioPresentation();

            m_module.TelemetryControl?.Event(c_TelemetryKey, "Distortion",
                new List<(string, object)>
                {
                    ("Frequency", m_testingFrequency),
                    ("Level", m_testingLevel),
                    ("Transducer", m_transducers[m_transducerIndex].Name),
                    ("Audiometer", Audiometer.Hardware.Name)
                });
        }

        /// <summary>
        /// When the current line has a pending point and belongs to another transducer, switches
        /// m_transducerIndex to that transducer and reroutes both channels, which also sets their
        /// levels to 0.
        /// </summary>
        private void SetCurrentSignalChannel()
        {
            if (m_tableLines[m_tableLineIndex].Points
                    .Where(s => s.SkipFrequency == false && s.Status == false && s.IsNoResponse != true &&
                                s.IsDistorted != true)
                    .Select(ap => ap)
                    .FirstOrDefault() == null)
            {
                return;
            }

            var index = m_transducers.FindIndex(t => t.Id == m_tableLines[m_tableLineIndex].TransducerId);
            if (m_transducerIndex != index)
            {
                m_transducerIndex = index;
                UpdateActiveTransducer();
            }
        }

        private void SetLevelAndFrequency(double testingLevel)
        {
            using (new SuspendUpdate(m_audiometer))
            {
                // GetNextSignalFrequency must run after the transducer switch, because it chooses
                // the AC or BC list from m_transducerIndex.
                var nextFrequency = GetNextSignalFrequency();
                SetMaxLevelAndFrequency(testingLevel, nextFrequency, Channel0);
                SetMaxLevelAndFrequency(testingLevel, nextFrequency, Channel1);
            }
        }
        
        /// <summary>
        /// Never exceeds the channel's maximum for the frequency: asking for 80 where the maximum
        /// is 70 sets 70.
        /// </summary>
        private void SetMaxLevelAndFrequency(double level, int frequency, ISignalChannel signalChannel)
        {
            var maxLvl = Math.Min(level, signalChannel.GetMaxLevel(frequency));
            signalChannel.Frequency = frequency;
            signalChannel.Level = maxLvl;
        }

        /// <summary>
        /// Used when leaving early: every point not heard becomes skipped, then lines with a
        /// presented point have whole frequency groups skipped.
        /// </summary>
        private void SkipAllRemainingTestPoints()
        {
            foreach (var line in m_tableLines)
            {
                foreach (var point in line.Points)
                {
                    if (point.Status != true)
                    {
                        point.SkipFrequency = true;
                    }
                }

                if (line.Points.Any(p => p.IsPresented == true))
                {
                    IncompletePairingCorrection(line.Points);
                }
            }
        }

        /// <summary>
        /// Skips the current line, moves the index past it and always reports the line as done.
        /// </summary>
        private bool SkippedTest()
        {
            var testLine = m_tableLines[m_tableLineIndex];

            SkipTableLine(testLine);
            ++m_tableLineIndex;

            m_testingFrequency = 0;
            m_currentChannel = 0;

            return true;
        }

        /// <summary>
        /// The order matters. GetSignalLevel picks the line, SetCurrentSignalChannel routes its
        /// transducer and zeroes both levels, and only then are level and frequency set. The
        /// pending cells are then marked, and channel 0 presents the tone, which starts the
        /// no-response wait.
        /// </summary>
        private void StartMaintenanceCheck()
        {
            ShowInstructions = false;
            SignalChannel.IsSignalPresented = false;
            var nextLvl = GetSignalLevel();
            Level = (int) nextLvl;

            using (new SuspendUpdate(m_audiometer))
            {
                SetCurrentSignalChannel();
                SetLevelAndFrequency(nextLvl);
            }

            UpdateActiveCells();
            BeepPresentation(true);
        }

        /// <summary>
        /// Silences both channels, moves to the other channel and presents the tone there. Returns
        /// true when back on channel 0, meaning both ears have had their tone at this frequency.
        /// </summary>
        private bool SwitchEar()
        {
            using (new SuspendUpdate(m_audiometer))
            {
                //Switch to other earside
                BeepPresentation(false);
                m_currentChannel ^= 1;
                BeepPresentation(true, m_currentChannel);
            }

            return m_currentChannel == 0;
        }

        /// <summary>
        /// Always stops both timers; with presentSignal it starts the wait for a response. The
        /// static no-response timer is made again for each dialog instance and takes its interval
        /// from that instance's WaitSeconds.
        /// </summary>
        private void TimerResets(bool presentSignal = false)
        {
            // Stopping first means at most one no-response wait runs at a time.
            ClearTimers();

            if (presentSignal)
            {
                if (m_noResponseTimer == null || !ReferenceEquals(m_noResponseTimer.Tag, this))
                {
                    m_noResponseTimer = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromSeconds(m_settings.WaitSeconds),
                        Tag = this
                    };
                    m_noResponseTimer.Tick += ElapsedNoResponseTimer;
                }

                m_noResponseTimer.Start();
            }
        }

        /// <summary>
        /// Cue for a change of transducer: four descending tones on the transducer still selected,
        /// then the current channel is pointed at its left ear. m_transducerIndex is not changed
        /// here; SetCurrentSignalChannel applies the next line's transducer when that line starts.
        /// </summary>
        private void TriggerChangeTransducerAudio()
        {
            UpdatePatientResponseButton(false);
            m_checkStarted = false;

            //Do 4 pulses to indicated new transducer.
            BeepFrequency();

            using (new SuspendUpdate(m_audiometer))
            {
                m_audiometer.Channels[0].IsSignalPresented = false;

                var transducer = m_transducerMapping.TreansducerMap[m_transducerIndex];

                SignalChannel.OutputChannel =
                    new OutputChannel(transducer.Item1, transducer.Item2, Earside.Left);

                //Resume start
                UpdatePatientResponseButton(true);
            }
        }

        /// <summary>
        /// End-of-check cue. It returns to its caller at the await, so FinishMaintenanceTesting,
        /// called right after it, saves before the four ascending tones play about 500 ms later.
        /// </summary>
        private async void TriggerFinishedTestAudio()
        {
            SignalChannel.IsSignalPresented = false;
            UpdatePatientResponseButton(false); //Disable the button

            //Crucial: This MUST be here when this function is used. (Problems with timers)
            await Task.Delay(TimeSpan.FromMilliseconds(500));

            // m_checkStarted stays true during the delay and is cleared only here.
            m_checkStarted = false;
            BeepFrequency(ascending: true);

            using (new SuspendUpdate(m_audiometer))
            {
                m_audiometer.Channels[0].IsSignalPresented = false;

                var transducer = m_transducerMapping.TreansducerMap[m_transducerIndex];

                SignalChannel.OutputChannel =
                    new OutputChannel(transducer.Item1, transducer.Item2, Earside.Left);

                //Resume start
                UpdatePatientResponseButton(true);
            }
        }

        /// <summary>
        /// Runs after each answer. A single-channel output replays at once and moves on; a
        /// two-channel output switches ears and moves on only after both ears are done. When the
        /// line continues, the cells for the new tone are marked as presented.
        /// </summary>
        private void TriggerNextSignalAudio()
        {
            m_hasBeenPressed = false;

            Thread.Sleep(100); //Crutial to make graph match audio.e

            var isMonophonic = CheckIsMonophonic();

            var checkFinished = false;
            // With a single-channel output SwitchEar is not called, so m_currentChannel stays 0.
            if (isMonophonic || SwitchEar())
            {
                checkFinished = UpdateTestFrequencyStatus();
            }

            // When the line or the whole check has ended, the line and transducer cues take over
            // and no cell is marked.
            if (checkFinished == false)
            {
                //First update group where the inital tone were played.
                UpdateActiveCells();
            }
        }

        /// <summary>
        /// Cue for the next line on the same transducer: three beeps at 1 kHz, then the current
        /// channel is pointed back at the left ear and the button is re-enabled.
        /// </summary>
        private void TriggerNextTestAudio()
        {
            UpdatePatientResponseButton(false);
            m_checkStarted = false;

            //Do three beeps to indicate next table
            Beep();

            var transducer = m_transducerMapping.TreansducerMap[m_transducerIndex];

            SignalChannel.OutputChannel =
                new OutputChannel(transducer.Item1, transducer.Item2, Earside.Left);

            UpdatePatientResponseButton(true);
        }

        /// <summary>
        /// The distortion timer must exist before m_checkStarted is set, because the key and button
        /// handlers use it whenever a line is running.
        /// </summary>
        private void TriggerStartTestLine()
        {
            InitDistortionTimer();

            m_checkStarted = true;
            m_currentChannel = 0;

            StartMaintenanceCheck();
        }

        /// <summary>
        /// Chooses the cue between lines by comparing the next pending line's transducer with the
        /// current one. The caller gets control back at the await, and the cue starts about 500 ms
        /// later.
        /// </summary>
        private async void TriggerWorkflowAudio()
        {
            //Change transducer if necessary.
            var nextActiveIdx = FindNextActiveIndex();
            var transducerIndex = m_transducers.FindIndex(t => t.Id == m_tableLines[nextActiveIdx].TransducerId);

            SignalChannel.IsSignalPresented = false;

            //Crucial: This MUST be here when this function is used. (Problems with timers)
            await Task.Delay(TimeSpan.FromMilliseconds(500));

            if (m_transducerIndex != transducerIndex)
            {
                TriggerChangeTransducerAudio();
            }
            else
            {
                TriggerNextTestAudio();
            }
        }

        private void UpdateActiveCells()
        {
            var activeData = m_tableLines[m_tableLineIndex];
            // Once testing reaches a line, its per-point skip buttons are hidden.
            var activeType = m_tableLines[m_tableLineIndex]?.Points.Any(a => a.ShowSkipButton == true);

            if (activeType == true)
            {
                activeData?.Points.ForEach(a => { a.ShowSkipButton = false; });
            }

            // Answered cells leave this filter, so after each answer the first match at this
            // frequency moves on, which is how the second ear's cell becomes the presented one.
            var activeCells = m_tableLines[m_tableLineIndex]?.Points
                .Where(s => s.SkipFrequency == false && s.Status == false && s.IsNoResponse != true &&
                            s.IsDistorted != true &&
                            s.Frequency == m_testingFrequency)
                .Select(ap => ap);

            if (activeCells != null && activeCells.Any())
            {
                // A single-channel output sounds both ears together, so every pending cell at this
                // frequency is marked.
                if (SignalChannel.OutputChannel.OutputType.IsMonophonic())
                {
                    //If playing tones in 1-channel, show on both tables.
                    foreach (var c in activeCells)
                    {
                        c.IsPresented = true;
                    }
                }
                else
                {
                    //...otherwise use the first selected.
                    activeCells.FirstOrDefault().IsPresented = true;
                }
            }
        }

        /// <summary>
        /// Levels go to 0 first; both channels then take the current transducer, left ear on
        /// channel 0 and right ear on channel 1.
        /// </summary>
        private void UpdateActiveTransducer()
        {
            using (new SuspendUpdate(m_audiometer))
            {
                m_audiometer.Channels[0].Level = 0;
                m_audiometer.Channels[1].Level = 0;

                var output = m_transducerMapping.TreansducerMap[m_transducerIndex].Item1;

                m_audiometer.Channels[0].OutputChannel =
                    new OutputChannel(output, Transducers[m_transducerIndex], Earside.Left);
                m_audiometer.Channels[1].OutputChannel =
                    new OutputChannel(output, Transducers[m_transducerIndex], Earside.Right);
            }
        }

        /// <summary>
        /// Enables or disables the patient response button; OnPatientResponsePropertyChanged
        /// ignores events while it is disabled.
        /// </summary>
        private void UpdatePatientResponseButton(bool v)
        {
            PatientResponse.IsEnabled = v;
        }

        /// <summary>
        /// Returns true when the current line ended, after starting either the end-of-check cue
        /// with the save or the cue for the next line.
        /// </summary>
        private bool UpdateTestFrequencyStatus(bool skippedTest = false)
        {
            if (MoveToNextFrequency(skippedTest))
            {
                //Not found, next table line index, or end of the table line list.
                if (CheckFinishedMaintenanceTesting())
                {
                    //End of maintenance checking, move to next audio step.
                    TriggerFinishedTestAudio();
                    FinishMaintenanceTesting();

                    return true;
                }

                //Work towards the end of finishing all tables, move to next table or second to last audio step.
                TriggerWorkflowAudio();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Records one answer on the cells sounding now: exactly one of heard, no response and
        /// distorted is set, and IsPresented is cleared. Timers restart first, with a new
        /// no-response wait unless presentSignal is false.
        /// </summary>
        private void UpdateTestingCellStatus(ResponseType responseType, bool presentSignal = true)
        {
            TimerResets(presentSignal);

            var noResponse = responseType == ResponseType.NoResponse;
            var heard = responseType == ResponseType.Heard;
            var distorted = responseType == ResponseType.Distorted;

            var activeCells = m_tableLines[m_tableLineIndex].Points
                .Where(s => s.SkipFrequency == false && s.Status == false && s.IsNoResponse != true &&
                            s.IsDistorted != true &&
                            s.Frequency == m_testingFrequency)
                .Select(ap => ap)
                .ToList();

            if (activeCells != null && activeCells.Count > 0)
            {
                // Single-channel outputs mark every pending cell at this frequency, and other
                // outputs mark only the first, matching UpdateActiveCells.
                if (SignalChannel.OutputChannel.OutputType.IsMonophonic())
                {
                    //If table lines are combined update all cells otherwise update known table 0/1.
                    activeCells.ForEach(s => s.IsPresented = false);
                    activeCells.ForEach(s => s.Status = heard);
                    activeCells.ForEach(s => s.IsNoResponse = noResponse);
                    activeCells.ForEach(s => s.IsDistorted = distorted);
                }
                else
                {
                    activeCells.FirstOrDefault().IsPresented = false;
                    activeCells.FirstOrDefault().Status = heard;
                    activeCells.FirstOrDefault().IsNoResponse = noResponse;
                    activeCells.FirstOrDefault().IsDistorted = distorted;
                }
            }
        }

        protected override FrameworkElement GenerateView()
        {
            return new MaintenanceView(this);
        }

        #region Nested tytypes

        /// <summary>
        /// The three answers a sounding cell can receive; each one sets its own flag in
        /// UpdateTestingCellStatus.
        /// </summary>
        internal enum ResponseType
        {
            NoResponse,
            Distorted,
            Heard
        }

        #endregion
    }
}
