using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Modules.RemModule.ViewModels.ReXr;
using Common.Interfaces.Enums;
using Modules.RemModule.ViewModels.OE;
using Modules.RemModule.ViewModels.RemCommon;
using Modules.RemModule.ViewModels.Recd;

using System.Windows;
using Common.Config.TestSettings.Rem;
using Modules.BaseModule;
using Modules.RemModule.ViewModels.RemCompact;
using Modules.RemModule.ViewModels.Sampling;

namespace Modules.RemModule.ViewModels
{
  public class RemViewModel : BaseRemViewModel
  {
    #region Private Members

    private ReXrTestViewModel m_reXrTestViewModel;
    private RemCompactViewModel m_remCompactViewModel;

    #endregion

    #region Constructor

    public RemViewModel(Module module)
      : base(module)
    {
      // The REUR, REAR, REIG and REOR entries share one test view model, which the on-top window
      // and the side panels use too.
      m_reXrTestViewModel = new ReXrTestViewModel(this);
      ReurTestViewModel = new ReXrTestWrapper(m_reXrTestViewModel, TestId.REUR);
      ReorTestViewModel = new ReXrTestWrapper(m_reXrTestViewModel, TestId.REOR);
      OETestViewModel = new OETestViewModel(this);
      RecdTestViewModel = new RecdTestViewModel(this);

      Tests.Add(ReurTestViewModel);
      Tests.Add(new ReXrTestWrapper(m_reXrTestViewModel, TestId.REAR, ReurTestViewModel));
      Tests.Add(new ReXrTestWrapper(m_reXrTestViewModel, TestId.REIG, ReurTestViewModel));
      Tests.Add(ReorTestViewModel);
      Tests.Add(OETestViewModel);
      Tests.Add(RecdTestViewModel);
      // REM keeps no list of shown tests: every test the device allows is shown.
      ShownTestSettings = null;
    }

    #endregion

    #region Overrides of BaseModuleViewModel

    /// <summary>
    /// Defines if the clear all data and force download subject data is possible
    /// </summary>
    protected override bool AllowClearAllData => true;

    /// <summary>
    /// Signals view model
    /// </summary>
    protected override RemSignalsViewModel CreateSignalsViewModel()
    {
      // An empty signal list is filled with the four default signals, so a settings store that
      // holds a chosen subset keeps that subset.
      if (SignalSettings.Signals.Count==0)
      {
        SignalSettings.Signals.Add(SignalType.PinkNoise);
        SignalSettings.Signals.Add(SignalType.ToneSweep);
        SignalSettings.Signals.Add(SignalType.Tone);
        SignalSettings.Signals.Add(SignalType.TrueToneSweep);
      }

      // The setup command opens the signal setup with the same SignalSettings instance the view
      // model edits.
      return new RemSignalsViewModel(m_moduleController, SignalSettings, PlaylistManager,
        new ManualCommand(() => { ShowSetup(SignalSettings); }));
    }

    /// <summary>
    /// Activates on top window
    /// </summary>
    protected override void OpenOnTopWindow()
    {
      // The compact view model is created once and reused, so the compact window keeps its state
      // between openings.
      if (m_remCompactViewModel==null)
        m_remCompactViewModel=new RemCompactViewModel(m_reXrTestViewModel, this);

      // The test id is refreshed on every opening; with no selected test the compact window gets
      // TestId.Undefined.
      m_remCompactViewModel.TestId=SelectedTest==null ? TestId.Undefined : SelectedTest.TestId;

      // The callback runs with opened true when the window appears and false when it closes, so
      // position is restored on show and saved on close.
      ModuleController.DialogHelper.ShowWindow(m_remCompactViewModel, (w, opened) =>
      {
        if (opened)
        {
          WindowsPositionHelper.RecallPosition(GeneralRemSettings.CompactWindowPosition, w);
        }
        else
        {
          // The position is stored before the main window is shown again, so the next opening
          // recalls where the user left it.
          GeneralRemSettings.CompactWindowPosition=WindowsPositionHelper.StorePosition(w);
          m_moduleController.DialogHelper.ShowWindow(null, (Rect?)null);
        }
      });

      // The main window is hidden after the compact window is requested, so only the always-on-top
      // window stays visible.
      ModuleController.DialogHelper.HideWindow(null);
    }

    /// <summary>
    /// Starts a module <see cref="Module"/>
    /// </summary>
    public override void Activate()
    {
      base.Activate();
    }

    /// <summary>
    /// Stops a module <see cref="Module"/>
    /// </summary>
    public override void Deactivate()
    {
      base.Deactivate();
    }

    /// <summary>
    /// Instantiate the fitting side panel view model
    /// </summary>
    /// <returns>Created fitting side panel view model</returns>
    protected override FittingSidePanelViewModel CreateFittingSidePanelViewModel()
    {
      // The side panels work on the shared ReXr test view model made in the constructor.
      return new FittingSidePanelViewModel(this, TargetCalculatorManager, m_reXrTestViewModel);
    }

    /// <summary>
    /// Instantiate the overlay side panel view model
    /// </summary>
    /// <returns>Created overlay side panel view model</returns>
    protected override OverlaySidePanelViewModel CreateOverlaySidePanelViewModel()
    {
      // The overlay panel depends on FittingSidePanelViewModel, so the fitting panel must exist
      // before this is called.
      return new OverlaySidePanelViewModel(m_reXrTestViewModel, FittingSidePanelViewModel);
    }


    #endregion

    #region Public Properties

    public ReXrTestWrapper ReurTestViewModel { get; private set; }
    public ReXrTestWrapper ReugTestViewModel { get; private set; }
    public ReXrTestWrapper ReorTestViewModel { get; private set; }
    public ReXrTestWrapper ReogTestViewModel { get; private set; }
    public OETestViewModel OETestViewModel { get; private set; }
    public RecdTestViewModel RecdTestViewModel { get; private set; }

    #endregion

    #region Setup Creation Methods

    protected override ISetup GenerateGeneralSetup()
    {
      return new RemGeneralSetupViewModel(ShownTestSettings, this,
                                          null);
    }

    #endregion
  }
}
