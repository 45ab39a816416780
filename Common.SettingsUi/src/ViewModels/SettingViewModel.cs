/*
 * Uses the base setting view model unchanged, with resource managers given before the show-levels
 * flag in its constructor.
 */
using Common.SettingsUi.Views;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Windows;
using Common.Interfaces.Setup;

namespace Common.SettingsUi.ViewModels
{
    public class SettingViewModel : BaseSettingViewModel
    {
        public SettingViewModel(PropertyInfo propertyInfo, ISettings source, IList<ResourceManager> resourceManagers = null, bool canShowLevels = true) 
            : base(propertyInfo, source, resourceManagers, canShowLevels)
        {
        }
    }
}
