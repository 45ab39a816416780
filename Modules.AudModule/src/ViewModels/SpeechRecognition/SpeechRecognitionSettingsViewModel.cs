/*
 * Builds the speech recognition setup from one General tab over the SpeechRecognitionSettings of
 * the AudSettings that the settings manager holds, then selects the first tab.
 */
using System.Linq;
using Common.Config.TestSettings.Aud;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;

namespace Modules.AudModule.ViewModels.SpeechRecognition
{
    /// <summary>
    /// Setup of the speech recognition test: one General tab over its settings.
    /// </summary>
    internal class SpeechRecognitionSettingsViewModel : BaseSetupViewModel
    {
        public SpeechRecognitionSettingsViewModel(ISettingsManager settingsManager)
            : base(TestId.SpeechRecognition)
        {
            m_setupTabs.Add(new GenericSetupTabViewModel(SettingsResources.General_Group, "General", new SettingsIcon(),
                settingsManager.GetSetting<AudSettings>().SpeechRecognitionSettings, null, true));
            SelectedSetupTab = m_setupTabs.First();
        }
    }
}
