/*
 * Hosts the HLS and MHA tests as a module whose view model is built on activation and dropped on
 * deactivation, so ViewModel and View are null while inactive. The view model asks TryGetHardware
 * for hardware while it activates. Hardware is borrowed from the audiometry module and cached once
 * it offers playback control. ModuleCreator is the factory that builds the module from a module
 * controller.
 */
using System.Windows;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Modules.HlsMhaModule.ViewModels;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;

namespace Modules.HlsMhaModule
{
    /**
     * Module for HLS and MHA Test
     */
	public class HlsMhaModule : BaseModule.Module
    {
        #region member Variables
        private HlsMhaViewModel m_viewModel;
        private FrameworkElement m_icon;
        private IHardware m_hardware;
        #endregion
        #region ctor
        /// <summary>
        /// The module is registered under the HlsMha id.
        /// </summary>
        public HlsMhaModule(IModuleController moduleController) : base(moduleController, ModuleId.HlsMha)
        {
        }
		#endregion
		#region Overridden Module properties
		public override BaseModuleViewModel ViewModel => m_viewModel;

		/// <summary>
		/// The icon is created on first access and the same instance is returned afterwards.
		/// </summary>
		public override FrameworkElement Icon => m_icon ?? (m_icon = new HlsIcon());

		/// <summary>
		/// Null until Activate has run, and again after Deactivate.
		/// </summary>
		public override FrameworkElement View => m_viewModel?.View;

	    public override bool IsAvailable => true;

		#endregion
		#region Overridden Module methods
		public override void Activate()
        {
            // A view model is only built when none exists, so repeated Activate calls reuse it.
            if (m_viewModel == null)
            {
                m_viewModel = new HlsMhaViewModel(this);
            }
            m_viewModel.Activate();
        }

        public override void Deactivate()
        {
            m_viewModel?.Deactivate();
            // Dropping the view model means the next Activate builds a fresh one and reruns its
            // constructor, which recreates the test list and selects the first test again.
            m_viewModel = null;
        }
        /// <summary>
        /// Takes the audiometry hardware, which the module's hardware is kept under; hardware without
        /// playback control is never kept, so the lookup repeats until one qualifies and may return null.
        /// </summary>
        public override IHardware TryGetHardware()
        {
            // Once hardware with playback control has been kept, it is returned from then on
            // without asking the controller again.
            if (m_hardware != null)
                return m_hardware;

            IHardware hardware = m_moduleController.GetHardware(ModuleId.Aud);
            if (hardware.Device.GetInterface<global::Common.Interfaces.Core.Common.IPlaybackControl>() != null)
            {
                m_hardware = hardware;
            }
            else
            {
                hardware = m_moduleController.GetHardware(ModuleId.Aud);
                if (hardware.Device.GetInterface<global::Common.Interfaces.Core.Common.IPlaybackControl>() != null)
                {
                    m_hardware = hardware;
                }
            }
            return m_hardware;
        }
        #endregion
    }

	/// <summary>
	/// Factory that builds a new HlsMhaModule for the given controller.
	/// </summary>
	public class ModuleCreator : IModuleCreator
	{
		public IModule CreateModule(IModuleController moduleController)
		{
			return new HlsMhaModule(moduleController);
		}
	}
}
