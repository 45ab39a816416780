/*
 * Drives a dialog where the user picks which modules are shown. The constructor builds one entry
 * per available module. An entry is preselected when its module needs no hardware, or when a
 * non-simulated available device supports the hardware it needs. The choices are written back to
 * the shared shown-module settings only when IsShown is set to false.
 */
using System.Linq;
using System.Windows;
using Common.Config.Suite;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using SelviTix.Studio.Views;

namespace SelviTix.Studio.ViewModels
{
    internal class InitShownModulesViewModel : BaseDialogViewModel
    {
        private readonly ShownModuleSettings m_shownModuleSettings;
        private readonly IObservableCollection<InitShownModuleViewModel> m_modules = new ObservableCollection<InitShownModuleViewModel>();

        public InitShownModulesViewModel(MainViewModel mainViewModel)
        {
            m_shownModuleSettings = mainViewModel.Configuration.SettingsManager.GetSetting<ShownModuleSettings>();
            var hardwareManager = mainViewModel.HardwareManager;
            // Ids for which GetModuleIfAvailable returns null get no entry, so their settings are
            // left untouched on close.
            foreach (var moduleId in mainViewModel.ModuleIds)
            {
                IModule module = mainViewModel.GetModuleIfAvailable(moduleId);
                if (module != null)
                {
                    var initShownModuleVM = new InitShownModuleViewModel(module);
                    var hwNeeded = moduleId.HardwareNeeded();
                    // Example: a module whose HardwareNeeded() is Undefined is always preselected;
                    // one needing a given device type is preselected only if some real device
                    // lists that type among its supported modules.
                    initShownModuleVM.Selected = (hwNeeded == ModuleId.Undefined || hardwareManager.AvailableDevices.Any(n => !n.Device.IsSimulated && n.SupportedModules.Contains(hwNeeded)));
                    m_modules.Add(initShownModuleVM);
                }
            }

            m_scrollOnOverflow = false;
        }

        public override bool IsShown
        {
            set
            {
                base.IsShown = value;
                if (!value)
                {
                    // Deselected modules are removed, and selected ones are added only if missing,
                    // so closing twice adds no duplicate id.
                    foreach (var module in m_modules)
                    {
                        if (!module.Selected)
                            m_shownModuleSettings.ModuleIds.Remove(module.ModuleId);
                        else if (!m_shownModuleSettings.ModuleIds.Contains(module.ModuleId))
                            m_shownModuleSettings.ModuleIds.Add(module.ModuleId);
                    }
                }
            }
        } // end public override bool IsShown

        public IObservableCollection<InitShownModuleViewModel> Modules { get { return m_modules; } }

        protected override FrameworkElement GenerateView()
        {
            return new InitShownModulesWindow(this);
        }
    } // end internal class InitShownModulesViewModel : BaseDialogViewModel
} // end namespace SelviTix.Studio.ViewModels
