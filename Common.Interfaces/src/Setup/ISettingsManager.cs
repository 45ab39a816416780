using System;
using System.Collections.Generic;
using Common.Interfaces.Access;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Setup;

/// <summary>
/// Describes the settings manager class. A settings manager is only useable for one context (depending on the user).
/// A settings manager features several settings, each instance of the class ISetting and mangages their persistent
/// storage (in XML format).
/// </summary>
public interface ISettingsManager {
	/// <summary>
	/// Gets or sets a value indicating whether the settings manager is read-only (affects logically groups of settings, not all settings).
	/// </summary>
	bool IsReadOnly { get; set; }

	/// <summary>
	/// Gets or sets te user for the ISettingsManagaer.
	/// </summary>
	IUser? User { get; set; }

	/// <summary>
	/// Gets a specific setting given the settings type (as generic parameter).
	/// </summary>
	/// <typeparam name="T">Class to get settings for.</typeparam>
	/// <returns>Setting for the class.</returns>
	T GetSetting<T>() where T : class, IRootSettings;

	/// <summary>
	/// Loads all settings of a user. Any previous content is overwritten.
	/// </summary>
	/// <param name="user">User to load settings for.</param>
	void Load(IUser user);

	/// <summary>
	/// Save all non-read only settings.
	/// </summary>
	void Save();

	/// <summary>
	/// Saves a setting to file.
	/// </summary>
	/// <typeparam name="T">Type of the setting to save.</typeparam>
	/// <param name="fileName">Optional filename for which file to save the setting to. If no filename is given the settings type will be used as filename.</param>
	/// <returns>True if setting was found and saved; false if not found.</returns>
	bool SaveSetting<T>(string? fileName = null) where T : class, IRootSettings;

	/// <summary>
	/// Saves a setting to file.
	/// </summary>
	/// <typeparam name="T">Type of the setting to save.</typeparam>
	/// <param name="settings">Settings to save.</param>
	/// <param name="fileName">Optional filename for which file to save the setting to. If no filename is given the settings type will be used as filename.</param>
	/// <returns>True if settings was found and saved; false if not found.</returns>
	bool SaveSetting<T>(T settings, string? fileName = null) where T : class, IRootSettings;

	/// <summary>
	/// Gets a list of the exportable module ids.
	/// </summary>
	/// <returns>List og module ids.</returns>
	IList<ModuleId> GetExportModules();

	/// <summary>
	/// Export settings as an XML file (and optionally a license file).
	/// </summary>
	/// <param name="filePath">Path to XML file to export to.</param>
	/// <param name="moduleIds">Exported hardware types.</param>
	/// <returns>True if settings were exported; otherwise false.</returns>
	bool Export(string filePath, ModuleId[]? moduleIds = null);

	/// <summary>
	/// Import settings from XML-file.
	/// </summary>
	/// <param name="filePath">Full path to file to import.</param>
	/// <returns>True if settings was imported; otherwise false.</returns>
	bool Import(string filePath);

	/// <summary>
	/// Gets or sets the allowable settings test (defined by owner).
	/// </summary>
	Func<IRootSettings, bool>? CanSaveSettings { get; set; }
}
