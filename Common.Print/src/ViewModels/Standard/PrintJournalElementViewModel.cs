/*
 * Prints the entries of the current journal, filtered to the modules the user selects.
 * AvailableModules holds one selectable row per module, built from the shown-modules setting, or
 * from every printable module, plus any saved selection. SelectedModules is the serialized form of
 * that list. LoadText refills the FlowDocument with the entries of the selected modules. It runs
 * again after a selection, Client, IsPlainText or FontSize change. When the shown-modules setting
 * changes, a weak handler rebuilds the list and keeps the selection, and Dispose detaches that
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Documents;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.Print.Model;
using Common.Print.Data.Enums;
using Common.Print.Views.Standard;
using Common.Config.Suite;
using Common.SuiteTools;

using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Newtonsoft.Json;
using NullValueHandling = Newtonsoft.Json.NullValueHandling;

namespace Common.Print.ViewModels.Standard;

// Inside the namespace, so Resources names the suite strings, not the namespace Common.Print.Resources.
using Resources = Common.Localization.Properties.Resources;

[JsonObject(MemberSerialization.OptIn)]
public class PrintJournalElementViewModel : PrintElementViewModel
{
    /// <summary>
    /// Created on first use by Document. LoadText clears and refills it.
    /// </summary>
    private FlowDocument m_flowDocument;
    /// <summary>
    /// Stays null until Load runs or SelectedModules is set, for example during deserialization.
    /// </summary>
    private IList<ModuleSelectionViewModel> m_availableModules;
    /// <summary>
    /// Either the collection from the settings, which is watched for changes, or a local fallback
    /// list built once.
    /// </summary>
    private IObservableCollection<ModuleId> m_shownModules;
    private bool m_isPlainText;
    private string m_headerText;

    public PrintJournalElementViewModel()
    {
        Name = Resources.Journal;
        GroupId = "General";
        HasFontSize = true;
    }

    public override double? DefaultWidth => 745;

    public override double? DefaultHeight => 190;

    public override bool Load(bool printing)
    {
        base.Load(printing);

        PrintJournalElementView view = new PrintJournalElementView();
        Content = view;

        // If deserialization already set SelectedModules, the list exists and keeps the saved
        // selection.
        if (m_availableModules == null)
            UpdateAvailableModules();

        if (!printing)
            SettingsView = new PrintJournalSettingsView(this);

        // Defaults are applied only when nothing is selected. LoadText runs after this step so
        // that it uses the final selection.
        if (!m_availableModules.Any(m => m.IsSelected))
            SelectDefaultModules();

        LoadText();

        return true;
    }

    /// <summary>
    /// Selects each row whose module appears both among the page's group ids, translated with
    /// TranslateModuleId, and in the shown modules. All other rows are cleared. Every change to
    /// IsSelected runs that row's own logic. Clearing the last selected row selects the first row,
    /// and any other change reloads the text.
    /// </summary>
    private void SelectDefaultModules()
    {
        var groups = ParentCell.ParentPage.GroupIds();
        if (groups != null && groups.Any())
        {
            var selectedIds = m_shownModules.Intersect(groups.Where(m => m.IsModuleId())
                .Select(m => TranslateModuleId(m.ToModuleId()))).Distinct();
            foreach (var module in m_availableModules)
            {
                module.IsSelected = selectedIds.Contains(module.ModuleId);
            }
        }

        // The Undefined entry is always added by UpdateAvailableModules, so it is assumed present here.
        // It ends up selected in every case.
        m_availableModules.FirstOrDefault(m => m.ModuleId == ModuleId.Undefined).IsSelected = true;
    }

    /// <summary>
    /// Folds a module into the module its data is saved in. Modules that cannot print collapse into
    /// Undefined.
    /// </summary>
    private ModuleId TranslateModuleId(ModuleId moduleId)
    {
        moduleId = moduleId.DataSaveIn();
        if (!moduleId.CanPrint())
            moduleId = ModuleId.Undefined;
        return moduleId;
    }

    /// <summary>
    /// Runs its body only once. A module list from the settings gets the change handler. The
    /// fallback maps every ModuleId through TranslateModuleId and removes duplicates, so all
    /// non-printable modules appear once, as Undefined. The fallback has no handler.
    /// </summary>
    private void InitShownModules()
    {
        if (m_shownModules != null)
            return;

        m_shownModules = SeldavexServiceProvider.Resolve<ISettingsManager>().GetSetting<ShownModuleSettings>()?.ModuleIds;

        if (m_shownModules != null)
        {
            m_shownModules.AddWeakCollectionChangeHandler(OnShownModulesCollectionChanged);
            return;
        }

        m_shownModules = Enum.GetValues(typeof(ModuleId)).Cast<ModuleId>().Select(m => TranslateModuleId(m))
            .Distinct().ToObservableCollection();
    }

    /// <summary>
    /// The getter returns a new list each time, or null before the rows exist. The setter rebuilds
    /// every row, and setting null leaves nothing selected.
    /// </summary>
    [JsonProperty]
    public IList<ModuleId> SelectedModules
    {
        get => m_availableModules?.Where(m => m.IsSelected).Select(m => m.ModuleId).ToList();
        set => UpdateAvailableModules(value);
    }

    /// <summary>
    /// Modules saved as selected but no longer shown are added again so the selection is not lost.
    /// The list is ordered by enum value, and Undefined is inserted first if it is missing.
    /// </summary>
    private void UpdateAvailableModules(IList<ModuleId> selectedModuleIds = null)
    {
        m_availableModules = null;
        InitShownModules();

        m_availableModules = new List<ModuleSelectionViewModel>();

        // The union keeps saved ids that are no longer shown. For example, shown modules {A, B}
        // and a saved selection {C} give rows A, B and C, with only C selected.
        var moduleIds = m_shownModules.Select(m => TranslateModuleId(m)).Distinct();
        if (selectedModuleIds != null)
            moduleIds = moduleIds.Union(selectedModuleIds);
        // Rows are sorted by enum value. Undefined is placed by its value, or put first only when
        // it was missing.
        foreach (var module in moduleIds.OrderBy(m => m))
        {
            m_availableModules.Add(new ModuleSelectionViewModel(this, module,
                selectedModuleIds?.Contains(module) ?? false));
        }

        if (!m_availableModules.Any(m => m.ModuleId == ModuleId.Undefined))
            m_availableModules.Insert(0, new ModuleSelectionViewModel(this, ModuleId.Undefined));

        OnPropertyChanged(nameof(AvailableModules));
    }

    public IList<ModuleSelectionViewModel> AvailableModules => m_availableModules;

    /// <summary>
    /// A different client reloads the text, because entries are read per client.
    /// </summary>
    public override IClient Client
    {
        get => base.Client;
        set
        {
            if (Client == value)
                return;

            base.Client = value;
            LoadText();
        }
    }

    public FlowDocument Document => m_flowDocument ?? (m_flowDocument = new FlowDocument());

    [JsonProperty]
    public bool IsPlainText
    {
        get => m_isPlainText;
        set
        {
            if (SetProperty(value, ref m_isPlainText)) 
                LoadText();
        }
    }

    /// <summary>
    /// Stored in the shared PrintHeaderSettings rather than on this element, and not serialized
    /// with it.
    /// </summary>
    public string JournalLabel
    {
        get => PrintHeaderSettings.JournalLabel;
        set
        {
            if (PrintHeaderSettings.JournalLabel == value)
                return;

            PrintHeaderSettings.JournalLabel = value;
            OnPropertyChanged();
        }
    }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string JournalHeader
    {
        get => m_headerText;
        set => SetProperty(value, ref m_headerText);
    }

    /// <summary>
    /// Reads the editor's current journal, falling back to DatabaseManager.Journal. If neither
    /// exists, the document is left as it was. EndEdit is called before the items are read. When
    /// plain text is on, all formatting is removed and only the font size and a line height of 1
    /// are applied again.
    /// </summary>
    private void LoadText()
    {
        IJournal journal = SuiteProps.Resolve<IJournalEditor>()?.CurrentJournal ??
                           DatabaseManager.Journal;
        if (journal == null)
            return;

        journal.EndEdit();
        Document.Blocks.Clear();

        // With no rows built yet, every journal item passes the filter.
        List<IJournalItem> journalItems = journal.GetItems().Values
            .Where(i => m_availableModules == null ||
                        m_availableModules.Any(m => m.ModuleId == i.ModuleId && m.IsSelected)).ToList();
        foreach (var jItem in journalItems)
        {
            // The last argument is true only when a single item is printed.
            JournalHelper.AddJournalItemAsPlainText(jItem, Document, journalItems.Count < 2);
        }

        if (IsPlainText)
        {
            // m_flowDocument is set at this point, because Document was read above.
            TextRange range = new TextRange(m_flowDocument.ContentStart, m_flowDocument.ContentEnd);
            range.ClearAllProperties();
            if (FontSize != null)
                range.ApplyPropertyValue(TextElement.FontSizeProperty, FontSize.ToString());
            range.ApplyPropertyValue(Block.LineHeightProperty, "1");
        }
    }

    /// <summary>
    /// The selection is copied before the rebuild, because the rebuild replaces every row.
    /// </summary>
    private void OnShownModulesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        var selectedIds = SelectedModules.ToList();

        UpdateAvailableModules(selectedIds);
    }

    /// <summary>
    /// The text is reloaded on every set, even when the value did not change.
    /// </summary>
    public override double? FontSize
    {
        get => base.FontSize;
        set
        {
            SetProperty(value, FontSize, () => base.FontSize = value);
            LoadText();
        }
    }

    /// <summary>
    /// Content, SettingsView and View are shared with the copy, not rebuilt. The initializer runs
    /// in order: Client reloads the text before any rows exist, SelectedModules then builds the
    /// rows, and IsPlainText and FontSize may reload again.
    /// </summary>
    public override object Clone() => new PrintJournalElementViewModel
    {
        Content = Content,
        HasUnsavedData = HasUnsavedData,
        Sessions = Sessions,
        Client = Client,
        User = User,
        MinWidth = MinWidth,
        MinHeight = MinHeight,
        SettingsView = SettingsView,
        View = View,
        GroupId = GroupId,
        Name = Name,
        SelectedModules = SelectedModules,
        IsPlainText = IsPlainText,
        FontSize = FontSize,
        JournalHeader = JournalHeader
    };

    public override void Dispose()
    {
        base.Dispose();
        m_shownModules?.RemoveWeakCollectionChangeHandler(OnShownModulesCollectionChanged);
    }

    /// <summary>
    /// One selectable module row. It keeps a reference to its editor so that a toggle can filter
    /// the journal text again.
    /// </summary>
    public class ModuleSelectionViewModel : PropertyChangeHelper
    {
        private readonly PrintJournalElementViewModel m_editor;
        private bool m_isSelected;

        public ModuleSelectionViewModel(PrintJournalElementViewModel editor, ModuleId moduleId,
            bool isSelected = false)
        {
            m_editor = editor;
            ModuleId = moduleId;
            // Shows the short localized module name, or the general label for Undefined.
            ShortName = moduleId != ModuleId.Undefined
                ? EnumLocalizationConverter.Convert(moduleId, "short")
                : Resources.General;
            m_isSelected = isSelected;
        }

        public bool IsSelected
        {
            get => m_isSelected;
            set
            {
                // The list must never have nothing selected. Clearing the last one selects the
                // first entry (Undefined) instead, and that nested set reloads the text.
                if (!SetProperty(value, ref m_isSelected))
                    return;

                if (!m_editor.AvailableModules.Any(m => m.IsSelected))
                {
                    m_editor.AvailableModules.First().IsSelected = true;
                    return;
                }

                m_editor.LoadText();
            }
        }

        public ModuleId ModuleId { get; }
        public string ShortName { get; }
    }
}
