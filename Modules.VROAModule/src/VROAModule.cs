/*
 * Defines the VROA module. Its constructor decides once whether the module is available, and its
 * view model and icon are created lazily on first access. To be available, the module needs
 * svroa.dll in the install path and a non-empty rewards folder. After that, either the coordinator
 * hardware's feature control must allow VROA, or a license key check must pass. Activate and
 * Deactivate forward to the view model, and two print element view models are offered for
 * printing.
 */
using Common.Interfaces;
using Common.Interfaces.Core;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.VROAModule.Base;
using Modules.VROAModule.Print.ViewModels;
using Modules.VROAModule.ViewModels;
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace Modules.VROAModule
{
    public class VROAModule : Module
    {
        private VROAViewModel m_viewModel;
        private FrameworkElement m_icon;

        private readonly bool m_isAvailable = false;

        public VROAModule(IModuleController moduleController) : base(moduleController, ModuleId.VROA)
        {
            try
            {
                Common.Interfaces.Configuration.IConfiguration config = moduleController.Configuration;

                m_isAvailable = File.Exists(Path.Combine(config.InstallPath, "svroa.dll"));
                // The rewards folder must exist and hold at least one file or subfolder; the &=
                // keeps a missing dll from being overridden here.
                m_isAvailable &= Directory.Exists(VRAPlaylistManager.RewardsFolderPath) && Directory.EnumerateFileSystemEntries(VRAPlaylistManager.RewardsFolderPath).Any();

                if (m_isAvailable)
                {
                    var hw = moduleController.GetHardware(Common.Interfaces.Enums.ModuleId.Coordinator);
                    // A missing link in the chain (no hardware, device or feature control
                    // interface) yields false instead of throwing.
                    m_isAvailable = hw?.Device?.GetInterface<IFeatureControl>()?.IsAllowed(ModuleId.VROA) ?? false;

                    if (!m_isAvailable)
                    {
                        // The license key is only consulted when the hardware check did not allow
                        // the module.
                        m_isAvailable = Common.SuiteTools.LicenseKey.CheckLicenseKey("VROA");
                    }
                }
            }
            catch
            {
                // Any exception thrown during the file, folder, hardware or license checks leaves
                // the module unavailable.
                m_isAvailable = false;
            }
        }

        /// <summary>
        /// Built on first read and reused afterwards, so Activate creates the view model if nothing
        /// has read it yet.
        /// </summary>
        public override BaseModuleViewModel ViewModel => m_viewModel ?? (m_viewModel = new VROAViewModel(this));
        public override FrameworkElement Icon => m_icon ?? (m_icon = new Common.Icons.VROAIcon());
        public override bool IsAvailable => m_isAvailable;


        public override void Activate()
        {
            ViewModel.Activate();
        }

        public override void Deactivate()
        {
            ViewModel?.Deactivate();
        }

        public override Type[] PrintElements => new Type[]
        {
            typeof(PrintLoggingResultViewModel),
            typeof(PrintLoggingLegendViewModel),
        };
    }
}
