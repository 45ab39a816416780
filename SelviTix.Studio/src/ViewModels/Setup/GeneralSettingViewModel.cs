/*
 * Backs the general setup screen. It holds a fixed list of setup pages, exposes only the pages
 * whose IsShown is true, and tracks the selected page. The first Activate builds the pages and
 * resolves the access manager, then subscribes to its changes. Each change of access level
 * re-filters the pages, repairs the selection and re-raises CanEditAccessLevels. The view is
 * produced on an idle task, so View returns null until that task has run and raised a change
 * notification.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Common.Access;
using Common.Config.Suite;
using Common.Config.TestSettings;
using Common.Interfaces.Access;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;
using Seldavex.MvvmTools.Services.Interfaces;
using Help;
using SelviTix.Studio.Views.Setup;

namespace SelviTix.Studio.ViewModels.Setup
{
  internal class GeneralSettingViewModel : BaseViewModel
  {
    /// <summary>
    /// Every page, in display order; filled once by Populate and never emptied here.
    /// </summary>
    private readonly IObservableCollection<BaseSuiteSetupPageViewModel> m_setups;
    /// <summary>
    /// Live view of m_setups through the IsShown predicate; it re-evaluates only when Update is
    /// called, so callers must call Update after page visibility or the access level changes.
    /// </summary>
    private readonly FilteredObservableCollection<BaseSuiteSetupPageViewModel> m_shownSetups;
    private IViewModel m_selectedSetup;
    private IAccessManager m_accessManager;
    private readonly MainViewModel m_mainViewModel;

    public GeneralSettingViewModel(MainViewModel mainViewModel)
    {
      m_mainViewModel = mainViewModel;

      m_setups = new ObservableCollection<BaseSuiteSetupPageViewModel>();
      m_shownSetups = new FilteredObservableCollection<BaseSuiteSetupPageViewModel>(m_setups, s => s.IsShown);

      // Settings are saved before navigating back, so leaving the screen persists edits made on
      // any page.
      BackCommand = new ManualCommand(() => { mainViewModel.SettingsManager.Save(); mainViewModel.Back(); });
      ShowHelpCommand = new Command(ShowHelp);
      AboutCommand = new Command(ShowAbout);
      ExportSettingsCommand = new Command(ExportSettings);
      ImportSettingsCommand = new Command(ImportSettings);
      ChangeAccessLevelCommand = new ManualCommand(ChangeAccessLevel);
    }

    /// <summary>
    /// The count guard makes repeat calls no-ops, which also keeps the access-manager handler from
    /// being subscribed twice.
    /// </summary>
    private void Populate()
    {
      if (m_setups.Count != 0)
        return;

      SuiteProps.StartWaitCursor();

      var suiteSettings = m_mainViewModel.SettingsManager.GetSetting<SuiteSettings>();

      m_setups.Add(new ViewSetupViewModel(m_mainViewModel.SettingsManager.GetSetting<GeneralSettings>()));
      m_setups.Add(new ShownModulesSetupViewModel(m_mainViewModel.SettingsManager.GetSetting<ShownModuleSettings>(), m_mainViewModel));
      m_setups.Add(new HardwareSetupViewModel(m_mainViewModel));
      m_setups.Add(new DatabaseSetupViewModel(m_mainViewModel.SettingsManager.GetSetting<DatabaseSettings>(), m_mainViewModel));
      m_setups.Add(new UserSetupViewModel(m_mainViewModel));
      // Reuses the main view model's print setup page instead of creating a new one.
      m_setups.Add(m_mainViewModel.PrintSetupViewModel);
      m_setups.Add(new LicenseSetupViewModel(m_mainViewModel.HardwareManager));
      m_setups.Add(new LocalizationSetupViewModel(suiteSettings.LocalizationSettings, m_mainViewModel.Configuration));
      m_setups.Add(new ColorSetupViewModel(m_mainViewModel.SettingsManager.GetSetting<ColorSettings>()));

      // Filtering and selection happen only after all pages are added; the first visible page
      // becomes the selection, or null if every page is hidden.
      m_shownSetups.Update();
      SelectedSetup = m_shownSetups.FirstOrDefault();
      OnPropertyChanged(nameof(ShownSetups));

      // Subscribing after the pages exist means an access-level change always has a populated list
      // to re-filter.
      AccessManager = SeldavexServiceProvider.Resolve<IAccessManager>();
      AccessManager.PropertyChanged += OnAccessManagerPropertyChanged;
    }

    public void Activate()
    {
      if (m_setups.Count == 0)
        Populate();
    }

    public void Deactivate()
    {
    }

    public bool CanEditAccessLevels
    {
      get
      {
        // False until Populate has resolved the access manager.
        var m = AccessManager;
        if (m == null)
          return false;

        return m.CurrentAccessLevel.CanChangeAccess();
      }
    }

    /// <summary>
    /// Cycles the level with wrap-around: a plain click steps up and Ctrl steps down. With a
    /// highest level of 3, a plain click from 3 gives 0, and a Ctrl-click from 0 gives -1, which
    /// wraps to 3. The UI follows only through the CurrentAccessLevel change event, not from this
    /// method.
    /// </summary>
    private void ChangeAccessLevel()
    {
      AccessLevel newLevel;
      if (KeyboardHelper.IsCtrlDown)
      {
        newLevel = AccessManager.CurrentAccessLevel - 1;
        if (newLevel < 0)
          newLevel = AccessManager.HighestAccessLevel;
      }
      else
      {
        newLevel = AccessManager.CurrentAccessLevel + 1;
        if (newLevel > AccessManager.HighestAccessLevel)
          newLevel = 0;
      }

      AccessManager.TryToSetAccessLevel(newLevel);
    }

    private void OnAccessManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      if (args.PropertyName == nameof(IAccessManager.CurrentAccessLevel))
      {
        // Page visibility can change with the level, so the filter is rerun before the selection
        // is checked.
        ShownSetups?.Update();
        UpdateSelectedSetup();
        OnPropertyChanged(nameof(CanEditAccessLevels));
      }
    }

    public IViewModel SelectedSetup
    {
      get => m_selectedSetup;
      set => SetProperty(value, ref m_selectedSetup);
    }

    /// <summary>
    /// If the selected page was filtered out, the selection falls back to the first visible page.
    /// </summary>
    private void UpdateSelectedSetup()
    {
      if (m_setups != null)
        if (!m_shownSetups.Contains(SelectedSetup))
          SelectedSetup = m_shownSetups.FirstOrDefault();
    }

    public FilteredObservableCollection<BaseSuiteSetupPageViewModel> ShownSetups => m_shownSetups;

    public IObservableCollection<BaseSuiteSetupPageViewModel> Setups => m_setups;

    public void ShowHelp()
    {
      // The topic key uses the page's ToString; the license page, for example, yields
      // Setup.License.
      HelpManager.ShowHelp("Setup." + SelectedSetup);
    }

    public void ShowAbout()
    {
      SuiteProps.Dialog.ShowDialog(new AboutViewModel(m_mainViewModel, m_mainViewModel.UpdateManager));
    }

    public IAccessManager AccessManager
    {
      get => m_accessManager;
      private set
      {
        if (SetProperty(value, ref m_accessManager))
        {
          OnPropertyChanged(nameof(CanEditAccessLevels));
        }
      }
    }

    private void ExportSettings()
    {
      SuiteProps.Dialog.ShowDialog(new SaveLoadSettingsDialogViewModel(true));
    }

    private void ImportSettings()
    {
      SuiteProps.Dialog.ShowDialog(new SaveLoadSettingsDialogViewModel(false));
    }

    public override FrameworkElement View
    {
      get
      {
        // A read that finds no view returns null and queues view creation on the idle task
        // service; reads made before the view exists each queue another task.
        if (m_view == null)
          SeldavexServiceProvider.Resolve<IIdleTaskMangerService>().AddTask(new Task(() => { GenerateViewAsync(); }), null);

        return m_view;
      }
    }

    public object AvailableValueNames => null;
    
    private void GenerateViewAsync()
    {
      // The recheck ensures several queued tasks still create only one view, and the change
      // notification makes bindings read View again.
      if (m_view == null)
      {
        m_view = GenerateView();

        OnPropertyChanged(nameof(View));
      }
    }

    public ICommand BackCommand { get; }

    public ManualCommand ChangeAccessLevelCommand { get; }

    public ICommand ShowHelpCommand { get; }

    public ICommand AboutCommand { get; }

    public ICommand ExportSettingsCommand { get; }

    public ICommand ImportSettingsCommand { get; }

    protected override FrameworkElement GenerateView()
    {
      return new GeneralSetupView(this);
    }
  }
}
