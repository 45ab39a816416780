/*
 * Drives the print setup page: it fills a default print template into the shared print settings
 * for each installed module that has none, chooses a global default, and builds one row per shown
 * module so that module's template can be changed. The work is held back until the view is first
 * generated. At that point Initialize runs UpdateDefaults and then UpdateShownSetups, and
 * subscribes to the shown-module and template-path collections so that later changes trigger the
 * same recomputation. The defaults pass, the GlobalDefaultPrintTemplate setter and each row's
 * TemplatePath setter all write straight into the same PrintSettings instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Common.Config.Suite;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Print.Data.Enums;
using Common.Print.ViewModels;
using Common.SettingsUi;
using Common.SuiteTools;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using SelviTix.Studio.Views.Setup;

namespace SelviTix.Studio.ViewModels.Setup
{
    internal class PrintSetupViewModel : BaseSuiteSetupPageViewModel
    {
        private readonly PrintingViewModel m_printingViewModel;
        private readonly PrintSettings m_printSettings;
        private List<PrintSingleModuleSetupViewModel> m_defaultPrintTemplateSetups;
        private string m_globalDefaultPrintTemplate;
        private readonly IModuleController m_moduleController;

        public override string AccessLevelName => "SuitePrinting";

        /// <summary>
        /// Set once by Initialize, so handlers are subscribed only once even when GenerateView runs
        /// again.
        /// </summary>
        private bool m_initialized;

        //---------------------------------------------------------------------
        public PrintSetupViewModel(PrintingViewModel printingViewModel, PrintSettings printSettings, IModuleController moduleController) : base(printSettings)
        {
            m_printingViewModel = printingViewModel;
            m_printSettings = printSettings;
            m_moduleController = moduleController;
            m_accessLevel = m_printSettings.GetAccessLevel(AccessLevelName);

            // Evaluated once, at construction, against the access level in effect at that moment.
            IsShown = AccessManager.CurrentAccessLevel >= AccessLevel;
        }

        //---------------------------------------------------------------------
        private void Initialize()
        {
            if (m_initialized) return;

            // The flag is set before the work starts, so a handler fired during setup cannot start
            // a second initialization.
            m_initialized = true;

            // UpdateDefaults goes first because UpdateShownSetups builds rows from the keys and
            // values of ModuleDefaultPrintTemplates, and newly filled entries should appear as
            // rows.
            UpdateDefaults();
            UpdateShownSetups();

            m_moduleController.ShownModules.CollectionChanged += OnShownModulesCollectionChanged;
            PrintTemplatePaths.CollectionChanged += OnTemplateCollectionChanged;

            // ReportView dereferences this field, so it is only usable after GenerateView has run
            // Initialize.
            m_reportSetupVm = new GenericSetupTabViewModel("Report", new GlobalSettingsIcon(), m_printSettings.ReportSettings, true);
        }

        //---------------------------------------------------------------------
        private GenericSetupTabViewModel m_reportSetupVm;

        public System.Windows.UIElement ReportView => m_reportSetupVm.View;
        public PrintSettings PrintSettings => m_printSettings;

        //---------------------------------------------------------------------
        private void OnTemplateCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the defaults are recomputed here; existing rows keep the path they were created
            // with.
            UpdateDefaults();
        }

        //---------------------------------------------------------------------
        private void OnShownModulesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // We can reload the print paths here since we can safely assume that this event is only
            // called when the modules change while they are in the PrintSetup
            m_printingViewModel.Load();

            // Load runs first so that PrintTemplatePaths already reflects the new module set when
            // defaults are recomputed.
            UpdateDefaults();
            UpdateShownSetups();
        }

        //---------------------------------------------------------------------
        private void UpdateShownSetups()
        {
            // Rows are built for keys whose Actual() id belongs to a shown module, ordered by enum
            // value. Stored values may be bare file names, so each row looks up the full path in
            // PrintTemplatePaths by a case-insensitive file-name match. For example, a stored
            // "Left.xml" picks the path ending in "left.xml", and with no match the row gets null.
            DefaultPrintTemplateSetups = m_printSettings
                .ModuleDefaultPrintTemplates
                .Where(pair => m_moduleController.ShownModules.Any(sm => sm.ModuleId == pair.Key.Actual()))
                .Select(pair => pair.Key)
                .OrderBy(id => id)
                .Select(n => new PrintSingleModuleSetupViewModel(m_printSettings, n,
                    PrintTemplatePaths.FirstOrDefault(m => Path.GetFileName(m).EqualsNoCase(Path.GetFileName(m_printSettings.ModuleDefaultPrintTemplates[n])))))
                .ToList();
        }

        //---------------------------------------------------------------------
        public void UpdateDefaults()
        {
            SuiteProps.StartWaitCursor();

            // Built lazily, at most once per UpdateDefaults call, and only if some module actually
            // needs a default; the local function captures it.
            List<(string TemplatePath, IList<ModuleId> Modules, Earside Side)> groups = null;
            foreach (var moduleId in Enum.GetValues(typeof(ModuleId)).Cast<ModuleId>()
                .Where(m => m != ModuleId.Undefined))
            {
                // Modules the controller does not list (compared through Actual()) get no default
                // assigned.
                if (!m_moduleController.Modules.Any(m => m.ModuleId == moduleId.Actual()))
                    continue;

                // Existing non-empty choices are kept. A null result from GetPreferredTemplate is
                // stored as-is, so that module is tried again on the next call.
                if (!m_printSettings.ModuleDefaultPrintTemplates.TryGetValue(moduleId, out string template)
                    || string.IsNullOrEmpty(template))
                {
                    m_printSettings.ModuleDefaultPrintTemplates[moduleId] = GetPreferredTemplate(moduleId);
                }

                //load and sort templates by the number of Modules they have linked and their side
                //if we dont match the preferred template file name i.e. 'Left Ear'
                //we can match one that contains that id and use that instead
                string GetPreferredTemplate(ModuleId moduleId)
                {
                    if (groups == null)
                    {
                        groups = new List<(string TemplatePath, IList<ModuleId> Modules, Earside Side)>();
                        foreach (var path in PrintTemplatePaths)
                        {
                            // Templates that fail to load (null) are skipped.
                            var template = m_printingViewModel.LoadTemplate(path);
                            if (template == null)
                                continue;

                            // A template with no group ids, or only ids that map to Undefined, cannot
                            // serve as any module's default.
                            var moduleIds = template.GetGroupIds()?
                                .Select(id => id.ToModuleId())
                                .Where(id => id != ModuleId.Undefined)
                                .ToList();

                            if (moduleIds != null && moduleIds.Count > 0)
                                groups.Add((path, moduleIds, template.GetGroupSide()));
                        }

                        // sorts by group count descending, then side descending for equals count
                        // makes full path and two or more ear/combined prints sorted highest, then works backwards
                        groups.Sort((p1, p2) =>
                        {
                            // Sorts by module count, descending, with ties going to the larger
                            // Earside value. For p1 with 3 modules and p2 with 1, 1 - 3 = -2, so
                            // p1 sorts first.
                            var countCompare = p2.Modules.Count - p1.Modules.Count;
                            return countCompare != 0 ? countCompare : p2.Side - p1.Side;
                        });
                    }

                    // The filter keeps the sorted order, so the first element is the largest group
                    // that contains the module.
                    var defaults = groups.Where(g => g.Modules.Contains(moduleId)).ToList();
                    if (defaults.Count == 0)
                    {
                        // const really doesnt represent a legit single print choice here, so convert to Print
                        moduleId = moduleId.PrintAs();
                        // moduleId is reassigned here, so the CurrentModule test below sees the
                        // PrintAs() id rather than the original.
                        defaults = groups.Where(g => g.Modules.Contains(moduleId)).ToList();
                    }


                    // CurrentModule takes the largest matching group. Other modules prefer a
                    // template linked to that one module alone: given groups [X,Y] and [X], module
                    // X gets [X].
                    var defaultTemplate = moduleId == ModuleId.CurrentModule
                        ? defaults.FirstOrDefault()
                        : defaults.FirstOrDefault(g => g.Modules.Count == 1);

                    // if we cant find one that matches, just reset to the first, if there are any
                    if (defaultTemplate.TemplatePath == null
                        && defaultTemplate.Modules == null && defaultTemplate.Side == Earside.None)
                        defaultTemplate = defaults.FirstOrDefault();

                    return string.IsNullOrEmpty(defaultTemplate.TemplatePath) ? null : defaultTemplate.TemplatePath;
                }
            }

            // When unset, the global default comes from the CurrentModule entry. Otherwise it is
            // replaced by the exact (case-sensitive) entry in PrintTemplatePaths, or null, and the
            // setter writes any change back to the settings.
            if (string.IsNullOrEmpty(m_printSettings.GlobalDefaultPrintTemplate))
            {
                // Set the global default to the current module if it is there
                if (m_printSettings.ModuleDefaultPrintTemplates.Keys.Contains(ModuleId.CurrentModule))
                {
                    GlobalDefaultPrintTemplate = m_printSettings.ModuleDefaultPrintTemplates[ModuleId.CurrentModule];
                }
            }
            else
            {
                GlobalDefaultPrintTemplate = PrintTemplatePaths.FirstOrDefault(n => n == m_printSettings.GlobalDefaultPrintTemplate);
            }
        }

        //---------------------------------------------------------------------
        public Seldavex.MvvmTools.Collections.Interfaces.IObservableCollection<string> PrintTemplatePaths => m_printingViewModel.PrintPaths;

        //---------------------------------------------------------------------
        public string GlobalDefaultPrintTemplate
        {
            get => m_globalDefaultPrintTemplate;
            set
            {
                // Equal values return early, so settings are written and change notification is
                // raised only on a real change.
                if (value == m_globalDefaultPrintTemplate) return;
                m_globalDefaultPrintTemplate = value;
                m_printSettings.GlobalDefaultPrintTemplate = m_globalDefaultPrintTemplate;
                OnPropertyChanged(nameof(GlobalDefaultPrintTemplate));
            }
        }

        //---------------------------------------------------------------------
        public List<PrintSingleModuleSetupViewModel> DefaultPrintTemplateSetups
        {
            get => m_defaultPrintTemplateSetups;
            // Raises change notification because the whole list is replaced on each rebuild rather
            // than edited in place.
            private set => SetProperty(value, ref m_defaultPrintTemplateSetups, nameof(DefaultPrintTemplateSetups));
        }

        //---------------------------------------------------------------------
        public override string ToString()
        {
            return Common.Localization.Properties.Resources.Print;
        }

        //---------------------------------------------------------------------
        protected override System.Windows.FrameworkElement GenerateView()
        {
            // The setup work happens on first view creation rather than in the constructor.
            Initialize();
            return new PrintSetupView(this);
        }
    }

    /// <summary>
    /// Holds one module's default-template choice and writes each change straight into the shared
    /// ModuleDefaultPrintTemplates.
    /// </summary>
    internal class PrintSingleModuleSetupViewModel : PropertyChangeHelper
    {
        private readonly PrintSettings m_printSettings;
        private readonly ModuleId m_moduleId;
        private string m_templatePath;

        public PrintSingleModuleSetupViewModel(PrintSettings printSettings, ModuleId moduleId, string templatePath)
        {
            m_printSettings = printSettings;
            m_moduleId = moduleId;
            m_templatePath = templatePath;
        }

        public ModuleId ModuleId => m_moduleId;
        public string ModuleIdText => Seldavex.MvvmTools.Converters.EnumLocalizationConverter.Convert(m_moduleId, "short");

        public string TemplatePath
        {
            // The getter exposes only the file name, while the field may hold a full path. Binding
            // "a.xml" back over a field of "C:\T\a.xml" therefore counts as a change and replaces
            // the field with "a.xml".
            get => m_templatePath == null ? null : Path.GetFileName(m_templatePath);
            set
            {
                if (value == m_templatePath) return;
                m_templatePath = value;
                // Only the file name is stored. Null keeps the key with a null value, which
                // UpdateDefaults treats as missing and refills.
                if (m_templatePath != null)
                    m_printSettings.ModuleDefaultPrintTemplates[m_moduleId] = Path.GetFileName(m_templatePath);
                else
                    m_printSettings.ModuleDefaultPrintTemplates[m_moduleId] = null;
                OnPropertyChanged(nameof(TemplatePath));
            }
        }
    }
}
