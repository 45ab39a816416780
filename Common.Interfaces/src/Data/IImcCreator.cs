/*
 * Builds IMC server wrappers, returned as plain objects, either around a given IMC client or
 * standalone; both take a module controller.
 */
using Common.Interfaces.ModuleInterface;

namespace Common.Interfaces.Data
{
	public interface IImcCreator
	{
		object CreateImcServerWrapper(object imcClient, IModuleController moduleController);

		object CreateStandaloneImcServerWrapper(IModuleController moduleController);
	}
}
