using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Setup;

/// <summary>
/// Defines the view model / interface for a single setting.
/// It allows commands available for settings.
/// </summary>
public interface ISettingViewModel : INotifyPropertyChanged{
	/// <summary>
	/// Gets the settingviewmodels setting view object.
	/// </summary>
	UIElement View { get; }

	/// <summary>
	/// Gets the group of the settingviewmodels setting view object.
	/// </summary>
	string Group { get; }

	/// <summary>
	/// Check if a ISettingsViewModel contains a ISetting.
	/// </summary>
	/// <param name="settings">Settings to check.</param>
	/// <returns>True if the ISettingsViewModel contains the ISettings; otherwise false.</returns>
	bool Contains(ISettings settings);

	/// <summary>
	/// Gets the index of the ISettingsViewModel to sort it
	/// ascending in a ISettingsWidget.
	/// </summary>
	int Index { get; }

	/// <summary>
	/// Gets or sets the minimum accesslevel.
	/// </summary>
	AccessLevel AccessLevel { get; set; }

	/// <summary>
	/// Gets the access levels.
	/// </summary>
	IList<AccessLevel> AccessLevels { get; }

	/// <summary>
	/// Gets a value indicating wether to show the access level button on
	/// the ISettingsViewModel or not.
	/// </summary>
	bool ShowAccessLevel { get; }
}
