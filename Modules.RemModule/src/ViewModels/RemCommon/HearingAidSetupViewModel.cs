using Common.Config.TestSettings.Common;
using Common.Interfaces.Setup;
using Common.SettingsUi;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// A setup tab that also shows the settings of the hearing aid of the ear being tested: those
    /// of its properties that are marked for the target this tab names.
    /// </summary>
    public abstract class HearingAidSetupViewModel : BaseSetupTabViewModel
    {
        protected HearingAidSetupViewModel(string targetName, string name, string helpTopic)
            : base(name, helpTopic)
        {
            HearingAidViewModel = new HearingAidViewModel();
            HearingAidSetupPage = new SetupPageViewModel(HearingAidViewModel.SelectedHearingAid) { TargetName = targetName };
        }

        public HearingAidViewModel HearingAidViewModel { get; }

        public SetupPageViewModel HearingAidSetupPage { get; }

        /// <summary>
        /// Points the hearing aid page at the hearing aid of the ear now tested.
        /// </summary>
        protected void UpdateHearingAidSetupPage()
        {
            HearingAidSetupPage.SetSource(HearingAidViewModel.SelectedHearingAid);
        }

        /// <summary>
        /// The tab is also the one to show for a hearing aid's settings.
        /// </summary>
        public override bool Contains(ISettings settings) => base.Contains(settings) || settings is HearingAidSettings;
    }
}
