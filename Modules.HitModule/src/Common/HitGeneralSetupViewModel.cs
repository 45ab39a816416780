/*
 * Builds the HIT general setup on top of the base module setup, then puts its own tabs in front of
 * the base tabs. Each tab is inserted at index 0, so the one inserted last ends up first: General,
 * then Signals, then the base tabs.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Common;
using Common.Icons;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Modules.BaseModule.ViewModels.Setup;

namespace Modules.HitModule.ViewModels.Common
{
    /// <summary>
    /// General setup of the HIT module: the general HIT and measurement settings, the signals and
    /// the tests shown, in that order.
    /// </summary>
    internal class HitGeneralSetupViewModel : GeneralModuleSetup
    {
        public HitGeneralSetupViewModel(ShownTestSettings shownTestSettings, HitModuleViewModel hitModuleViewModel)
            : base(shownTestSettings, hitModuleViewModel, MakeHelpTopic("Hit"))
        {
            var settings = hitModuleViewModel.HitSettings;
            m_setupTabs.Insert(0, new GenericSetupTabViewModel(SettingsResources.Signal_Group, "Signals", new SignalIcon(), new List<ISettings>
            {
                settings.HitSignalSettings
            }));
            // Inserted after Signals, so it lands ahead of it.
            m_setupTabs.Insert(0, new GenericSetupTabViewModel(SettingsResources.General_Group, "General", new GlobalSettingsIcon(), new List<ISettings>
            {
                settings.GeneralHitSettings,
                settings.MeasurementSettings
            }));
            // Selects the General tab. FirstOrDefault would give null on an empty list, but the
            // inserts above rule that out.
            SelectedSetupTab = m_setupTabs.FirstOrDefault();
        }
    }
}
