using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Common.Interfaces.ModuleInterface;

/// <summary>
/// Defines the interface for an module action.
/// </summary>
public interface IAction: INotifyPropertyChanged {
	/// <summary>
	/// Gets a description of the action.
	/// </summary>
	string Description { get; }

	/// <summary>
	/// Gets an UI-element holding an icon for the action.
	/// </summary>
	UIElement? Icon { get; }

	/// <summary>
	/// Gets the ICommand to execute on action.
	/// </summary>
	ICommand Command { get; }

	/// <summary>
	/// Gets or sets the enabled state of the action.
	/// </summary>
	bool IsEnabled { get; set; }

	/// <summary>
	/// Gets or sets the visible state of the action.
	/// </summary>
	bool IsVisible { get; set; }
}
