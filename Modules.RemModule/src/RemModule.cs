/*
 * Module that lazily creates its view model and icon, forwards activation and deactivation to the
 * view model, and, when the activation parameters mention calibrate, opens microphone calibration
 * once the current dispatcher work finishes.
 */
using System.Windows;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.RemModule.ViewModels;

namespace Modules.RemModule
{
    public class RemModule : Module
    {
        private RemViewModel m_viewModel;
        private FrameworkElement m_icon;

        public RemModule(IModuleController moduleController) : base(moduleController, ModuleId.Rem)
        {
        }

        public override BaseModuleViewModel ViewModel => m_viewModel ?? (m_viewModel = new RemViewModel(this));

        public override FrameworkElement Icon => m_icon ?? (m_icon = new RemIcon());

        /// <summary>
        /// Null until the ViewModel getter has run, which Activate always does.
        /// </summary>
        public override FrameworkElement View => m_viewModel?.View;

        public override bool IsAvailable => true;

        public override void Activate()
        {
            ViewModel.Activate();

            // The match is case-insensitive and anywhere in the string, so "Calibrate=1" triggers
            // it too.
            if (Parameters is string parameters && !string.IsNullOrEmpty(parameters) && parameters.IndexOf("calibrate", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                Parameters = null; // Clear the parameter to prevent re-triggering on future activations
                // Queued rather than called so calibration opens after Activate returns;
                // m_viewModel is already set by ViewModel above.
                System.Windows.Threading.Dispatcher.CurrentDispatcher?.BeginInvoke(new System.Action(() => { m_viewModel.ShowMicCalibration(); }));
            }
        }

        public override void Deactivate()
        {
            m_viewModel?.Deactivate();
        }
    }
}
