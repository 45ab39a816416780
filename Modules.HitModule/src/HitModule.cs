using System.Windows;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.HitModule.ViewModels;

namespace Modules.HitModule
{
    /// <summary>
    /// The hearing instrument test module, which the Studio loads by name: the tests of a hearing
    /// aid in the test box.
    /// </summary>
    public class HitModule : Module
    {
        private HitModuleViewModel m_viewModel;
        private FrameworkElement m_icon;

        public HitModule(IModuleController moduleController) : base(moduleController, ModuleId.Hit)
        {
        }

        /// <summary>
        /// Built on first access.
        /// </summary>
        public override BaseModuleViewModel ViewModel => m_viewModel ?? (m_viewModel = new HitModuleViewModel(this));

        public override FrameworkElement Icon => m_icon ?? (m_icon = new CouplerIcon());

        /// <summary>
        /// Null until ViewModel has been read.
        /// </summary>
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
