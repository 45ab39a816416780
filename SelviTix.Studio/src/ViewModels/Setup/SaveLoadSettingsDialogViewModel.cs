/*
 * Provides the settings export and import dialog. In export mode it lists a general row and one
 * row per settings storage module, and it exports the selected rows to a .settings file. Import
 * takes two steps. Import first saves the database and picks a file while the dialog stays open
 * with Select and Cancel. Select then imports the file and, on success, closes the application.
 * Close routes each button to its action and closes only when that action succeeds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Common.Data.Common;
using Common.Localization.Properties;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Microsoft.Win32;
using SelviTix.Studio.Views.Setup;

namespace SelviTix.Studio.ViewModels.Setup
{
  /// <summary>
  /// One checkbox row in the export list; a row starts selected, and each real change is reported
  /// to the parent dialog through Update.
  /// </summary>
  public class SelectedModuleIdViewModel : PropertyChangeHelper
  {
    private readonly SaveLoadSettingsDialogViewModel m_parent;
    private bool m_isSelected = true;

    internal SelectedModuleIdViewModel(SaveLoadSettingsDialogViewModel parent)
    {
      m_parent = parent;
    }

    public ModuleId ModuleId { get; set; }

    /// <summary>
    /// The Undefined id stands for the general settings row.
    /// </summary>
    public string Text => ModuleId == ModuleId.Undefined
      ? Resources.General
      : EnumLocalizationConverter.Convert(ModuleId, "short");

    public bool IsSelected
    {
      get => m_isSelected;
      set
      {
        if (SetProperty(value, ref m_isSelected))
          m_parent.Update();
      }
    }
  }


  public class SaveLoadSettingsDialogViewModel : BaseDialogViewModel
  {
    private const string FileExtension = ".settings";

    private readonly IModuleController m_moduleController;
    private readonly ObservableCollection<SelectedModuleIdViewModel> m_modules = new ObservableCollection<SelectedModuleIdViewModel>();

    public SaveLoadSettingsDialogViewModel(bool save, ModuleId[] defaultModuleIds = null)
    {
      IsSaving = save;
      m_moduleController = SuiteProps.Resolve<IModuleController>();

      // Replaces the base buttons with the set for the chosen mode.
      m_buttons.Clear();

      if (save)
      {
        m_buttons.Add(new DialogButton(ButtonType.SelectAll, Resources.All) { HorizontalAlignment = HorizontalAlignment.Left, Small = true });
        m_buttons.Add(new DialogButton(ButtonType.SelectNone, Resources.None) { HorizontalAlignment = HorizontalAlignment.Left, Small = true });
      }

      if (save)
      {
        // Export is enabled only while at least one row is selected.
        m_buttons.Add(new DialogButton(ButtonType.Export, () => m_modules.Any(m => m.IsSelected), null) { HorizontalAlignment = HorizontalAlignment.Right });
      }
      else
      {
        m_buttons.Add(new DialogButton(ButtonType.Import) { HorizontalAlignment = HorizontalAlignment.Right });
      }

      m_buttons.Add(new DialogButton(ButtonType.Cancel) { HorizontalAlignment = HorizontalAlignment.Right });

      m_title = save ? Resources.ExportSettings : Resources.ImportSettings;
      m_icon = new SettingsIcon();

      if (save)
      {
        SuiteProps.StartWaitCursor();
        // The general row comes first and uses the Undefined id.
        m_modules.Add(new SelectedModuleIdViewModel(this) { ModuleId = ModuleId.Undefined });

        // Modules are grouped by the module their settings are stored in, so two modules that
        // store into the same module produce a single row.
        foreach (var moduleId in m_moduleController.SettingsManager.GetExportModules())
          if (!m_modules.Any(m => m.ModuleId == moduleId.StoreSettingsIn()))
            m_modules.Add(new SelectedModuleIdViewModel(this) { ModuleId = moduleId.StoreSettingsIn() });

        // When defaults are given, only the listed ids stay selected; otherwise every row stays
        // selected.
        if (defaultModuleIds != null)
          foreach (var selected in m_modules)
            selected.IsSelected = defaultModuleIds.Contains(selected.ModuleId);
      }
    }

    public bool IsSaving { get; }

    public IObservableCollection<SelectedModuleIdViewModel> SelectedModules => m_modules;

    protected override bool OnInitDialog()
    {
      return base.OnInitDialog();
    }

    public override void Close(ButtonType buttonType = ButtonType.Cancel)
    {
      switch (buttonType)
      {
        // Select All and Select None only change checkboxes and keep the dialog open.
        case ButtonType.SelectAll:
          foreach (var selected in m_modules)
            selected.IsSelected = true;
          return;

        case ButtonType.SelectNone:
          foreach (var selected in m_modules)
            selected.IsSelected = false;
          return;

        case ButtonType.Export:
          // Export, Import and Select close the dialog only when their action returns true; Cancel
          // goes straight to base.Close.
          if (!Export())
            return;
          break;

        case ButtonType.Import:
          // ImportStart always returns false, so this path never closes the dialog.
          if (!ImportStart())
            return;
          break;

        case ButtonType.Select:
          if (!ImportFinish())
            return;
          break;
      }

      base.Close(buttonType);
    }

    public override bool IsShown
    {
      set
      {
        base.IsShown = value;
        // Each time the dialog is shown it runs Update.
        if (value)
          Update();
      }
    }

    private bool Export()
    {
      SaveFileDialog saveFile = new SaveFileDialog { Title = m_title, DefaultExt = FileExtension, Filter = "*.settings|*.settings" };

      // Launch SaveFileDialog by calling ShowDialog method
      if (!saveFile.ShowDialog().GetValueOrDefault())
        return false;

      SuiteProps.StartWaitCursor();
      // The ids of the selected rows, including Undefined for the general row, go to the settings
      // manager, whose result decides whether the dialog closes.
      return m_moduleController.SettingsManager.Export(saveFile.FileName, m_modules
        .Where(m => m.IsSelected)
        .Select(m => m.ModuleId).ToArray());
    }

    private bool ImportStart()
    {
      // Pending database changes must be saved first; if saving fails, the import does not start.
      if (!DatabaseManager.Save(false))
        return false;

      // Create OpenFileDialog 
      OpenFileDialog openFileDlg = new OpenFileDialog { Title = m_title, CheckFileExists = true, DefaultExt = FileExtension, Filter = "*.settings|*.settings" };

      // Launch OpenFileDialog by calling ShowDialog method
      if (!openFileDlg.ShowDialog().GetValueOrDefault())
        return false;

      ImportFilePath = openFileDlg.FileName;
      OnPropertyChanged(nameof(ImportFilePath));

      // Switches to the second step, where the Select button finishes the import with the chosen
      // file.
      m_buttons.Clear();
      m_buttons.Add(new DialogButton(ButtonType.Select) { HorizontalAlignment = HorizontalAlignment.Right });
      m_buttons.Add(new DialogButton(ButtonType.Cancel) { HorizontalAlignment = HorizontalAlignment.Right });

      ButtonsUpdated();
      return false;
    }

    public string ImportFilePath { get; set; }

    private bool ImportFinish()
    {
      SuiteProps.StartWaitCursor();
      if (!m_moduleController.SettingsManager.Import(ImportFilePath))
        return false;

      // Application shutdown is queued on the dispatcher so it runs after this Close call returns
      // and the dialog closes.
      System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((System.Action)(() => { m_moduleController.CloseApplication(); }));
      return true;
    }

    public ICommand EditClientCommand { get; }

    protected override FrameworkElement GenerateView()
    {
      return new SaveLoadSettingsDialogView(this);
    }
  }
}
