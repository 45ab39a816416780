/*
 * Builds the "General" setup page, which can hold a shown-tests tab. Three constructors chain into
 * one: by test id (deriving a help topic), by a ready tab view model, or by shown-test settings.
 * The settings form builds the tab from the ids of the tests whose feature is allowed. The page
 * starts shown, with its first tab selected.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;

namespace Modules.BaseModule.ViewModels.Setup
{
    public class GeneralModuleSetup : BaseSetupViewModel
    {
        public GeneralModuleSetup(ShownTestsViewModel shownTestSettingsViewModel,  BaseModuleViewModel baseModuleViewModel, TestId testId)
            :this(shownTestSettingsViewModel, baseModuleViewModel, MakeHelpTopic(testId))
        {
        }

        public GeneralModuleSetup(ShownTestsViewModel shownTestSettingsViewModel,  BaseModuleViewModel baseModuleViewModel, string helpFile = null) : base(Resources.General, helpFile, true)
        {
            if (shownTestSettingsViewModel != null)
            {
                // With no shown-tests view model, the page has no tab from here and
                // SelectedSetupTab becomes null.
                m_setupTabs.Add(shownTestSettingsViewModel);
            }

            IsShown = true;
            SelectedSetupTab = m_setupTabs.FirstOrDefault();
        }

        /// <summary>
        /// When settings are given, baseModuleViewModel must be non-null because its tests are
        /// read. Only tests with IsFeatureAllowed get a row, in the module's order. Null settings
        /// produce a page without the tab.
        /// </summary>
        [SuppressMessage("ReSharper", "ConvertToCollectionExpression")]
        public GeneralModuleSetup(
            ShownTestSettings shownTestSettings,
            BaseModuleViewModel baseModuleViewModel,
            string helpFile)
            :this( shownTestSettings != null
                ? new ShownTestsViewModel(shownTestSettings, baseModuleViewModel.Tests.Where(t => t.IsFeatureAllowed).Select(test => test.TestId))
                : null,
            baseModuleViewModel,
            helpFile)
        {
            
        }
    }
}
