/*
 * Drives the page where the user picks which installed modules are shown. The constructor creates
 * one row for each module id the controller can return a module for. Each row reads its initial
 * state from the shared ShownModuleSettings.ModuleIds list, and its IsShown setter adds or removes
 * the id in that list directly, with no separate save step here.
 */
using Common.Config.Suite;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using SelviTix.Studio.Views.Setup;
using System.Collections.Generic;
using System.Windows;

namespace SelviTix.Studio.ViewModels.Setup
{
    internal class ShownModulesSetupViewModel : BaseSuiteSetupPageViewModel
    {
        private readonly ShownModuleSettings m_settings;
        /// <summary>
        /// Filled only in the constructor and exposed unchanged for binding.
        /// </summary>
        private readonly List<ShownModuleSetupViewModel> m_shownModuleSetupViewModels = new List<ShownModuleSetupViewModel>();

        public ShownModulesSetupViewModel(ShownModuleSettings settings, IModuleController moduleController) : base(settings)
        {
            m_settings = settings;

            // Create locally to ignore modules that aren't installed
            foreach (var id in moduleController.ModuleIds)
            {
                // A null module is skipped. Rows use the returned module's ModuleId rather than
                // the loop id.
                var module = moduleController.GetModuleIfAvailable(id);
                if (module == null) continue;
                m_shownModuleSetupViewModels.Add(new ShownModuleSetupViewModel(module.ModuleId, m_settings));
            }
        }

        //---------------------------------------------------------------------
        public List<ShownModuleSetupViewModel> ShownModuleSetupViewModels => m_shownModuleSetupViewModels;

        //---------------------------------------------------------------------
        protected override FrameworkElement GenerateView()
        {
            return new ShownModulesSetupView(this);
        }
        

        /// <summary>
        /// The name under which this page's required access level is looked up.
        /// </summary>
        public override string AccessLevelName => "SuiteShownModules";

        public override string ToString()
        {
            return Common.Localization.Properties.Resources.Modules;
        }
    }

    internal class ShownModuleSetupViewModel : PropertyChangeHelper
    {
        private readonly ModuleId m_moduleId;
        private readonly string m_name;
        private readonly ShownModuleSettings m_settings;
        private bool m_isShown;

        //---------------------------------------------------------------------
        public ShownModuleSetupViewModel(ModuleId moduleId, ShownModuleSettings settings)
        {
            m_moduleId = moduleId;
            m_settings = settings;
            m_name = EnumLocalizationConverter.Convert(m_moduleId);

            // This goes through the setter. Since m_isShown starts false, a true value runs the
            // add branch, where the Contains guard prevents a duplicate; a false value returns
            // early.
            IsShown = m_settings.ModuleIds.Contains(m_moduleId);
        }

        //---------------------------------------------------------------------
        public ModuleId ModuleId => m_moduleId;
        public string Name => m_name;

        //---------------------------------------------------------------------
        public bool IsShown
        {
            get => m_isShown;
            set
            {
                if (value == m_isShown) return;
                m_isShown = value;

                if (m_isShown)
                {
                    // The guard keeps ModuleIds free of duplicate entries when a row is switched
                    // on.
                    if (!m_settings.ModuleIds.Contains(m_moduleId))
                        m_settings.ModuleIds.Add(m_moduleId);
                }
                else m_settings.ModuleIds.Remove(m_moduleId);

                OnPropertyChanged(nameof(IsShown));
            }
        }

        //---------------------------------------------------------------------
        public object AvailableValueNames => null;
    }
}
