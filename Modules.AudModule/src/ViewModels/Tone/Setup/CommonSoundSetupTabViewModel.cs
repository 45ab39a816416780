/*
 * Setup tab for common sounds that edits the SpeechBananaSettings held in the view settings of
 * AudSettings, the same object the speech-spectrum tab edits. Each property change on that object
 * is raised again as a change of SpeechBananaSettings, so the view rebinds.
 */
using System.ComponentModel;
using System.Windows;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Icons;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;

namespace Modules.AudModule.ViewModels.Tone.Setup
{
	internal class CommonSoundSetupTabViewModel : BaseSetupTabViewModel
	{
		private readonly SpeechBananaSettings m_speechBananaSettings;

		protected override ISettings Settings => m_speechBananaSettings;
		public SpeechBananaSettings SpeechBananaSettings => m_speechBananaSettings;

		protected override UIElement CreateIcon() => new CommonSoundsIcon();
		protected override UIElement CreateView() => new Modules.AudModule.Views.Tone.Setup.CommonSoundSetup(this);

		public CommonSoundSetupTabViewModel(AudSettings audSettings)
			: base(SettingsResources.CommonSounds_Group, "CommonSounds", null)
		{
			m_speechBananaSettings = audSettings.AudiometryViewSettings.SpeechBananaSettings;

			m_speechBananaSettings.PropertyChanged += OnSpeechBananaSettingPropertyChanged;
		}

		private void OnSpeechBananaSettingPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Raising the change under the exposed property name makes bindings to
			// SpeechBananaSettings paths read again, even though the reference is unchanged.
			OnPropertyChanged(nameof(SpeechBananaSettings));
		}
	}
}
