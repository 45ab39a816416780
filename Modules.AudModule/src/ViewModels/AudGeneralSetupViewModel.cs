/*
 * Builds the audiometry module's general setup. The base class builds its tabs from the shown-test
 * settings first. A General tab over the shared audiometry and speech settings and a maintenance
 * tab are then put in front of them, and the first tab is selected.
 */
using Common.Config.TestSettings.Common;
using Common.Icons;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Modules.AudBaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Setup;
using System.Collections.Generic;
using System.Linq;

namespace Modules.AudModule.ViewModels
{
    /// <summary>
    /// General setup of the audiometry module: the settings shared by its tests, the maintenance
    /// check's transducers, then the tests shown.
    /// </summary>
    internal class AudGeneralSetupViewModel : GeneralModuleSetup
    {
        public AudGeneralSetupViewModel(ShownTestSettings shownTestSettings, AudViewModel audViewModel)
            : base(shownTestSettings, audViewModel, MakeHelpTopic("Aud"))
        {
            // Inserting at 0 puts General ahead of the tabs the base constructor already added.
            m_setupTabs.Insert(0, new GenericSetupTabViewModel(SettingsResources.General_Group, "General", new GlobalSettingsIcon(), new List<ISettings>
            {
                audViewModel.AudSettings.GeneralAudSettings,
                audViewModel.AudSettings.GeneralSpeechSettings
            }));
            // Index 1 relies on the General insert having run first, giving the order General,
            // Maintenance, then the base tabs.
            m_setupTabs.Insert(1, new MaintenanceSetupTabViewModel(audViewModel.MaintenanceSettings, audViewModel.Audiometer));
            // After the two inserts this picks the General tab.
            SelectedSetupTab = m_setupTabs.FirstOrDefault();
        }
    }
}
