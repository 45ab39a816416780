/*
 * Chooses and builds the view model for one setting property from the ViewType of its
 * ViewAttribute. A property without the attribute gets ViewType.Standard. Any type not matched
 * below, Standard included, gets the plain SettingViewModel. Every view model built here receives
 * the shared static Resources list, read at creation time. It should therefore be assigned before
 * any view models are made, or they receive null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using Common.Interfaces.Setup;
using Common.Config.Attributes;

namespace Common.SettingsUi.ViewModels
{
    public static class SettingsViewModelFactory
    {
        private static IList<ResourceManager> s_resourceManagers;

        public static IList<ResourceManager> Resources
        {
            get => s_resourceManagers;
            set => s_resourceManagers = value;
        }

        public static ISettingViewModel CreateSettingsViewModel(string propertyName, ISettings source, bool canShowLevels)
        {
            // The property is looked up by name on the runtime type of source.
            return CreateSettingsViewModel(source.GetType().GetProperty(propertyName), source, canShowLevels);
        }

        public static ISettingViewModel CreateSettingsViewModel(PropertyInfo propertyInfo, ISettings source, bool canShowLevels)
        {
            var viewType = ViewType.Standard;
            if (propertyInfo.IsDefined(typeof(ViewAttribute) , true))
            {
                // Only the first ViewAttribute found is used, inherited ones included.
                var attribute = (ViewAttribute)propertyInfo.GetCustomAttributes(typeof(ViewAttribute), true).First();
                viewType = attribute.ViewType;
            }

            switch (viewType)
            {
                case ViewType.ListCheckbox:
                    return new ListCheckboxSettingViewModel(propertyInfo, source, canShowLevels, s_resourceManagers);

                case ViewType.IntText:
                    return new IntSettingViewModel(propertyInfo, source, canShowLevels, s_resourceManagers);

                case ViewType.DoubleText:
                    return new DoubleSettingViewModel(propertyInfo, source, canShowLevels, s_resourceManagers);

                case ViewType.Slider:
                    return new SliderSettingViewModel(propertyInfo, source, canShowLevels, s_resourceManagers);
            
                case ViewType.IntList:
                    return new IntListSettingViewModel(propertyInfo, source, canShowLevels, s_resourceManagers);

                case ViewType.ResetButton:
                    return new ResetButtonSettingViewModel(propertyInfo, source, canShowLevels, s_resourceManagers);

                case ViewType.DateTime:
                    return new DateTimeSettingViewModel(propertyInfo, source, canShowLevels, s_resourceManagers);

                case ViewType.FilePath:
                    return new FilePathSettingViewModel(propertyInfo, source, canShowLevels, s_resourceManagers);

                case ViewType.ComboBox:
                    return new ComboBoxSettingViewModel(propertyInfo, source, canShowLevels, s_resourceManagers);

                default:
                    // This constructor takes resource managers before canShowLevels, unlike the
                    // others in this switch.
                    return new SettingViewModel(propertyInfo, source, s_resourceManagers, canShowLevels);
            }
        }

    }
}
