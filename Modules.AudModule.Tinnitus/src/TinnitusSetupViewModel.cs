/*
 * Builds the tinnitus test's setup with a single General tab that edits the tinnitus part of the
 * audiometry settings, and shows that tab selected.
 */
using System.Linq;
using Common.Config.TestSettings.Aud;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;

namespace Modules.AudModule.Tinnitus.ViewModels
{
    /// <summary>
    /// Setup of the tinnitus test: one General tab over the tinnitus settings.
    /// </summary>
    internal class TinnitusSetupViewModel : BaseSetupViewModel
    {
        public TinnitusSetupViewModel(ISettingsManager settingsManager)
            : base(TestId.Tinnitus)
        {
            // The tab is handed the TinnitusSettings object fetched from the settings manager's
            // audiometry settings.
            m_setupTabs.Add(new GenericSetupTabViewModel(SettingsResources.General_Group, "General", new SettingsIcon(),
                settingsManager.GetSetting<AudSettings>().TinnitusSettings, null, true));
            // The Add above ensures one tab exists, so First cannot throw.
            SelectedSetupTab = m_setupTabs.First();
        }
    }
}
