/*
 * Backs the general setup page. It hands three settings objects to the base page (the given
 * general settings, the telemetry settings and the suite's advanced settings) and shows them
 * through a generic settings tab, whose view becomes this page's view.
 */
using System.Collections.Generic;
using System.Windows;
using Common.Config.Suite;
using Common.Config.TestSettings;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Common.SuiteTools;

namespace SelviTix.Studio.ViewModels.Setup
{
    internal class ViewSetupViewModel : BaseSuiteSetupPageViewModel
    {
        private GenericSetupTabViewModel m_genericSetupTabViewModel;

        public ViewSetupViewModel(GeneralSettings generalSettings) :
            base(
                new List<ISettings>
                {
                    generalSettings,
                    SuiteProps.GetSetting<TelemetrySettings>(),
                    SuiteProps.GetSetting<SuiteSettings>().AdvancedSettings
                })
        {
            // Settings is the list passed to the base constructor. The tab's view is stored in
            // m_view at construction, not built later in GenerateView.
            m_genericSetupTabViewModel = new GenericSetupTabViewModel(null, null, null, Settings, null, true);
            m_view = (FrameworkElement)m_genericSetupTabViewModel.View;
        }

        public override string AccessLevelName => "SuiteGeneral";

        public override string ToString()
        {
            return Resources.General;
        }
    }
}
