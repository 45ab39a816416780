using System.Windows;
using Modules.LsmModule.Views;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.LsmModule.ViewModels;

namespace Modules.LsmModule
{
    /// <summary>
    /// Live speech map module: runs on the REM hardware with the REM core, and keeps its data in
    /// the REM sessions.
    /// </summary>
    public class LsmModule : Module
    {
        private LsmViewModel m_viewModel;
        private FrameworkElement m_icon;

        public LsmModule(IModuleController moduleController) : base(moduleController, ModuleId.Lsm)
        {
        }

        /// <summary>
        /// Built on first access and kept, so the curves stay between activations.
        /// </summary>
        public override BaseModuleViewModel ViewModel => m_viewModel ?? (m_viewModel = new LsmViewModel(this));

        public override FrameworkElement Icon => m_icon ?? (m_icon = new LsmIcon());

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
