/*
 * Connects the Vo module to the host: ModuleCreator builds a VoModule for a given module
 * controller, and VoModule creates its view model on first activation and passes activation and
 * deactivation on to it. Until Activate has run, ViewModel and View return null. Icon is built
 * once and keeps the data context it got at that moment, so it binds to the selected test only if
 * Activate ran before Icon was first read.
 */
using System.Windows;
using Modules.BaseModule.ViewModels;
using Common.Localization;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Enums;
using Modules.BaseModule;
using Modules.VoModule.ViewModels;
using Modules.VoModule.Views;

namespace Modules.VoModule
{
    public class ModuleCreator : IModuleCreator
    {
        public IModule CreateModule(IModuleController moduleController)
        {
            return new VoModule(moduleController);
        }
    }

    public class VoModule : Module
    {
        private VoModuleViewModel m_viewModel;
        private FrameworkElement m_icon;

        public VoModule(IModuleController moduleController) : base(moduleController, ModuleId.Vo)
        {
        }

        public override BaseModuleViewModel ViewModel
        {
            get
            {
                return m_viewModel;
            }
        }

        public override FrameworkElement Icon
        {
            get
            {
                return m_icon ?? (m_icon = new VoDynamicIcon {DataContext = m_viewModel?.SelectedTest});
            }
        }

        public override FrameworkElement View
        {
            get
            {
                return m_viewModel?.View;
            }
        }

        public override bool IsAvailable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The same view model is kept across repeated activations; only the first call creates it.
        /// </summary>
        public override void Activate()
        {
            if(m_viewModel == null)
            {
                m_viewModel = new VoModuleViewModel(this);
            }

            m_viewModel.Activate();
        }

        public override void Deactivate()
        {
            // Does nothing if the module was never activated.
            m_viewModel?.Deactivate();
        }
    }
}
