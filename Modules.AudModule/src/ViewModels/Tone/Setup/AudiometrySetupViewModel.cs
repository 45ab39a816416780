/*
 * Builds the tone-audiometry setup screen as six tabs, in a fixed order, over one AudSettings
 * object read from the settings manager. The general, view and auto-test tabs edit sub-objects of
 * that same instance. The speech-spectrum and common-sounds tabs both reach its
 * SpeechBananaSettings, so edits made in one tab show in the others. The first tab is selected on
 * open.
 */
using System.Linq;
using System.Windows;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Seldavex.MvvmTools.Services.Interfaces;

namespace Modules.AudModule.ViewModels.Tone.Setup
{
	internal class AudiometrySetupViewModel : BaseSetupViewModel
	{
		//----------------------------------------------------------------------------------------------------------------------------------
		public AudiometrySetupViewModel(ISettingsManager settingsManager, IDialogHelper dialogHelper, Common.Interfaces.Configuration.IConfiguration configuration)
			: base(TestId.ToneAudiometry) {
			AudSettings settings = settingsManager.GetSetting<AudSettings>();

			AudiometryGeneralSettings audiometryGeneralSettings = settings.AudiometryGeneralSettings;
			AudiometryViewSettings audiometryViewSettings = settings.AudiometryViewSettings;

			m_setupTabs.Add(new GenericSetupTabViewModel(SettingsResources.General_Group, "General", new SettingsIcon(), audiometryGeneralSettings));
			m_setupTabs.Add(new GenericSetupTabViewModel(SettingsResources.View_Group, "View", new Eye(), audiometryViewSettings));
			// Auto-test settings sit under the general settings object, not beside it.
			m_setupTabs.Add(new GenericSetupTabViewModel(SettingsResources.AutoTest_Group, "AutoTest", new AutoIcon(), audiometryGeneralSettings.AutoAudiometrySettings));
			m_setupTabs.Add(new SpeechBananaSetupTabViewModel(settings, configuration));
			m_setupTabs.Add(new HearingLossRegionSetupTabViewModel(audiometryViewSettings.HearingLossRegionSettings));
			m_setupTabs.Add(new CommonSoundSetupTabViewModel(settings));

			// First throws on an empty list, so at least one tab must be added before this line.
			SelectedSetupTab = m_setupTabs.First();
		}
		//----------------------------------------------------------------------------------------------------------------------------------
	}
}
