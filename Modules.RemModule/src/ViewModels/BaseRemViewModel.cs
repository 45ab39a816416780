/*
 * Abstract base view model for the real-ear measurement module. It builds the shared measurement
 * core from the module's hardware, reports whether tests and calibration can start, keeps one
 * target calculator per ear, and handles module commands and RECD export. Setting Hardware (done
 * by CommonActivate, cleared by CommonDeactivate) runs Construct, then creates the static RemCore
 * on first use or points it at the new hardware, so every instance shares one core. Target
 * calculators are rebuilt whenever the fitting prescription or the audiogram of the embedded
 * SimpleAudTestViewModel changes, and they also take REUG data from the session. CanStart,
 * CanCalibrate and CanShowCalibration are re-raised through UpdateCommands when the test, access
 * level or core readiness changes, and derived classes supply the signals, side panels and on-top
 * window through the abstract members.
 */
using Cores.Core.Aud;
using Cores.Core.Rem;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Microsoft.Win32;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Aud;
using Modules.BaseModule.ViewModels.Common;
using Modules.BaseModule.ViewModels.RemHit;
using Modules.RemModule.ViewModels.RemCommon;
using Modules.RemModule.ViewModels.Sampling;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Baml2006;

using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using Common.Config.Suite;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Common;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Data.Aud.Audiometry;
using Common.Data.Rem.ReXr;
using Common.Data.Rem.Recd;
using Common.Data.Rem.Common;
using Common.Icons;
using Common.Interfaces;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Playlists;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.Playlists;
using Common.SuiteTools;
using Common.TargetCalculator;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Modules.RemModule.ViewModels
{
   public abstract class BaseRemViewModel : BaseModuleViewModel, IRemViewModel
   {
      protected IHardware m_hardware;
      /// <summary>
      /// Static, so one core is shared by every instance of every derived view model; the Hardware
      /// setter creates it once and afterwards only swaps its Hardware.
      /// </summary>
      protected static IRemCore m_remCore;
      protected IRemHitCalibration m_remCalibration;
      protected RemSignalsViewModel m_signalsViewModel;
      protected FittingSidePanelViewModel m_fittingSidePanelViewModel;
      protected OverlaySidePanelViewModel m_overlaySidePanelViewModel;
      protected SimpleAudTestViewModel m_audTestViewModel;
      protected IPlaylistManager m_playlistManager;
      protected bool m_useCoupler;
      protected bool m_isHitBoxAvailable;
      /// <summary>
      /// Set to true by the CanCalibrate getter when the key override is held; nothing here resets
      /// it afterwards.
      /// </summary>
      private bool m_forceCanCalibrate;
      protected SamplingTestViewModel m_samplingTestViewModel;
      protected ProbeStateMonitorViewModels m_probeStateMonitorViewModels;

      /// <summary>
      /// One calculator per ear, indexed by (int)Earside; LeftTargetCalculator and
      /// RightTargetCalculator read and write these same slots.
      /// </summary>
      protected readonly ITargetCalculator[] m_targetCalculator = new ITargetCalculator[2];

      /// <summary>
      /// Registers the audiometry core, takes the TargetCalculatorManager from SuiteProps if one
      /// resolves or makes its own, and reads the three settings groups before the actions are
      /// built.
      /// </summary>
      public BaseRemViewModel(Module module)
         : base(module)
      {
         AudCore.Register();
         TargetCalculatorManager = SuiteProps.Resolve<TargetCalculatorManager>() ?? new TargetCalculatorManager();
         GeneralSettings = m_moduleController.SettingsManager.GetSetting<GeneralSettings>();
         RemSettings = m_moduleController.SettingsManager.GetSetting<RemSettings>();
         AudSettings = m_moduleController.SettingsManager.GetSetting<AudSettings>();
         m_actions.Add(new BaseAction(Resources.On_Top_window,
                                     new ManualCommand(OpenOnTopWindow),
                                     new OnTopIcon()));

         // These three actions are enabled through a binding to CanStart on this object, which is
         // why UpdateCommands raises CanStart whenever readiness may have changed; the on-top
         // action above has no such binding.
         m_actions.Add(new BaseAction(Resources.Tube_Calibration,
                                     new ManualCommand(ShowTubeCalibration),
                                     new TubeCalibrationIcon(),
                                     new Binding(nameof(CanStart)) { Source = this }));

         m_actions.Add(new BaseAction(Resources.ProbeGuide_Desc,
                                     new ManualCommand(ShowProbeGuide),
                                     new ProbeGuideIcon(),
                                     new Binding(nameof(CanStart)) { Source = this }));

         m_actions.Add(new BaseAction(Resources.Speaker_Calibration,
                                     new ManualCommand(ShowSpeakerCalibration),
                                     new SpeakerIcon(),
                                     new Binding(nameof(CanStart)) { Source = this }));
      }

      /// <summary>
      /// Returns at once if the audiometry test already exists, so the test and extra actions are
      /// added only on the first hardware assignment even though the Hardware setter calls this
      /// each time. It reads m_hardware, so that field must already be set.
      /// </summary>
      protected virtual void Construct()
      {
         if (m_audTestViewModel != null)
            return;
         m_audTestViewModel = new SimpleAudTestViewModel(m_moduleController);
         Tests.Add(m_audTestViewModel);

         // The probe monitor and pairing actions appear only when the device exposes the matching
         // interface at the time of first construction.
         if (m_hardware.Device.GetInterface<IProbeMonitor>() != null)
            m_extraActions.Add(new BaseAction(Resources.Probe_Monitor,
                                              new ManualCommand(ShowProbeMonitor),
                                              new TransducerIcon()));
         m_extraActions.Add(new BaseAction(Resources.Microphone_Calibration,
                                          new ManualCommand(ShowMicCalibration),
                                          new CalibrationIcon(),
                                          null,
                                          new Binding(nameof(CanShowCalibration)) { Source = this }));
         var remProbeStateMonitor = m_hardware.Device.GetInterface<IRemProbeStateMonitor>();
         if (remProbeStateMonitor?.IsPairingSupported == true)
            m_extraActions.Add(new BaseAction(Resources.Pair,
                                             new ManualCommand(PairProbes),
                                             new WirelessIcon()));
      }

      #region Hardware related properties

      #region Hardware

      public override IHardware Hardware
      {
         get { return m_hardware; }
         // Assigning the current value does nothing. A non-null value builds the module parts and
         // the core; if any step throws, the field is reset to null and the exception rethrown
         // without a change notification. A null value only clears the field and notifies.
         protected set
         {
            if (value == m_hardware)
               return;

            m_hardware = value;

            if (m_hardware != null)
            {
               try
               {
                  Construct();
                  m_remCalibration = m_hardware.Device.GetInterface<IRemHitCalibration>();
                  // The first instance with hardware creates the core with the current settings,
                  // playlist manager, ear and UI dispatcher; later assignments only point it at
                  // the new hardware and leave its other values as they were.
                  if (m_remCore == null)
                  {
                     m_remCore = new RemCore(2)
                     {
                        MeasurementSettings = MeasurementSettings,
                        GeneralRemSettings = GeneralRemSettings,
                        PlaylistManager = PlaylistManager,
                        Hardware = m_hardware,
                        ActiveEarside = Earside,
                        Dispatcher = Application.Current?.Dispatcher
                     };
                  }
                  else
                     m_remCore.Hardware = m_hardware;

                  // When no HardwareSettings are stored, the probe LEDs are used by default.
                  m_remCore.UseProbeLEDs = m_moduleController.SettingsManager.GetSetting<HardwareSettings>()?.ShowEarsideOnLed ?? true;
               }
               catch
               {
                  m_hardware = null;
                  throw;
               }
            }

            OnPropertyChanged(nameof(Hardware));
         }
      }

      /// <summary>
      /// Bound actions depend on CanStart, so a readiness change reported by the core is re-raised
      /// on this object together with the calibration flags that depend on it.
      /// </summary>
      private void OnRemCorePropertyChanged(object sender, PropertyChangedEventArgs args)
      {
         if (args.PropertyName == nameof(CanStart))
            UpdateCommands();
      }

      public IRemHitCore RemHitCore => m_remCore;
      public IRemCore RemCore => m_remCore;

      #endregion

      public ISignalsViewModel SignalsViewModel => RemSignalsViewModel;

      public RemSignalsViewModel RemSignalsViewModel
      {
         // Created by the derived class on first read and cached.
         get { return m_signalsViewModel ?? (m_signalsViewModel = CreateSignalsViewModel()); }
      }

      public IPlaylistManager PlaylistManager
      {
         // Created on first read and handed to the core when the core is first built.
         get { return m_playlistManager ?? (m_playlistManager = new PlaylistManager("REM")); }
      }

      /// <summary>
      /// The selected test is deactivated while the modal dialog is open and reactivated when it
      /// closes; the other calibration and guide dialogs below follow the same pattern.
      /// </summary>
      public void ShowSpeakerCalibration()
      {
         SelectedTest?.Deactivate(true);
         SuiteProps.Dialog.ShowDialog(new SpeakerCalibrationViewModel(m_remCore.SpeakerCalibrationManager, this));
         SelectedTest?.Activate(true);
      }

      #region Calibration

      /// <summary>
      /// If false then manual calibration can be performed, but no machine calibration
      /// </summary>
      public bool CanCalibrate
      {
         get
         {
            // Uses the highest access level, while CanShowCalibration checks the current one.
            var can = AccessManager.HighestAccessLevel.CanCalibrate();

            // Without the access right, holding Ctrl+Shift+Tab together with C while this getter
            // is read sets the override for the rest of this instance's life and notifies bindings
            // so they read the value again.
            if (!can && !m_forceCanCalibrate)
            {
               m_forceCanCalibrate = KeyboardHelper.IsCtrlShiftTabDown && KeyboardHelper.IsKeyDown(Key.C);
               if (m_forceCanCalibrate)
                  OnPropertyChanged(nameof(CanCalibrate));
            }

            // Even with the right, calibration also needs CanStart to be true.
            return (can || m_forceCanCalibrate) && CanStart;
         }
      }

      public bool CanStart
      {
         get
         {
            // Only the monitor test and REM LSM tests can start; the core must be ready for both
            // ears in dual-plot mode, otherwise for the current ear. A missing selected test or
            // core gives false.
            if (SelectedTest != null)
            {
               if (SelectedTest.TestId == TestId.Monitor || SelectedTest.TestId.IsRemLsm())
                  return RemCore?.IsReady(UseDualPlot ? Earside.Both : Earside) ?? false;
            }

            return false;
         }
      }

      public bool CanShowCalibration => base.AccessManager.CurrentAccessLevel.CanLoadCalibration() && CanStart;

      /// <summary>
      /// Both calibration flags depend on the access level, so bindings are told to read them
      /// again.
      /// </summary>
      protected override void OnAccessLevelChanged(AccessLevel accessLevel)
      {
         OnPropertyChanged(nameof(CanCalibrate));
         OnPropertyChanged(nameof(CanShowCalibration));
      }

      public void ShowMicCalibration()
      {
         // Automatic calibration opens when CanCalibrate is true and Ctrl and Shift are either
         // both held or both released. For example, with calibration allowed and only Ctrl held,
         // the manual entry dialog opens instead, as it does whenever CanCalibrate is false.
         if (CanCalibrate && (KeyboardHelper.IsCtrlDown == KeyboardHelper.IsShiftDown))
         {
            SelectedTest?.Deactivate(true);
            SuiteProps.Dialog.ShowDialog(new RemMicCalibrationViewModel(m_remCore, m_remCalibration));
            SelectedTest?.Activate(true);
         }
         else
            SuiteProps.Dialog.ShowDialog(new RemMicManualEnterDialogViewModel(m_remCore, m_remCalibration));
      }

      private void PairProbes()
      {
         m_hardware.Device.GetInterface<IRemProbeStateMonitor>()?.ShowPairing();
      }
      #endregion

      #endregion

      #region Target manipulations

      #region Current Fitting Prescription

      public string FittingPrescription => FittingSidePanelViewModel.FittingPrescription;

      public FittingPrescriptionType FittingPrescriptionType => FittingSidePanelViewModel.FittingPrescriptionType;

      /// <summary>
      /// Passes the enum name to the string overload as the prescription name.
      /// </summary>
      public ITargetCalculator CreateTargetCalculator(FittingPrescriptionType type, Earside earside)
      {
         return CreateTargetCalculator(type.ToString(), earside);
      }

      /// <summary>
      /// Refreshes a calculator with the current fitting settings, audiogram and REUG. The ear is
      /// changed only when one is passed, so the reuse path in SetTargetCalculator keeps the
      /// calculator's own ear. A null calculator is ignored.
      /// </summary>
      private void UpdateTargetCalculator(ITargetCalculator calc, Earside? earside = null)
      {
         if (calc == null)
            return;
         if (earside != null)
            calc.Earside = earside.Value;
         calc.Settings = FittingSidePanelViewModel.FittingSettings;
         calc.DataSet = AudDataSet;
         // The REUG is the gain of the first REUR of this ear's session (REUG data is kept in the
         // REUR data set). If there is no such data set, or it has no points, Reug becomes null.
         calc.Reug = ((ReXrDataSet)Session[calc.Earside.Index()]?.FirstOrDefault(n => n.TestId == TestId.REUG.ToDataSetId()))?.FirstOrDefault()?.Points?.Select(p => new GainPoint(p.Frequency, p.Gain)).ToList();
      }

      private ITargetCalculator CreateTargetCalculator(string name, Earside earside)
      {
         // Can't create calculator for user fitted
         if (TargetCalculatorManager.GetFittingPrescriptionType(name) == FittingPrescriptionType.UserFit)
            return null;

         // Returns null when the manager cannot build a calculator, which leaves that ear's slot
         // empty after SetTargetCalculator.
         var calc = TargetCalculatorManager.CreateCalculator(name, earside);
         if (calc == null)
            return null;
         UpdateTargetCalculator(calc, earside);
         return calc;
      }

      /// <summary>
      /// For each ear, keeps the existing calculator when its FittingType equals the type of the
      /// current prescription; otherwise it builds a new one, which may be null. When it is kept,
      /// only its inputs are refreshed. When the type changes, the old calculator is disposed and
      /// replaced.
      /// </summary>
      protected void UpdateTargetCalculators()
      {
         Earside[] earsides = {Earside.Left, Earside.Right};

         foreach (var earside in earsides)
         {
            var calc = m_targetCalculator[(int)earside] != null &&
                       m_targetCalculator[(int)earside].FittingType == TargetCalculatorManager.GetFittingPrescriptionType(FittingPrescription)
               ? m_targetCalculator[(int)earside]
               : CreateTargetCalculator(FittingPrescription, earside);
            SetTargetCalculator((int)earside, calc);
         }
      }

      /// <summary>
      /// The same instance is only refreshed. A different one replaces the old one, which is
      /// unsubscribed and disposed first. Assignment goes through the Left/Right properties so
      /// bindings are notified, with index 0 meaning left and any other value right. A null calc
      /// leaves the slot empty.
      /// </summary>
      private void SetTargetCalculator(int side, ITargetCalculator calc)
      {
         if (m_targetCalculator[side] == calc)
         {
            UpdateTargetCalculator(calc);
            return;
         }

         if (m_targetCalculator[side] != null)
         {
            m_targetCalculator[side].TargetsUpdated -= OnTargetCalculatorTargetsUpdated;
            m_targetCalculator[side].Dispose();
         }

         if (side == 0)
            LeftTargetCalculator = calc;
         else
            RightTargetCalculator = calc;

         if (calc != null)
            calc.TargetsUpdated += OnTargetCalculatorTargetsUpdated;
      }
      #endregion

      #endregion

      protected override void OnClientChanged()
      {
         UpdateTargetCalculators();
      }

      #region Hardware related functions
      /// <summary>
      /// Errors while opening the monitor are shown in an error message box instead of propagating.
      /// </summary>
      public void ShowProbeMonitor()
      {
         try
         {
            var monitor = m_hardware.Device.GetInterface<IProbeMonitor>();
            if (monitor != null)
               SuiteProps.ShowDialog(new ProbeMonitorViewModel(RemSettings.ProbeMonitorSettings, monitor));
         }
         catch (Exception e)
         {
            SuiteProps.ErrorMessageBox(e.Message);
         }
      }

      /// <summary>
      /// Holding Ctrl and R opens reference-response calibration for the current ear; otherwise
      /// probe-response calibration opens. Errors are shown in a message box, and the selected test
      /// is reactivated either way.
      /// </summary>
      public void ShowTubeCalibration()
      {
         SuiteProps.StartWaitCursor();
         SelectedTest?.Deactivate(true);
         try
         {
            if (KeyboardHelper.IsCtrlDown && KeyboardHelper.IsKeyDown(Key.R))
               SuiteProps.ShowDialog(new ReferenceResponseCalibrationViewModel(RemCore, Earside));
            else
               SuiteProps.ShowDialog(new ProbeResponseCalibrationViewModel(RemCore, RemCalibration));
         }
         catch (Exception e)
         {
            SuiteProps.MessageBox(e.Message);
         }

         SelectedTest?.Activate(true);
      }

      public void ShowProbeGuide()
      {
         SuiteProps.StartWaitCursor();
         SelectedTest?.Deactivate(true);
         try
         {
            SuiteProps.ShowDialog(new ProbeGuideViewModel(RemCore, Earside));
         }
         catch (Exception e)
         {
            SuiteProps.MessageBox(e.Message);
         }

         SelectedTest?.Activate(true);
      }

      /// <summary>
      /// These indexers need the core to exist, which happens on the first non-null Hardware
      /// assignment; only LevelRegulator tolerates a missing core.
      /// </summary>
      public IMeasurement LeftMeasurement => RemCore.Measurement[(int)Earside.Left];
      public IMeasurement RightMeasurement => RemCore.Measurement[(int)Earside.Right];
      public IRmsMeasurement LeftRmsMeasurement => RemCore.RmsMeasurement[(int)Earside.Left];
      public IRmsMeasurement RightRmsMeasurement => RemCore.RmsMeasurement[(int)Earside.Right];
      internal ILevelRegulator LevelRegulator => m_remCore?.LevelRegulator;

      protected void SetProbeLed(bool on = true)
      {
      }

      #endregion

      #region Activation

      /// <summary>
      /// Order matters: setting Hardware first creates or retargets the core that every later step
      /// uses. Handlers are removed before being added, so repeated activations never subscribe
      /// twice.
      /// </summary>
      public virtual void CommonActivate()
      {
         Hardware = ModuleController.GetHardware(ModuleId.Rem);

         EarsideController.MakeSingleEarside();
         UpdateTargetCalculators();
         m_audTestViewModel.PropertyChanged -= OnAudDataSetPropertyChanged;
         m_audTestViewModel.PropertyChanged += OnAudDataSetPropertyChanged;

         RemCore.Activate();

         RemCore.PropertyChanged -= OnRemCorePropertyChanged;
         RemCore.PropertyChanged += OnRemCorePropertyChanged;

         // The probe state monitor view models are built once, the first time the core has a probe
         // state monitor; after that they are only switched active or inactive.
         if(m_probeStateMonitorViewModels == null && RemCore.ProbeStateMonitor != null)
            m_probeStateMonitorViewModels = new ProbeStateMonitorViewModels(RemCore.ProbeStateMonitor);

         if(m_probeStateMonitorViewModels != null)
            m_probeStateMonitorViewModels.IsActive = true;

         RemCore.TestSignal.Activate();

         if (m_hardware?.Device != null)
            SetProbeLed();

         // Applies the stored probe monitor level and enabled flag on each activation;
         // CommonDeactivate disables the monitor again.
         var monitor = m_hardware.Device.GetInterface<IProbeMonitor>();
         if (monitor != null)
         {
            monitor.Level = RemSettings.ProbeMonitorSettings.Level;
            monitor.IsEnabled = RemSettings.ProbeMonitorSettings.IsEnabled;
         }

         UpdateCommands();

         // Hitbox calibration only works on real devices
         IsHitBoxAvailable = ModuleController.GetHardware(ModuleId.Calibration)?.Device?.IsSimulated == false;
      }

      /// <summary>
      /// Module setup runs before the base activation, and Deactivate undoes the two steps in the
      /// opposite order.
      /// </summary>
      public override void Activate()
      {
         CommonActivate();

         base.Activate();
      }

      /// <summary>
      /// Stops the test signal and probe monitoring, detaches handlers and deactivates the core,
      /// then clears Hardware. The static core itself is kept for the next activation.
      /// </summary>
      public virtual void CommonDeactivate()
      {
         RemCore.TestSignal.Deactivate();

         if (m_probeStateMonitorViewModels != null)
            m_probeStateMonitorViewModels.IsActive = false;

         if (m_hardware?.Device != null)
         {
            var monitor = m_hardware.Device.GetInterface<IProbeMonitor>();
            if (monitor != null)
               monitor.IsEnabled = false;
            SetProbeLed(false);
         }

         RemCore.PropertyChanged -= OnRemCorePropertyChanged;

         RemCore.Deactivate();
         m_audTestViewModel.PropertyChanged -= OnAudDataSetPropertyChanged;
         Hardware = null;
      }

      public override void Deactivate()
      {
         base.Deactivate();

         CommonDeactivate();
      }

      protected override void OnTestSelected(ITest oldTest, ITest newTest)
      {
         base.OnTestSelected(oldTest, newTest);
         UpdateCommands();
      }

      /// <summary>
      /// Raises the three availability properties that the bound actions read.
      /// </summary>
      private void UpdateCommands()
      {
         OnPropertyChanged(nameof(CanStart));
         OnPropertyChanged(nameof(CanCalibrate));
         OnPropertyChanged(nameof(CanShowCalibration));
      }

      public override Earside Earside
      {
         get => base.Earside;
         // Passes the new ear to the core when the core exists, so its active ear follows the
         // selected side.
         set
         {
            base.Earside = value;
            if (RemCore != null)
               RemCore.ActiveEarside = Earside;
            SetProbeLed();
         }
      }
      #endregion

      #region SidePanel

      /// <summary>
      /// Created on first read; the prescription handler is attached only then, so it is attached
      /// once.
      /// </summary>
      public FittingSidePanelViewModel FittingSidePanelViewModel
      {
         get
         {
            if (m_fittingSidePanelViewModel == null)
            {
               m_fittingSidePanelViewModel = CreateFittingSidePanelViewModel();
               m_fittingSidePanelViewModel.PropertyChanged += OnFittingSidePanelViewModelPropertyChanged;
            }

            return m_fittingSidePanelViewModel;
         }
      }

      public OverlaySidePanelViewModel OverlaySidePanelViewModel
      {
         get
         {
            if (m_overlaySidePanelViewModel == null)
               m_overlaySidePanelViewModel = CreateOverlaySidePanelViewModel();

            return m_overlaySidePanelViewModel;
         }
      }

      /// <summary>
      /// A prescription change rebuilds the target calculators before notifying bindings, so
      /// anything that reads the prescription sees calculators that already match it.
      /// </summary>
      private void OnFittingSidePanelViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
      {
         if (args.PropertyName == nameof(FittingPrescription))
         {
            UpdateTargetCalculators();
            OnPropertyChanged(nameof(FittingPrescription));
            OnPropertyChanged(nameof(FittingPrescriptionType));
         }
      }

      #endregion

      #region Settings

      public TargetCalculatorManager TargetCalculatorManager { get; }

      public GeneralSettings GeneralSettings { get; }
      public AudSettings AudSettings { get; }
      public RemSettings RemSettings { get; }
      public FittingSettings FittingSettings => TargetCalculatorManager.FittingSettings;
      public MeasurementSettings MeasurementSettings => RemSettings.MeasurementSettings;
      public GeneralRemSettings GeneralRemSettings => RemSettings.GeneralRemSettings;

      public virtual ISignalSettings SignalSettings => RemSettings.SignalRemSettings;
      public virtual ISignalSettings ReurSignalSettings => RemSettings.SignalReurSettings;

      public FFSpeakerSettings FreeFieldSettings => GeneralRemSettings.FFSpeakerSettings;

      #endregion

      #region Target Calculators

      /// <summary>
      /// The setters are private and used only by SetTargetCalculator, which also handles event
      /// wiring and disposal.
      /// </summary>
      public ITargetCalculator LeftTargetCalculator
      {
         get => m_targetCalculator[(int)Earside.Left];
         private set => SetProperty(value, ref m_targetCalculator[(int)Earside.Left]);
      }

      public ITargetCalculator RightTargetCalculator
      {
         get => m_targetCalculator[(int)Earside.Right];
         private set => SetProperty(value, ref m_targetCalculator[(int)Earside.Right]);
      }

      /// <summary>
      /// side is 0 or 1, the same indexing as (int)Earside; any other value throws because the
      /// array has two slots.
      /// </summary>
      public ITargetCalculator GetTargetCalculator(int side)
      {
         return m_targetCalculator[side];
      }

      /// <summary>
      /// Forwards each calculator's TargetsUpdated event, so listeners do not need to follow
      /// calculator replacement.
      /// </summary>
      public event Action<Earside, IList<FittingCurveType>> TargetsUpdated;
      private void OnTargetCalculatorTargetsUpdated(Earside earside, IList<FittingCurveType> fittingCurveTypes)
      {
         TargetsUpdated?.Invoke(earside, fittingCurveTypes);
      }
      #endregion

      #region RECD

      /// <summary>
      /// Finds the REM session for exactly this ear, then its RECD data set, then that set's first
      /// curve; if any step is missing, the result is null.
      /// </summary>
      private RecdCurveData GetRecdCurveData(Earside earside)
      {
         var recdDataSet = m_moduleController.Sessions?.FirstOrDefault(n => n.ModuleId == ModuleId.Rem && n.Earside == earside)?.FirstOrDefault(n => n.TestId == TestId.RECD) as RecdDataSet;
         return recdDataSet?.FirstOrDefault();
      }

      public bool HaveRecd(Earside earside)
      {
         // For a binaural ear, true if either ear has RECD data.
         if (earside.IsBinaural())
            return HaveRecd(Earside.Left) || HaveRecd(Earside.Right);

         var recdCurveData = GetRecdCurveData(earside);

         return recdCurveData?.HaveRecd == true;
      }

      public GainPoint[] GetRecd(Earside earside)
      {
         var recdCurveData = GetRecdCurveData(earside);

         return recdCurveData?.CalcRecd();
      }

      public RecdCurveViewModel CreateRecdCurveViewModel(Earside earside)
      {
         if (!HaveRecd(earside))
            return null;
         // The RECD curve, interpolated and smoothed according to the general REM settings.
         return new RecdCurveViewModel(GetRecdCurveData(earside), RecdCurveType.RECD, earside, GeneralRemSettings.InterpolationMethod, GeneralRemSettings.SmoothIndex);
      }

      public bool UseCoupler
      {
         get => m_useCoupler;
         // Turning the coupler on gives each ear's RECD to the core (null where there is none);
         // turning it off clears both ears. Setting the current value does nothing.
         set
         {
            if (value == m_useCoupler)
               return;
            m_useCoupler = value;
            for (int i = 0; i < 2; i++)
               RemCore.SetRecd(i.ToEarside(), m_useCoupler ? GetRecd(i.ToEarside()) : null);
            OnPropertyChanged(nameof(UseCoupler));
         }
      }

      #endregion

      public IRemHitCalibration RemCalibration => m_remCalibration;

      public SimpleAudTestViewModel SimpleAudTestViewModel => m_audTestViewModel;

      public ProbeStateMonitorViewModels ProbeStateMonitorViewModels => m_probeStateMonitorViewModels;

      /// <summary>
      /// A new audiometry data set changes the calculators' input, so the targets are rebuilt and
      /// AudDataSet is raised again.
      /// </summary>
      private void OnAudDataSetPropertyChanged(object sender, PropertyChangedEventArgs args)
      {
         if (args.PropertyName == nameof(SimpleAudTestViewModel.DataSet))
         {
            UpdateTargetCalculators();
            OnPropertyChanged(nameof(AudDataSet));
         }
      }

      public AudiometryDataSet AudDataSet => m_audTestViewModel?.DataSet;

      public bool IsHitBoxAvailable
      {
         get => m_isHitBoxAvailable;
         set => SetProperty(value, ref m_isHitBoxAvailable);
      }

      /// <summary>
      /// Custom export applies only on the RECD test with RECD data on at least one ear; every
      /// other case goes to the base save.
      /// </summary>
      protected override void SaveToFile()
      {
         if (SelectedTest != null && SelectedTest.TestId == TestId.RECD && HaveRecd(Earside.Both))
         {
            var export = SuiteProps.Resolve<IFileExportImport>();
            var saveFileDialog = new SaveFileDialog { DefaultExt = export.DefaultExtension, Filter = export.DefaultFilter + "|RECD (*.txt)|*.txt" };
            if (saveFileDialog.ShowDialog() != true)
               return;
            var ext = Path.GetExtension(saveFileDialog.FileName);
            // Any extension other than .txt or .cvs, compared without case, is saved through the
            // suite's session exporter.
            if (!ext.EqualsNoCase(".txt") && !ext.EqualsNoCase(".cvs"))
            { 
               export.Save(saveFileDialog.FileName, Sessions, null);
               return;
            }

            // Writes one block per ear that has RECD: a header line, one line per point, then a
            // blank line. Example: a point at 250 with level 12.34 is written as " 250, 12.3",
            // with the frequency right-aligned to four characters without decimals and the level
            // shown with one decimal.
            using (var sw = new StreamWriter(saveFileDialog.FileName))
            {
               for (int i = 0; i < 2; i++)
               {
                  var earSide = i.ToEarside();
                  var recd = GetRecd(earSide);
                  if (recd != null)
                  {
                     sw.WriteLine("RECD " + earSide);
                     foreach (var r in recd)
                        sw.WriteLine(string.Format("{0,4:#}, {1,0:0.0}", r.Frequency, r.Level));
                     sw.WriteLine("");
                  }
               }
            }
         }
         else
            base.SaveToFile();
      }

      /// <summary>
      /// Reads and writes the setting that owns the dual-plot choice for the selected test: the
      /// audiometry view settings for tone audiometry, the test itself for core REM tests,
      /// otherwise the general REM settings. A selected test is required.
      /// </summary>
      protected virtual bool UseDualPlot
      {
         get
         {
            if (SelectedTest.TestId == TestId.ToneAudiometry)
               return AudSettings.AudiometryViewSettings.UseDualPlot;

            if (SelectedTest is BaseRemCoreTestViewModel coreTest)
               return coreTest.UseDualPlot;

            return GeneralRemSettings.UseDualPlot;
         }
         set
         {
            if (SelectedTest.TestId == TestId.ToneAudiometry)
               AudSettings.AudiometryViewSettings.UseDualPlot = value;
            else if (SelectedTest is BaseRemCoreTestViewModel coreTest)
               coreTest.UseDualPlot = value;
            else
               GeneralRemSettings.UseDualPlot = value;
         }
      }

      /// <summary>
      /// Commands are handled here only while setup is not shown. Cases that return true stop here.
      /// OnTopMode and Sampling also fall through to the base handler, as does every command not
      /// handled here.
      /// </summary>
      protected override bool CommandExecuter(Commands command)
      {
         if (!IsShowingSetup)
         {
            switch (command)
            {
               case Commands.ToggleSingleDualPlot:
                  UseDualPlot = !UseDualPlot;
                  return true;

               case Commands.UseSinglePlot:
                  UseDualPlot = false;
                  return true;

               case Commands.UseDualPlot:
                  UseDualPlot = true;
                  return true;

               case Commands.ToggleShowReferenceCurve:
                  GeneralRemSettings.ShowReferenceCurve = !GeneralRemSettings.ShowReferenceCurve;
                  return true;

               case Commands.ProbeMonitor:
                  ShowProbeMonitor();
                  return true;

               case Commands.CalibrateTube:
                  ShowTubeCalibration();
                  return true;

               case Commands.ProbeGuide:
                  ShowProbeGuide();
                  return true;

               case Commands.OnTopMode:
                  OpenOnTopWindow();
                  break;

               case Commands.ToggleEarside:
                  // Toggles between left and right; any other ear, such as both, switches to left.
                  Earside = Earside == Earside.Left ? Earside.Right : Earside.Left;
                  return true;

               // The sampling test is created on first use and reused afterwards.
               case Commands.Sampling:
                  if (m_samplingTestViewModel == null)
                     m_samplingTestViewModel = new SamplingTestViewModel(this);
                  SelectedTest = m_samplingTestViewModel;
                  break;
            }
         }

         return base.CommandExecuter(command);
      }

      /// <summary>
      /// The three Create methods are called once each by the lazy properties above;
      /// OpenOnTopWindow serves both the on-top action and the OnTopMode command.
      /// </summary>
      protected abstract RemSignalsViewModel CreateSignalsViewModel();
      protected abstract void OpenOnTopWindow();
      protected abstract OverlaySidePanelViewModel CreateOverlaySidePanelViewModel();
      protected abstract FittingSidePanelViewModel CreateFittingSidePanelViewModel();
   }
}
