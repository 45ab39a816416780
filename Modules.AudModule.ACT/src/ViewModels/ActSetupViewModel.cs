/*
 * Builds the ACT test's setup with a single General tab that edits the ACT part of the audiometry
 * settings, and selects that tab.
 */
using System.Linq;
using Common.Config.TestSettings.Aud;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;

namespace Modules.AudModule.ACT.ViewModels
{
    /// <summary>
    /// Setup of the ACT test: one General tab over the ACT settings.
    /// </summary>
    internal class ActSetupViewModel : BaseSetupViewModel
    {
        public ActSetupViewModel(ISettingsManager settingsManager)
            : base(TestId.ACT)
        {
            // The tab is given the ActSettings object read from the settings manager's audiometry
            // settings.
            m_setupTabs.Add(new GenericSetupTabViewModel(SettingsResources.General_Group, "General", new SettingsIcon(),
                settingsManager.GetSetting<AudSettings>().ActSettings, null, true));
            // The Add above guarantees one tab, so First cannot throw here.
            SelectedSetupTab = m_setupTabs.First();
        }
    }
}
