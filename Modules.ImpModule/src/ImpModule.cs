using System.Windows;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.ImpModule.ViewModels;
using Modules.ImpModule.Views;

namespace Modules.ImpModule
{
    /// <summary>
    /// Middle-ear module: tympanometry and acoustic reflexes, taken from the impedance device chosen
    /// in the settings.
    /// </summary>
    public class ImpModule : Module
    {
        private ImpViewModel m_viewModel;
        private FrameworkElement m_icon;

        public ImpModule(IModuleController moduleController) : base(moduleController, ModuleId.Imp)
        {
        }

        /// <summary>
        /// Built on first access and kept, so the curves stay between activations.
        /// </summary>
        public override BaseModuleViewModel ViewModel => m_viewModel ?? (m_viewModel = new ImpViewModel(this));

        public override FrameworkElement Icon => m_icon ?? (m_icon = new ImpIcon());

        public override FrameworkElement View => m_viewModel?.View;

        public override bool IsAvailable => true;

        public override void Activate()
        {
            ViewModel.Activate();
        }

        public override void Deactivate()
        {
            m_viewModel?.Deactivate();
        }
    }
}
