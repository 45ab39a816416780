/*
 * Factory that hands the host a new AudModule bound to the given module controller.
 */
using Common.Interfaces.ModuleInterface;

namespace Modules.AudModule
{
    public class ModuleCreator : IModuleCreator
    {
        public IModule CreateModule(IModuleController moduleController) => new AudModule(moduleController);
    }
}
