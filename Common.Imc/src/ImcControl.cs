/*
 * Serves IMC2 client commands by driving a real-ear measurement core and its hardware, and turns
 * the core's data and state changes back into IMC2 events. Commands check that the UI is not
 * shown, then call Activate, which opens the device and subscribes the handlers, and only then
 * change core settings or start a run. Data from the core goes through the percentile processor
 * and SendData to NewCurveReady. Finished results are stored in ImcData on the dispatcher thread,
 * and StoreData commits them. A one-shot timer sends heartbeats, and Shutdown (from Stop, a failed
 * heartbeat or a data send error) deactivates everything and closes the application.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;
using Common.Config.TestSettings.Rem;
using Common.Imc;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;
using Seldavex.Imc.ServerWrapper;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Cores.Core.Rem;
using Cores.RemProbeGuide;
using Himsa.IMC2.DataDefinitions;
using Microsoft.Win32;
using Enums = Common.Interfaces.Enums;

namespace Common.Imc
{
    /// <summary>
    /// One instance per session, published through the static Current in the constructor. Most
    /// client events are raised inside lock(this), so a heartbeat and a curve or end notification
    /// never reach the client at the same moment.
    /// </summary>
    public class ImcControl : IImcControlServer
    {
        /// <summary>
        /// Heartbeat period in milliseconds. It is used as the due time of a one-shot timer (period
        /// -1), and HeartbeatHandler re-arms the timer only after a heartbeat got through, so two
        /// heartbeats never run at once.
        /// </summary>
        private const int HEARTBEAT_INTERVAL = 4000;

        private readonly IModuleController m_moduleController;
        private readonly IRemCore m_remCore;
        private readonly ILogWindow m_logWindow;

        private Timer m_heartbeatTimer;
        /// <summary>
        /// Result slot given by StartMeasurement. It is passed to ImcData.Add when a measurement or
        /// MPO run stores its result, and stays -1 until the first StartMeasurement.
        /// </summary>
        private int m_measurementIndex = -1;
        /// <summary>
        /// Three states: true while the hardware is open and all handlers are subscribed, false
        /// after a failed Activate or after Deactivate, and null after Shutdown. Activate only
        /// returns early on true, so any other value makes the next command try again.
        /// </summary>
        private bool? m_isActive;
        private MeasurementConditions m_measurementConditions;
        private Earside m_earside;
        private TestId m_testId;
        private TMeasurementIdentification m_measurementIdentification;
        /// <summary>
        /// Starts as Busy and is set only by SetMeasurementConditions: OK unless a hard error
        /// occurred. PerformInSituCalibration refuses to run unless it is OK, so in-situ
        /// calibration needs accepted measurement conditions first.
        /// </summary>
        private IMC2RetParam m_status = IMC2RetParam.Busy;
        private readonly IHardwareDevice m_hardwareDevice;
        /// <summary>
        /// Built once in the constructor. It serves both as the list of signal types that
        /// SetMeasurementConditions accepts and as the reply to GetSignalProperties.
        /// </summary>
        private readonly List<SignalProperty> m_signals;
        /// <summary>
        /// Created again by each successful Activate, so it is null until the hardware has been
        /// activated once; StartTubeCalibration and StopMeasurement check for that.
        /// </summary>
        private PercentileProcessor m_percentileProcessor;
        private readonly ImcData m_data;
        /// <summary>
        /// True while an in-situ (open-fit) calibration run is in progress.
        /// OnRemCorePropertyChanged reads it to hold back MeasurementEnded when that run stops.
        /// </summary>
        private bool m_isCalibratingOpenFit = false;
        private readonly RemSettings m_remSettings;
        /// <summary>
        /// Present only between PrepareProbeGuide and CloseProbeGuide. While it is active,
        /// CanSendData is false and stable curves are not sent to the client.
        /// </summary>
        private RemProbeGuide m_probeGuide;
        private ITelemetryControl m_telemetryControl;

        /// <summary>
        /// When no core is passed in, ImcCreator builds one from the REM settings read just before.
        /// </summary>
        public ImcControl(IModuleController moduleController, IRemCore remCore = null)
        {
            m_moduleController = moduleController;

            // Settings are read first because CreateRemCore needs them, and the registry override
            // below changes the same settings object.
            m_remSettings = m_moduleController.SettingsManager.GetSetting<RemSettings>();
            
            m_remCore = remCore ?? ImcCreator.CreateRemCore(moduleController, m_remSettings);
            m_telemetryControl = SuiteProps.Resolve<ITelemetryControl>();

            // The debug flag is read from the local-machine key first and from the current-user
            // key only if that one did not turn it on. Only an integer DebugApi value other than 0
            // enables it; a missing key or a value that is not an integer leaves it off. Without
            // the flag m_logWindow stays null, and Log and LogFmt then do nothing.
            bool debugApi = false;
            using (var key = Registry.LocalMachine.OpenSubKey("Software\\SelviTix", false))
            {
                var regValue = key?.GetValue("DebugApi", 0);
                debugApi = regValue is int i && i != 0;
            }

            if (!debugApi)
            {
                using (var key = Registry.CurrentUser.OpenSubKey("Software\\SelviTix", false))
                {
                    var regValue = key?.GetValue("DebugApi", 0);
                    debugApi = regValue is int i && i != 0;
                }
            }
            if (debugApi)
            {

                m_logWindow = new LogWindow(Path.Combine(m_moduleController.Configuration.ErrorLogPath, "IMC.log"), true);
                Log("IMC2 Log started", ".ctor");
                Log(m_moduleController.Configuration.ProgramName + " " + m_moduleController.Configuration.VersionText, ".ctor");
            }

            // Optional per-program override of the free-field speaker output type. The RemFFType
            // string must parse as an OutputType name; a missing key, a missing value or a name
            // that does not parse leaves the setting as it was.
            using (var key = Registry.CurrentUser.OpenSubKey($"Software\\SelviTix\\{SuiteProps.Configuration.ProgramKey}\\Var", false))
            {
                if (key != null)
                {
                    var regValue = key.GetValue("RemFFType") as string;
                    if (Enum.TryParse<OutputType>(regValue, out var outputType))
                    {
                        m_remSettings.GeneralRemSettings.FFSpeakerSettings.OutputType = outputType;
                    }
                }
            }

            // Null when the controller has no REM hardware. Activate then fails and commands
            // answer NotInitialized.
            m_hardwareDevice = moduleController.GetHardware(ModuleId.Rem)?.Device;
            Current = this;

            m_signals = new List<SignalProperty>();
            // Adds one entry for each IMC2 signal type that maps to a known SignalType and skips
            // those that map to Unknown, so SetMeasurementConditions rejects the skipped ones.
            // Every entry advertises the same ranges: 125 to 12500 for frequency and 30 to 90 for
            // SPL level.
            foreach (TSignalType sigType in Enum.GetValues(typeof(TSignalType)))
            {
                var signal = sigType.ToSignal();
                if (signal == SignalType.Unknown)
                {
                    continue;
                }

                m_signals.Add(new SignalProperty
                {
                    SignalType = sigType,
                    SignalName = signal.ToString(),
                    FrequencyMin = 125,
                    FrequencyMax = 12500,
                    LevelSplMin = 30,
                    LevelSplMax = 90
                });
            }

            // ImcData shares this core. It collects finished results through Add and writes them
            // out when StoreData calls Store.
            m_data = new ImcData(m_moduleController, m_remCore);
        }

        /// <summary>
        /// Finalization goes through the same Shutdown path as Stop: it deactivates the hardware,
        /// stops heartbeats and asks the controller to close the application.
        /// </summary>
        ~ImcControl()
        {
            Shutdown();
        }

        /// <summary>
        /// Static handle to the live instance. The constructor sets it and Shutdown clears it.
        /// </summary>
        internal static ImcControl Current { get; private set; }

        internal IRemCore RemCore => m_remCore;
        private ILevelRegulator LevelRegulator => m_remCore.LevelRegulator;
        private IProbeResponseCalibrator TubeCalibrator => m_remCore.ProbeResponseCalibrator;
        private IOpenFitControl OpenFitControl => m_remCore.OpenFitControl;
        private IMpoControl MpoControl => RemCore.MpoControl;

        internal ImcData ImcData => m_data;

        private bool IsRunning => m_remCore.IsRunning;

        /// <summary>
        /// True only while the core is running and the tube calibrator is in its Calibrating state.
        /// </summary>
        private bool IsCalibrating => m_remCore.IsRunning && TubeCalibrator.State == TubeCalibratorState.Calibrating;

        public event Action<string> InSituCalibrationEnded;

        public event Action Heartbeat;

        public event Action<IEnumerable<MeasurementPoint>, MeasurementConditions, string> NewCurveReady;

        public event Action<string> MeasurementEnded;

        public event Action<TSide, string> TubeCalibrationEnded;

        public event Action<IMCErrorType, string> ErrorOccurred;

        public event Action<string> ExternalEventOccured;

        public event Action PrepareSystemEnded;

        /// <summary>
        /// Every Invoke helper marshals through this dispatcher, so ImcData and UI-bound state are
        /// only touched on its thread.
        /// </summary>
        internal Dispatcher Dispatcher => m_moduleController?.Dispatcher;

        /// <summary>
        /// Set by SetShowModuleEx once the module UI is shown. While it is true, client commands
        /// answer Busy and the core event handlers return at once, leaving the core to the UI.
        /// </summary>
        internal bool IsUiMode { get; set; }

        /// <summary>
        /// Runs the delegate on the dispatcher thread and waits for it. SetShowModule and
        /// SetMeasurementConditions use it to re-run themselves there and read back the boxed
        /// result.
        /// </summary>
        private object Invoke(Delegate method, params object[] parameters)
        {
            return Dispatcher.Invoke(method, parameters);
        }

        private void Invoke(Action action)
        {
            // Inline on the dispatcher's own thread, as Dispatcher.Invoke(Action) does; the
            // explicit form is one Mono's WindowsBase also has.
            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.Invoke(DispatcherPriority.Send, action);
            }
        }

        private void Invoke<T>(Action<T> action)
        {
            Dispatcher.Invoke(action);
        }

        private TResult Invoke<T, TResult>(Func<T, TResult> function)
        {
            return (TResult)Dispatcher.Invoke(function);
        }

        /// <summary>
        /// Raises Heartbeat under the instance lock. Having no subscriber still counts as success.
        /// An exception from any subscriber is taken as a lost client: the method logs it, shuts
        /// the whole session down and returns false so the timer is not re-armed.
        /// </summary>
        private bool SendHeartbeat()
        {
            try
            {
                lock (this)
                {
                    Heartbeat?.Invoke();
                    return true;
                }
            }
            catch
            {
            }
            Log("Hearbeat exception, exiting");
            Shutdown();
            return false;
        }

        /// <summary>
        /// Timer callback on a thread-pool thread. Once StartHeartbeats(false) or Shutdown has set
        /// the timer to null, the null-conditional call skips re-arming and heartbeats stop.
        /// </summary>
        private void HeartbeatHandler(object state)
        {
            if (SendHeartbeat())
            {
                m_heartbeatTimer?.Change(HEARTBEAT_INTERVAL, -1);
            }
        }

        /// <summary>
        /// Both sides are enabled for dual-side conditions; otherwise only the stored side is. For
        /// example, with m_earside Left this is true for Left and false for Right.
        /// </summary>
        private bool IsEarsideEnabled(Earside earside)
        {
            return m_earside.IsDualSide() || m_earside == earside;
        }

        /// <summary>
        /// For every test id except EvaidTestGUI the core stops on its own. For that one, the run
        /// goes on until StopMeasurement.
        /// </summary>
        private bool IsAutoStop => m_testId != TestId.EvaidTestGUI;

        /// <summary>
        /// Percentiles are computed only outside UI mode, not for EvaidTestGUI, and not while the
        /// tube calibrator is active.
        /// </summary>
        private bool IsPercentileEnabled => !IsUiMode && m_testId != TestId.EvaidTestGUI && TubeCalibrator.IsActive == false;

        /// <summary>
        /// Peak spectra only feed the percentile statistics and are never sent to the client as
        /// curves.
        /// </summary>
        private void OnPeakData(Earside earside, ProbePoint[] points)
        {
            if (IsUiMode)
            {
                return;
            }

            if (IsPercentileEnabled)
            {
                m_percentileProcessor.Process(earside, points);
            }
        }

        /// <summary>
        /// Stable curves are held back in UI mode, for EvaidTestGUI and while the probe guide is
        /// active.
        /// </summary>
        private bool CanSendData => !IsUiMode && m_testId != TestId.EvaidTestGUI && m_probeGuide?.IsActive != true;

        /// <summary>
        /// Stable curves pass the CanSendData gate. MPO curves come in through OnMpoData without it
        /// and are checked only against UI mode inside SendData.
        /// </summary>
        private void OnStableData(Earside earside, ProbePoint[] points)
        {
            if (!CanSendData)
            {
                return;
            }

            SendData(earside, points);
        }

        private void OnMpoData(Earside earside, ProbePoint[] points)
        {
            SendData(earside, points);
        }

        /// <summary>
        /// Packs one side's spectrum as an IMC2 curve. The conditions are rebuilt from the stored
        /// signal type and identification plus fixed values, which are the same ones
        /// SetMeasurementConditions normalizes to.
        /// </summary>
        private void SendData(Earside earside, ProbePoint[] points)
        {
            if (IsUiMode)
            {
                return;
            }
            if (points == null)
            {
                return;
            }

            // Signal level: microphone signals report the core's ReferenceLevel; other signals
            // report the core's Level rounded away from zero, so 64.5 becomes 65 and -64.5 becomes
            // -65, and either branch is then cast to int. Percentiles are attached only when
            // percentile processing is enabled.
            var mc = new MeasurementConditions
            {
                Side = (TSide)earside,
                Date = DateTime.Now,
                MeasurementIdentification = m_measurementIdentification,
                MeasurementMode = TMeasurementMode.measREM,
                ReferenceMicrophonePostion = TReferenceMicrophonePosition.rmpREMProbePosition,
                SignalType = m_measurementConditions.SignalType,
                SignalOutput = TSignalOutput.soOneSideOnly,
                TransducerType = TTransducerType.ttInsertPhone,
                SignalLevel = (int)(m_measurementConditions.SignalType.ToSignal().IsMicrophone() 
                    ? m_remCore.ReferenceLevel 
                    : Math.Round(m_remCore.Level, MidpointRounding.AwayFromZero)),
                Percentiles = IsPercentileEnabled ? m_percentileProcessor.Percentages?.ToArray() : null
            };

            // Every converted point is marked valid.
            var data = ToMeasurementPoints(points);

            // SetPercentiles runs before IsActive is set. On the first curve after the processor
            // was switched off (by tube calibration or StopMeasurement), the points therefore
            // carry no percentile values; later curves do.
            if (IsPercentileEnabled)
            {
                SetPercentiles(data, earside);
                m_percentileProcessor.IsActive = true;
            }

            lock (this)
            {
                NewCurveReady?.Invoke(data, mc, string.Empty);
            }
        }

        /// <summary>
        /// Percentile entry n belongs to point n. Up to three output percentiles are copied into
        /// Percentile1 to Percentile3, and slots beyond the ones available stay as they were. For
        /// example, OutputPercentiles {30.2, 45.0} sets Percentile1 to 30.2 and Percentile2 to
        /// 45.0, and leaves Percentile3 alone. Nothing is copied while the processor is inactive or
        /// has no results for the side.
        /// </summary>
        private void SetPercentiles(IList<MeasurementPoint> points, Earside earside)
        {
            if (m_percentileProcessor.IsActive)
            {
                var percentiles = m_percentileProcessor.GetPercentiles(earside);
                if (percentiles == null)
                {
                    return;
                }
                for (int n = 0; n < percentiles.Length; n++)
                {
                    var outputPercentiles = percentiles[n].OutputPercentiles;
                    if (outputPercentiles.Length > 0)
                    {
                        points[n].Percentile1 = (decimal)outputPercentiles[0];
                    }
                    if (percentiles[n].OutputPercentiles.Length > 1)
                    {
                        points[n].Percentile2 = (decimal)outputPercentiles[1];
                    }
                    if (percentiles[n].OutputPercentiles.Length > 2)
                    {
                        points[n].Percentile3 = (decimal)outputPercentiles[2];
                    }
                }
            }
        }

        /// <summary>
        /// Turns core state changes into client events. Only a stop of the core and an exceeded
        /// probe level limit are handled.
        /// </summary>
        private void OnRemCorePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (IsUiMode)
            {
                return;
            }

            switch (args.PropertyName)
            {
                case nameof(IRemHitCore.IsRunning):
                    // A change to running needs nothing; only the stop matters.
                    if (m_remCore.IsRunning)
                    {
                        return;
                    }

                    // Tube calibration and in-situ calibration report their ends through their own
                    // events, so MeasurementEnded is raised only for an ordinary run.
                    if (TubeCalibrator.IsActive == false && m_isCalibratingOpenFit == false)
                    {
                        Log("Measurement ended");
                        lock (this)
                        {
                            MeasurementEnded?.Invoke(string.Empty);
                        }
                    }


                    // The result is stored only for an ordinary measurement whose result is ready.
                    // MPO results are stored by OnMpoFinished. Invoke(Action) runs the Add on the
                    // dispatcher thread and waits for it.
                    if (TubeCalibrator.IsActive == false && RemCore.MpoControl.IsActive == false && m_remCore.IsResultReady)
                    {
                        Invoke(new Action(
                            () => m_data.Add(
                                m_testId, m_earside, m_measurementIndex)));
                    }

                    break;
                // The error is reported as USER_CLOSED while the lock is held, and the run is
                // stopped after that.
                case nameof(IRemHitCore.IsProbeLevelLimitExceeded):
                    lock (this)
                    {
                        Log("Maximum output level exceeded!");
                        SendErrorOccurred(IMCErrorType.USER_CLOSED);
                    }
                    m_remCore.Stop();
                    break;
            }
        }

        private void OnLevelRegulatorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (IsUiMode)
            {
                return;
            }

            switch (args.PropertyName)
            {
                case nameof(ILevelRegulator.State):
                    var state = LevelRegulator.State;
                    if (state == RegulationState.Ready)
                    {
                        return;
                    }
                    break;
                // The three regulation failures stop the core first and then report a HARDWARE
                // error with the regulator's text. A probe limit overload reports USER_CLOSED
                // first and then stops the core. All other error states are ignored.
                case nameof(ILevelRegulator.ErrorState):
                    var errorState = LevelRegulator.ErrorState;
                    switch (errorState)
                    {
                        case RegulationErrorState.TooMuchNoise:
                        case RegulationErrorState.CannotReachLevel:
                        case RegulationErrorState.NotIncreasing:
                            m_remCore.Stop();
                            SendErrorOccurred(IMCErrorType.HARDWARE, LevelRegulator.ErrorText);
                            return;
                        case RegulationErrorState.ProbeLimitOverload:
                            SendErrorOccurred(IMCErrorType.USER_CLOSED);
                            m_remCore.Stop();
                            return;
                    }
                    break;
            }
        }

        /// <summary>
        /// Only State changes matter; calibration value changes are ignored. Success and Failure
        /// both raise TubeCalibrationEnded and deactivate the calibrator. Failure also raises a
        /// CALIBRATION error with the same message, for example "Failed, Probe: Left". Cancelled is
        /// reported only while the calibrator is still active and does not deactivate it.
        /// </summary>
        private void OnTubeCalibratorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (IsUiMode)
            {
                return;
            }

            switch (args.PropertyName)
            {
                case nameof(IProbeResponseCalibrator.LeftCalibration):
                case nameof(IProbeResponseCalibrator.RightCalibration):
                case nameof(IProbeResponseCalibrator.InvalidCalibration):
                    break;
                case nameof(IProbeResponseCalibrator.State):
                    var state = TubeCalibrator.State;
                    switch (state)
                    {
                        case TubeCalibratorState.Calibrating:
                            break;
                        case TubeCalibratorState.Success:
                            lock (this)
                            {
                                TubeCalibrationEnded?.Invoke((TSide)TubeCalibrator.Earside, string.Empty);
                            }
                            Log("Tube calibration stopped: Success");
                            TubeCalibrator.Deactivate();
                            break;
                        case TubeCalibratorState.Failure:
                            lock (this)
                            {
                                var message = "Failed";
                                if (TubeCalibrator.InvalidCalibration != Earside.Undefined)
                                {
                                    message += $", Probe: {TubeCalibrator.InvalidCalibration}";
                                }
                                TubeCalibrationEnded?.Invoke((TSide)TubeCalibrator.Earside, message);
                                SendErrorOccurred(IMCErrorType.CALIBRATION, message);
                            }
                            Log($"Tube calibration stopped: Fail ({TubeCalibrator.InvalidCalibration})");
                            TubeCalibrator.Deactivate();
                            break;
                        case TubeCalibratorState.Cancelled:
                            lock (this)
                            {
                                if (TubeCalibrator.IsActive)
                                {
                                    TubeCalibrationEnded?.Invoke((TSide)TubeCalibrator.Earside, "Cancelled");
                                }
                                Log("Tube calibration stopped: Cancelled");
                            }
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Only protocol V2200 is accepted. Undefined and Original answer NotSupported, and any
        /// other value throws.
        /// </summary>
        public IMC2RetParam SetProtocolNo(IMC2CmdParamProtocolNo protocolNo)
        {
            Log(LogFmt(protocolNo));
            switch (protocolNo)
            {
                case IMC2CmdParamProtocolNo.Undefined:
                    return IMC2RetParam.NotSupported;
                case IMC2CmdParamProtocolNo.Original:
                    return IMC2RetParam.NotSupported;
                case IMC2CmdParamProtocolNo.V2200:
                    return IMC2RetParam.OK;
                default:
                    throw new ArgumentOutOfRangeException(nameof(protocolNo), protocolNo, null);
            }
        }

        /// <summary>
        /// Runs on the dispatcher thread and returns whether the requested mode is in effect. The
        /// core is stopped first, whatever mode was asked for.
        /// </summary>
        private bool SetShowModuleEx(ShowModuleEX data)
        {
            m_remCore.Stop();

            switch (data.ShowMode)
            {
                case ShowMode.FullUI:
                case ShowMode.PartialUI:
                case ShowMode.ResultsOnly:
                    if (IsUiMode)
                    {
                        return true;
                    }

                    // Heartbeats start before the UI is shown so the client is kept alive while
                    // the UI comes up. The second call inside the Rem branch sends one more
                    // heartbeat and re-arms the timer.
                    StartHeartbeats();
                    // The UI opens only when the REM module exists and ShowUI succeeds. Deactivate
                    // then releases the hardware and unsubscribes this class, the REM module is
                    // selected, and IsUiMode hands the core over to the UI.
                    if (m_moduleController.GetModuleIfAvailable(ModuleId.Rem) != null)
                    {
                        StartHeartbeats();
                        if (m_moduleController.ShowUI(true))
                        {
                            Deactivate();
                            m_moduleController.SelectedModule = m_moduleController.ShownModules.FirstOrDefault(
                                m => m.ModuleId == ModuleId.Rem);
                            IsUiMode = true;
                            return true;
                        }
                    }
                    else
                    {
                        Log("Cannot initialize UI");
                    }

                    // Any failure leaves UI mode off and returns false, which SetShowModule turns
                    // into Busy.
                    IsUiMode = false;
                    return false;
                // Off succeeds only while the UI is not shown. Once the UI is up, Off returns
                // false and the client gets Busy.
                case ShowMode.Off:
                    if (IsUiMode == false)
                    {
                        return true;
                    }

                    return false;

                default:
                    // Any other ShowMode value throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// When called off the dispatcher thread, the work is marshaled there and waited for. The
        /// reported DisplayMode is FullUI whenever UI mode is on, even for a PartialUI or
        /// ResultsOnly request, and Off otherwise.
        /// </summary>
        public IMC2RetParam SetShowModule(ShowModuleEX data, out ShowModule returnValue)
        {
            Log(LogFmt(data.ShowMode));
            if (m_moduleController.CheckAccess() == false)
            {
                var success = (bool)Invoke(new Func<ShowModuleEX, bool>(SetShowModuleEx), data);
                returnValue = new ShowModule
                {
                    DisplayMode = IsUiMode ? ShowMode.FullUI : ShowMode.Off
                };
                return success ? IMC2RetParam.OK : IMC2RetParam.Busy;
            }

            var result = SetShowModuleEx(data);
            returnValue = new ShowModule
            {
                DisplayMode = IsUiMode ? ShowMode.FullUI : ShowMode.Off
            };
            return result ? IMC2RetParam.OK : IMC2RetParam.Busy;
        }

        public IMC2RetParam GetCouplerCodes(out CouplerCodes couplerCodes)
        {
            Log();
            // DSL is the only coupler code reported.
            couplerCodes = new CouplerCodes
            {
                Codes = new List<TCouplerType> { TCouplerType.ctDSL }
            };
            return IMC2RetParam.OK;
        }

        public IMC2RetParam GetMeasurementTypes(out MeasurementTypes measurementTypes)
        {
            Log();
            // These seven measurement types are the full list given to the client.
            measurementTypes.MeasTypes = new List<TMeasurementType>
            {
                TMeasurementType.measREUR,
                TMeasurementType.measDIRECTSOUND,
                TMeasurementType.measOCERREUR,
                TMeasurementType.measPSPL,
                TMeasurementType.measPEAKSPL,
                TMeasurementType.measMPORLX,
                TMeasurementType.measMPOHLX
            };
            return IMC2RetParam.OK;
        }

        public IMC2RetParam GetUnaveragedData(out IEnumerable<IEnumerable<MeasurementPoint>> unaveragedData)
        {
            Log();
            unaveragedData = null;
            return IMC2RetParam.NotSupported;
        }

        public IMC2RetParam GetTargetCurve(out TargetCurve targetCurve)
        {
            Log();
            targetCurve = default;
            return IMC2RetParam.NotSupported;
        }

        public IMC2RetParam SetMaxSoundLevel(SoundLevel data, out string returnValue)
        {
            Log();

            ProbePoint[] points = null;
            var side = data.Side;

            // The client points are converted to probe points and sorted by frequency; if none are
            // given, points stays null.
            if (data.MeasurePoints != null)
            {
                points = data.MeasurePoints.Select(
                    p => new ProbePoint(p.Frequency, (double)p.Input, (double)p.Output)).OrderBy(p => p.Frequency).ToArray();
            }

            // A single point at frequency 0 sets one broadband limit: its Input becomes the
            // regulator's ProbeLimit and the side's per-frequency limits are cleared. For example,
            // {(0, 110, x)} gives ProbeLimit 110. Any other input clears ProbeLimit and sets the
            // sorted points, or null, as the per-frequency limits.
            if (points != null && points.Length == 1 && points[0].Frequency == 0)
            {
                m_remCore.LevelRegulator.ProbeLimit = points[0].Input;
                m_remCore.SetProbeLevelLimits((Earside)side, null);
            }
            else
            {
                m_remCore.LevelRegulator.ProbeLimit = null;
                m_remCore.SetProbeLevelLimits((Earside)side, points);
            }

            returnValue = null;
            // The log shows the lowest Output among the points, or "not set" when no points were
            // given.
            Log($"MaxLevel: {(points == null ? "not set" : (object)points.Min(p => p.Output))}");
            return IMC2RetParam.OK;
        }

        /// <summary>
        /// Checks each field of the client's conditions and writes accepted or default values back
        /// into mc. A soft error sets the result to NotSupported but still applies the settings. A
        /// hard error (unknown identification, measurement mode or signal output) also skips
        /// applying them to the core and sets m_status, which later blocks in-situ calibration.
        /// </summary>
        public IMC2RetParam SetMeasurementConditions(ref MeasurementConditions mc)
        {
            // Local log helpers: bReady logs the requested value of a field and bSet logs the
            // value that was applied.
            void bReady(string s, params object[] args) => Log(LogFmt(" " + s, args));
            void bSet(object s) => Log($"    ->{s}");

            if (IsUiMode)
            {
                Log("UI is active!");
                return IMC2RetParam.Busy;
            }

            var result = IMC2RetParam.OK;
            bool hardError = false;

            // Off the dispatcher thread, the method re-runs itself there through the synchronous
            // Invoke, and the result captured by the lambda is returned.
            if (!m_moduleController.CheckAccess())
            {
                Invoke(new Action<ImcControl, MeasurementConditions>((control, condition) =>
                {
                    result = control.SetMeasurementConditions(ref condition);
                }), this, mc);
                return result;
            }

            Log();

            // Conditions are accepted only when the hardware activates and no run is in progress.
            if (!Activate())
            {
                return IMC2RetParam.NotInitialized;
            }

            if (IsRunning)
            {
                bReady("Is running!");
                return IMC2RetParam.NotRunning;
            }

            // Closing the probe guide also stops the core before the new conditions are stored.
            if (m_probeGuide != null)
            {
                CloseProbeGuide();
            }

            m_measurementConditions = mc;
            bReady("Side", mc.Side);
            // A side outside the Left to Both range is replaced by Both in the stored conditions,
            // and m_earside is derived from those stored conditions.
            if (mc.Side < TSide.Left || mc.Side > TSide.Both)
            {
                m_measurementConditions.Side = TSide.Both;
            }

            m_earside = m_measurementConditions.Side.ToEarside();
            bSet(mc.Side);
            bReady("CouplerAdapter", mc.CouplerAdapter);
            // Only "no coupler adapter" is supported; any other adapter is reset and reported as a
            // soft error.
            if (mc.CouplerAdapter != TCouplerAdapter.caNone)
            {
                mc.CouplerAdapter = TCouplerAdapter.caNone;
                result = IMC2RetParam.NotSupported;
            }

            bSet(mc.CouplerAdapter);
            bReady("CouplerType", mc.CouplerType);
            // Unspecified, DSL and DSLQuick are accepted; anything else becomes DSLQuick with a
            // soft error.
            switch (mc.CouplerType)
            {
                case TCouplerType.ctUnspecified:
                case TCouplerType.ctDSL:
                case TCouplerType.ctDSLQuick:
                    break;
                default:
                    mc.CouplerType = TCouplerType.ctDSLQuick;
                    result = IMC2RetParam.NotSupported;
                    break;
            }

            bSet(mc.CouplerType);
            bReady("MeasurementIdentification", mc.MeasurementIdentification);
            // An identification that maps to no test id is a hard error. The reply falls back to
            // unspecified and the internal test id falls back to IMC.
            m_testId = mc.MeasurementIdentification.ToTestId();
            if (m_testId == TestId.Undefined)
            {
                mc.MeasurementIdentification = TMeasurementIdentification.miUnspecified;
                m_testId = TestId.IMC;
                result = IMC2RetParam.NotSupported;
                hardError = true;
            }

            m_measurementIdentification = mc.MeasurementIdentification;
            bSet(mc.MeasurementIdentification);
            bReady("MeasurementMode", mc.MeasurementMode);
            // REUR is accepted and mapped to REM without an error. Any other mode except REM is a
            // hard error.
            switch (mc.MeasurementMode)
            {
                case TMeasurementMode.measREUR:
                    mc.MeasurementMode = TMeasurementMode.measREM;
                    break;
                case TMeasurementMode.measREM:
                    break;
                default:
                    mc.MeasurementMode = TMeasurementMode.measREM;
                    result = IMC2RetParam.NotSupported;
                    hardError = true;
                    break;
            }

            bSet(mc.MeasurementMode);
            bReady("MeasurementResolution", mc.MeasurementResolution);
            // Unspecified resolution becomes full resolution without an error; an unknown value
            // becomes full resolution with a soft error.
            switch (mc.MeasurementResolution)
            {
                case TMeasurementResolution.mrUnspecified:
                    mc.MeasurementResolution = TMeasurementResolution.mrFull;
                    break;
                case TMeasurementResolution.mrFull:
                case TMeasurementResolution.ThirdOctave:
                case TMeasurementResolution.mrLoss:
                case TMeasurementResolution.SiztOctave:
                    break;
                default:
                    mc.MeasurementResolution = TMeasurementResolution.mrFull;
                    result = IMC2RetParam.NotSupported;
                    break;
            }

            bSet(mc.MeasurementResolution);
            bReady("ReferenceMicrophonePostion", mc.ReferenceMicrophonePostion);
            // Unspecified and Both are moved to the probe position without an error; an unknown
            // value is moved there with a soft error.
            switch (mc.ReferenceMicrophonePostion)
            {
                case TReferenceMicrophonePosition.rmpUnspecified:
                    mc.ReferenceMicrophonePostion = TReferenceMicrophonePosition.rmpREMProbePosition;
                    break;
                case TReferenceMicrophonePosition.rmpBoth:
                    mc.ReferenceMicrophonePostion = TReferenceMicrophonePosition.rmpREMProbePosition;
                    break;
                case TReferenceMicrophonePosition.rmpREMProbePosition:
                    break;
                default:
                    mc.ReferenceMicrophonePostion = TReferenceMicrophonePosition.rmpREMProbePosition;
                    result = IMC2RetParam.NotSupported;
                    break;
            }

            bSet(mc.ReferenceMicrophonePostion);
            bReady("SignalOutput", mc.SignalOutput);
            // Only one-sided output is supported. Unspecified maps to it, and any other value is a
            // hard error.
            switch (mc.SignalOutput)
            {
                case TSignalOutput.soUnspecified:
                    mc.SignalOutput = TSignalOutput.soOneSideOnly;
                    break;
                case TSignalOutput.soOneSideOnly:
                    break;
                default:
                    mc.SignalOutput = TSignalOutput.soOneSideOnly;
                    result = IMC2RetParam.NotSupported;
                    hardError = true;
                    break;
            }

            bSet(mc.SignalOutput);
            bReady("TransducerType", mc.TransducerType);
            // Unspecified becomes insert phone; any other transducer is a soft error.
            switch (mc.TransducerType)
            {
                case TTransducerType.ttUnspecified:
                    mc.TransducerType = TTransducerType.ttInsertPhone;
                    break;
                case TTransducerType.ttInsertPhone:
                    break;
                default:
                    mc.TransducerType = TTransducerType.ttInsertPhone;
                    result = IMC2RetParam.NotSupported;
                    break;
            }

            bSet(mc.TransducerType);
            bReady("SignalType", mc.SignalType);
            // EvaidTestGUI always uses a pure tone, whatever the client asked for. A signal
            // missing from m_signals is reported back as nstStationary with a soft error, and
            // signalType stays Undefined, which is then applied to the core when there is no hard
            // error.
            var signalType = SignalType.Undefined;
            var signal = mc.SignalType;
            if (m_testId == TestId.EvaidTestGUI)
            {
                signal = TSignalType.PureTone;
            }
            if (m_signals.Any(n => n.SignalType == signal))
            {
                signalType = signal.ToSignal();
                if (signalType == SignalType.Unknown)
                {
                    signal = TSignalType.nstUnspecified;
                }
            }
            else
            {
                signal = TSignalType.nstUnspecified;
            }
            if (signal == TSignalType.nstUnspecified)
            {
                mc.SignalType = TSignalType.nstStationary;
                result = IMC2RetParam.NotSupported;
            }

            bSet(mc.SignalType);

            bReady("AveragingTime", mc.AveragingTime);
            bReady("AveragingType", mc.AveragingType);
            // LWAV is folded into linear averaging without an error; VWAV, LP1 and no averaging
            // pass unchanged.
            switch (mc.AveragingType)
            {
                case TAveragingType.atLinear:
                case TAveragingType.atLWAV:
                    mc.AveragingType = TAveragingType.atLinear;
                    break;
                case TAveragingType.atVWAV:
                case TAveragingType.atLP1:
                case TAveragingType.atNoavg:
                    break;
                default:
                    mc.AveragingType = TAveragingType.atLinear;
                    result = IMC2RetParam.NotSupported;
                    break;
            }

            bSet(mc.AveragingType);

            // Vocal effort is applied even when a hard error blocks the other core settings below.
            m_remCore.VocalEffort = mc.VocalEffort.ToVocalEffort();
            bReady(nameof(mc.VocalEffort), mc.VocalEffort);

            // With a hard error none of these core settings change, so the core keeps the previous
            // conditions.
            if (!hardError)
            {
                m_remCore.TestSignal.SignalType = signalType;
                // A file-based signal needs loaded wave tracks. Without them the signal is
                // reported back as stationary, cleared in the core and raised as an error event.
                if (signalType.IsFile())
                {
                    if (m_remCore.TestSignal.WavePlayer?.Tracks?.Any() != true)
                    {
                        bReady($"Error: No media files for signal {signalType}");
                        mc.SignalType = TSignalType.nstStationary;
                        m_remCore.TestSignal.SignalType = SignalType.Undefined;
                        result = IMC2RetParam.NotSupported;
                        SendErrorOccurred(IMCErrorType.EVENT_NAME, $"No media files for signal {signalType}");
                    }
                }

                bReady("Level", mc.SignalLevel);
                // For EvaidTestGUI the MPO control gets the same target level as the level
                // regulator.
                LevelRegulator.TargetLevel = mc.SignalLevel;
                if (m_testId == TestId.EvaidTestGUI)
                {
                    MpoControl.TargetLevel = mc.SignalLevel;
                }

                // Client percentages are copied into the processor; an empty or missing list
                // clears them, so no percentiles are computed.
                for (int n = 0; n < 2; n++)
                {
                    if (mc.Percentiles?.Length > 0)
                    {
                        m_percentileProcessor.Percentages = mc.Percentiles.ToArray();
                    }
                    else
                    {
                        m_percentileProcessor.Percentages = null;
                    }
                }

                bReady("SignalDuration", mc.SignalDuration);
                m_remCore.MeasurementTime = mc.SignalDuration;
                m_remCore.OctaveBands = mc.MeasurementResolution.ToOctaveDivider();
                m_remCore.AveragingMode = mc.AveragingType.ToAveragingMode();
                // An averaging time of -1 means none is set (null). Other values are milliseconds
                // turned into seconds, for example 500 becomes 0.5.
                m_remCore.AveragingTime = mc.AveragingTime == -1 ? (double?)null : mc.AveragingTime / 1000.0;
                m_remCore.ProbeGainHint = m_testId.ToGainHint();
            }

            // m_status reflects only hard errors; the returned result also carries soft errors.
            m_status = hardError ? IMC2RetParam.NotSupported : IMC2RetParam.OK;
            Log(LogFmt(result, hardError ? " (HardError)" : " (SoftError)"));
            return result;
        }

        public IMC2RetParam SetComment(string comment)
        {
            Log(comment);
            // The journal text is set on the dispatcher thread, and the call waits for it.
            Invoke(new Action(() =>
            {
                m_data.Journal.SetText(comment);
            }));
            return IMC2RetParam.OK;
        }

        /// <summary>
        /// In-situ open-fit mode is refused when a playable signal is set but open fit has not been
        /// calibrated. Otherwise the mode is passed on as suppress 0 (open fit on); every other
        /// mode gives suppress 1 (open fit off).
        /// </summary>
        public IMC2RetParam MeasurementMode(TMeasurementCalibrationMode measurementCalibrationMode)
        {
            Log(LogFmt(measurementCalibrationMode));
            if (IsUiMode)
            {
                Log("UI is active!");
                return IMC2RetParam.Busy;
            }

            bool openFit = measurementCalibrationMode == TMeasurementCalibrationMode.cmOpenFitInSitu;

            if (openFit)
            {
                if (m_measurementConditions.SignalType.CanPlay() && OpenFitControl.IsCalibrated == false)
                {
                    Log(LogFmt("OpenREM requested but not calibrated: OcerCalibrationMissing"));
                    return IMC2RetParam.OcerCalibrationMissing;
                }
            }

            return SuppressInSituCalibration(openFit ? 0 : 1);
        }

        public IMC2RetParam SetTargetCurve(TargetCurve targetCurve)
        {
            Log("Not supported");
            return IMC2RetParam.NotSupported;
        }

        /// <summary>
        /// This maps client curve codes to the data-set ids that ImcData stores: the measured REUR
        /// is kept under its measurement's id (RealEarUnaidedResponse.ToTestId). No other code's
        /// curve is stored; codes not listed map to Undefined, and ClearCurve skips them.
        /// </summary>
        private TestId CurveTypeCodeToTestId(TCurveTypeCode code)
        {
            switch (code)
            {
                case TCurveTypeCode.ctMeasuredREUR:
                    return TestId.RECD.ToDataSetId();
                default:
                    return TestId.Undefined;
            }
        }

        /// <summary>
        /// With null, every stored curve is cleared for both sides. Otherwise each listed curve is
        /// cleared at its index, and codes that map to Undefined are skipped. The reply is OK
        /// either way.
        /// </summary>
        public IMC2RetParam ClearCurve(ClearCurves clearCurves)
        {
            Log();
            if (IsUiMode)
            {
                Log("UI is active!");
                return IMC2RetParam.Busy;
            }

            if (clearCurves == null)
            {
                m_data.Clear(TestId.Undefined, Earside.Both);
            }
            else
            {
                foreach (var (index, curveTypeCode) in clearCurves.Curves)
                {
                    var testId = CurveTypeCodeToTestId(curveTypeCode);
                    if (testId != TestId.Undefined)
                    {
                        m_data.Clear(testId, Earside.Both, index);
                    }
                }
            }

            return IMC2RetParam.OK;
        }

        public IMC2RetParam ShowSide(TSide earSide)
        {
            Log(LogFmt(earSide));
            return IMC2RetParam.NotSupported;
        }

        /// <summary>
        /// Percentile processing is switched off before calibration. Probes that are not ready
        /// still return OK; the client then gets TubeCalibrationEnded with the reason and an
        /// END_VALIDATE error, posted later through the dispatcher.
        /// </summary>
        public IMC2RetParam StartTubeCalibration(ProbeCalibration probeCalibration)
        {
            Log(LogFmt(probeCalibration.Side));

            if (IsUiMode)
            {
                Log("Cannot perform, UI is active!");
                return IMC2RetParam.Busy;
            }

            if (Activate() == false)
            {
                return IMC2RetParam.NotInitialized;
            }

            if (IsRunning)
            {
                return IMC2RetParam.NotRunning;
            }

            var earside = probeCalibration.Side.ToEarside();
            Log(LogFmt("Start tube calibration", earside));
            if (m_percentileProcessor != null)
            {
                m_percentileProcessor.IsActive = false;
            }

            if (IsReady(earside, text =>
            {
                TubeCalibrationEnded?.Invoke((TSide)earside, text);
            }) == false)
            {
                return IMC2RetParam.OK;
            }

            TubeCalibrator.Activate();
            // Removing the handler before adding it keeps exactly one subscription when
            // calibration is started again and again.
            TubeCalibrator.PropertyChanged -= OnTubeCalibratorPropertyChanged;
            TubeCalibrator.PropertyChanged += OnTubeCalibratorPropertyChanged;
            // A start failure is reported as an INVALID_PARAMETER error with the exception
            // message, and the client gets Busy.
            if (TubeCalibrator.Start(out var exception, earside) == false)
            {
                SendErrorOccurred(IMCErrorType.INVALID_PARAMETER, exception.Message);
                return IMC2RetParam.Busy;
            }

            return IMC2RetParam.OK;
        }

        public IMC2RetParam PerformInSituCalibration(int enabled)
        {
            Log(LogFmt(enabled));
            if (IsUiMode)
            {
                Log("Cannot perform, UI is active!");
                return IMC2RetParam.Busy;
            }

            if (Activate() == false)
            {
                return IMC2RetParam.NotInitialized;
            }

            if (IsRunning)
            {
                return IMC2RetParam.NotRunning;
            }

            // Measurement conditions must have been accepted without a hard error first.
            if (m_status != IMC2RetParam.OK)
            {
                Log($"Cannot perform, status is {m_status}");
                return IMC2RetParam.NotSupported;
            }

            Log(LogFmt("Start Open Fit calibration", enabled));
            // m_earside is the side of the stored measurement conditions, where the run starts.
            if (IsReady(m_earside, text => InSituCalibrationEnded?.Invoke(text)) == false)
            {
                return IMC2RetParam.OK;
            }

            // Any non-zero value turns open fit on and starts a calibration run. Zero only turns
            // open fit off, starts nothing and still returns OK.
            bool active = enabled != 0;

            OpenFitControl.IsActive = active;

            if (active)
            {
                // The old calibration is cleared, and the flag is set before the core starts so
                // that its stop does not raise MeasurementEnded. The run stops by itself on the
                // stored side.
                OpenFitControl.ClearCalibration();
                m_isCalibratingOpenFit = true;
                m_remCore.ProcessRms = true;
                if (StartRemCore(true, m_measurementConditions.Side.ToEarside()) == false)
                {
                    return IMC2RetParam.Busy;
                }
            }

            return IMC2RetParam.OK;
        }

        /// <summary>
        /// The test signal is reset before every start. A failed start raises an INVALID_PARAMETER
        /// error with the core's exception message and returns false.
        /// </summary>
        private bool StartRemCore(bool autoStop, Earside earside)
        {
            m_remCore.TestSignal.Reset();
            if (m_remCore.Start(out var exception, autoStop, earside) == false)
            {
                SendErrorOccurred(IMCErrorType.INVALID_PARAMETER, exception.Message);
                return false;
            }

            return true;
        }

        public IMC2RetParam SuppressInSituCalibration(int suppress)
        {
            Log(LogFmt(suppress));
            if (IsUiMode)
            {
                Log("UI is active!");
                return IMC2RetParam.Busy;
            }

            if (Activate() == false)
            {
                return IMC2RetParam.NotInitialized;
            }

            // Suppress 0 turns open fit on; any other value turns it off.
            OpenFitControl.IsActive = suppress == 0;
            return IMC2RetParam.OK;
        }

        /// <summary>
        /// Mirrors the open-fit IsCalibrating flag into m_isCalibratingOpenFit. When calibration
        /// ends, InSituCalibrationEnded is raised with a null message.
        /// </summary>
        private void OnOpenFitPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsUiMode)
            {
                return;
            }

            if (e.PropertyName == nameof(IOpenFitControl.IsCalibrating))
            {
                if (OpenFitControl.IsCalibrating == false)
                {
                    m_isCalibratingOpenFit = false;
                    lock (this)
                    {
                        InSituCalibrationEnded?.Invoke(null);
                    }
                    Log("Open Fit calibration ended");
                }
                else
                {
                    m_isCalibratingOpenFit = true;
                }
            }
        }

        /// <summary>
        /// Does nothing once active. Missing or simulated hardware sets the flag to false. A device
        /// that opens but is not connected returns false without changing the flag. Success creates
        /// a new percentile processor, activates the core and subscribes every handler that
        /// Deactivate later removes.
        /// </summary>
        private bool Activate()
        {
            if (m_isActive == true)
            {
                return true;
            }

            Log();

            if (m_hardwareDevice == null || m_hardwareDevice.IsSimulated)
            {
                m_isActive = false;
                return false;
            }

            Log("Device: " + m_hardwareDevice.Hardware.Name);

            try
            {
                if (!m_hardwareDevice.IsOpen)
                {
                    m_hardwareDevice.Open();
                }

                if (!m_hardwareDevice.IsConnected)
                {
                    return false;
                }

                m_percentileProcessor = new PercentileProcessor { ProcessLtas = false };

                m_remCore.Activate();
                m_remCore.PropertyChanged += OnRemCorePropertyChanged;
                m_remCore.OnPeakData += OnPeakData;
                m_remCore.OnStableData += OnStableData;
                RemCore.MpoControl.Finished += OnMpoFinished;
                RemCore.MpoControl.DataAvailable += OnMpoData;
                LevelRegulator.PropertyChanged += OnLevelRegulatorPropertyChanged;
                OpenFitControl.PropertyChanged += OnOpenFitPropertyChanged;

                m_isActive = true;
                m_hardwareDevice.DeviceError += OnHardwareError;

                // The current state of both probes is pushed to the client once, as if just
                // discovered, before live state changes are subscribed.
                if (m_remCore.ProbeStateMonitor != null)
                {
                    for (var side = 0; side < 2; side++)
                    {
                        OnProbeMonitorStateChanged(IRemProbeStateMonitor.StateChange.Discovered, side.ToEarside(), m_remCore.ProbeStateMonitor);
                    }
                    m_remCore.ProbeStateMonitor.StateChanged += OnProbeMonitorStateChanged;
                }
                m_telemetryControl?.EventStart("IMCRun", action: null, args: new List<(string, object)>()
                {
                    ("Hardware", m_hardwareDevice.Hardware.Id)
                });
                return true;
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
                // The error is raised from a one-shot thread-pool timer 5 ms later, not inside the
                // failing command call, which returns NotInitialized.
                new Timer(state => ErrorOccurred?.Invoke(IMCErrorType.EVENT_NAME, ex.ToString()), null, 5, -1);
            }

            m_isActive = false;
            return false;
        }

        /// <summary>
        /// Reverses Activate only while it is active: it stops the core, removes the handlers,
        /// deactivates the core and disposes the device. Exceptions are only logged, and the flag
        /// ends up false in any case.
        /// </summary>
        private void Deactivate()
        {
            if (m_isActive != true)
            {
                return;
            }

            Log();

            try
            {
                m_remCore.Stop();
                if (m_remCore.ProbeStateMonitor != null)
                {
                    m_remCore.ProbeStateMonitor.StateChanged -= OnProbeMonitorStateChanged;
                }
                m_hardwareDevice.DeviceError -= OnHardwareError;
                m_remCore.OnPeakData -= OnPeakData;
                m_remCore.OnStableData -= OnStableData;
                RemCore.MpoControl.Finished -= OnMpoFinished;
                RemCore.MpoControl.DataAvailable -= OnMpoData;
                LevelRegulator.PropertyChanged -= OnLevelRegulatorPropertyChanged;
                OpenFitControl.PropertyChanged -= OnOpenFitPropertyChanged;

                m_remCore.Deactivate();
                m_hardwareDevice.Dispose();
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }

            m_telemetryControl?.EventEnd("IMCRun");
            m_isActive = false;
        }

        /// <summary>
        /// Clears all stored data and raises PrepareSystemEnded from a one-shot timer 5 ms later,
        /// so the event comes after OK has been returned. Heartbeats start right after that event.
        /// </summary>
        public IMC2RetParam PrepareSystem(PrepareSystem prepareSystem)
        {
            Log();

            if (Activate() == false)
            {
                SendErrorOccurred(IMCErrorType.INVALID_PARAMETER, "No hardware connected");
                return IMC2RetParam.NotInitialized;
            }

            m_data.ClearAll();

            new Timer(state =>
            {
                lock (this)
                {
                    PrepareSystemEnded?.Invoke();
                    Log("PrepareSystemEnded invoked");
                }

                StartHeartbeats();
                Log("Hearbeat started");
            }, null, 5, -1);

            return IMC2RetParam.OK;
        }

        /// <summary>
        /// Starting creates the timer once in a disabled state, sends one heartbeat at once and
        /// arms the next. Calling it again sends another heartbeat and re-arms. Stopping disables
        /// the timer and drops it.
        /// </summary>
        private void StartHeartbeats(bool start = true)
        {
            if (start)
            {
                if (m_heartbeatTimer == null)
                {
                    m_heartbeatTimer = new Timer(HeartbeatHandler, null, -1, -1);
                }
                SendHeartbeat();
                m_heartbeatTimer.Change(HEARTBEAT_INTERVAL, -1);
            }
            else
            {
                m_heartbeatTimer?.Change(-1, -1);
                m_heartbeatTimer = null;
            }
        }

        /// <summary>
        /// Only the core's IsReady decides the result. The probe monitor only adds to the message
        /// the names of sides in earside whose probe is not ready; for example, Both with only the
        /// right probe missing gives "Right".
        /// </summary>
        private bool IsReady(Earside earside, Action<string> onEnded)
        {
            var strMissing = string.Empty;

            if (m_remCore.ProbeStateMonitor != null)
            {
                for (var n = 0; n < 2; n++)
                {
                    if (!earside.Includes(n))
                    {
                        continue;
                    }

                    if (m_remCore.ProbeStateMonitor.IsReady(n.ToEarside()))
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(strMissing))
                    {
                        strMissing += ", ";
                    }
                    strMissing += n.ToEarside().ToString();
                }
            }

            if (m_remCore.IsReady(earside) == false)
            {
                var text = "Device is not ready.";
                if (!string.IsNullOrEmpty(strMissing))
                {
                    text += " Wating for probes to connect: " + strMissing;
                }

                // The end notification and END_VALIDATE error are posted to the dispatcher and
                // sent after a 250 ms sleep, so they arrive after the command has returned.
                Log($"\t- RemCore cannot start, not ready");
                // Close message to client
                m_moduleController.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Thread.Sleep(250);
                    onEnded?.Invoke(text);
                    SendErrorOccurred(IMCErrorType.END_VALIDATE, text);
                }));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts a measurement on the side of the stored measurement conditions; its result is
        /// stored at the given index when it ends. Not-ready probes return OK and reach the client
        /// later as a measurement end plus an END_VALIDATE error.
        /// </summary>
        public IMC2RetParam StartMeasurement(int index)
        {
            Log(LogFmt(index));
            if (IsUiMode)
            {
                Log("UI is active!");
                return IMC2RetParam.Busy;
            }

            if (Activate() == false)
            {
                return IMC2RetParam.NotInitialized;
            }

            if (IsRunning)
            {
                return IMC2RetParam.NotRunning;
            }

            // The index and side are stored before the readiness check; the side is taken again
            // from the stored conditions.
            m_measurementIndex = index;
            m_earside = m_measurementConditions.Side.ToEarside();
            if (IsReady(m_earside, text => MeasurementEnded?.Invoke(text)) == false)
            {
                return IMC2RetParam.OK;
            }

            // EvaidTestGUI runs do not stop by themselves; all others do.
            return StartRemCore(IsAutoStop, m_earside) ? IMC2RetParam.OK : IMC2RetParam.Busy;
        }

        /// <summary>
        /// Stops the core and switches off percentile and MPO processing, then forces a garbage
        /// collection. It answers OK even when nothing was running.
        /// </summary>
        public IMC2RetParam StopMeasurement(int index)
        {
            Log(LogFmt(index));
            if (IsUiMode)
            {
                Log("UI is active!");
                return IMC2RetParam.Busy;
            }

            if (Activate() == false)
            {
                Log("\t- No hardware connected");
                return IMC2RetParam.NotInitialized;
            }

            m_remCore.Stop();

            if (m_percentileProcessor != null)
            {
                m_percentileProcessor.IsActive = false;
            }

            RemCore.MpoControl.IsActive = false;
            GC.Collect();

            return IMC2RetParam.OK;
        }

        /// <summary>
        /// Answers Busy when there is nothing to store, when Store fails or when it throws.
        /// </summary>
        public IMC2RetParam StoreData()
        {
            Log(m_data.HaveData ? "(have data)" : "(no data available)");
            if (IsUiMode)
            {
                // we need this to keep the system responcive
                return IMC2RetParam.OK;
            }

            try
            {

                if (!m_data.HaveData)
                {
                    return IMC2RetParam.Busy;
                }

                return m_data.Store() ? IMC2RetParam.OK : IMC2RetParam.Busy;
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }

            return IMC2RetParam.Busy;
        }

        /// <summary>
        /// In UI mode, checks on the dispatcher thread whether a modal dialog is open. If so, it
        /// refuses to close, sends POC_USER_CLOSED, stops heartbeats and leaves the session
        /// running.
        /// </summary>
        public void Stop()
        {
            Log();
            if (IsUiMode && Dispatcher != null)
            {
                var modal = Dispatcher.Invoke(() => System.Windows.Interop.ComponentDispatcher.IsThreadModal);
                if (modal)
                {
                    Log($"Attempt to close with modal thread");
                    SendErrorOccurred(IMCErrorType.POC_USER_CLOSED, $"Cannot close, modal dialog is active");
                    StartHeartbeats(false);
                    return;
                }
            }

            Shutdown();
        }

        /// <summary>
        /// Order matters: the hardware and handlers are released first, then heartbeats stop,
        /// Current and the log are cleared, the active flag becomes null and the application is
        /// asked to close.
        /// </summary>
        private void Shutdown()
        {
            Log();
            Deactivate();
            StartHeartbeats(false);
            Current = null;
            m_logWindow?.SafeClose();
            m_isActive = null;
            m_moduleController.CloseApplication();
        }

        /// <summary>
        /// Passes the data to the extension handler; any exception becomes Busy.
        /// </summary>
        public IMC2RetParam CustomCommand(ref object data)
        {
            Log();
            try
            {
                return ImcExtensions.ProcessExtensionCommand(ref data);
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
                return IMC2RetParam.Busy;
            }
        }

        /// <summary>
        /// Runs when an MPO run finishes. If data should be saved, each enabled side gets its MPO
        /// curve stored on the dispatcher thread under the current test id and index; with
        /// dual-side conditions that makes two entries, Left then Right.
        /// </summary>
        private void OnMpoFinished(bool saveData)
        {
            if (saveData == false)
            {
                return;
            }

            for (Earside side = Earside.Left; side <= Earside.Right; side++)
            {
                if (IsEarsideEnabled(side) == false)
                {
                    continue;
                }

                Invoke(new Action(() =>
                {
                    m_data.Add(m_testId, side, m_measurementIndex, MpoControl.MakeMpo(side), null);
                }));
            }
        }

        /// <summary>
        /// Every command the wrapper does not handle is refused.
        /// </summary>
        public void UnhandledByWrapperCommand(int commandId, int info, ref object data, ref int result)
        {
            Log(LogFmt(commandId));
            result = 2; // NotSupported
        }

        /// <summary>
        /// Same reply as GetSignalProperties.
        /// </summary>
        public IMC2RetParam GetSignalTypes(out SignalProperties signalProperties)
        {
            Log();

            return GetSignalProperties(out signalProperties);
        }

        public IMC2RetParam GetSignalProperties(out SignalProperties signalProperties)
        {
            Log();

            signalProperties = new SignalProperties { Properties = m_signals };
            return IMC2RetParam.OK;
        }

        /// <summary>
        /// A failed data send ends the whole session, just as a failed heartbeat does.
        /// </summary>
        public void HandleDataSendError()
        {
            Log();
            Shutdown();
        }

        /// <summary>
        /// Turns probe doubles into decimals and marks every point valid.
        /// </summary>
        private List<MeasurementPoint> ToMeasurementPoints(ProbePoint[] points)
        {
            return points.Select(n => new MeasurementPoint
            {
                Frequency = n.Frequency,
                Output = (decimal)n.Output,
                Input = (decimal)n.Input,
                Status = TPointStatus.psValid
            }).ToList();
        }

        internal void SendExternalData(string text)
        {
            Log(text);
            ExternalEventOccured?.Invoke(text);
        }

        private string LogFmt(params object[] args)
        {
            return LogFmt(null, args);
        }

        /// <summary>
        /// Returns null when logging is off, so the formatting cost is skipped.
        /// </summary>
        private string LogFmt(string title = null, params object[] args)
        {
            if (m_logWindow == null || !m_logWindow.IsLogging)
            {
                return null;
            }

            return m_logWindow.Format(title, args);
        }

        /// <summary>
        /// CallerMemberName fills in the method, so a bare Log() records the name of the calling
        /// command.
        /// </summary>
        internal void Log(string text = null, [CallerMemberName] string method = null)
        {
            if (m_logWindow != null && m_logWindow.IsLogging)
            {
                m_logWindow.WriteLineEx(text, method);
            }
        }
        /// <summary>
        /// Sends probe state to the client as a JSON ProbeStateChanged request with a new GUID id.
        /// The state text comes from querying the monitor, not from stateChange: ready is
        /// "Connected", connected but not ready is "Discovered", and anything else is
        /// "Disconnected". The battery charge is sent along with it.
        /// </summary>
        private void OnProbeMonitorStateChanged(IRemProbeStateMonitor.StateChange stateChange, Earside earside, IRemProbeStateMonitor monitor)
        {
            var command = new ImcNonCompliantRpcRequest<ImcRpcProbeState>
            {
                id = Guid.NewGuid().ToString(),
                method = "ProbeStateChanged",
                @params = new ImcRpcParam<ImcRpcProbeState>
                {
                    version = "1.0.0",
                    data = new ImcRpcProbeState()
                }
            };
            var data = command.@params.data;

            data.side = earside.ToString();

            if (monitor.IsReady(earside))
            {
                data.state = "Connected";
            }
            else if (monitor.IsConnected(earside))
            {
                data.state = "Discovered";
            }
            else
            {
                data.state = "Disconnected";
            }

            data.battery = monitor.GetBatteryCharge(earside);

            var jsonCommand = JsonTools.SaveText(command);
            SendExternalData(jsonCommand);

        }

        /// <summary>
        /// Device errors reach the client as INVALID_PARAMETER, with the code and message in the
        /// text.
        /// </summary>
        private void OnHardwareError(uint code, string message)
        {
            SendErrorOccurred(IMCErrorType.INVALID_PARAMETER, $"Device failed, code: {code}\n{message ?? string.Empty}");
        }

        /// <summary>
        /// Logs the error, raises ErrorOccurred to the client and records a telemetry event with
        /// the error type and message.
        /// </summary>
        private void SendErrorOccurred(IMCErrorType errorType, string message = null)
        {
            Log($"{errorType} {message ?? string.Empty}");
            ErrorOccurred?.Invoke(errorType, message);
            m_telemetryControl?.Event("IMCError", new List<(string, object)>
            {
                ("ErorType", errorType),
                ("Message", message)
            });
        }

        public RemProbeGuide ProbeGuide => m_probeGuide;

        /// <summary>
        /// Stops the core and creates and activates the guide only once; calling it again reuses
        /// the existing guide.
        /// </summary>
        internal void PrepareProbeGuide()
        {
            Log();
            m_remCore.Stop();
            if (m_probeGuide == null)
            {
                m_probeGuide = new RemProbeGuide(m_remCore);
                m_probeGuide.Activate();
                m_probeGuide.PropertyChanged += OnProbeGuidePropertyChanged;
            }
        }

        /// <summary>
        /// Stops the core and releases the guide if there is one, which turns CanSendData back on
        /// for stable curves.
        /// </summary>
        internal void CloseProbeGuide()
        {
            Log();
            m_remCore.Stop();
            if (m_probeGuide != null)
            {
                m_probeGuide.PropertyChanged -= OnProbeGuidePropertyChanged;
                m_probeGuide.Deactivate();
                m_probeGuide = null;
            }
        }

        /// <summary>
        /// Each new distance is sent to the client together with the guide's within-range flag;
        /// distances without a value are ignored.
        /// </summary>
        private void OnProbeGuidePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(RemProbeGuide.Distance))
            {
                if (m_probeGuide.Distance.HasValue)
                {
                    m_probeGuide.Distance.Value.SendProbeGuideValue(m_probeGuide.WithinRange);
                }
            }
        }
    }
}
