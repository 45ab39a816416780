using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Setup;

/// <summary>
/// Special settings properties.
/// </summary>
[Flags]
public enum SettingFlags {
	/// <summary>
	/// Setting should not appear in export files.
	/// </summary>
	DoNotExport = 1 << 0,

	/// <summary>
	/// General setting.
	/// </summary>
	General = 1 << 1,

	/// <summary>
	/// Module specific setting.
	/// </summary>
	Module = 1 << 2,

	/// <summary>
	/// Hardware specific setting.
	/// </summary>
	Hardware = 1 << 3,
	None = 0,
	AlwaysSave = 1 << 4,
	ModuleDepending = 1 << 5,
	IncludeLegacy = 1 << 6,
	Common = 1 << 7,
	ScreenSetup = 1 << 8,
	Program = 1 << 9,
	CaseSensitive = 1 << 10,
	RootEditable = 1 << 11,
	Global = 1 << 12,
	CannotModifyProperties = 1 << 13,
	Disabled = 1 << 14,
	NoHistory = 1 << 15
}

/// <summary>
/// Defines an interface for a setup tab.
/// </summary>
public interface ISetupTab: INotifyPropertyChanged {
	/// <summary>
	/// Gets the icon.
	/// </summary>
	UIElement Icon { get; }

	/// <summary>
	/// Gets the view
	/// </summary>
	UIElement View { get; }

	/// <summary>
	/// Gets the name
	/// </summary>
	string Name { get; }

	/// <summary>
	/// Gets the help topic.
	/// </summary>
	string HelpTopic { get; }

	/// <summary>
	/// Gets or sets the testid.
	/// </summary>
	TestId TestId { get; set; }

	/// <summary>
	/// Check if a ISetupTab contains a ISetting.
	/// </summary>
	/// <param name="settings">Setting to check.</param>
	/// <returns>True if the ISettingsViewModel contains the ISettings; otherwise false.</returns>
	bool Contains(ISettings settings);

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
	/// the setup tab or not.
	/// </summary>
	bool ShowAccessLevel { get; }
}
