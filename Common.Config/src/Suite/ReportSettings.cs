/*
 * Stores where reports are written, the pattern for their file names and which modules have
 * reports selected, and builds the check-box list of selectable modules when it is read. That list
 * comes from the ModuleIds of ShownModuleSettings when a settings manager supplies them, and
 * otherwise from every ModuleId value. In both cases it keeps only modules for which CanPrint is
 * true. Once the shown-modules collection has been found it is watched, and any change to it
 * raises a change notice for AvailableReports.
 */
namespace Common.Config.Suite
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Attributes;
    using Common.Interfaces.Enums;
    using Seldavex.MvvmTools.Collections;
    using Seldavex.MvvmTools.Converters;
    using Interfaces.Enums;
    using Newtonsoft.Json;
    using System.Collections;
    using Seldavex.MvvmTools.Collections.Interfaces;
    using System.Collections.Specialized;

    [AccessLevel(AccessLevel.User, false)]
    public class ReportSettings : Settings
    {
        private string m_path;
        /// <summary>
        /// The default pattern uses all six macros listed in the NameFormat tooltip.
        /// </summary>
        private string m_nameFormat = "Report_<first>_<last>_<module>_<date>_<time>_<number>";
        private ObservableCollection<ModuleId> m_selectedReports = new ObservableCollection<ModuleId>();
        private IObservableCollection<ModuleId> m_shownModules;

        [Group("Report")]
        [MinWidth(400)]
        [View(ViewType.FilePath, true)]
        public string Path
        {
            get => m_path;
            set => SetProperty(value, ref m_path);
        }

        [Group("Report")]
        [MinWidth(400)]
        [ToolTip("Available macros:\n<first>  <last>  <module>  <date>  <time>  <number>\nFirst Name, Last Name, Module ID, Date, Time, Sequential Number")]
        public string NameFormat
        {
            get => m_nameFormat;
            set => SetProperty(value, ref m_nameFormat);
        }

        [Group("Report")]
        [AvailableValuesProperty(nameof(AvailableReports))]
        [ValueNameTranslator(nameof(TranslateModuleId))]
        [View(ViewType.ListCheckbox)]
        public ObservableCollection<ModuleId> SelectedReports
        {
            get => m_selectedReports;
            set => SetProperty(value, ref m_selectedReports);
        }

        private string TranslateModuleId(object moduleId)
        {
            // Labels each module in the check-box list through the localization converter, using
            // the "short" key.
            return EnumLocalizationConverter.Convert(moduleId, "short");
        }

        [JsonIgnore]
        [DoNotShow]
        private IList<object> AvailableReports
        {
            get
            {
                // The lookup repeats on each read until it yields a collection, so a manager or
                // setting that is not there yet is tried again later. After the lookup succeeds
                // the handler is attached once, because the field is no longer null.
                if (m_shownModules == null)
                {
                    m_shownModules = SettingsManager?.GetSetting<ShownModuleSettings>()?.ModuleIds;
                    if (m_shownModules != null)
                    {
                        m_shownModules.CollectionChanged += OnShownModulesCollectionChanged;
                    }
                }

                if (m_shownModules != null)
                {
                    // Boxed enum values compare through Enum's IComparable, so the list is ordered
                    // by underlying module value, the same as in the fallback below.
                    return m_shownModules.Where(m => m.CanPrint())
                        .Cast<object>()
                        .OrderBy(n => n)
                        .ToList();
                }

                return Enum.GetValues(typeof(ModuleId)).Cast<ModuleId>()
                    .Where(m => m.CanPrint())
                    .Cast<object>()
                    .OrderBy(n => n)
                    .ToList();
            }
        }
        private void OnShownModulesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Raising the notice for AvailableReports lets the view read the list again, so added
            // or removed shown modules appear in the check boxes.
            OnPropertyChanged(nameof(AvailableReports));
        }
    }
}
