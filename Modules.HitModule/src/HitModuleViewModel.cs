/*
 * Provides the view model for the hearing instrument test module. The constructor reads the
 * general and Hit settings, subscribes to the settings, the earside controller, the hearing aid
 * manager and the hearing aid view model, and registers the calibration actions. The test view
 * models are created on the first hardware assignment, which happens in Activate. That same
 * assignment hooks the Hit core so calibration availability refreshes when CanStart changes.
 * Hearing aid name, voltage and serial are kept per ear in a two-slot array read through the
 * current earside. Battery voltage reaches the simulator only while the module is active.
 */
using Common.Config.TestSettings;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Hit;
using Common.Config.TestSettings.Hit.Common;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Common;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Data.Hit.Common;
using Common.Data.Rem.Common;
using Common.Icons;
using Common.Interfaces.Access;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Playlists;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.ElvaNia.Controls;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.SuiteTools;
using Common.TargetCalculator;
using Cores.Core.Aud;
using Cores.Hit;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Aud;
using Modules.BaseModule.ViewModels.Common;
using Modules.BaseModule.ViewModels.RemHit;
using Modules.HitModule.ViewModels.Common;
using Modules.HitModule.ViewModels.Fitting;
using Modules.RemModule.ViewModels;
using Modules.RemModule.ViewModels.RemCommon;
using Modules.RemModule.ViewModels.Sampling;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Binding = System.Windows.Data.Binding;

namespace Modules.HitModule.ViewModels
{
  /// <summary>
  /// Builds on the base module's test and setup handling, and exposes the Hit core twice, as
  /// IHitCore and as IRemHitCore.
  /// </summary>
  public class HitModuleViewModel : BaseModuleViewModel, IRemViewModel
  {
    private readonly HitControl m_hitControl;
    /// <summary>
    /// One entry per ear; SetHearingAidInfo fills the Left and Right slots, and HearingAidInfo
    /// picks one through Earside.Index().
    /// </summary>
    private readonly HearingAidInfo[] m_hearingAidInfo = new HearingAidInfo[2];
    private IHardware m_hardware;
    private readonly HearingAidManager m_hearingAidManager;
    private readonly GeneralSettings m_generalSettings;
    private readonly HitSettings m_hitSettings;
    private readonly MeasurementSettings m_measurementSettings;
    private readonly GeneralHitSettings m_generalHitSettings;
    private GeneralRemSettings m_generalRemSettings;
    /// <summary>
    /// Latches to true once the hidden Ctrl+Shift+Tab+C chord is seen while CanCalibrate is read;
    /// nothing in this class clears it.
    /// </summary>
    private bool m_forceCanCalibrate;
    private SimpleAudTestViewModel m_audTestViewModel;
    private HitTestWrapperViewModel m_hitTestViewModel;
    /// <summary>
    /// Guards Init so that repeated activations run it once.
    /// </summary>
    private bool m_hasBeenInited;
    private readonly HearingAidViewModel m_hearingAidViewModel = new HearingAidViewModel();
    protected SamplingTestViewModel m_samplingTestViewModel;

    #region Constructors, Destructor and Initialization
    public HitModuleViewModel(Module module)
      : base(module)
    {
      AudCore.Register();

      m_generalSettings = m_moduleController.SettingsManager.GetSetting<GeneralSettings>();
      m_hitSettings = m_moduleController.SettingsManager.GetSetting<HitSettings>();
      m_measurementSettings = m_hitSettings.MeasurementSettings;
      m_generalHitSettings = m_hitSettings.GeneralHitSettings;
      m_generalHitSettings.PropertyChanged += OnGeneralHitSettingsPropertyChanged;
      m_measurementSettings.PropertyChanged += OnMeasurementSettingsPropertyChanged;
      EarsideController.MakeDefaultEarside();
      EarsideController.PropertyChanged += OnEarsideControllerPropertyChanged;

      // Reuses a hearing aid manager already resolved from SuiteProps, otherwise registers a new
      // one, so other consumers resolving it get this same instance.
      m_hearingAidManager = SuiteProps.Resolve<HearingAidManager>() ?? SuiteProps.Register<HearingAidManager>(new HearingAidManager());
      m_hearingAidManager.PropertyChanged += OnHearingAidManagerPropertyChanged;
      m_hearingAidViewModel.PropertyChanged += OnHearingAidViewModelPropertyChanged;
      // The lambda reads the selected hearing aid when the command runs, not when it is created.
      HearingAidSetupCommand = new Command(() => ShowSetup(HearingAidViewModel.SelectedHearingAid));


      // Both slots must exist before UpdateHearingAid below writes HearingAidInfo.Voltage; with an
      // empty slot for the current ear that write would fail.
      SetHearingAidInfo(Earside.Both);

      // Application.Current is null when no WPF application is running, and then the control gets
      // a null dispatcher.
      m_hitControl = new HitControl(m_hitSettings) { Dispatcher = Application.Current?.Dispatcher };
      UpdateHearingAid();
      // Unlike the hearing aid manager, a fallback instance created here is not registered with
      // SuiteProps.
      TargetCalculatorManager = SuiteProps.Resolve<TargetCalculatorManager>() ?? new TargetCalculatorManager();

      // Each action's enabled state is bound to CanLoadCalibration or CanCalibrate on this view
      // model; the HitBox verification action added last has no binding and is always offered.
      m_extraActions.Add(new BaseAction(Resources.HitModuleViewModel_HitModuleViewModel_Open_mic_corrections,
        new ManualCommand(ShowMicCorections), new CalibrationIcon(),
        null, new Binding("CanLoadCalibration") { Source = this }));
      m_extraActions.Add(new BaseAction(Resources.HitModuleViewModel_HitModuleViewModel_Open_coupler_calibration,
        new ManualCommand(ShowCouplerCalibration), new CouplerIcon(),
        null, new Binding("CanCalibrate") { Source = this }));
      m_extraActions.Add(new BaseAction(Resources.HitModuleViewModel_HitModuleViewModel_Open_speaker_calibration,
        new ManualCommand(ShowSpeakerCalibration), new SpeakerIcon(),
        null, new Binding("CanCalibrate") { Source = this }));
      m_extraActions.Add(new BaseAction(Resources.HitModuleViewModel_HitModuleViewModel_Open_Tone_Sweep_calibration,
        new ManualCommand(ShowToneSweepCalibration), new SignalToneSweepIcon(),
        null, new Binding("CanCalibrate") { Source = this }));
      m_extraActions.Add(new BaseAction(Resources.HitModuleViewModel_HitModuleViewModel_Open_HitBox_Verification,
        new ManualCommand(ShowHitBoxVerification), new CheckedIcon(),
        null, null));

      AccessManager.PropertyChanged += OnAccessManagerPropertyChanged;

      // An empty list is treated as unconfigured and seeded with four defaults; a list that has
      // any entry is left as it is.
      if (m_hitSettings.ShownTestSettings.TestsToShow.Count == 0)
      {
        m_hitSettings.ShownTestSettings.TestsToShow.Add(TestId.AudThreshold);
        m_hitSettings.ShownTestSettings.TestsToShow.Add(TestId.AutoHearingTesting);
        m_hitSettings.ShownTestSettings.TestsToShow.Add(TestId.HitFitting);
        m_hitSettings.ShownTestSettings.TestsToShow.Add(TestId.HitMPO);
      }

      ShownTestSettings = m_hitSettings.ShownTestSettings;
    }

    #region IEarsideControllerForTest
    /// <summary>
    /// HearingAidInfo and HearingAidSerial are chosen by earside, so both are re-announced when the
    /// side changes.
    /// </summary>
    private void OnEarsideControllerPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(EarsideController.Earside))
      {
        OnPropertyChanged(nameof(HearingAidInfo));
        OnPropertyChanged(nameof(HearingAidSerial));
      }
    }


    /// <summary>
    /// Created with no settings and no side; the constructor and every Activate call
    /// MakeDefaultEarside on it.
    /// </summary>
    private readonly EarsideController m_earsideController = new EarsideController((GeneralSettings)null, Earside.None);

    public override IEarsideController EarsideController => m_earsideController;
    #endregion

    private void OnHitCorePropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      if (args.PropertyName == nameof(IHitCore.CanStart))
        UpdateCommands();
    }

    private void UpdateCommands()
    {
      OnPropertyChanged(nameof(CanCalibrate));
      OnPropertyChanged(nameof(CanLoadCalibration));
    }

    /// <summary>
    /// Adds the tests in the order audiometry, Hit wrapper, fitting, then MPO; the MPO wrapper is
    /// given the fitting wrapper instance. Fitting and MPO are skipped when the Hit wrapper is
    /// ApiOnly, and the Hit wrapper ends up selected.
    /// </summary>
    private void CreateTests()
    {
      m_hitTestViewModel = new HitTestWrapperViewModel(this);
      Tests.Add(m_audTestViewModel = new SimpleAudTestViewModel(m_moduleController));
      Tests.Add(m_hitTestViewModel);
      m_audTestViewModel.PropertyChanged += OnAudDataSetPropertyChanged;

      if (!m_hitTestViewModel.ApiOnly)
      {
        var fittingTestWrapperViewModel = new HitFittingTestWrapperViewModel(TestId.HitFitting, this);
        Tests.Add(fittingTestWrapperViewModel);
        Tests.Add(new HitFittingTestWrapperViewModel(TestId.HitMPO, this, fittingTestWrapperViewModel));
      }
      SelectedTest = HitTestViewModel;
    }

    /// <summary>
    /// Only records that initialization happened; Activate calls it on each activation, but it
    /// takes effect once.
    /// </summary>
    private void Init()
    {
      if (m_hasBeenInited)
        return;
      m_hasBeenInited = true;
    }
    #endregion

    #region AudDataSet
    /// <summary>
    /// Reads through the audiometry test made in CreateTests, so it has a value only after the
    /// first hardware assignment.
    /// </summary>
    public IDataSet AudDataSet => m_audTestViewModel.DataSet;

    private void OnAudDataSetPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      if (args.PropertyName == nameof(SimpleAudTestViewModel.DataSet))
        OnPropertyChanged(nameof(AudDataSet));
    }
    #endregion

    #region Commands

    /// <summary>
    /// Both properties depend on access levels, so bindings must re-read them when either level
    /// changes.
    /// </summary>
    private void OnAccessManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      if (args.PropertyName == nameof(IAccessManager.CurrentAccessLevel) ||
          args.PropertyName == nameof(IAccessManager.HighestAccessLevel))
      {
        OnPropertyChanged(nameof(CanCalibrate));
        OnPropertyChanged(nameof(CanLoadCalibration));
      }
    }

    /// <summary>
    /// Requires the calibrate right on the highest access level, or the latched keyboard override,
    /// and in either case a core whose CanStart is true. Example: the access level lacks the right
    /// and the user holds Ctrl+Shift+Tab and C while a binding reads this. The flag latches,
    /// PropertyChanged makes bindings read again, and the result is true only if
    /// RemHitCore.CanStart is true. A null core gives false.
    /// </summary>
    public bool CanCalibrate
    {
      get
      {
        var canCalibrate = AccessManager.HighestAccessLevel.CanCalibrate();
        if (!canCalibrate && !m_forceCanCalibrate)
        {
          m_forceCanCalibrate = KeyboardHelper.IsCtrlShiftTabDown && KeyboardHelper.IsKeyDown(Key.C);
          if (m_forceCanCalibrate)
            OnPropertyChanged(nameof(CanCalibrate));
        }

        return (canCalibrate || m_forceCanCalibrate) && (RemHitCore?.CanStart ?? false);
      }
    }

    /// <summary>
    /// Checks the current access level rather than the highest one, and has no keyboard override,
    /// but it also needs a startable core.
    /// </summary>
    public bool CanLoadCalibration
    {
      get
      {
        return AccessManager.CurrentAccessLevel.CanLoadCalibration()
            && (RemHitCore?.CanStart ?? false);
      }
    }

    /// <summary>
    /// Like the other calibration dialogs, the selected test is deactivated while the modal dialog
    /// runs and activated again after it closes.
    /// </summary>
    private void ShowHitBoxVerification()
    {
      SelectedTest?.Deactivate(true);
      SuiteProps.ShowDialog(new HitBoxVerificationViewModel(HitControl));
      SelectedTest?.Activate();
    }

    private void ShowToneSweepCalibration()
    {
      SelectedTest?.Deactivate(true);
      SuiteProps.ShowDialog(new ToneSweepCalibrationViewModel(HitControl, GeneralHitSettings.MaxCalibrationFrequency));
      SelectedTest?.Activate();
    }

    /// <summary>
    /// Holding Ctrl+R when the action fires opens the reference response calibration instead of the
    /// coupler one. Any exception is shown as a message, and the test is reactivated either way.
    /// </summary>
    private void ShowCouplerCalibration()
    {
      SelectedTest?.Deactivate(true);
      try
      {
        if (KeyboardHelper.IsCtrlDown && KeyboardHelper.IsKeyDown(Key.R))
        {
          SuiteProps.Dialog.ShowDialog(new ReferenceResponseCalibrationViewModel(HitCore));
        }
        else
        {
          SuiteProps.Dialog.ShowDialog(new CouplerResponseCalibrationViewModel(HitCore, HitCore.HitCalibration,
            GeneralHitSettings.MaxCalibrationFrequency));
        }
      }
      catch (Exception e)
      {
        SuiteProps.MessageBox(e.Message);
      }

      SelectedTest?.Activate();
    }


    /// <summary>
    /// Opens the full microphone calibration only when CanCalibrate is true and Ctrl and Shift are
    /// both up or both down. Example: calibration allowed with only Ctrl held gives the entry
    /// dialog, and that path leaves the selected test active.
    /// </summary>
    public void ShowMicCorections()
    {
      if (CanCalibrate && KeyboardHelper.IsCtrlDown == KeyboardHelper.IsShiftDown)
      {
        SelectedTest?.Deactivate(true);
        SuiteProps.Dialog.ShowDialog(new HitMicCalibrationViewModel(HitCore, HitCore.HitCalibration));
        SelectedTest?.Activate(true);
      }
      else
      {
        SuiteProps.Dialog.ShowDialog(new HitMicCalibrationEntryViewModel(HitCore.HitCalibration));
      }
    }
    #endregion
    public HitControl HitControl => m_hitControl;
    /// <summary>
    /// HitControl is assigned once in the constructor; the null checks here and below only cover a
    /// control without a core.
    /// </summary>
    public IHitCore HitCore => HitControl?.HitCore;

    public IRemHitCore RemHitCore => HitControl?.HitCore;

    #region ModuleViewModel

    #region Hardware
    /// <summary>
    /// Activate assigns this from the module controller on every activation.
    /// </summary>
    public override IHardware Hardware
    {
      get => m_hardware;
      protected set
      {
        // Assigning the same hardware again does nothing; a new instance is passed to the control.
        if (value == m_hardware)
          return;
        m_hardware = value;
        m_hitControl.Hardware = m_hardware;
        // The test view models are added to Tests on the first hardware assignment only.
        if (m_hitTestViewModel == null)
          CreateTests();
        // Removing the handler before adding it keeps a single subscription when the same core
        // sees repeated hardware assignments.
        m_hitControl.HitCore.PropertyChanged -= OnHitCorePropertyChanged;
        m_hitControl.HitCore.PropertyChanged += OnHitCorePropertyChanged;
        UpdateCommands();
        OnPropertyChanged(nameof(Hardware));
      }
    }
    #endregion

    #region Calibration
    /// <summary>
    /// Opened through the module controller's dialog helper rather than SuiteProps, unlike the
    /// other calibration dialogs.
    /// </summary>
    public void ShowSpeakerCalibration()
    {
      SelectedTest?.Deactivate(true);
      ModuleController.DialogHelper.ShowDialog(new HitSpeakerCalibrationViewModel(m_hitControl.HitCore, GeneralHitSettings.MaxCalibrationFrequency));
      SelectedTest?.Activate(true);
    }
    #endregion

    #region Settings
    private void OnMeasurementSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
    }

    /// <summary>
    /// The title is the module's short name followed by the current standard in parentheses.
    /// </summary>
    private void UpdateTitle()
    {
      ModuleController.ModuleTitle = ModuleId.Hit.Convert("short") + $" ({GeneralHitSettings.Standard})";
    }

    private void OnGeneralHitSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      if (args.PropertyName == nameof(GeneralHitSettings.Standard))
        UpdateTitle();
    }
    #endregion
    #endregion

    #region Properties
    public MeasurementSettings MeasurementSettings => m_measurementSettings;
    public GeneralHitSettings GeneralHitSettings => m_generalHitSettings;
    internal HitTestWrapperViewModel HitTestViewModel => m_hitTestViewModel;

    public GeneralSettings GeneralSettings => m_generalSettings;

    /// <summary>
    /// Returns the slot for the current earside, so reads and writes follow the side in use.
    /// </summary>
    public HearingAidInfo HearingAidInfo => m_hearingAidInfo[Earside.Index()];
    public HearingAidManager HearingAidManager => m_hearingAidManager;
    public HearingAidSettings SelectedHearingAid => m_hearingAidViewModel.SelectedHearingAid;
    public HearingAidViewModel HearingAidViewModel => m_hearingAidViewModel;
    public ICommand HearingAidSetupCommand { get; }
    #region Serial
    /// <summary>
    /// The setter writes into the current ear's slot, so after switching sides the getter returns
    /// the other ear's serial.
    /// </summary>
    public string HearingAidSerial
    {
      get => HearingAidInfo?.Serial;
      set
      {
        if (value == HearingAidInfo.Serial)
          return;
        HearingAidInfo.Serial = value;
        OnPropertyChanged(nameof(HearingAidSerial));
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// A dual-like side recurses once for each of Left and Right. A slot is created on first use,
    /// then gets the selected hearing aid's name and voltage. An existing serial is kept.
    /// </summary>
    private void SetHearingAidInfo(Earside earside)
    {
      if (earside.IsLikeDualSide())
      {
        SetHearingAidInfo(Earside.Left);
        SetHearingAidInfo(Earside.Right);
      }
      else
      {
        var index = earside.Index();
        m_hearingAidInfo[index] ??= new HearingAidInfo();
        m_hearingAidInfo[index].Name = SelectedHearingAid.Name;
        m_hearingAidInfo[index].Voltage = SelectedHearingAid.Voltage;
      }
    }

    #endregion

    #region Hearing Aid Settings
    /// <summary>
    /// Copies circuit type, HFA and AGC frequencies into the control's hearing aid when one exists.
    /// It then pushes the voltage to the simulator and stores it in the current ear's slot.
    /// </summary>
    private void UpdateHearingAid()
    {
      if (HitControl?.HearingAid != null)
      {
        HitControl.HearingAid.CircuitType = SelectedHearingAid.CircuitType;
        HitControl.HearingAid.HfaFrequencies = SelectedHearingAid.HfaFrequencies;
        HitControl.HearingAid.AgcFrequencies = SelectedHearingAid.AgcTestFrequencies;
      }
      UpdateVoltage();
      HearingAidInfo.Voltage = SelectedHearingAid.Voltage;
      OnPropertyChanged(nameof(SelectedHearingAid));
    }

    private void OnHearingAidSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
    }


    private void OnHearingAidViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      if (args.PropertyName == nameof(HearingAidViewModel.SelectedHearingAid))
      {
        OnPropertyChanged(nameof(SelectedHearingAid));
      }
    }


    #endregion

    /// <summary>
    /// Reacts only to the manager's entry for the side in use. Example: a RightHearingAid change
    /// while Left is selected is ignored.
    /// </summary>
    private void OnHearingAidManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      switch (args.PropertyName)
      {
        case nameof(HearingAidManager.LeftHearingAid):
          if (Earside == Earside.Left)
            UpdateHearingAid();
          break;
        case nameof(HearingAidManager.RightHearingAid):
          if (Earside == Earside.Right)
            UpdateHearingAid();
          break;
      }
    }

    /// <summary>
    /// Does nothing while inactive; Activate calls it again after activation so the voltage is
    /// applied then. A core without a battery simulator is skipped.
    /// </summary>
    private void UpdateVoltage()
    {
      if (!IsActive)
        return;
      if (SelectedHearingAid != null)
        HitCore.BatterySimulator?.SetVoltage(SelectedHearingAid.Voltage);
    }

    #region ActivateableViewModel

    /// <summary>
    /// Hardware is set first, so the tests and the core subscription exist before
    /// HitControl.Activate. UpdateVoltage comes after base.Activate because it does nothing while
    /// IsActive is false.
    /// </summary>
    public override void Activate()
    {
      if (IsActive)
        return;
      Hardware = m_moduleController.GetHardware(ModuleId.Hit);
      UpdateTitle();
      EarsideController.MakeDefaultEarside();
      Init();
      HitControl.Activate();
      base.Activate();
      UpdateVoltage();
    }

    /// <summary>
    /// Runs the base deactivation before the control's, the reverse of Activate.
    /// </summary>
    public override void Deactivate()
    {
      if (!IsActive)
        return;
      base.Deactivate();
      HitControl.Deactivate();
    }

    /// <summary>
    /// Setting the same side again returns early, so nothing is re-announced.
    /// </summary>
    public override Earside Earside
    {
      get => base.Earside;
      set
      {
        if (base.Earside == value)
          return;
        base.Earside = value;
        UpdateVoltage();
        OnPropertyChanged(nameof(HearingAidSerial));
        OnPropertyChanged(nameof(HearingAidSettings));
        OnPropertyChanged(nameof(Earside));
      }
    }
    #endregion
    #region ISession
    public override ISession[] Session => base.Session;
    #endregion
    #region Target Calcualtor and fitting

    public TargetCalculatorManager TargetCalculatorManager { get; }
    public FittingSettings FittingSettings => TargetCalculatorManager.FittingSettings;
    public HitSettings HitSettings => m_hitSettings;

    public GeneralRemSettings GeneralRemSettings => m_generalRemSettings ??=
      m_moduleController.SettingsManager.GetSetting<RemSettings>().GeneralRemSettings;
    #endregion
    #endregion
    public ISignalsViewModel SignalsViewModel => m_hitTestViewModel?.HitSignalsViewModel;
    public IPlaylistManager PlaylistManager => null;

    /// <summary>
    /// While a setup is shown, every command goes straight to the base handler.
    /// </summary>
    protected override bool CommandExecuter(Commands command)
    {
      if (!IsShowingSetup)
        switch (command)
        {

          case Commands.ToggleShowReferenceCurve:
            HitSettings.GeneralHitSettings.ShowReferenceCurve = !HitSettings.GeneralHitSettings.ShowReferenceCurve;
            return true;
          case Commands.ToggleEarside:
            // Any side other than Left becomes Left, and Left becomes Right. Example: Both gives
            // Left.
            Earside = Earside == Earside.Left ? Earside.Right : Earside.Left;
            return true;
          // The sampling test is created once and reused. Its case breaks rather than returns, so
          // the command also reaches the base handler.
          case Commands.ShowSamplingTest:
            if (m_samplingTestViewModel == null)
              m_samplingTestViewModel = new SamplingTestViewModel(this);
            SelectedTest = m_samplingTestViewModel;
            break;
        }
      return base.CommandExecuter(command);
    }

    /// <summary>
    /// A setup's help file wins. For the Hit wrapper, the help file of the test selected inside it
    /// is used.
    /// </summary>
    protected override string HelpFile
    {
      get
      {
        if (IsShowingSetup)
          return SelectedSetup.HelpFile;

        return SelectedTest switch
        {
          HitTestWrapperViewModel hitTestWrapperViewModel => hitTestWrapperViewModel.SelectedTest?.HelpFile,
          _ => SelectedTest?.HelpFile
        };
      }
    }

    /// <summary>
    /// The general setup edits the same ShownTestSettings instance that the constructor may have
    /// seeded.
    /// </summary>
    protected override ISetup GenerateGeneralSetup()
    {
      return new HitGeneralSetupViewModel(ShownTestSettings, this);

    }
  }
}
