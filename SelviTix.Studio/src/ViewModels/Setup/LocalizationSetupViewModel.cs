/*
 * Backs the suite's localization setup page, offering a language list, symbol set choices and word
 * list defaults that edit a LocalizationSettings object. The heavy setup runs once, when
 * GenerateView first calls Activate. That builds the language list by crossing the language
 * folders shipped with the install with the region folders under the default settings path. Two
 * PropertyChanged handlers keep the settings and the shared symbol manager in step in both
 * directions. A language change is also pushed into the configuration culture and saved under the
 * current user's registry key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Common.Config.Suite;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Symbol;
using Common.Localization.Properties;
using Common.SettingsUi.ViewModels;
using Common.SuiteTools;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using SelviTix.Studio.Views.Setup;
using Microsoft.Win32;
using System.Windows.Controls;
using Seldavex.MvvmTools.Services;
using System.ComponentModel;

namespace SelviTix.Studio.ViewModels.Setup
{
    /// <summary>
    /// A settings page view model whose lists and sub view models stay null until Activate has run.
    /// </summary>
    class LocalizationSetupViewModel : BaseSuiteSetupPageViewModel
    {
        /// <summary>
        /// Supplies the install path, default settings path, registry key parts and the live
        /// culture.
        /// </summary>
        private readonly IConfiguration m_configuration;
        /// <summary>
        /// Shared symbol manager resolved from the service provider; this page both reads and
        /// writes its current symbol set.
        /// </summary>
        private readonly ISymbolManager m_symbolManager;

        // Data
        private readonly LocalizationSettings m_localizationSettings;
        // View Models
        private ExternalSettingViewModel m_symbolsetSettingViewModel;
        private ExternalSettingViewModel m_symbolsetBcLineTypeViewModel;
        /// <summary>
        /// Four editors, one per settings property, for DefaultSrtWordListType,
        /// DefaultWrWordListType, DefaultMclWordListType and DefaultUclWordListType.
        /// </summary>
        private ExternalSettingViewModel[] m_wordListTypesSettingViewModels;
        private ExternalSettingViewModel m_ignoreWordListFileTypesSettingViewModel;
        /// <summary>
        /// Stays null until PopulateLanguages runs; Activate uses the null as its has-not-run-yet
        /// marker.
        /// </summary>
        private List<System.Globalization.CultureInfo> m_languages;
        private System.Globalization.CultureInfo m_language;
        private SpeechBananaSettings m_speechBananaSettings;
        private ISymbolSet m_selectedSymbolSet;

        public LocalizationSetupViewModel(LocalizationSettings settings, IConfiguration configuration) : base(settings)
        {
            m_localizationSettings = settings;
            m_configuration = configuration;
            // Subscribing here, rather than in Activate, means settings changes reach the symbol
            // manager and registry even before the page is shown.
            m_localizationSettings.PropertyChanged += OnSettingsPropertyChanged;
            m_symbolManager = SeldavexServiceProvider.Resolve<ISymbolManager>();
            m_symbolManager.PropertyChanged += OnSymbolManagerPropertyChanged;
        }

        /// <summary>
        /// Runs only once, because PopulateLanguages always assigns a non-null list and the guard
        /// below returns on later calls.
        /// </summary>
        void Activate()
        {
            if (m_languages != null) return;
            PopulateLanguages();
            // English cultures sort first, then the rest by display name (see LanguageComparer).
            m_languages.Sort(new LanguageComparer());
            // Prefers the culture already in effect; otherwise looks for a list entry whose
            // two-letter code matches the stored Language. Language stays null if neither gives a
            // result.
            m_language = CultureProps.CultureInfo;
            if (m_language == null)
                m_language = m_languages.FirstOrDefault(x => x.TwoLetterISOLanguageName == CultureProps.ParseLanguage(m_localizationSettings.Language, null));

            // An empty stored symbol set is filled from the manager's current set, stored as a
            // bare file name so it matches the lookups in OnSettingsPropertyChanged and
            // SymbolSetConverter.
            if (string.IsNullOrEmpty(LocalizationSettings.SymbolSet))
            {
                LocalizationSettings.SymbolSet = Path.GetFileName(m_symbolManager.CurrentSymbolSet?.FilePath);
            }

            // The choices are symbol set display names, while the setting holds file names;
            // SymbolSetConverter translates between the two.
            m_symbolsetSettingViewModel = new ExternalSettingViewModel("SymbolSet", m_localizationSettings, SettingsViewModelFactory.Resources,
                                                                       SymbolSetConverter,
                                                                       m_symbolManager.SymbolSets.Select(n => n.Name).Cast<object>().ToList(), "Name", true);
            m_symbolsetBcLineTypeViewModel  = new ExternalSettingViewModel("BcSymbolLineType", m_localizationSettings, SettingsViewModelFactory.Resources, null,
                                                                           Enum.GetValues(typeof(BcSymbolLineTypes)).Cast<object>().ToList(), "OverrideBc", true);
            m_speechBananaSettings = SuiteProps.GetSetting<AudSettings>().AudiometryViewSettings.SpeechBananaSettings;
            // A two-choice editor offering false and true.
            m_ignoreWordListFileTypesSettingViewModel = new ExternalSettingViewModel("IgnoreWordListFileTypes", m_localizationSettings, SettingsViewModelFactory.Resources, null, 
                                                                                     new List<object> {false, true}, "Name", false);
            // One shared list of every WordListType value is used for all four editors.
            var types = Enum.GetValues(typeof(WordListType)).Cast<object>().ToList();
            m_wordListTypesSettingViewModels = new[]
            {
                new ExternalSettingViewModel("DefaultSrtWordListType", m_localizationSettings, SettingsViewModelFactory.Resources, null, types, "Name", false),
                new ExternalSettingViewModel("DefaultWrWordListType", m_localizationSettings, SettingsViewModelFactory.Resources, null, types, "Name", false),
                new ExternalSettingViewModel("DefaultMclWordListType", m_localizationSettings, SettingsViewModelFactory.Resources, null, types, "Name", false),
                new ExternalSettingViewModel("DefaultUclWordListType", m_localizationSettings, SettingsViewModelFactory.Resources, null, types, "Name", false)
            };

        }

        public LocalizationSettings LocalizationSettings => m_localizationSettings;
        public SpeechBananaSettings SpeechBananaSettings
        {
            get { return m_speechBananaSettings; }
        }

        public List<System.Globalization.CultureInfo> Languages { get { return m_languages; } }
        public System.Globalization.CultureInfo Language
        {
            get { return m_language; }
            set
            {
                // Changes are pushed on only when SetProperty reports a new value.
                if (SetProperty(value, ref m_language, nameof(Language)))
                {
                    // The culture name (for example "de-DE") goes to the settings, where the
                    // Language case of OnSettingsPropertyChanged saves it to the registry, and
                    // then to the configuration.
                    m_localizationSettings.Language = m_language.ToString();
                    m_configuration.Culture = m_localizationSettings.Language;
                }

            }
        }

        public string CultureName => m_language.Name;

        /// <summary>
        /// Always returns English first, then one culture per language folder that holds
        /// Localization.resources.dll. For example, a folder named "de" yields the "de" culture.
        /// </summary>
        List<System.Globalization.CultureInfo> GetSupportedLanguages()
        {
            var cultures = new List<System.Globalization.CultureInfo> {new System.Globalization.CultureInfo("en")};
            var instdir = Path.Combine(m_configuration.InstallPath, "Languages");
            // Falls back to the install folder itself when there is no Languages subfolder.
            if (!Directory.Exists(instdir)) instdir = m_configuration.InstallPath;
            if (Directory.Exists(instdir))
            {
                foreach (var item in Directory.GetDirectories(instdir))
                {
                    if (File.Exists(item + @"\Localization.resources.dll"))
                    {
                        try
                        {
                            // The folder's last path segment is taken as the culture name.
                            var parts = item.Split(Path.DirectorySeparatorChar);
                            // A folder name that is not a valid culture throws; the empty catch
                            // skips that folder.
                            cultures.Add(new System.Globalization.CultureInfo(parts.Last()));
                        }
                        catch
                        {

                        }
                    }
                }
            }
            return cultures;
        }
        /// <summary>
        /// Always returns US first, then one region per settings folder whose name starts with a
        /// valid region code.
        /// </summary>
        List<System.Globalization.RegionInfo> GetSupportedRegions()
        {
            var regions = new List<System.Globalization.RegionInfo> { new System.Globalization.RegionInfo("US") };
            if (Directory.Exists(m_configuration.DefaultSettingsPath))
            {
                foreach (var dir in Directory.GetDirectories(m_configuration.DefaultSettingsPath))
                {
                    // Only the first token of the folder name is used. For example, "DE_Clinic.v2"
                    // splits into "DE", "Clinic" and "v2", giving region "DE".
                    var tokens = dir.Split(Path.DirectorySeparatorChar).Last().Split(' ', '_', '.', ',');
                    string name = tokens[0];
                    // Case-insensitive check against regions already found, so "de" and "DE"
                    // folders add only one entry.
                    if (!regions.Any(n => name.EqualsNoCase(n.Name)))
                    {
                        try
                        {
                            // A token that is not a region code throws and is skipped.
                            regions.Add(new System.Globalization.RegionInfo(name));
                        }
                        catch 
                        {
                        }
                    }
                }
            }
            return regions;
        }
        /// <summary>
        /// Seeds en-US and en-001, then adds each language-region pair that
        /// CultureProps.MakeCulture names, when it is not yet listed and .NET knows a culture by
        /// that name. Pairs that give unknown names are dropped.
        /// </summary>
        void PopulateLanguages()
        {
            var cultures = GetSupportedLanguages();
            var regions = GetSupportedRegions();
            var infos = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures);
            m_languages = new List<System.Globalization.CultureInfo>
                                                 {
                                                     new System.Globalization.CultureInfo("en-US"),
                                                     CultureProps.GetCultureInfo("en-001"),
                                                 };

            foreach (var language in cultures)
            {
                foreach (var region in regions)
                {
                    var name = CultureProps.MakeCulture(language, region);

                    if (!m_languages.Any(x => x.Name == name) && infos.Any(x => x.Name == name))
                    {
                        m_languages.Add(new System.Globalization.CultureInfo(name));
                    }
                }
            }
        }

        void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(LocalizationSettings.SymbolSet):
                    {
                        // Matches by file name; if no set matches, the manager's current set
                        // becomes null.
                        m_symbolManager.CurrentSymbolSet = m_symbolManager.SymbolSets.FirstOrDefault(n => Path.GetFileName(n.FilePath) == m_localizationSettings.SymbolSet);
                    }
                    break;
                case nameof(LocalizationSettings.BcSymbolLineType):
                    {
                        m_symbolManager.BcSymbolLineType = m_localizationSettings.BcSymbolLineType;
                    }
                    break;
                case nameof(LocalizationSettings.Language):
                    {
                        // CreateSubKey opens the key or creates it, so the value is written even
                        // on a first run.
                        Registry.CurrentUser.CreateSubKey($@"SOFTWARE\{m_configuration.CompanyName}\{m_configuration.ProgramKey}")?.SetValue("Language", m_localizationSettings.Language);
                    }
                    break;
            }
        }

        public ISymbolSet SelectedSymbolSet
        {
            get { return m_selectedSymbolSet; }
            set { SetProperty(value, ref m_selectedSymbolSet, nameof(SelectedSymbolSet)); }
        }
        /// <summary>
        /// A string ending in "sym" is treated as a file name and turned into that set's display
        /// name. Any other string is treated as a display name and turned into the matching file
        /// name. Non-strings and unmatched strings give null.
        /// </summary>
        object SymbolSetConverter(object o)
        {
            if (o is string s)
            {
                if (s.EndsWith("sym"))
                {
                    return m_symbolManager.SymbolSets.FirstOrDefault(n => Path.GetFileName(n.FilePath) == s)?.Name;
                }
                return Path.GetFileName(m_symbolManager.SymbolSets.FirstOrDefault(n => n.Name == (string)o)?.FilePath);
            }

            return null;
        }

        void OnSymbolManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Writes the new current set's file name back to the settings, which closes the loop
            // with OnSettingsPropertyChanged.
            if (args.PropertyName == nameof(ISymbolManager.CurrentSymbolSet))
            {
                m_localizationSettings.SymbolSet = Path.GetFileName(m_symbolManager.CurrentSymbolSet?.FilePath);
            }
        }

        public ISymbolManager SymbolManager => m_symbolManager;

        public object SymbolsetSettingViewModel => m_symbolsetSettingViewModel;
        public object SymbolsetBcLineTypeSettingViewModel => m_symbolsetBcLineTypeViewModel;
        public object IgnoreWordListFileTypesSettingViewModel => m_ignoreWordListFileTypesSettingViewModel;
        /// <summary>
        /// Exposed as object[] to the view; the array itself is the one built in Activate.
        /// </summary>
        public object[] WordListTypesSettingViewModels
        {
            get
            {
                return m_wordListTypesSettingViewModels;
            }
        }

        public override string AccessLevelName => "SuiteLocalization";

        /// <summary>
        /// Puts English cultures before all others. Two English cultures, or two non-English ones,
        /// fall back to a culture-sensitive compare of DisplayName. For example, en-GB against
        /// de-DE gives -1, so English comes first.
        /// </summary>
        class LanguageComparer : IComparer<System.Globalization.CultureInfo>
        {
            public int Compare(System.Globalization.CultureInfo a, System.Globalization.CultureInfo b)
            {
                if (a.TwoLetterISOLanguageName == "en" && b.TwoLetterISOLanguageName != "en")
                    return -1;

                if (a.TwoLetterISOLanguageName != "en" && b.TwoLetterISOLanguageName == "en")
                    return 1;

                return string.Compare(a.DisplayName, b.DisplayName);
            }
        }

        public override string ToString()
        {
            return Resources.Localization;
        }

        /// <summary>
        /// Activate must run before the view is built, so its bindings find the language list and
        /// sub view models already filled.
        /// </summary>
        protected override FrameworkElement GenerateView()
        {
            Activate();
            return new LocalizationSetupView(this);
        }
    }
}
