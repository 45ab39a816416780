using System;
using System.ComponentModel;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Setup;

/// <summary>
/// Interface for Setups, for generic setup/settings handling.
/// </summary>
public interface ISettings : INotifyPropertyChanged, ICloneable {
	/// <summary>
	/// Gets the access level of a settings.
	/// </summary>
	/// <param name="propertyName">PropertyName to get access level for.</param>
	/// <param name="defaultAccessLevel">Access level to return if setting is not found.</param>
	/// <returns>The access level for the setting if any; otherwise default access level.</returns>
	AccessLevel GetAccessLevel(string propertyName, AccessLevel? defaultAccessLevel = null);

	/// <summary>
	/// Sets the access level of a settings. Will overwrite previous value.
	/// </summary>
	/// <param name="propertyName">Settings to set the access level for.</param>
	/// <param name="value">Access level to set.</param>
	void SetAccessLevel(string propertyName, AccessLevel value);

	/// <summary>
	/// Gets a value indicating if setting is considered read-only.
	/// </summary>
	bool IsSettingReadOnly { get; }
}
