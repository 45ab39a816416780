/*
 * Builds the fitting setup page by wrapping one shared FittingSettings object in editable view
 * models. The constructor chooses which prescription-type pickers to create from the selected
 * module's id. Verification80Lsm gets a coupler picker, Rem gets REIG and REAR pickers, and Lsm
 * gets one picker. Any other module gets none, and every picker property not created stays null.
 * Four sub-pages for the client, output, NAL and DSL groups inside the same object are built in
 * every case. The base class reaches the object through Settings, and CreateView refreshes the
 * hearing-aid part before it builds the view that binds to these properties.
 */
using Common.Interfaces.Setup;
using Common.SuiteTools;
using JetBrains.Annotations;
using Modules.RemModule.ViewModels.RemCommon;
using Common.Icons;
using System.Windows.Controls;

namespace Modules.RemModule.ViewModels.RemCommon
{
    public class FittingSetupViewModel : HearingAidSetupViewModel
    {
        private readonly Common.Config.TestSettings.Rem.Fitting.FittingSettings m_fittingSettings;
        private readonly Common.Interfaces.ModuleInterface.IModuleController m_moduleController;

        /// <summary>
        /// Both arguments are kept as fields. SelectedModule is dereferenced in each module check,
        /// so it must be non-null when the page is built.
        /// </summary>
        public FittingSetupViewModel([NotNull] Common.Config.TestSettings.Rem.Fitting.FittingSettings fittingSettings, [NotNull] Common.Interfaces.ModuleInterface.IModuleController moduleController)
            : base("Fitting", Common.Localization.Properties.SettingsResources.Fitting_Group, "Fitting")
        {
            m_fittingSettings = fittingSettings;
            m_moduleController = moduleController;

            if (moduleController.SelectedModule.ModuleId == Common.Interfaces.Enums.ModuleId.Verification80Lsm)
            {
                // Each picker finds its property by name through reflection. If that property is
                // renamed on FittingSettings, GetProperty returns null here and no compile error
                // is raised.
                CouplerFittingTypeViewModel = new Common.SettingsUi.ViewModels.SettingViewModel(
                    m_fittingSettings.GetType().GetProperty("CouplerFittingPrescriptionType"),
                    m_fittingSettings,
                    Common.SettingsUi.ViewModels.SettingsViewModelFactory.Resources,
                    true);
            }
            else if (moduleController.SelectedModule.ModuleId == Common.Interfaces.Enums.ModuleId.Rem)
            {
                // The REM module gets two pickers, one for REIG and one for REAR, each bound by
                // property name through reflection.
                REIGFittingTypeViewModel = new Common.SettingsUi.ViewModels.SettingViewModel(
                    m_fittingSettings.GetType().GetProperty("ReigFittingPrescriptionType"),
                    m_fittingSettings,
                    Common.SettingsUi.ViewModels.SettingsViewModelFactory.Resources,
                    true);
                REARFittingTypeViewModel = new Common.SettingsUi.ViewModels.SettingViewModel(
                    m_fittingSettings.GetType().GetProperty("RearFittingPrescriptionType"),
                    m_fittingSettings,
                    Common.SettingsUi.ViewModels.SettingsViewModelFactory.Resources,
                    true);
            }
            else if (moduleController.SelectedModule.ModuleId == Common.Interfaces.Enums.ModuleId.Lsm)
            {
                // The Lsm branch follows the same pattern, so only this picker is set and the
                // REIG, REAR and coupler properties stay null.
                LsmFittingTypeViewModel = new Common.SettingsUi.ViewModels.SettingViewModel(
                    m_fittingSettings.GetType().GetProperty("LsmFittingPrescriptionType"),
                    m_fittingSettings,
                    Common.SettingsUi.ViewModels.SettingsViewModelFactory.Resources,
                    true);
            }

            // These four pages are created whatever the module is. Each one wraps a nested
            // settings object of the same FittingSettings instance that the pickers edit.
            ClientSetupViewModel = new Common.SettingsUi.SetupPageViewModel(m_fittingSettings.FittingClientSettings, null, true);
            DataSourceSetupViewModel = new Common.SettingsUi.SetupPageViewModel(m_fittingSettings.FittingOutputSettings, null, true);
            NalSetupViewModel = new Common.SettingsUi.SetupPageViewModel(m_fittingSettings.FittingNalSettings, null, true);
            DslSetupViewModel = new Common.SettingsUi.SetupPageViewModel(m_fittingSettings.FittingDslSettings, null, true);
        }

        /// <summary>
        /// Hands the base class the same instance this page edits, so whatever the base does with
        /// Settings acts on these values.
        /// </summary>
        protected override Common.Interfaces.Setup.ISettings Settings => m_fittingSettings;

        public Common.Config.TestSettings.Rem.Fitting.FittingSettings FittingSettings
        {
            get { return m_fittingSettings; }
        }

        public Common.SettingsUi.SetupPageViewModel ClientSetupViewModel { get; }

        public Common.SettingsUi.SetupPageViewModel DataSourceSetupViewModel { get; }

        public Common.SettingsUi.ViewModels.SettingViewModel REIGFittingTypeViewModel { get; }
        public Common.SettingsUi.ViewModels.SettingViewModel REARFittingTypeViewModel { get; }

        public Common.SettingsUi.ViewModels.SettingViewModel LsmFittingTypeViewModel { get; }
        public Common.SettingsUi.ViewModels.SettingViewModel CouplerFittingTypeViewModel { get; }

        public Common.SettingsUi.SetupPageViewModel NalSetupViewModel { get; }
        public Common.SettingsUi.SetupPageViewModel DslSetupViewModel { get; }

        protected override System.Windows.UIElement CreateIcon()
        {
            return new TargetIcon();
        }

        protected override System.Windows.UIElement CreateView()
        {
            // The hearing-aid setup part is refreshed every time CreateView is called, and always
            // before the view is constructed.
            UpdateHearingAidSetupPage();
            return new Modules.RemModule.Views.RemCommon.FittingSetupView(this);
        }
    }
}
