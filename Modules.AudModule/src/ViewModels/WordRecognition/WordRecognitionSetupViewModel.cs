/*
 * Builds the word recognition test setup from the WordRecognitionSettings inside the AudSettings
 * obtained from the settings manager, placing them in one general tab that starts selected.
 */
using System.Linq;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.WordRecognition;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Common.Icons;

namespace Modules.AudModule.ViewModels.WordRecognition;

internal class WordRecognitionSetupViewModel : BaseSetupViewModel
{
  public WordRecognitionSetupViewModel(ISettingsManager settingsManager)
    : base(TestId.WordRecognition)
  {
    var wordRecognitionSettings = settingsManager
      .GetSetting<AudSettings>().WordRecognitionSettings;

    m_setupTabs.Add(new GenericSetupTabViewModel( SettingsResources.General_Group,
      "General",
      new SettingsIcon(),
      wordRecognitionSettings,
      null,
      true));

    // The list holds the general tab just added, so First() selects it.
    SelectedSetupTab = m_setupTabs.First();
  }
}
