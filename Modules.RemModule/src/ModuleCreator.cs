/*
 * Factory the host calls to build a RemModule bound to the given module controller.
 */
using Common.Interfaces.ModuleInterface;
using Modules.BaseModule;

namespace Modules.RemModule
{
    public class ModuleCreator : IModuleCreator
    {
        public IModule CreateModule(IModuleController moduleController)
        {
            return new RemModule(moduleController);
        }
    }
}
