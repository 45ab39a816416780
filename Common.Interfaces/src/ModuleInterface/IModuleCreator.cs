namespace Common.Interfaces.ModuleInterface;

/// <summary>
/// Implements a interface that must be exported by a plugin so that it is possible to create a module.
/// </summary>
public interface IModuleCreator {
	/// <summary>
	/// The CreateModule method creates the module.
	/// </summary>
	/// <param name="moduleController">The audiometer application.</param>
	/// <returns>The module instance. CAN BE NULL (if it cannot be created).</returns>
	IModule? CreateModule(IModuleController moduleController);
}
