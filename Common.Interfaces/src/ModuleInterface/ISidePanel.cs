using System.Windows;
namespace Common.Interfaces.ModuleInterface;

/// <summary>
/// Interface for a side panel,.
/// </summary>
public interface ISidePanel {
	/// <summary>
	/// Gets or sets panels tag.
	/// The tag is just a tag used to identify the panel.
	/// </summary>
	string Tag { get; set; }

	/// <summary>
	/// Gets the panel's button icon.
	/// </summary>
	UIElement Icon { get; }

	/// <summary>
	/// Gets the panel's UI part.
	/// </summary>
	UIElement Panel { get; }

	/// <summary>
	/// Gets or sets the panel's onscreen visibility state.
	/// </summary>
	bool IsActive { get; set; }

	/// <summary>
	/// Gets a value defines how the side panel handles the keyboard
	/// input. If true - all keys are directed towards the panel with
	/// key down and key up, and no other function will work.
	/// If false, only the commands are directed towards the panel - not
	/// any other keys.
	/// </summary>
	bool NeedsKeyboardInput { get; }
}
