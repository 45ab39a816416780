/*
 * Builds the VROA module for a given module controller by passing the controller straight to the
 * module's constructor.
 */
using Common.Interfaces.ModuleInterface;
using Modules.BaseModule;

namespace Modules.VROAModule
{
    public class ModuleCreator : IModuleCreator
    {
        public IModule CreateModule(IModuleController moduleController)
        {
            var module = new VROAModule(moduleController);

            return module;
        }
    }
}
