using System;
using System.Windows;
using System.Windows.Threading;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.AudModule.ViewModels;

namespace Modules.AudModule
{
    /// <summary>
    /// Audiometry module class containing audiometry tests like pure tone audiometry,
    /// speech audiometry, etc.
    /// </summary>
    public class AudModule : Module
    {
        // VM
        private AudViewModel m_viewModel;

        // Logo
        private FrameworkElement m_icon;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="moduleController"></param>
        public AudModule(IModuleController moduleController)
            :base(moduleController, ModuleId.Aud, null, null)
        {
        }

        /// <summary>
        /// View model.
        /// </summary>
        public override BaseModuleViewModel ViewModel => m_viewModel ?? (m_viewModel = new AudViewModel(this));

        /// <summary>
        /// Icon of the module.
        /// </summary>
        public override FrameworkElement Icon => m_icon ?? (m_icon = new AudIcon2());

        /// <summary>
        /// Audiometry module is always available to use.
        /// </summary>
        public override bool IsAvailable => true;

        /// <summary>
        /// Activate the module.
        /// </summary>
        public override void Activate()
        {
            // Goes through the lazy ViewModel property, so the view model exists before the
            // calibrate check below uses the field directly.
            ViewModel.Activate();

            // Check if we were brought to focus through the "calibrate" command.
            if (Parameters is string command &&
                !string.IsNullOrEmpty(command) &&
                command.IndexOf("calibrate", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Clear the parameter so we only process it once.
                Parameters = null;

                // Defer the calibration start to the dispatcher.
                Dispatcher.CurrentDispatcher?.BeginInvoke(new Action(() => m_viewModel.Calibrate()));
            }
        }

        /// <summary>
        /// Deactivate the module.
        /// </summary>
        public override void Deactivate() => m_viewModel?.Deactivate();

        /// <summary>
        /// Preload audiometry module.
        /// </summary>
        public override void Preload() 
        { 
            // Creates the view model ahead of first activation; ViewModel would create it lazily
            // otherwise, and this check keeps it a single instance.
            if (m_viewModel == null)
            {
                m_viewModel = new AudViewModel(this);
            }
        }
    }
}
