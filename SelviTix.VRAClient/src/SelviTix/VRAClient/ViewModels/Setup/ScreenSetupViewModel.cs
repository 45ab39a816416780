/*
 * Two suite setup pages: each hands its settings to the base page, reports an access level name
 * and gives its caption through ToString. The screen page keeps its settings in a property and
 * builds ScreenSetupView in GenerateView, with itself as context.
 */
using System.Windows;
using Common.Interfaces.Configuration;
using SelviTix.VRAClient.Views.Setup;

namespace SelviTix.VRAClient.ViewModels.Setup
{
    /// <summary>
    /// The setup page of the screens the rewards are shown on.
    /// </summary>
    internal class ScreenSetupViewModel : BaseSuiteSetupPageViewModel
    {
        public ScreenSetupViewModel(ScreenSettings settings, IConfiguration configuration) : base(settings)
        {
            ScreenSettings = settings;
        }

        public ScreenSettings ScreenSettings { get; }

        public override string AccessLevelName => "ScreenSetup";

        public override string ToString() { return "Screens"; }

        protected override FrameworkElement GenerateView()
        {
            return new ScreenSetupView(this);
        }
    }

    /// <summary>
    /// The setup page of the language.
    /// </summary>
    internal class LocalizationSetupViewModel : BaseSuiteSetupPageViewModel
    {
        public LocalizationSetupViewModel(Common.Config.Suite.LocalizationSettings settings, IConfiguration configuration) : base(settings)
        {
            // The language page builds its view at once, as a generic setup tab over its Settings,
            // and stores it in m_view instead of overriding GenerateView.
            m_view = (FrameworkElement)new Common.SettingsUi.GenericSetupTabViewModel(null, null, null, Settings, null, true).View;
        }

        public override string AccessLevelName => "LocalizationSetup";

        public override string ToString() { return "Language"; }
    }
}
