using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Config.TestSettings.Rem.ReXr;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.Localization.Properties;
using Common.SettingsUi;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.RemModule.ViewModels.RemCommon;

namespace Modules.RemModule.ViewModels.ReXr
{
  /// <summary>
  ///   ViewModel which is used by the different ReUR/ReIG/ReOR/ReAR selection panels.
  /// </summary>
  public class ReXrTestWrapper : PropertyChangeHelper, ITest
  {
    #region Fields

    /// <summary>
    ///   ViewModel containing the main test functionality of each ReXrTestViewModel at selection panle.
    /// </summary>
    private readonly ReXrTestViewModel m_reXrTestViewModel;

    /// <summary>
    ///   The ReXrTestViewModel that specifies the currently active this. Used to by ReIg and ReAR to get default curve type.
    /// </summary>
    private readonly ReXrTestWrapper m_relatedTestViewModel;

    /// <summary>
    ///   GUID.
    /// </summary>
    private readonly Guid m_guid = Guid.NewGuid();

    /// <summary>
    ///   The TestId that is common for all ReXrTestWrapper for the same ReXrTestViewModel.
    /// </summary>
    private readonly TestId m_testId;

    /// <summary>
    ///   Specifies the the type of ReXr test (changes related to other ReXr type).
    /// </summary>
    private readonly TestId m_baseTestId;

    /// <summary>
    ///   The name used for the test.
    /// </summary>
    private readonly string m_name;

    /// <summary>
    ///   Specifies the initial graph start level used for activate.
    /// </summary>
    private readonly int[] m_graphStartLevel = new int[2];

    /// <summary>
    ///   Indicates if the selection panel is shown.
    /// </summary>
    private bool m_isShown;

    /// <summary>
    ///   Indicates if this test is active.
    /// </summary>
    private bool m_isActive;

    /// <summary>
    ///   Contains test settings.
    /// </summary>
    private readonly RemTestSettings m_testSettings = new RemTestSettings();

    /// <summary>
    ///   Contains setup view model for test.
    /// </summary>
    private readonly ISetup m_setup;

    #endregion

    #region c'tor

    /// <summary>
    ///   Initializes a new instance of the <see cref="ReXrTestWrapper" /> class.
    /// </summary>
    /// <param name="reXrTestViewModel">
    ///   The ReXr test ViewModel.
    /// </param>
    /// <param name="testId">
    ///   The TestId for the test.
    /// </param>
    /// <param name="relatedTestViewModel">
    ///   The currently active ReXr wrapper related to this ReXrTestViewModel test.
    /// </param>
    /// <exception cref="ArgumentException">
    ///   Thrown when <paramref name="testId" /> is not a supported ReXr test.
    /// </exception>
    public ReXrTestWrapper(
      ReXrTestViewModel reXrTestViewModel,
      TestId testId,
      ReXrTestWrapper relatedTestViewModel = null)
    {
      m_reXrTestViewModel = reXrTestViewModel;
      m_relatedTestViewModel = relatedTestViewModel;
      m_testId = testId;
      // Each supported id sets its own list of selectable curve types, a starting curve type and
      // the base test id the shared view model runs under. Any other id throws, so a wrapper
      // always has a base id.
      switch (testId)
      {
        case TestId.REOR:
        case TestId.REAR:
        case TestId.REUR:
          m_testSettings.CurveTypes = new List<RemCurveType>
          {
            RemCurveType.GainFittingTarget,
            RemCurveType.ReUr
          };
          m_testSettings.CurveType = RemCurveType.GainFittingTarget;
          m_baseTestId = testId;
          break;

        case TestId.ReArThreshold:
          m_testSettings.CurveTypes = new List<RemCurveType> { RemCurveType.ReAr };
          m_testSettings.CurveType = RemCurveType.ReAr;
          m_baseTestId = TestId.REAR;
          break;

        case TestId.ReUrThreshold:
          m_testSettings.CurveTypes = new List<RemCurveType> { RemCurveType.ReUr };
          m_testSettings.CurveType = RemCurveType.ReUr;
          m_baseTestId = TestId.REUR;
          break;

        case TestId.ReAr_SpeechOgram:
          m_testSettings.CurveTypes = new List<RemCurveType> { RemCurveType.ReAr };
          m_testSettings.CurveType = RemCurveType.ReAr;
          m_baseTestId = TestId.REOR;
          break;

        case TestId.REIG:
          m_testSettings.CurveTypes = new List<RemCurveType> { RemCurveType.ReIg };
          m_testSettings.CurveType = RemCurveType.ReIg;
          m_baseTestId = TestId.REIG;
          break;

        default:
          throw new ArgumentException($"Wrong {nameof(testId)} {testId}");
      }

      // Gain curves start the graphs at -20 and other curves at 20, judged on the curve type from
      // the switch above. The later switch can replace the curve type from the settings, but the
      // start level is not recalculated.
      if (m_testSettings.CurveType.IsGain())
        m_graphStartLevel[0] = m_graphStartLevel[1] = -20;
      else
        m_graphStartLevel[0] = m_graphStartLevel[1] = 20;

      m_name = m_testId.ToShortString();

      // Only the four main curve tests create their own setup. The ReUr and ReAr threshold
      // wrappers and the ReAr speech-o-gram wrapper leave m_setup null, so they rely on a related
      // wrapper for Setup.
      switch (testId)
      {
        case TestId.REUR:
        case TestId.ReUrThreshold:
          {
            var reUrSettings = RemSettings.ReurSettings;

            if (testId == TestId.REUR)
            {
              m_setup = new BaseSetupViewModel(SettingsResources.General_Group, reUrSettings, TestId.REUR);
              // A settings default of None falls back to ReUr, even though it may not be in
              // CurveTypes.
              m_testSettings.CurveType = reUrSettings.DefaultRemCurveType == RemCurveType.None
                ? RemCurveType.ReUr
                : reUrSettings.DefaultRemCurveType;
            }

            m_testSettings.KemarOverlaySettings = reUrSettings;
            break;
          }

        case TestId.REIG:
          {
            var reIgSettings = RemSettings.ReigSettings;
            var setup = new BaseSetupViewModel(SettingsResources.General_Group, reIgSettings, TestId.REIG);
            setup.SetupTabs.Add(new FittingSetupViewModel(FittingSettings, RemViewModel.ModuleController));
            m_setup = setup;
            m_testSettings.ReurOverlaySettings = reIgSettings;
            m_testSettings.TargetOverlaySettings = reIgSettings;
            break;
          }
        case TestId.REAR:
        case TestId.ReArThreshold:
          {
            var reArSettings = RemSettings.RearSettings;
            if (testId == TestId.REAR)
            {
              var setup = new BaseSetupViewModel(SettingsResources.General_Group, reArSettings, TestId.REAR);
              setup.SetupTabs.Add(new FittingSetupViewModel(FittingSettings, RemViewModel.ModuleController));
              m_setup = setup;
              m_testSettings.CurveType = reArSettings.DefaultRemCurveType == RemCurveType.None
                ? RemCurveType.ReUr
                : reArSettings.DefaultRemCurveType;
              // The threshold overlay and the MPO overlay are set only for the ReAr curve test and
              // not for its threshold variant.
              m_testSettings.ThresholdOverlaySettings = reArSettings;
            }

            m_testSettings.TargetOverlaySettings = reArSettings;
            m_testSettings.SpeechOGramOverlaySettings = reArSettings;
            if (testId == TestId.REAR)
              m_testSettings.MpoOverlaySettings = reArSettings;
            break;
          }

        case TestId.REOR:
        case TestId.ReAr_SpeechOgram:
          {
            var reOrSettings = RemSettings.ReorSettings;

            if (testId == TestId.REOR)
            {
              m_setup = new BaseSetupViewModel(SettingsResources.General_Group, reOrSettings, TestId.REOR);
              m_testSettings.CurveType = reOrSettings.DefaultRemCurveType == RemCurveType.None
                ? RemCurveType.ReUr
                : reOrSettings.DefaultRemCurveType;
            }

            // This reads RemSettings again instead of using reOrSettings.
            m_testSettings.ReurOverlaySettings = RemSettings.ReorSettings;
            break;
          }
      }
    }

    #endregion

    /// <summary>
    /// These properties read through m_reXrTestViewModel on each access, so they need the shared
    /// view model to be set before use; the constructor already uses them.
    /// </summary>
    private IModuleController ModuleController => RemViewModel.ModuleController;

    private RemSettings RemSettings => m_reXrTestViewModel.RemViewModel.RemSettings;

    private FittingSettings FittingSettings => m_reXrTestViewModel.RemViewModel.FittingSettings;

    private BaseRemViewModel RemViewModel => m_reXrTestViewModel.RemViewModel;

    #region ITest Members

    /// <summary>
    ///   Gets unique identifier.
    /// </summary>
    /// <value>
    ///   <see cref="Guid" />
    /// </value>
    public Guid Guid => m_guid;

    /// <summary>
    ///   Gets name.
    /// </summary>
    /// <value>
    ///   <see cref="string" />
    /// </value>
    public string Name => m_name;

    /// <summary>
    ///   Gets id.
    /// </summary>
    /// <value>
    ///   <see cref="TestId" />
    /// </value>
    public TestId TestId => m_testId;

    /// <summary>
    ///   Gets view related to current test.
    /// </summary>
    public FrameworkElement View => m_reXrTestViewModel.View;

    /// <summary>
    ///   Gets the side panels of the test, which the module frame shows beside its view.
    /// </summary>
    public IList<ISidePanel> SidePanels => m_reXrTestViewModel.SidePanels;

    /// <summary>
    ///   Gets or sets the active side panel of the test.
    /// </summary>
    public ISidePanel ActiveSidePanel
    {
      get => m_reXrTestViewModel.ActiveSidePanel;
      set
      {
        m_reXrTestViewModel.ActiveSidePanel = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    ///   Gets setup.
    /// </summary>
    /// <value>
    ///   <see cref="ISetup" />
    /// </value>
    public ISetup Setup => m_setup ?? m_relatedTestViewModel?.Setup;

    /// <summary>
    /// Sends the setup to the related Pane.
    /// </summary>
    /// <param name="setupShown">if set to <c>true</c> [setup shown].</param>
    public void OnSetup(bool setupShown)
    {
      // The setup shown state is passed on only to the related wrapper and never to this wrapper's
      // own setup.
      m_relatedTestViewModel?.OnSetup(setupShown);
    }

    /// <summary>
    ///   Gets or sets a value indicating whether test is shown.
    /// </summary>
    /// <value>
    ///   <see langword="true" /> if shown; otherwise, <see langword="false" />.
    /// </value>
    public bool IsShown
    {
      get => m_isShown;
      set
      {
        // An unchanged value returns early, so the setup is not updated and no change notification
        // is raised.
        if (value == m_isShown)
          return;

        m_isShown = value;
        if (m_setup != null)
          m_setup.IsShown = m_isShown;

        OnPropertyChanged();
      }
    }

    /// <summary>
    ///   Gets a value indicating whether test is active.
    /// </summary>
    /// <value>
    ///   <see langword="true" /> if active; otherwise, <see langword="false" />.
    /// </value>
    public bool IsActive => m_reXrTestViewModel.IsActive;

    /// <summary>
    ///   Activates test.
    /// </summary>
    /// <param name="loadDefault">
    ///   Load default configuration appropriate to the current instrument settings
    /// </param>
    public void Activate(bool loadDefault = true)
    {
      // A second Activate without a Deactivate in between does nothing, so the graph start levels
      // and settings are not pushed again. loadDefault is not used, and the shared view model is
      // always activated with true.
      if (m_isActive)
        return;

      m_isActive = true;
      // The shared view model runs under the base test id, which maps the threshold and speech
      // variants onto their parent curve test; the wrapper's own id is only used for naming, help,
      // licensing and clearing data.
      m_reXrTestViewModel.TestId = m_baseTestId;
      m_reXrTestViewModel.TestSettings = m_testSettings;
      // Only the ReIg test requires a ReUr measurement, matching the ReUr overlay set for it in
      // the constructor.
      m_reXrTestViewModel.RequireReur = m_testId == TestId.REIG;
      m_reXrTestViewModel.CurveName = m_testId.ToShortString();
      // The fitting side panel only distinguishes ReIg from everything else; every other wrapper
      // shows it as ReAr.
      m_reXrTestViewModel.RemViewModel.FittingSidePanelViewModel.TestId =
        m_testId == TestId.REIG
          ? TestId.REIG
          : TestId.REAR;

      // The graph start levels are restored from what this wrapper saved on its last Deactivate,
      // so each wrapper keeps its own zoom even though the graphs are shared.
      m_reXrTestViewModel.RemGraphViewModelLeft.StartY = m_graphStartLevel[0];
      m_reXrTestViewModel.RemGraphViewModelRight.StartY = m_graphStartLevel[1];

      if (m_testId == TestId.REAR)
      {
        var targetCalculator = RemViewModel.GetTargetCalculator(RemViewModel.Earside.Index());
        if (targetCalculator != null)
        {
          // The calculator's target is forced only when it supports exactly one of gain or SPL; if
          // it supports both or neither, the curve type from the settings is kept.
          if (!targetCalculator.SupportedCurveTypes.Any(t => t.IsGain()) &&
              targetCalculator.SupportedCurveTypes.Any(t => t.IsSpl()))
            m_reXrTestViewModel.CurveType = RemCurveType.SplFittingTarget;
          else if (targetCalculator.SupportedCurveTypes.Any(t => t.IsGain()) &&
                   !targetCalculator.SupportedCurveTypes.Any(t => t.IsSpl()))
            m_reXrTestViewModel.CurveType = RemCurveType.GainFittingTarget;
        }
      }

      m_reXrTestViewModel.Activate(true);
    }

    /// <summary>
    ///   Deactivates test.
    /// </summary>
    /// <param name="resetTest">
    ///   Reset test.
    /// </param>
    public void Deactivate(bool resetTest)
    {
      // Deactivate has no guard against being called twice; it always saves the current graph
      // start levels and passes the reset flag on.
      m_isActive = false;

      // The graphs can be null here. If a graph is null, the previous start level is kept.
      if (m_reXrTestViewModel.RemGraphViewModelLeft != null)
        m_graphStartLevel[0] = m_reXrTestViewModel.RemGraphViewModelLeft.StartY;

      if (m_reXrTestViewModel.RemGraphViewModelRight != null)
        m_graphStartLevel[1] = m_reXrTestViewModel.RemGraphViewModelRight.StartY;
      m_reXrTestViewModel.Deactivate(resetTest);
    }

    /// <summary>
    ///   Gets a value indicating whether data can be removed.
    /// </summary>
    /// <value>
    ///   <see langword="true" /> if data can be removed; otherwise, <see langword="false" />.
    /// </value>
    public bool CanClearData => m_reXrTestViewModel.CanClearData;

    /// <summary>
    ///   Removes data.
    /// </summary>
    public void ClearData()
    {
      // Clearing passes this wrapper's own test id, not the base id, so only the data for this
      // variant is removed.
      m_reXrTestViewModel.ClearData(TestId);
    }

    /// <summary>
    ///   Updates the dataset.
    /// </summary>
    /// <param name="session">
    ///   The session.
    /// </param>
    public void UpdateDataSet(ISession session)
    {
      m_reXrTestViewModel.UpdateDataSet(session);
    }

    /// <summary>
    ///   Gets keyboard handeler.
    /// </summary>
    /// <value>
    ///   <see cref="IKeyboardHandler" />
    /// </value>
    public IKeyboardHandler KeyboardHandler => m_reXrTestViewModel.KeyboardHandler;

    /// <summary>
    ///   Name of the html help file
    /// </summary>
    public string HelpFile => $"{ModuleId.Rem}.{m_testId}";

    /// <summary>
    ///   Gets actions.
    /// </summary>
    /// <value>
    ///   <see cref="IList{T}" /> of <see cref="IAction" />.
    /// </value>
    public IList<IAction> Actions => m_reXrTestViewModel.Actions;

    #region IFeatureControl Implementation

    /// <summary>
    ///   Is this test allowed to be started and run?
    ///   False means that the test is prohibited by licensing.
    /// </summary>
    public bool IsFeatureAllowed =>
      !(RemViewModel.Hardware?.Device?.GetInterface<IFeatureControl>()?.IsDenied(m_testId) ?? false);

    #endregion IFeatureControl Implementation

    /// <summary>
    ///   Used for receiving external commands from external source (i.e. XML-Bridge).
    /// </summary>
    /// <param name="command">
    ///   <see cref="Commands" />
    /// </param>
    /// <returns>
    ///   Indicates if the command was performed successfully.
    /// </returns>
    public bool CommandExecuter(Commands command)
    {
      return m_reXrTestViewModel.CommandExecuter(command);
    }

    #endregion

    /// <summary>
    /// Gets the ReXr related test view model (to be used by Review pane)
    /// </summary>
    public IRemTest XrTestViewModel => m_reXrTestViewModel;
  }
}
