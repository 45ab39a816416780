using Common.Interfaces.Enums;

namespace Common.Interfaces.Setup;

/// <summary>
/// Defines an root settings interface. Root setting correspond to entry
/// in a settings list widget. And module is per definition also
/// an root setting.
/// </summary>
public interface IRootSettings: ISettings {
	/// <summary>
	/// Gets the flags defining special settings properties.
	/// </summary>
	SettingFlags SettingFlags { get; }

	/// <summary>
	/// Gets the optional ModuleIs of the module that supports the setting.
	/// </summary>
	ModuleId SettingModuleId { get; }
}
