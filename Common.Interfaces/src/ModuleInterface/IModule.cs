using System;
using System.Windows;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Common.Interfaces.ModuleInterface;

/// <summary>
/// Defines the interface for an audiometer module.
/// </summary>
public interface IModule {
	/// <summary>
	/// Gets a well-known ModuleId.
	/// </summary>
	ModuleId ModuleId { get; }

	/// <summary>
	/// Gets globally unique ID used to identify the module.
	/// </summary>
	Guid Guid { get; }

	/// <summary>
	/// Gets the name of the module.
	/// </summary>
	string Name { get; }

	/// <summary>
	/// Gets a short version of the module name.
	/// </summary>
	string ShortName { get; }

	/// <summary>
	/// Gets the icon for the module.
	/// </summary>
	FrameworkElement? Icon { get; }

	/// <summary>
	/// Gets the visual part of the module.
	/// Can return null.
	/// </summary>
	FrameworkElement? View { get; }

	/// <summary>
	/// Gets a value indicating whether the module is available or not.
	/// The module is both available if there is no hardware defined or
	/// if the necessary hardware has been found and is available.
	/// </summary>
	bool IsAvailable { get; }

	/// <summary>
	/// Gets or sets possible additional parameters needed by the module.
	/// Can be null.
	/// </summary>
	object? Parameters { get; set; }

	/// <summary>
	/// Tries to get hardware reference.
	/// </summary>
	/// <returns>Reference to the module's hardware. Can be null.</returns>
	IHardware? TryGetHardware();

	/// <summary>
	/// Switches a module to active.
	/// </summary>
	void Activate();

	/// <summary>
	/// Switches a module to inactive.
	/// </summary>
	void Deactivate();

	/// <summary>
	/// Gets or sets the current test (if any) for the audiometer.
	/// </summary>
	ITest? SelectedTest { get; set; }

	/// <summary>
	/// Gets access to an keyboard handler interface providing
	/// custom keyboard handling. (This is normally the generic test.)
	/// Can be null.
	/// </summary>
	IKeyboardHandler? KeyboardHandler { get; }

	/// <summary>
	/// Gets a list of UI elements to print.
	/// Empty if module does not support printing.
	/// </summary>
	Type[] PrintElements { get; }

	/// <summary>
	/// Preload UI elemenets in a module.
	/// </summary>
	void Preload();
}
